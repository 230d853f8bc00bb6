// DOTween replacement: a small tween engine of our own, driven by the engine stand-in's frame loop (EngineLoop.OnUpdate).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease { Linear, OutQuad, InCubic, OutCubic }

    /// <summary>A running tween: waits its delay, captures start values, then applies eased progress each frame until done.
    /// A duration of 0 finishes on the first frame, so tweens with no value (DelayedCall) are timers.</summary>
    public class Tween
    {
        internal object target;
        internal float duration, delay, elapsed, waited;
        internal Ease ease = Ease.OutQuad;
        internal bool started, dead, unscaled;
        internal Action startup;          // captures the start value when the delay is over
        internal Action<float> apply;     // sets the value for eased progress
        internal TweenCallback onStart, onComplete;

        /// <summary>Stops the tween; with complete it jumps to the end and fires OnComplete first.</summary>
        public void Kill(bool complete = false)
        {
            if (dead) return;
            if (complete) { Start(); apply?.Invoke(1f); Finish(); }
            dead = true;
        }

        internal void Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) { dead = true; return; }
            if (!started)
            {
                waited += dt;
                if (waited < delay) return;
                dt = waited - delay;
                Start();
                if (dead) return;
            }
            elapsed += dt;
            float p = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            apply?.Invoke(DOTween.Evaluate(ease, p));
            if (p >= 1f) Finish();
        }

        void Start()
        {
            if (started) return;
            started = true;
            startup?.Invoke();
            DOTween.Call(onStart);
        }

        void Finish()
        {
            if (dead) return;
            dead = true;
            DOTween.Call(onComplete);
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> live = new List<Tween>();

        public static void Init() { }

        /// <summary>Kills the tweens of a target (a component, material...); returns how many.</summary>
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (var t in live.ToArray())
                if (!t.dead && ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        static void KillAll()
        {
            foreach (var t in live) t.dead = true;
            live.Clear();
        }

        static DOTween()
        {
            EngineLoop.OnUpdate += Tick;
            EngineLoop.OnReset += KillAll;   // tweens of the old world end with it
        }

        internal static T Add<T>(T t) where T : Tween { live.Add(t); return t; }

        static void Tick()
        {
            foreach (var t in live.ToArray())
                if (!t.dead)
                    try { t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
                    catch (Exception e) { t.dead = true; Debug.LogError("Tween failed: " + e); }
            live.RemoveAll(t => t.dead);
        }

        internal static void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogError("Tween callback failed: " + e); }
        }

        internal static Tween To<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            var t = new Tween { target = target, duration = duration };
            T start = default;
            t.startup = () => start = get();
            t.apply = p => set(lerp(start, end, p));
            return Add(t);
        }

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

        /// <summary>Easing curves on progress 0..1.</summary>
        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                default: return t * (2f - t);   // OutQuad, the default
            }
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after delay seconds in unscaled time (runs while the game is paused).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback)
            => DOTween.Add(new Tween { delay = delay, onComplete = callback, unscaled = true, ease = Ease.Linear });

        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var t = new Tween { duration = duration };
            t.apply = p => onVirtualUpdate(DOTween.Lerp(from, to, p));
            return DOTween.Add(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
