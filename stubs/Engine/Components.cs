// Engine stand-in: rendering and effect components without a renderer (Renderer, SpriteRenderer, TrailRenderer, TextMesh,
// Camera, Animator, ParticleSystem), their assets (Sprite, Texture, Material, Shader, AnimationClip), and 2D physics
// queries (Physics2D.Raycast against BoxCollider2D).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect = new Rect(0, 0, 100, 100);
        public float pixelsPerUnit = 100f;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        Dictionary<string, Color> colors;
        Dictionary<string, float> floats;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; mainTexture = source.mainTexture;
            if (source.colors != null) colors = new Dictionary<string, Color>(source.colors);
            if (source.floats != null) floats = new Dictionary<string, float>(source.floats);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string prop, Color c) => (colors ?? (colors = new Dictionary<string, Color>()))[prop] = c;
        public Color GetColor(string prop) => colors != null && colors.TryGetValue(prop, out var c) ? c : Color.white;
        public void SetFloat(string prop, float v) => (floats ?? (floats = new Dictionary<string, float>()))[prop] = v;
        public float GetFloat(string prop) => floats != null && floats.TryGetValue(prop, out var v) ? v : 0f;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public float frameRate = 60f;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    /// <summary>A call the clip makes at its time on the animator's object (SendMessage with intParameter).</summary>
    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public int intParameter;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUILayoutOption { internal string type; internal float value; }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption { type = "Width", value = w };
        public static GUILayoutOption Height(float h) => new GUILayoutOption { type = "Height", value = h };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material material
        {
            get => sharedMaterial ?? (sharedMaterial = new Material(Shader.Find("Sprites/Default")));
            set => sharedMaterial = value;
        }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public Vector2 size = Vector2.one;
        public SpriteDrawMode drawMode;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f, widthMultiplier = 1f, minVertexDistance = 0.1f;
        public bool emitting = true, autodestruct;
        public Gradient colorGradient = new Gradient();
        public Color startColor { get => colorGradient.Evaluate(0); set => SetEnd(value, true); }
        public Color endColor { get => colorGradient.Evaluate(1); set => SetEnd(value, false); }
        public int positionCount { get; private set; }
        void SetEnd(Color c, bool start)
        {
            var ck = colorGradient.colorKeys; var ak = colorGradient.alphaKeys;
            ck[start ? 0 : ck.Length - 1] = new GradientColorKey(c, start ? 0 : 1);
            ak[start ? 0 : ak.Length - 1] = new GradientAlphaKey(c.a, start ? 0 : 1);
            colorGradient.SetKeys(ck, ak);
        }
        /// <summary>Removes the trail's points (none are kept: nothing is drawn).</summary>
        public void Clear() { positionCount = 0; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }

    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        public TransparencySortMode transparencySortMode;
        public int cullingMask = -1;

        /// <summary>The first active, enabled camera tagged MainCamera, else the first active, enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var go in EngineLoop.AllGameObjects)
                {
                    if (!go.activeInHierarchy) continue;
                    var c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Math.Max(1, Screen.height);

        // Orthographic mapping around the camera's position (rotation ignored): screen centre = camera position.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unit = 2f * orthographicSize / Math.Max(1, Screen.height);
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float unit = 2f * orthographicSize / Math.Max(1, Screen.height);
            var c = transform.position;
            return new Vector3((p.x - c.x) / unit + Screen.width / 2f, (p.y - c.y) / unit + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>The state last entered by Play or the last trigger set (states are named after their triggers here).</summary>
        public string state = "";
        public string lastTrigger = "";
        public int triggerCount;
        Dictionary<string, float> parameters;

        /// <summary>The controller's clips: entering a state plays the clip of its name, whose events reach the object's scripts.</summary>
        public AnimationClip[] clips = new AnimationClip[0];
        AnimationClip playing;
        float clipTime;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { state = stateName; Enter(); }
        public void SetTrigger(string name) { lastTrigger = name; state = name; triggerCount++; Enter(); }
        void Enter() { playing = Array.Find(clips, c => c != null && c.name == state); clipTime = 0; }

        void Update()
        {
            if (playing == null) return;
            float from = clipTime;
            clipTime += Time.deltaTime * speed;
            var clip = playing;
            foreach (var e in clip.events)
                if (e.time >= from && e.time < clipTime && playing == clip) gameObject.SendMessage(e.functionName, e.intParameter, SendMessageOptions.DontRequireReceiver);
            if (clipTime >= clip.length && playing == clip) playing = null;
        }
        public void ResetTrigger(string name) { if (lastTrigger == name) lastTrigger = ""; }
        Dictionary<string, float> P => parameters ?? (parameters = new Dictionary<string, float>());
        public void SetBool(string name, bool v) => P[name] = v ? 1 : 0;
        public bool GetBool(string name) => GetFloat(name) != 0;
        public void SetFloat(string name, float v) => P[name] = v;
        public float GetFloat(string name) => parameters != null && parameters.TryGetValue(name, out var v) ? v : 0f;
        public void SetInteger(string name, int v) => P[name] = v;
        public int GetInteger(string name) => (int)GetFloat(name);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isStopped => !isPlaying && !isPaused;
        /// <summary>Particles emitted by Emit(n) since creation (the stand-in's record; nothing is simulated).</summary>
        public int emitCount;
        public int playCount;

        // Module state (the modules are views onto these fields, as in the engine).
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
        internal MinMaxGradient startColor = Color.white;
        internal float duration = 5f, simulationSpeed = 1f;
        internal bool looping = true, playOnAwake = true, emissionEnabled = true, collisionEnabled;
        internal int maxParticles = 1000;
        internal MinMaxCurve rateOverTime = 10f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public CollisionModule collision => new CollisionModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; isPaused = false; playCount++; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; isPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Clear() { }
        public void Emit(int count) { emitCount += count; }

        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float c) { constant = constantMin = constantMax = c; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }

        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color c) { color = colorMin = colorMax = c; gradient = null; }
            public MinMaxGradient(Color min, Color max) { color = max; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient g) { gradient = g; color = colorMin = colorMax = g.Evaluate(0); }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
        }

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve startLifetime { get => p.startLifetime; set => p.startLifetime = value; }
            public MinMaxCurve startSpeed { get => p.startSpeed; set => p.startSpeed = value; }
            public MinMaxCurve startSize { get => p.startSize; set => p.startSize = value; }
            public MinMaxGradient startColor { get => p.startColor; set => p.startColor = value; }
            public float duration { get => p.duration; set => p.duration = value; }
            public float simulationSpeed { get => p.simulationSpeed; set => p.simulationSpeed = value; }
            public bool loop { get => p.looping; set => p.looping = value; }
            public bool playOnAwake { get => p.playOnAwake; set => p.playOnAwake = value; }
            public int maxParticles { get => p.maxParticles; set => p.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.emissionEnabled; set => p.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => p.rateOverTime; set => p.rateOverTime = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem p;
            internal CollisionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.collisionEnabled; set => p.collisionEnabled = value; }
        }
    }

    // ---- 2D physics: queries only (no bodies are simulated) ----

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();

        /// <summary>The local axis-aligned box this collider covers (centre and half extents, before offset is added).</summary>
        internal virtual bool LocalBox(out Vector2 half) { half = default; return false; }

        // World point -> this collider's local space, undoing each transform from the root down (exact for any nesting).
        internal Vector2 ToLocal(Vector3 world, bool isDirection)
        {
            var chain = new List<Transform>();
            for (var t = transform; t != null; t = t.parent) chain.Add(t);
            var p = world;
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                var t = chain[i];
                if (!isDirection) p -= t.localPosition;
                p = Quaternion.Inverse(t.localRotation) * p;
                var s = t.localScale;
                p = new Vector3(s.x != 0 ? p.x / s.x : float.PositiveInfinity, s.y != 0 ? p.y / s.y : float.PositiveInfinity, p.z);
            }
            return new Vector2(p.x, p.y);
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (!LocalBox(out var half)) return false;
            var l = ToLocal(point, false) - offset;
            return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y;
        }

        /// <summary>Ray/box entry distance along a normalized world direction, or -1 when missed.</summary>
        internal float RayEnter(Vector2 origin, Vector2 dir, float maxDistance)
        {
            if (!LocalBox(out var half)) return -1;
            Vector2 o = ToLocal(origin, false) - offset, d = ToLocal(dir, true);
            float tmin = 0, tmax = maxDistance;
            for (int a = 0; a < 2; a++)
            {
                float oa = a == 0 ? o.x : o.y, da = a == 0 ? d.x : d.y, h = a == 0 ? half.x : half.y;
                if (Math.Abs(da) < 1e-9f) { if (Math.Abs(oa) > h) return -1; continue; }
                float t1 = (-h - oa) / da, t2 = (h - oa) / da;
                if (t1 > t2) { var tt = t1; t1 = t2; t2 = tt; }
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            return tmin;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool LocalBox(out Vector2 half) { half = size / 2f; return true; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f, angularVelocity;
        public bool isKinematic, simulated = true;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;

        /// <summary>
        /// Nearest enabled collider on an active object of the mask hit by the ray. A zero direction is a point test at origin
        /// (the first collider containing it, in object order).
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            bool point = direction.sqrMagnitude < 1e-12f;
            var dir = direction.normalized;
            foreach (var go in EngineLoop.AllGameObjects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider2D>())
                {
                    if (c == null || !c.enabled || (c.isTrigger && !queriesHitTriggers)) continue;
                    if (point)
                    {
                        if (c.OverlapPoint(origin)) return new RaycastHit2D { collider = c, point = origin, normal = -direction };
                        continue;
                    }
                    float t = c.RayEnter(origin, dir, distance);
                    if (t >= 0 && t < bestT)
                    {
                        bestT = t;
                        best = new RaycastHit2D { collider = c, point = origin + dir * t, normal = -dir, distance = t,
                            fraction = float.IsInfinity(distance) ? 0 : t / distance };
                    }
                }
            }
            return best;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => Raycast(point, Vector2.zero, 0, layerMask).collider;
    }
}
