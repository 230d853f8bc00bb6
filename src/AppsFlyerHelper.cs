/*
 * Counts analytics events per type, keeps the counts in PlayerPrefs and forwards some of them to
 * the AppsFlyer tracker. Start initialises the tracker from the inspector fields and then loads
 * one counter per eventId. Log increments a counter, saves it at once and sends an event named
 * after the id and the new count, while frequent ad events are thinned out. The counters sit in a
 * static dictionary shared by all calls, so Log does anything only after an instance has run
 * Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerHelper : MonoBehaviour
{
    public static AppsFlyerHelper instance;
    /// <summary>
    /// One counter per eventId, filled from PlayerPrefs by LoadEvent; null until then.
    /// </summary>
    private static Dictionary<eventId, int> eventDic;

    public string devKey = string.Empty;
    public string androidAppId = string.Empty;
    public string iOSAppId = string.Empty;

    private void Awake()
    {
        instance = this;
        // Keeps this object alive across scene loads, so the static instance set just above stays
        // valid after a scene change.
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        try
        {
            AppsFlyer.init(instance.devKey);
            AppsFlyer.setAppID(instance.androidAppId);
            AppsFlyer.loadConversionData("StartUp");
            AppsFlyer.getConversionData();
            UILogView.Log("[AppsFlyer] Initialize: " + instance.devKey + " " + instance.androidAppId);

            // Counters load only after init succeeds; if init throws, eventDic stays null and
            // Log sends nothing.
            LoadEvent();
        }
        catch (Exception e)
        {
            UILogView.LogError("[AppsFlyer] Exception: " + e.Message + "\n" + e.StackTrace);
        }
    }

    #region Event name

    public enum eventId
    {
        lvup,

        video_ads,
        interstitial_ads,
        banner_ad,

        fullads_click,
        video_ads_click,
        banner_ad_click,

        iap_vip,
        iap_vip_discount_75,
        iap_removead,
        iap_50_lives,
        iap_24_hours,
    }
    #endregion

    public static void Log(eventId id)
    {
        // Nothing is sent until Start has initialised the tracker and loaded the counters.
        if (instance == null || eventDic == null) return;

        try
        {
            // The counter is incremented and saved before the throttling checks below, so events
            // that are skipped still count.
            int count = SetEvent(id);
            string eventName = id + "_" + count;

            // Interstitial and video events and their clicks send counts 1 to 4, then only every
            // fifth; e.g. count 7 returns here, while count 10 is sent as interstitial_ads_10.
            if (id == eventId.interstitial_ads || id == eventId.fullads_click)
            {
                if (count >= 5 && count % 5 != 0)
                {
                    UILogView.Log("[AppsFlyerHelper] Log " + eventName + " RETURN " + count);
                    return;
                }
            }
            if (id == eventId.video_ads || id == eventId.video_ads_click)
            {
                if (count >= 5 && count % 5 != 0)
                {
                    UILogView.Log("[AppsFlyerHelper] Log " + eventName + " RETURN " + count);
                    return;
                }
            }
            // Banner events use a step of ten: counts 1 to 9 are sent, then only 10, 20, 30 and so
            // on.
            if (id == eventId.banner_ad || id == eventId.banner_ad_click)
            {
                if (count >= 10 && count % 10 != 0)
                {
                    UILogView.Log("[AppsFlyerHelper] Log " + eventName + " RETURN " + count);
                    return;
                }
            }

            // The payload carries a single entry, the id name mapped to the count as text.
            Dictionary<string, string> eventValue = new Dictionary<string, string> { { id.ToString(), count.ToString() } };
            AppsFlyer.trackRichEvent(eventName, eventValue);
            UILogView.Log("[AppsFlyerHelper] Log " + eventName + " " + count);
        }
        catch(Exception e)
        {
            UILogView.LogError("[AppsFlyerHelper] Log " + e.Message);
        }
    }

    static void LoadEvent()
    {
        eventDic = new Dictionary<eventId, int>();
        // PlayerPrefs keys are the enum member names, so renaming a member starts its counter
        // again from 0.
        foreach (eventId id in Enum.GetValues(typeof(eventId)))
        {
            int value = PlayerPrefs.GetInt(id.ToString(), 0);
            eventDic.Add(id, value);
        }
    }

    /// <summary>
    /// Writes every counter back and flushes; does nothing before LoadEvent has run.
    /// </summary>
    public static void SaveEvent()
    {
        if (eventDic != null)
        {
            foreach (KeyValuePair<eventId, int> item in eventDic)
            {
                PlayerPrefs.SetInt(item.Key.ToString(), item.Value);
            }
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Returns the new count, or 0 when the counters are not loaded; with autoSave the single key
    /// is written and flushed on every call.
    /// </summary>
    static int SetEvent(eventId id, bool autoSave = true)
    {
        if (eventDic != null && eventDic.ContainsKey(id))
        {
            eventDic[id]++;
            int value = eventDic[id];
            if (autoSave)
            {
                PlayerPrefs.SetInt(id.ToString(), value);
                PlayerPrefs.Save();
            }
            return value;
        }
        else
        {
            return 0;
        }
    }

}
