// Engine stand-in: Debug (console log), Application, SystemInfo, their enums, and the engine's script attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(LogType type, string prefix, string msg)
        {
            lock (gate) Console.Out.WriteLine(prefix + msg);
            Application.RaiseLog(msg, type);
        }
        public static void Log(object message) => Write(LogType.Log, "[Log] ", message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, "[Warning] ", message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, "[Error] ", message?.ToString() ?? "Null");
        public static void LogException(Exception e) => Write(LogType.Exception, "[Exception] ", e.ToString());
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        // Raised by Quit(); the start program hooks it to end the run.
        public static event Action QuitRequested;
        /// <summary>
        /// Listeners always get an empty stack trace here, while Unity passes one where it was
        /// recorded.
        /// </summary>
        internal static void RaiseLog(string msg, LogType type) => logMessageReceived?.Invoke(msg, "", type);

        static string createdPath;
        public static string persistentDataPath
        {
            get
            {
                var p = StandInSettings.Get("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data");
                if (p != createdPath) { Directory.CreateDirectory(p); createdPath = p; }
                return p;
            }
        }
        public static string dataPath => System.IO.Path.GetDirectoryName(typeof(Application).Assembly.Location); // the program's folder
        /// <summary>
        /// This is always Android, whatever machine runs it, while Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        /// <summary>
        /// Reachability and language are fixed here, while Unity reads both from the device.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string version => "1.0";
        public static string identifier => "com.example.rhythmgame";
        public static string productName => "RhythmGame";
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Console.Out.WriteLine("[OpenURL] " + url);
        public static void Quit() { Console.Out.WriteLine("[Quit]"); QuitRequested?.Invoke(); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Every value here is fixed, while Unity reads them from the device in use.
        /// </summary>
        public static string deviceUniqueIdentifier => "0f1e2d3c4b5a69788796a5b4c3d2e1f0";
        public static string deviceModel => "StandIn Phone";
        public static int systemMemorySize => 4096;
        public static int graphicsMemorySize => 2048;
        public static string graphicsDeviceName => "Adreno (TM) 540";
        public static string graphicsDeviceVendor => "Qualcomm";
        public static string graphicsDeviceVersion => "OpenGL ES 3.2";
        public static bool graphicsMultiThreaded => true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Header, Space, Tooltip and Range throw their arguments away, while Unity's keep them in
    /// public fields such as header, tooltip, min and max.
    /// </summary>
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
    public sealed class DisallowMultipleComponent : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    // One scene, built by the start program; the game only imports this namespace.
    public static class SceneManager { }
}
