// Firebase SDK stand-in (app, Realtime Database, Analytics, Messaging): the database serves the local JSON
// document named by the setting GAME_DATABASE (none or missing: an empty database); analytics records what it
// is told; messaging raises its events when a test or the console's `push` delivers a message. Tasks come back
// completed and their ContinueWith runs at once on the calling thread (the engine stand-in has one thread).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseException : Exception { }

    /// <summary>A task that is already done; ContinueWith runs the continuation at once, on the caller's thread.</summary>
    public sealed class CompletedTask<T> : Task<T>
    {
        public CompletedTask(T result) : base(() => result) { RunSynchronously(); }

        // As with a real task, an exception in the continuation faults the returned task instead of reaching the caller.
        public new Task ContinueWith(Action<Task<T>> continuation)
        {
            try { continuation(this); return Task.FromResult(true); }
            catch (Exception e) { Debug.LogError("[Firebase] task continuation: " + e); return Task.FromException(e); }
        }
    }

    public sealed class AppOptions { public string DatabaseUrl { get; internal set; } }

    public sealed class FirebaseApp
    {
        static FirebaseApp defaultInstance;
        static FirebaseApp() { EngineLoop.OnReset += () => defaultInstance = null; }
        public static FirebaseApp DefaultInstance => defaultInstance ?? (defaultInstance = new FirebaseApp());
        public AppOptions Options { get; } = new AppOptions();
        public static CompletedTask<DependencyStatus> CheckAndFixDependenciesAsync() => new CompletedTask<DependencyStatus>(DependencyStatus.Available);
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { app.Options.DatabaseUrl = url; }
    }
}

namespace Firebase.Database
{
    public sealed class DatabaseError { }

    /// <summary>The local document never fails to load: DatabaseError is always null.</summary>
    public sealed class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
        public DataSnapshot Snapshot { get; }
        public DatabaseError DatabaseError => null;
    }

    public sealed class FirebaseDatabase
    {
        static FirebaseDatabase defaultInstance;
        static FirebaseDatabase() { EngineLoop.OnReset += () => defaultInstance = null; }
        public static FirebaseDatabase DefaultInstance => defaultInstance ?? (defaultInstance = new FirebaseDatabase());
        public bool Online { get; private set; } = true;
        public DatabaseReference RootReference => new DatabaseReference(new string[0]);
        public DatabaseReference GetReference(string path) => RootReference.Child(path);
        public void GoOnline() { Online = true; }
        public void GoOffline() { Online = false; }
        // The document is read when a value is asked for, so a test may point GAME_DATABASE elsewhere at any time.
        internal static JToken Document()
        {
            string path = StandInSettings.Get("GAME_DATABASE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }
    }

    public sealed class DatabaseReference
    {
        readonly string[] path;
        internal DatabaseReference(string[] path) { this.path = path; }
        public string Key => path.Length == 0 ? null : path[path.Length - 1];
        public DatabaseReference Child(string pathString) =>
            new DatabaseReference(path.Concat((pathString ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());

        DataSnapshot Snapshot()
        {
            JToken node = FirebaseDatabase.Document();
            foreach (string key in path) node = DataSnapshot.ChildOf(node, key);
            return new DataSnapshot(Key, node);
        }

        // As with the real database, a new listener is told the current value straight away.
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { value?.Invoke(this, new ValueChangedEventArgs(Snapshot())); }
            remove { }
        }
    }

    public sealed class DataSnapshot
    {
        readonly JToken node;
        internal DataSnapshot(string key, JToken node) { Key = key; this.node = node?.Type == JTokenType.Null ? null : node; }
        public string Key { get; }
        public bool Exists => node != null;
        public long ChildrenCount => Children.Count();
        public string GetRawJsonValue() => node?.ToString(Formatting.None);

        // Children in the database's key order: integer keys first by value, then the others by ordinal string order.
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (node is JArray array) return array.Select((n, i) => new DataSnapshot(i.ToString(), n)).Where(s => s.Exists).ToList();
                if (!(node is JObject obj)) return new DataSnapshot[0];
                return obj.Properties().OrderBy(p => int.TryParse(p.Name, out _) ? 0 : 1)
                    .ThenBy(p => int.TryParse(p.Name, out int i) ? i : 0).ThenBy(p => p.Name, StringComparer.Ordinal)
                    .Select(p => new DataSnapshot(p.Name, p.Value)).Where(s => s.Exists).ToList();
            }
        }

        internal static JToken ChildOf(JToken node, string key)
        {
            if (node is JObject obj) return obj[key];
            if (node is JArray array && int.TryParse(key, out int i) && i >= 0 && i < array.Count) return array[i];
            return null;
        }
    }
}

namespace Firebase.Analytics
{
    public sealed class Parameter
    {
        public Parameter(string name, string value) { Name = name; Value = value; }
        public Parameter(string name, long value) { Name = name; Value = value; }
        public Parameter(string name, double value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public sealed class LoggedEvent
    {
        public string Name;
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();
        public override string ToString() => Name + string.Concat(Parameters.Select(p => " " + p.Key + "=" + p.Value));
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Every event logged, in order (test hook).</summary>
        public static readonly List<LoggedEvent> Logged = new List<LoggedEvent>();
        /// <summary>The user properties last set (test hook).</summary>
        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();
        public static bool CollectionEnabled { get; private set; } = true;
        // State lasts until EngineLoop.Reset(), as until the app's next start.
        static FirebaseAnalytics() { EngineLoop.OnReset += () => { Logged.Clear(); UserProperties.Clear(); CollectionEnabled = true; }; }

        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var e = new LoggedEvent { Name = name };
            foreach (Parameter p in parameters) e.Parameters[p.Name] = p.Value;
            Logged.Add(e);
            Console.WriteLine("[Analytics] " + e);
        }

        public static void SetUserProperty(string name, string property)
        {
            UserProperties[name] = property;
            Console.WriteLine("[Analytics] user " + name + "=" + property);
        }

        public static void SetAnalyticsCollectionEnabled(bool enabled) { CollectionEnabled = enabled; }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; internal set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public static class FirebaseMessaging
    {
        public const string Token = "stand-in-registration-token";
        static EventHandler<MessageReceivedEventArgs> messageReceived;
        // Messages that arrive while nobody listens wait for the first listener, as with the real service.
        static readonly List<FirebaseMessage> pending = new List<FirebaseMessage>();
        static FirebaseMessaging() { EngineLoop.OnReset += () => { messageReceived = null; pending.Clear(); }; }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { value?.Invoke(null, new TokenReceivedEventArgs(Token)); }
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add
            {
                messageReceived += value;
                var waiting = pending.ToList();
                pending.Clear();
                foreach (FirebaseMessage m in waiting) value?.Invoke(null, new MessageReceivedEventArgs(m));
            }
            remove { messageReceived -= value; }
        }

        /// <summary>Delivers a data message (console `push KEY VALUE`, tests).</summary>
        public static void Deliver(IDictionary<string, string> data)
        {
            var message = new FirebaseMessage { Data = new Dictionary<string, string>(data) };
            Console.WriteLine("[Messaging] message " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
            if (messageReceived == null) pending.Add(message);
            else messageReceived(null, new MessageReceivedEventArgs(message));
        }
    }
}
