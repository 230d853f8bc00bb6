// Engine stand-in: AndroidJavaClass/AndroidJavaObject, a plain stand-in of the device's Java side. It dispatches the classes
// the game uses: com.unity3d.player.UnityPlayer (currentActivity), android.content.Intent, android.net.Uri, and the native
// helpers com.melderia.helper.Notifer (scheduled notifications kept in a JSON file under persistentDataPath), Picker (answers
// with the file named by setting GAME_PICKER_FILE, or fails) and Utils (share). Callbacks reach GameObject.Find(name) via
// SendMessage on the next frame. Every open/share/schedule is printed and recorded in AndroidJavaObject.Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class AndroidJavaException : Exception { public AndroidJavaException(string m) : base(m) { } }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>What the Java side was asked to show, share, schedule or open, one line each (tests read and clear it).</summary>
        public static readonly List<string> Log = new List<string>();

        const string Player = "com.unity3d.player.UnityPlayer", Activity = "com.unity3d.player.UnityPlayerActivity",
            Intent = "android.content.Intent", Uri = "android.net.Uri",
            Notifer = "com.melderia.helper.Notifer", Picker = "com.melderia.helper.Picker", Utils = "com.melderia.helper.Utils";
        static readonly string[] Known = { Player, Activity, Intent, Uri, Notifer, Picker, Utils };

        static AndroidJavaObject activity;
        // Callback targets the native helpers were given (Java statics: they live as long as the process).
        static readonly Dictionary<string, string> callbacks = new Dictionary<string, string>();

        internal readonly string className;
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();   // intent action/type/extras, uri string

        /// <summary>
        /// The args are ignored, unlike Unity, which passes them to the Java constructor. Only the
        /// class names in Known can be created.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (!Known.Contains(className)) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            this.className = className;
        }

        public void Call(string method, params object[] args) => Invoke(method, args);
        public T Call<T>(string method, params object[] args) => Cast<T>(Invoke(method, args));
        /// <summary>
        /// Shares Invoke with Call, so static and instance methods are not told apart, unlike
        /// Unity, where CallStatic invokes a static method of the Java class.
        /// </summary>
        public void CallStatic(string method, params object[] args) => Invoke(method, args);
        public T CallStatic<T>(string method, params object[] args) => Cast<T>(Invoke(method, args));
        public T Get<T>(string field) => Cast<T>(fields.TryGetValue(field, out var v) ? v : null);
        public T GetStatic<T>(string field) => Cast<T>(Static(field));
        /// <summary>
        /// Does nothing, unlike Unity, where Dispose releases the object's Java reference.
        /// </summary>
        public void Dispose() { }

        static T Cast<T>(object v) => v == null ? default : (T)v;

        object Static(string field)
        {
            if (className == Player && field == "currentActivity") return activity ?? (activity = new AndroidJavaObject(Activity));
            if (className == Intent && field.StartsWith("ACTION_")) return "android.intent.action." + field.Substring(7);
            if (className == Intent && field.StartsWith("EXTRA_")) return "android.intent.extra." + field.Substring(6);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + className + "." + field);
        }

        object Invoke(string method, object[] args)
        {
            string Arg(int i) => args.Length > i ? args[i]?.ToString() : null;
            switch (className + "." + method)
            {
                case Notifer + ".Validate": case Picker + ".Validate": case Utils + ".Validate":
                    return className.Substring(className.LastIndexOf('.') + 1);
                case Notifer + ".SetCallbackObject": case Picker + ".SetCallbackObject":
                case Notifer + ".SetCallbackMethodSuccess": case Picker + ".SetCallbackMethodSuccess": case Picker + ".SetCallbackMethodFailure":
                    callbacks[className + "." + method.Replace("SetCallback", "")] = Arg(0); return null;

                case Notifer + ".SetNotification":   // (activity, id, delayMs, title, message, smallIcon, largeIcon, sound, bundle, channel, name, data)
                {
                    var list = Notifications.Load();
                    int id = Convert.ToInt32(args[1]);
                    list.RemoveAll(n => n.id == id && !n.delivered);
                    var rec = new Notifications.Record { id = id, fireAt = DateTime.Now.AddMilliseconds(Convert.ToInt64(args[2])), title = Arg(3), message = Arg(4), name = Arg(10), data = Arg(11) };
                    list.Add(rec);
                    Notifications.Save(list);
                    Record($"[Notify] scheduled #{id} {rec.name} at {rec.fireAt:yyyy-MM-dd HH:mm:ss}: {rec.title} / {rec.message}");
                    return null;
                }
                case Notifer + ".CancelNotification":
                {
                    int id = Convert.ToInt32(args[1]);
                    var list = Notifications.Load();
                    if (list.RemoveAll(n => n.id == id && !n.IsDelivered) > 0) { Notifications.Save(list); Record($"[Notify] cancelled #{id}"); }
                    return null;
                }
                case Notifer + ".ClearNotifications":   // removes shown notifications from the tray; their data stays readable
                {
                    var list = Notifications.Load();
                    foreach (var n in list.Where(n => n.IsDelivered)) { n.delivered = true; n.cleared = true; }
                    Notifications.Save(list);
                    return null;
                }
                case Notifer + ".GetNotifiData":   // data of a delivered notification with that name, else ""
                    return Notifications.Load().LastOrDefault(n => n.name == Arg(1) && n.IsDelivered)?.data ?? "";
                case Notifer + ".DelNotifiData":
                {
                    var list = Notifications.Load();
                    if (list.RemoveAll(n => n.name == Arg(1) && n.IsDelivered) > 0) Notifications.Save(list);
                    return null;
                }

                case Picker + ".Show":   // (activity, title, fileType, copyToLocal, fileNameCopyToLocal)
                {
                    var file = StandInSettings.Get("GAME_PICKER_FILE");
                    Record($"[Picker] {Arg(1)} ({Arg(2)}): {(string.IsNullOrEmpty(file) ? "nothing picked" : file)}");
                    if (string.IsNullOrEmpty(file) || !File.Exists(file)) { Callback(Picker, "MethodFailure", string.IsNullOrEmpty(file) ? "Cancelled" : "File not found: " + file); return null; }
                    var result = file;
                    if (args.Length > 3 && Convert.ToBoolean(args[3]))
                    {
                        result = Path.Combine(Application.persistentDataPath, string.IsNullOrEmpty(Arg(4)) ? Path.GetFileName(file) : Arg(4));
                        Directory.CreateDirectory(Path.GetDirectoryName(result));
                        File.Copy(file, result, true);
                    }
                    Callback(Picker, "MethodSuccess", result);
                    return null;
                }

                case Utils + ".ShareText":   // (activity, name, title, message)
                    Record($"[Share] {Arg(1)} | {Arg(2)} | {Arg(3)}"); return null;

                case Intent + ".setAction": fields["action"] = Arg(0); return this;
                case Intent + ".setType": fields["type"] = Arg(0); return this;
                case Intent + ".putExtra": fields[Arg(0)] = args[1]; return this;
                case Intent + ".createChooser":
                {
                    var chooser = new AndroidJavaObject(Intent);
                    chooser.fields["action"] = "android.intent.action.CHOOSER";
                    chooser.fields["android.intent.extra.INTENT"] = args[0];
                    chooser.fields["android.intent.extra.TITLE"] = Arg(1);
                    return chooser;
                }
                case Uri + ".parse": { var u = new AndroidJavaObject(Uri); u.fields["uri"] = Arg(0); return u; }

                case Activity + ".startActivity":
                {
                    var intent = args[0] as AndroidJavaObject;
                    var title = intent?.Get<string>("android.intent.extra.TITLE");
                    var inner = intent?.Get<AndroidJavaObject>("android.intent.extra.INTENT") ?? intent;
                    Record("[Share] " + (title != null ? "chooser \"" + title + "\" " : "") + inner?.Describe());
                    return null;
                }
                case Activity + ".exitGame":
                    Record("[Activity] exitGame");
                    Application.Quit();
                    return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + method);
        }

        string Describe() => string.Join(" ", fields.Select(kv => kv.Key.Replace("android.intent.extra.", "") + "=" +
            (kv.Value is AndroidJavaObject o ? o.Get<string>("uri") ?? o.className : "\"" + kv.Value + "\"")));

        static void Record(string line) { Console.WriteLine(line); lock (Log) Log.Add(line); }

        // UnitySendMessage from the Java side: delivered on the main loop's next frame.
        static void Callback(string cls, string kind, string arg)
        {
            callbacks.TryGetValue(cls + ".Object", out var target);
            callbacks.TryGetValue(cls + "." + kind, out var method);
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(method)) return;
            Action send = null;
            send = () => { EngineLoop.OnUpdate -= send; GameObject.Find(target)?.SendMessage(method, arg); };
            EngineLoop.OnUpdate += send;
        }

        /// <summary>
        /// The device showing due notifications: marks those due at `now` (default: the present) as delivered and sends their data to
        /// the notifier's success callback, if one was set. Returns how many were delivered.
        /// </summary>
        public static int DeliverNotifications(DateTime? now = null)
        {
            var list = Notifications.Load();
            var due = list.Where(n => !n.delivered && n.fireAt <= (now ?? DateTime.Now)).ToList();
            foreach (var n in due) { n.delivered = true; Record($"[Notify] shown #{n.id} {n.name}: {n.title} / {n.message}"); Callback(Notifer, "MethodSuccess", n.data); }
            if (due.Count > 0) Notifications.Save(list);
            return due.Count;
        }

        /// <summary>Notifications the notifier keeps (pending and delivered), read from its file.</summary>
        public static List<Notifications.Record> ScheduledNotifications => Notifications.Load();

        public static class Notifications
        {
            public class Record
            {
                public int id;
                public string name, title, message, data;
                public DateTime fireAt;
                public bool delivered, cleared;
                [JsonIgnore] public bool IsDelivered => delivered || fireAt <= DateTime.Now;
            }

            static string FilePath => Path.Combine(Application.persistentDataPath, "android-notifications.json");

            internal static List<Record> Load()
            {
                try { return File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Record>>(File.ReadAllText(FilePath)) ?? new List<Record>() : new List<Record>(); }
                catch (Exception) { return new List<Record>(); }
            }

            internal static void Save(List<Record> list)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(list, Formatting.Indented));
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
