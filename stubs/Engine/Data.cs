// Engine stand-in: PlayerPrefs (a JSON file under persistentDataPath), JsonUtility (Newtonsoft.Json with the engine's
// field rules), Resources (files in the Resources folder beside the program), TextAsset, ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static readonly object gate = new object();
        static Store store;
        static string file;
        static string CurrentFile => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Store Data
        {
            get
            {
                var f = CurrentFile;
                if (store == null || f != file)
                {
                    file = f;
                    try { store = File.Exists(f) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(f)) ?? new Store() : new Store(); }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + f + ": " + e.Message); store = new Store(); }
                }
                return store;
            }
        }

        static void Set<T>(Func<Store, Dictionary<string, T>> pick, string key, T value)
        {
            lock (gate)
            {
                var s = Data;
                s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
                pick(s)[key] = value;
                // Every set writes the whole file at once, unlike Unity, which keeps changes in
                // memory and writes them to disk on Save or when the application quits.
                Write();
            }
        }
        static T Get<T>(Func<Store, Dictionary<string, T>> pick, string key, T def) { lock (gate) return pick(Data).TryGetValue(key, out var v) ? v : def; }

        public static void SetInt(string key, int value) => Set(s => s.ints, key, value);
        public static void SetFloat(string key, float value) => Set(s => s.floats, key, value);
        public static void SetString(string key, string value) => Set(s => s.strings, key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(s => s.ints, key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(s => s.floats, key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(s => s.strings, key, defaultValue);
        public static void DeleteAll() { lock (gate) { store = new Store(); file = CurrentFile; Write(); } }
        public static void Save() { lock (gate) if (store != null) Write(); }

        static void Write()
        {
            try { File.WriteAllText(file, JsonConvert.SerializeObject(store, Formatting.Indented)); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + file + ": " + e.Message); }
        }

        // Forgets the cached values; the next access reads the file again (at the data path of that moment).
        internal static void Reload() { lock (gate) store = null; }
    }

    public static class JsonUtility
    {
        // The engine's serializer: fields only (public, or private with [SerializeField]), no properties, no dictionaries,
        // nested custom types only when [Serializable].
        sealed class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType)));
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                var t = p.PropertyType;
                if (t == typeof(string) || t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    p.ValueProvider = new EmptyForNull(p.ValueProvider, t);
                return p;
            }

            // The engine writes a null string, array or list as empty.
            sealed class EmptyForNull : IValueProvider
            {
                readonly IValueProvider inner; readonly Type type;
                public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
                public void SetValue(object target, object value) => inner.SetValue(target, value);
                public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? ""
                    : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
            }

            static bool Supported(Type t, bool inList = false)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (t.IsArray) return !inList && t.GetArrayRank() == 1 && Supported(t.GetElementType(), true);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inList && Supported(t.GetGenericArguments()[0], true);
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t)) return false;
                if (t.IsValueType && t.Namespace == "UnityEngine") return true;
                return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericTypeDefinition;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, settings);
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T))) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }

    public class TextAsset : Object
    {
        byte[] data;
        string str;
        internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
        public byte[] bytes => data;
        public string text
        {
            get
            {
                if (str == null)
                {
                    str = Encoding.UTF8.GetString(data);
                    if (str.Length > 0 && str[0] == '\uFEFF') str = str.Substring(1);
                }
                return str;
            }
        }
        public override string ToString() => text;
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
    }

    public static class Resources
    {
        static readonly string[] textExt = { ".bytes", ".txt", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".yml", ".fnt" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        /// <summary>
        /// Only the one Resources folder beside the program is searched, unlike Unity, which loads
        /// from every Resources folder in the project.
        /// </summary>
        static string Root => Path.Combine(Application.dataPath, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            try { return Find(path, type); } catch (Exception e) when (e is ArgumentException || e is IOException || e is NotSupportedException) { return null; }
        }
        static Object Find(string path, Type type)
        {
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var stem = Path.GetFileName(path);
            foreach (var f in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")).OrderBy(f => f))
                if (FromFile(f, type) is Object o) return o;
            return null;
        }

        /// <summary>
        /// The asset is loaded synchronously during this call, and the request only reports done
        /// from the next frame, unlike Unity, which loads in the background.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { loaded = Load(path, typeof(T)) };

        public static Object[] LoadAll(string path)
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f)
                .Select(f => FromFile(f, typeof(Object))).Where(o => o != null).ToArray();
        }

        internal static void Reset() { lock (cache) cache.Clear(); }

        // Same file and type give the same object until Reset.
        static Object FromFile(string file, Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(file, out var hit) && type.IsInstanceOfType(hit)) return hit;
                var ext = Path.GetExtension(file).ToLowerInvariant();
                var name = Path.GetFileNameWithoutExtension(file);
                Object o = null;
                // Only .wav files and the listed text extensions yield real contents. For any
                // other file, a concrete type with a parameterless constructor gets a fresh blank
                // instance named after the file, and the file's bytes are ignored. A plain Object
                // request for such a file returns null. Unity differs: it deserializes the stored
                // asset, such as a texture or ScriptableObject.
                if (ext == ".wav" && type.IsAssignableFrom(typeof(AudioClip))) o = AudioClip.FromWavFile(file);
                else if (textExt.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file), name);
                else if (type != typeof(Object) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract
                         && !textExt.Contains(ext) && ext != ".wav" && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    o = (Object)Activator.CreateInstance(type, true);
                    o.name = name;
                }
                if (o != null) cache[file] = o;
                return o;
            }
        }
    }
}
