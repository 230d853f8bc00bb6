// AppsFlyer attribution SDK stand-in: records the events the game reports and prints them.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AppsFlyer
{
    /// <summary>Every event tracked, as "NAME key=value ..." (test hook).</summary>
    public static readonly List<string> Events = new List<string>();
    public static string DevKey { get; private set; }
    public static string AppId { get; private set; }
    static AppsFlyer() { UnityEngine.EngineLoop.OnReset += () => { Events.Clear(); DevKey = AppId = null; }; }

    public static void init(string devKey) { DevKey = devKey; }
    public static void setAppID(string appID) { AppId = appID; }
    public static void loadConversionData(string callbackObject) { }
    public static void getConversionData() { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string entry = eventName + string.Concat((eventValues ?? new Dictionary<string, string>()).Select(p => " " + p.Key + "=" + p.Value));
        Events.Add(entry);
        Console.WriteLine("[AppsFlyer] " + entry);
    }
}
