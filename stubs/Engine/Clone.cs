// Engine stand-in: Object.Instantiate's cloning. Copies a whole hierarchy and the serialized state of its components
// (game types: public and [SerializeField] fields; stand-in types in this assembly: all instance fields but [NonSerialized]),
// pointing references inside the cloned hierarchy at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // A non-GameObject is copied memberwise, so lists and other reference fields stay
            // shared with the original. Unity instead copies serialized fields into new objects.
            if (go == null) { var copy = original.ShallowCopy(); copy.name = original.name + "(Clone)"; copy.destroyed = false; return copy; }

            var map = new Dictionary<object, object>(new RefEq());
            var pairs = new List<KeyValuePair<Component, Component>>();
            var rt = Tree(go.transform, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            rt.gameObject.name = go.name + "(Clone)";

            var src = go.transform;
            if (parent != null) { rt.parentT = parent; parent.children.Add(rt); }
            else { rt.position = src.position; rt.rotation = src.rotation; }
            if (rt.gameObject.activeInHierarchy) Lifecycle.Activation(rt.gameObject, true);
            return original is GameObject ? rt.gameObject : (Object)map[original];
        }

        static Transform Tree(Transform t, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var o = t.gameObject;
            var g = new GameObject(true) { name = o.name, tag = o.tag, layer = o.layer, selfActive = o.selfActive };
            map[o] = g;
            foreach (var c in o.components)
            {
                if (c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.AddRaw(n);
                map[c] = n;
                if (c is Behaviour b) ((Behaviour)n).isEnabled = b.isEnabled;
                if (c is Transform ot) ((Transform)n).CopyFrom(ot);
                else pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var ch in t.children)
            {
                var ct = Tree(ch, map, pairs);
                ct.parentT = g.transform;
                g.transform.children.Add(ct);
            }
            return g.transform;
        }

        static FieldInfo[] Fields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var fs)) return fs;
                bool stub = t.Assembly == stubs;
                fs = t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => !f.IsNotSerialized && (stub || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))).ToArray();
                return fieldCache[t] = fs;
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool stub = t.Assembly == stubs;
                foreach (var f in Fields(t))
                {
                    var v = Copy(f.GetValue(src), stub, map);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        static object Copy(object v, bool stub, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Delegate d) return stub ? Remap(d, map) : Skip;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(Elem(a.GetValue(i), stub, map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (var e in (IList)v) l.Add(Elem(e, stub, map));
                return l;
            }
            if (v is IDictionary dict)
            {
                if (!stub) return Skip;
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[Elem(e.Key, stub, map)] = Elem(e.Value, stub, map);
                return nd;
            }
            if (t.IsSerializable && !(v is IEnumerable))
            {
                var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return stub ? v : Skip;
        }

        static object Elem(object e, bool stub, Dictionary<object, object> map) { var x = Copy(e, stub, map); return x == Skip ? null : x; }

        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate r = null;
            foreach (var x in d.GetInvocationList())
                r = Delegate.Combine(r, x.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(x.GetType(), m, x.Method) : x);
            return r;
        }
    }
}
