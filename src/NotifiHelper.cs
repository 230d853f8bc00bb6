/*
 * Schedules and reads back local notifications through an Android Java class, each notification
 * carrying a NotiData record serialized to JSON. The convenience setters compute a target time and
 * a millisecond delay, then build NotiData with an id, a reward type and a value. They pass these
 * to the core SetNotification, which calls the plugin only on Android and only when the class is
 * available. CheckNotifiData later asks the plugin for the stored record of every NotifiId, sums
 * the values of one reward type, and can delete, clear and cancel them. FromString parses each
 * record and drops expired ones; OnReceive does the same for pushed data and raises
 * OnNotifiReceice.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class NotifiHelper : MonoBehaviour
{
    /// <summary>
    /// Name of the Java class that Ajc loads.
    /// </summary>
    public static string javaClass = "com.melderia.helper.Notifer";
    static AndroidJavaClass ajc;
    /// <summary>
    /// Created lazily and only after PluginHelper.Validate accepts the class name. It stays null
    /// otherwise, and every plugin call checks for that.
    /// </summary>
    public static AndroidJavaClass Ajc
    {
        get
        {
            if (ajc == null && PluginHelper.Validate(javaClass))
            {
                ajc = new AndroidJavaClass(javaClass);
            }
            return ajc;
        }
    }

    /// <summary>
    /// Numeric ids are sent to the plugin and used to cancel; their names are the keys for stored
    /// data.
    /// </summary>
    public enum NotifiId
    {
        DailyBonus = 0,
        RemiderOne = 1,
        RemiderTwo = 2,
        RemiderThree = 3,

        LiveIsFull = 20,
        LiveIsFullSecond = 21,

        LiveInfinity = 30,
    }

    /// <summary>
    /// Number stored in NotiData.type and matched by CheckNotifiData.
    /// </summary>
    public enum NotifiType
    {
        None = 0,
        Live = 1,
        LiveInfinity = 2,
        Coin = 4,
        Diamond = 3,
    }

    public static NotifiHelper instance;
    public delegate void OnNotifiDelegate(NotiData notiData);

    /// <summary>
    /// Raised by OnReceive with parsed, unexpired data only.
    /// </summary>
    public event OnNotifiDelegate OnNotifiReceice;
    void Awake()
    {
        instance = this;
        SetListener();
    }

    void SetListener()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null)
            {
                // Tells the plugin which object and method to call back; the method name matches
                // OnReceive.
                Ajc.CallStatic("SetCallbackObject", "NotifiHelper");
                Ajc.CallStatic("SetCallbackMethodSuccess", "OnReceive");
            }
        }
    }

    /// <summary>
    /// Example: days 0, hours 0, minutes 1 gives today 00:01. That time has almost always passed,
    /// so it moves to tomorrow 00:01.
    /// </summary>
    public void SetTest()
    {
        SetOneDayReminder(0, 0, 1);
        SetTwoDayReminder(0, 0, 2);
        SetThreeDayReminder(0, 0, 3);
    }

    /// <summary>
    /// Schedules all three reminders at their default offsets.
    /// </summary>
    public static void SetReminder()
    {
        SetOneDayReminder();
        SetTwoDayReminder();
        SetThreeDayReminder();
    }
    #region SetRemiders
    /// <summary>
    /// The defaults give tomorrow 19:30; a computed time at or before now moves one day ahead. The
    /// delay is held as int milliseconds, which covers up to about 24.8 days.
    /// </summary>
    public static void SetOneDayReminder(int days = 1, int hours = 19, int minutes = 30, int seconds = 0)
    {
        var time = DateTime.Today.AddDays(days).AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        if (time <= DateTime.Now)
        {
            time = time.AddDays(1);
        }

        var delayTime = (int)(time - DateTime.Now).TotalMilliseconds;

        // Carries a reward value of 15 with type LiveInfinity; the second and third reminders use
        // 30 and 45.
        var notiData = new NotifiHelper.NotiData(NotifiHelper.NotifiId.RemiderOne, time, NotifiHelper.NotifiType.LiveInfinity, 15);
        UILogView.Log("RemiderOne: " + time.ToString() + " delay: " + delayTime);

        SetNotification(notiData, delayTime,
            "🎁 Happy the infinity live time!",
            "Relax!, Relax., relax... and let's play!");
    }

    public static void SetTwoDayReminder(int days = 2, int hours = 19, int minutes = 30, int seconds = 0)
    {
        var time = DateTime.Today.AddDays(days).AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        if (time <= DateTime.Now)
        {
            time = time.AddDays(1);
        }

        var delayTime = (int)(time - DateTime.Now).TotalMilliseconds;

        var notiData = new NotifiHelper.NotiData(NotifiHelper.NotifiId.RemiderTwo, time, NotifiHelper.NotifiType.LiveInfinity, 30);
        UILogView.Log("RemiderTwo: " + time.ToString() + " delay: " + delayTime);

        SetNotification(notiData, delayTime,
            "🎁 You've got 30 minutes infinity live!",
            "Check it right now!");
    }

    public static void SetThreeDayReminder(int days = 3, int hours = 19, int minutes = 30, int seconds = 0)
    {
        var time = DateTime.Today.AddDays(days).AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
        if (time <= DateTime.Now)
        {
            time = time.AddDays(1);
        }
        var delayTime = (int)(time - DateTime.Now).TotalMilliseconds;

        var notiData = new NotifiHelper.NotiData(NotifiHelper.NotifiId.RemiderThree, time, NotifiHelper.NotifiType.LiveInfinity, 45);
        UILogView.Log("RemiderThree: " + time.ToString() + " delay: " + delayTime);

        SetNotification(notiData, delayTime,
            "🎁 You've got 45 minutes infinity live!",
            "Get it right now and let's play!");
    }
    #endregion

    /// <summary>
    /// Schedules only when at least 300 seconds remain: 299 schedules nothing, and 600 gives a
    /// 600000 ms delay. The record has type None and value 0, so it adds nothing to any total.
    /// </summary>
    public static void SetLivesIsFull(int secondsToMaxLife = 30)
    {
        var delayMs = 0;

        if (secondsToMaxLife >= TimeSpan.FromMinutes(5).TotalSeconds)
        {
            delayMs = (int)TimeSpan.FromSeconds(secondsToMaxLife).TotalMilliseconds;

            NotifiHelper.NotiData notiData = new NotifiHelper.NotiData(NotifiId.LiveIsFull, DateTime.Now.AddMilliseconds(delayMs));
            SetNotification(notiData, delayMs,
                        "Lives is full... let's play!",
                        "Have a good time...!");
        }
    }

    /// <summary>
    /// The record time is now plus delayTime, and infinityMinutes is stored as its value.
    /// </summary>
    public static void SetDailyBonus(int delayTime, string title, string message, int infinityMinutes)
    {
        NotifiHelper.NotiData liveNotiData = new NotifiHelper.NotiData(NotifiHelper.NotifiId.DailyBonus, DateTime.Now.AddMilliseconds(delayTime), NotifiHelper.NotifiType.LiveInfinity, infinityMinutes);
        SetNotification(liveNotiData, delayTime, title, message);
    }

    /// <summary>
    /// Adds three seconds, so the default delay is 24 h plus 3 s, which is 86403000 ms.
    /// </summary>
    public static void SetInfinityLives(int delayHours = 24, int inMinutes = 15)
    {
        var time = DateTime.Now.AddHours(delayHours).AddSeconds(3);
        var delayTime = (int)(time - DateTime.Now).TotalMilliseconds;

        NotifiHelper.NotiData liveNotiData = new NotifiHelper.NotiData(NotifiHelper.NotifiId.LiveInfinity, time, NotifiHelper.NotifiType.LiveInfinity, inMinutes);
        SetNotification(liveNotiData, delayTime,
            "You've got 🎁 !!!",
            "Infinity live in " + inMinutes + " minutes!");
    }

    #region Core
    /// <summary>
    /// Fills in the default icon, sound and channel names and sends the record as JSON together
    /// with its enum name.
    /// </summary>
    public static void SetNotification(NotiData notiData, int delayMs, string title, string message)
    {
        SetNotification(
            notiData.id,
            delayMs,
            title,
            message,
            "ic_stat_album",
            "app_icon",
            "default",
            "default",
            notiData.name,
            notiData: JsonUtility.ToJson(notiData));
    }

    public static void SetNotification(int id,
        int delayMs,
        string title,
        string message,
        string smallIconResource,
        string largeIconResource,
        string soundName,
        string channel,
        string notiName,
        string notiData = "{}")
    {
        // Off Android, or without the Java class, nothing is scheduled and no error is raised.
        if (Application.platform == RuntimePlatform.Android && Ajc != null)
        {
            Ajc.CallStatic("SetNotification", PluginHelper.Activity, id, delayMs, title, message,
                smallIconResource, // small icon resource
                largeIconResource, // large icon resource
                soundName, // default sound
                PluginHelper.bundle, // bundlename
                channel, // channel ID
                notiName,
                notiData);
        }
    }
    #endregion

    #region CheckNotifi
    /// <summary>
    /// Example: with RemiderOne (15) and RemiderTwo (30) stored, type LiveInfinity gives 45 and
    /// "RemiderOne_RemiderTwo_". Missing or expired records are skipped because GetNotifiData
    /// returns null for them. actionOnDone is called even when the total is 0, so it must not be
    /// null.
    /// </summary>
    public static void CheckNotifiData(Action<int, string> actionOnDone, NotifiType type,
        bool autoDel = true,
        bool autoClear = true,
        bool autoCancel = true)
    {
        int totalValue = 0;
        var names = string.Empty;

        foreach (NotifiId id in Enum.GetValues(typeof(NotifiId)))
        {
            var notiData = GetNotifiData(id, autoDel);

            if (notiData != null)
            {
                if (notiData.type == (int)type)
                {
                    totalValue += notiData.value;
                    names += notiData.name + "_";
                }
            }
        }

        // Clearing and cancelling come after the loop, so every stored record has been read first.
        if (autoClear)
        {
            Clear();
        }

        if (autoCancel)
        {
            CancelAll();
        }

        actionOnDone(totalValue, names);
    }

    /// <summary>
    /// Cancels a pending notification by its numeric id.
    /// </summary>
    public static void Cancel(NotifiId id)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null)
            {
                Ajc.CallStatic("CancelNotification", PluginHelper.Activity, (int)id);
            }
        }
    }

    public static void CancelAll()
    {
        // Covers every NotifiId value.
        foreach (NotifiId id in Enum.GetValues(typeof(NotifiId)))
        {
            Cancel(id);
        }
    }

    public static void Clear()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null)
            {
                Ajc.CallStatic("ClearNotifications", PluginHelper.Activity);
            }
        }
    }

    /// <summary>
    /// Reads the stored JSON by the id's name. With autoDel the record is deleted after the read,
    /// even when it has expired, so each reward is collected once. Any exception is logged and null
    /// is returned.
    /// </summary>
    public static NotiData GetNotifiData(NotifiId id, bool autoDel = true, bool autoClear = false)
    {
        NotiData notiData = null;

        try {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (Ajc != null)
                {
                    notiData = FromString(Ajc.CallStatic<string>("GetNotifiData", PluginHelper.Activity, id.ToString()));

                    if (autoDel)
                    {
                        DelNotifiData(id);
                    }

                    if (autoClear)
                    {
                        Clear();
                    }
                }
            }
        }
        catch (Exception e)
        {
            UILogView.LogError(TAG + "GetNotifiData: " + e.Message);
        }

        return notiData;
    }

    public static void DelNotifiData(NotifiId id)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Ajc != null)
            {
                Ajc.CallStatic("DelNotifiData", PluginHelper.Activity, id.ToString());
            }
        }
    }

    /// <summary>
    /// Called by name from the plugin. It raises the event only for valid, unexpired data and logs
    /// the raw string either way.
    /// </summary>
    void OnReceive(string stringData)
    {
        NotiData notiData = FromString(stringData);

        if (OnNotifiReceice != null && notiData != null)
        {
            OnNotifiReceice(notiData);
        }

        UILogView.Log(TAG + "OnReceive: " + stringData);
    }

    /// <summary>
    /// Null or empty input, JSON errors and records whose expires ticks are before now all give
    /// null.
    /// </summary>
    public static NotiData FromString(string stringData)
    {
        NotiData notiData = null;

        try
        {
            if (!string.IsNullOrEmpty(stringData))
            {
                UILogView.Log(stringData);
                notiData = JsonUtility.FromJson<NotiData>(stringData);
            }

            if (notiData != null)
            {
                if (notiData.expires < DateTime.Now.Ticks)
                {
                    UILogView.Log(TAG + notiData.name + " is expires");
                    notiData = null;
                }
            }
        }
        catch (Exception e)
        {
            UILogView.LogError(TAG + "FromString: " + e.Message);
        }

        return notiData;
    }
    #endregion

    /// <summary>
    /// Serialized to JSON. name is the enum name, time is the local time as a culture-formatted
    /// string, and expires is that time plus _expiresInHours, 24 by default.
    /// </summary>
    public class NotiData
    {
        public int id;
        public string name = string.Empty;
        public int type;
        public int value;
        /// <summary>
        /// Replaced by the constructor with the given time.
        /// </summary>
        public string time = DateTime.Now.ToString();
        public long expires;
        public NotiData(NotifiId _id, DateTime _time, NotifiType _type = NotifiType.None, int _value = 0, int _expiresInHours = 24)
        {
            id = (int)_id;
            name = _id.ToString();
            type = (int)_type;
            value = _value;
            time = _time.ToString();
            expires = _time.AddHours(_expiresInHours).Ticks;
        }
    }

    /// <summary>
    /// Prefix for this class's log lines.
    /// </summary>
    static string TAG = "[NotifiHelper] ";
}
