// Engine stand-in: the frame loop (EngineLoop), lifecycle message dispatch, coroutines and yield instructions, Time, Input, Screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<float, Object>> pendingDestroy = new List<KeyValuePair<float, Object>>();

        // Raised once per frame after Updates and coroutines, before LateUpdate.
        public static event Action OnUpdate;
        // Raised by Reset() after every object is gone, so other stand-ins can clear their static state.
        public static event Action OnReset;

        public static IEnumerable<GameObject> AllGameObjects => objects.Where(g => !g.destroyed).ToArray();

        static bool Live(Behaviour b) => !b.destroyed && b.awoken && b.enabled && b.go.activeInHierarchy;

        public static void Run(float seconds) { for (int i = 0, n = (int)Math.Round(seconds * 60); i < n; i++) Step(); }

        public static void Step()
        {
            Time.Advance();
            Input.BeginFrame();
            behaviours.RemoveAll(b => b.destroyed);
            var list = behaviours.ToArray();
            foreach (var b in list)
                if (!b.started && Live(b)) { b.started = true; Lifecycle.Call(b, "Start"); }
            // FixedUpdate runs exactly once per frame while timeScale is above zero, unlike Unity,
            // which runs it zero or more times per frame to keep pace with Time.fixedDeltaTime.
            if (Time.timeScale > 0) Each(list, m => m.fixedUpdate);
            Each(list, m => m.update);
            RunCoroutines(false);
            if (OnUpdate != null)
                foreach (Action h in OnUpdate.GetInvocationList())
                    try { h(); } catch (Exception e) { Debug.LogException(e); }
            Each(list, m => m.lateUpdate);
            RunCoroutines(true);
            var due = pendingDestroy.Where(p => p.Key <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.Key <= Time.time);
            foreach (var p in due) try { Object.DestroyImmediate(p.Value); } catch (Exception e) { Debug.LogException(e); }
            objects.RemoveAll(g => g.destroyed);
        }

        static void Each(Behaviour[] list, Func<Lifecycle.Messages, MethodInfo> pick)
        {
            foreach (var b in list)
            {
                var m = pick(Lifecycle.For(b.GetType()));
                if (m != null && b.started && Live(b)) Lifecycle.Invoke(b, m, null);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.endOfFrame == endOfFrame && (endOfFrame || c.Ready())) { c.endOfFrame = false; c.Advance(); }
            coroutines.RemoveAll(c => c.done);
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var go in AllGameObjects) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        public static void Reset()
        {
            foreach (var go in AllGameObjects)
                if (!go.destroyed && go.transform.parentT == null)
                    try { go.DestroyNow(); } catch (Exception e) { Debug.LogException(e); }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            Time.Reset(); Input.Reset(); Screen.Reset();
            PlayerPrefs.Reload();
            Resources.Reset();
            OnReset?.Invoke();
        }
    }

    internal static class Lifecycle
    {
        internal class Messages { internal MethodInfo update, lateUpdate, fixedUpdate; internal bool any; }
        static readonly Dictionary<Type, Messages> perType = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> cache = new Dictionary<(Type, string, bool), MethodInfo>();

        internal static Messages For(Type t)
        {
            lock (perType)
            {
                if (!perType.TryGetValue(t, out var m))
                {
                    perType[t] = m = new Messages { update = Find(t, "Update"), lateUpdate = Find(t, "LateUpdate"), fixedUpdate = Find(t, "FixedUpdate") };
                    m.any = m.update != null || m.lateUpdate != null || m.fixedUpdate != null || Find(t, "Start") != null;
                }
                return m;
            }
        }

        // A method declared on the type or its bases (any visibility), with no parameter, or with at most one when oneParam.
        internal static MethodInfo Find(Type type, string name, bool oneParam = false)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name, oneParam), out var found)) return found;
                for (var t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                    found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(m => m.Name == name && m.GetParameters().Length <= (oneParam ? 1 : 0) && !m.IsGenericMethodDefinition)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                return cache[(type, name, oneParam)] = found;
            }
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static void Call(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m != null) Invoke(target, m, null);
        }

        internal static void Register(Component c)
        {
            if (c is Behaviour b && For(c.GetType()).any) EngineLoop.behaviours.Add(b);
        }

        internal static void Awake(Behaviour b) { if (b.awoken) return; b.awoken = true; Call(b, "Awake"); }
        internal static void Enable(Behaviour b) => Call(b, "OnEnable");

        // The GameObject's activeInHierarchy changed to `on`: Awake/OnEnable or OnDisable (and coroutines stop) down the hierarchy.
        internal static void Activation(GameObject go, bool on)
        {
            if (go.destroyed || go.activeInHierarchy != on) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (on) { Awake(b); if (b.enabled && !b.destroyed && go.activeInHierarchy) Enable(b); }
                else { if (b.awoken && b.enabled) Call(b, "OnDisable"); if (b is MonoBehaviour mb) mb.StopAllCoroutines(); }
            }
            foreach (var ch in go.transform.children.ToArray())
                if (ch.gameObject.selfActive) Activation(ch.gameObject, on);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal bool done, endOfFrame;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int frame;
        float until;

        internal bool Ready()
        {
            switch (wait)
            {
                case WaitForSeconds w: return Time.time >= until && Time.frameCount > frame;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return Time.frameCount > frame;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        foreach (var c in EngineLoop.coroutines.ToArray()) if (!c.done && c.wait == this) c.Advance();
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = y; frame = Time.frameCount;
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                endOfFrame = y is WaitForEndOfFrame;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }


    // Done from the frame after it was made.
    public class AsyncOperation : YieldInstruction
    {
        readonly int readyFrame = Time.frameCount + 1;
        public bool isDone => Time.frameCount >= readyFrame;
        /// <summary>
        /// Progress jumps from 0 straight to 1, unlike Unity, where it climbs while the operation
        /// runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public static class Time
    {
        public const float FrameLength = 1f / 60f;
        static double t, unscaled;
        public static float time => (float)t;
        /// <summary>
        /// Real time advances by one frame length per step rather than by the wall clock, unlike
        /// Unity, where it is measured in real seconds.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaled;
        /// <summary>
        /// Every frame lasts exactly FrameLength scaled by timeScale, so at half speed deltaTime is
        /// 1/60 × 0.5 ≈ 0.0083 s. In Unity, deltaTime is the measured length of the previous frame.
        /// </summary>
        public static float deltaTime { get; private set; } = FrameLength;
        /// <summary>
        /// Fixed at one frame length, unlike Unity, where it is the real unscaled duration of the
        /// previous frame.
        /// </summary>
        public static float unscaledDeltaTime => FrameLength;
        public static float smoothDeltaTime { get; private set; } = FrameLength;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = FrameLength * Math.Max(0f, timeScale);
            smoothDeltaTime += (deltaTime - smoothDeltaTime) * 0.2f;
            t += deltaTime;
            unscaled += FrameLength;
        }

        internal static void Reset() { t = unscaled = 0; frameCount = 0; timeScale = 1; deltaTime = smoothDeltaTime = FrameLength; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<int> pendingMouse = new HashSet<int>(), mouseDown = new HashSet<int>();
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keyDown = new HashSet<KeyCode>();

        /// <summary>
        /// Always the centre of the fixed 1080×1920 screen, (540, 960, 0), unlike Unity, where it
        /// follows the pointer.
        /// </summary>
        public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

        // The press shows in the next frame only.
        public static void SimulateMouseButton(int button) => pendingMouse.Add(button);
        public static void SimulateKey(KeyCode key) => pendingKeys.Add(key);

        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keyDown.Contains(key);

        static void Shift<T>(HashSet<T> pending, HashSet<T> down) { down.Clear(); down.UnionWith(pending); pending.Clear(); }

        internal static void BeginFrame() { Shift(pendingMouse, mouseDown); Shift(pendingKeys, keyDown); }

        internal static void Reset() { pendingMouse.Clear(); mouseDown.Clear(); pendingKeys.Clear(); keyDown.Clear(); }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size, unlike Unity, which reports the real window or display size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        internal static void Reset() { sleepTimeout = SleepTimeout.SystemSetting; orientation = ScreenOrientation.Portrait; }
    }
}
