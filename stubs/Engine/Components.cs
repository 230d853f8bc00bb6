// Engine stand-in: rendering and effect components without a renderer (SpriteRenderer, TrailRenderer, TextMesh,
// Camera, Animator, ParticleSystem), their assets (Sprite, Material, Shader, AnimationClip), and 2D physics
// queries (Physics2D.Raycast against BoxCollider2D).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material(Shader shader) { name = shader?.name; }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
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

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public class TrailRenderer : Component
    {
        public float startWidth = 1f;
        public Gradient colorGradient = new Gradient();
        /// <summary>Removes the trail's points (none are kept: nothing is drawn).</summary>
        public void Clear() { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public TransparencySortMode transparencySortMode;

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
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>The last trigger set (states are named after their triggers here) and how many were set.</summary>
        public string lastTrigger = "";
        public int triggerCount;

        /// <summary>The controller's clips: entering a state plays the clip of its name, whose events reach the object's scripts.</summary>
        public AnimationClip[] clips = new AnimationClip[0];
        AnimationClip playing;
        float clipTime;

        public void SetTrigger(string name)
        {
            lastTrigger = name; triggerCount++;
            playing = Array.Find(clips, c => c != null && c.name == name); clipTime = 0;
        }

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
    }

    public class ParticleSystem : Component
    {
        /// <summary>Particles emitted by Emit(n) since creation (the stand-in's record; nothing is simulated).</summary>
        public int emitCount;

        // Module state (the modules are views onto these fields, as in the engine).
        internal MinMaxCurve startLifetime = 5f;
        internal MinMaxGradient startColor = Color.white;
        internal bool collisionEnabled;

        public MainModule main => new MainModule(this);
        public CollisionModule collision => new CollisionModule(this);

        public void Play() { }
        public void Stop() { }
        public void Emit(int count) { emitCount += count; }

        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve { constant = c };
        }

        public struct MinMaxGradient
        {
            public Color color;
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
        }

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem p) { this.p = p; }
            public MinMaxCurve startLifetime { get => p.startLifetime; set => p.startLifetime = value; }
            public MinMaxGradient startColor { get => p.startColor; set => p.startColor = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem p;
            internal CollisionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.collisionEnabled; set => p.collisionEnabled = value; }
        }
    }

    // ---- 2D physics: the point test the game casts (a ray with zero direction); no bodies are simulated ----

    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        /// <summary>The local axis-aligned box this collider covers (half extents, centred on offset).</summary>
        internal virtual bool LocalBox(out Vector2 half) { half = default; return false; }

        /// <summary>Whether the world point lies in the box, undoing each transform from the root down (exact for any nesting).</summary>
        internal bool Contains(Vector2 point)
        {
            if (!LocalBox(out var half)) return false;
            var chain = new List<Transform>();
            for (var t = transform; t != null; t = t.parent) chain.Add(t);
            Vector3 p = point;
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                var t = chain[i];
                p = Quaternion.Inverse(t.localRotation) * (p - t.localPosition);
                var s = t.localScale;
                p = new Vector3(s.x != 0 ? p.x / s.x : float.PositiveInfinity, s.y != 0 ? p.y / s.y : float.PositiveInfinity, p.z);
            }
            var l = new Vector2(p.x, p.y) - offset;
            return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool LocalBox(out Vector2 half) { half = size / 2f; return true; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics2D
    {
        /// <summary>
        /// The game casts with a zero direction only: a point test at origin against enabled colliders on active objects of
        /// the mask (the first containing it, in object order). Other directions are not cast.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            if (direction.sqrMagnitude >= 1e-12f) throw new NotSupportedException("Physics2D.Raycast: only a zero direction (point test) is supported.");
            foreach (var go in EngineLoop.AllGameObjects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider2D>())
                    if (c.enabled && c.Contains(origin)) return new RaycastHit2D { collider = c };
            }
            return new RaycastHit2D();
        }
    }
}
