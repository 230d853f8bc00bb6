/*
 * Turns game actions into Firebase Analytics events with fixed names and small parameter lists.
 * Many event names are a fixed prefix plus a state string from the caller. Track-related events
 * read the track id through TrackId at the moment of the call, so they report whatever
 * GameUIManager.curTrack holds then. The dictionary overload of LogEvent turns untyped values into
 * typed Firebase parameters. ContentVersion sets a user property instead of logging an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;

/// <summary>
/// The game's analytics events, sent to Firebase Analytics. Events about a stage carry the
/// current track's id. The ad-offer events are instance methods, so they are sent only while a
/// helper is in the scene.
/// </summary>
public class AnalyticsHelper : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, so it stays null until a helper has awoken and holds the last one to wake if
    /// several exist; this class never clears it.
    /// </summary>
    public static AnalyticsHelper instance { get; set; }

    void Awake()
    {
        instance = this;
    }

    static string TrackId
    {
        // Falls back to "none" when there is no current track or its id is null or empty, so the
        // track parameter is never empty.
        get { return GameUIManager.curTrack != null && !string.IsNullOrEmpty(GameUIManager.curTrack.id) ? GameUIManager.curTrack.id : "none"; }
    }

    public static void LogEvent(string eventName)
    {
        FirebaseAnalytics.LogEvent(eventName);
    }

    /// <summary>
    /// Whole numbers go as long, other numbers as double, anything else as text.
    /// </summary>
    public static void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        // Only int and long take the whole-number branch and only float and double the other one,
        // so a short 3 is sent as the text "3". An int 3 goes as 3L, 1.5f as 1.5 and null as an
        // empty string. A null dictionary throws from Select.
        FirebaseAnalytics.LogEvent(eventName, parameters.Select(x =>
            x.Value is int || x.Value is long ? new Parameter(x.Key, Convert.ToInt64(x.Value)) :
            x.Value is float || x.Value is double ? new Parameter(x.Key, Convert.ToDouble(x.Value)) :
            new Parameter(x.Key, x.Value == null ? string.Empty : x.Value.ToString())).ToArray());
    }

    public static void LevelProcess(string state)
    {
        // The state is lowercased, so "Complete" and "complete" both give level_complete; a null
        // state throws.
        FirebaseAnalytics.LogEvent("level_" + state.ToLower(), new Parameter("track", TrackId));
    }

    public static void FirstUnlock(int star)
    {
        FirebaseAnalytics.LogEvent("first_unlock", new Parameter("track", TrackId), new Parameter("star", star));
    }

    public static void MostHardTrack(int totalPlay)
    {
        FirebaseAnalytics.LogEvent("most_hard_track", new Parameter("track", TrackId), new Parameter("total_play", totalPlay));
    }

    public static void MostPopulatedTrack(string state)
    {
        FirebaseAnalytics.LogEvent("most_populated_track", new Parameter("track", TrackId), new Parameter("state", state));
    }

    public static void ComeBack(string source)
    {
        FirebaseAnalytics.LogEvent("come_back", new Parameter("source", source));
    }

    public static void ContentVersion(string version)
    {
        // A user property rather than an event: Firebase attaches it to the user's later events
        // until it is set again.
        FirebaseAnalytics.SetUserProperty("content_version", version);
    }

    public static void LoadContentDone(string type)
    {
        FirebaseAnalytics.LogEvent("load_content_done", new Parameter("type", type), new Parameter("track", TrackId));
    }

    public static void LoadContentError(string error)
    {
        FirebaseAnalytics.LogEvent("load_content_error", new Parameter("error", error ?? string.Empty), new Parameter("track", TrackId));
    }

    public static void IAP(string productId, string state)
    {
        // Unlike LevelProcess, the state is not lowercased, so the caller's casing ends up in the
        // event name.
        FirebaseAnalytics.LogEvent("iap_" + state, new Parameter("product", productId));
    }

    public static void Rate(string choice)
    {
        FirebaseAnalytics.LogEvent("rate", new Parameter("choice", choice));
    }

    public static void LogUser(string action)
    {
        // Lowercased like LevelProcess, so "Login" gives user_login.
        FirebaseAnalytics.LogEvent("user_" + action.ToLower());
    }

    public static void CharacterSelect(string id, string unlockBy)
    {
        FirebaseAnalytics.LogEvent("character_select", new Parameter("id", id), new Parameter("unlock_by", unlockBy));
    }

    public static void MapClick(string id)
    {
        FirebaseAnalytics.LogEvent("map_click", new Parameter("id", id));
    }

    public static void Clamp(string title, int value, DateTime clampTime)
    {
        // The "s" format gives sortable yyyy-MM-ddTHH:mm:ss text with no time-zone part, taken
        // from clampTime as passed.
        FirebaseAnalytics.LogEvent("gift_clamp", new Parameter("title", title), new Parameter("value", value), new Parameter("clamp_time", clampTime.ToString("s")));
    }

    public static void ShowAdInterstitial_Success(string placement)
    {
        FirebaseAnalytics.LogEvent("ad_interstitial_success", new Parameter("placement", placement ?? string.Empty));
    }

    public static void ShowAdRewarded_Success(string placement)
    {
        FirebaseAnalytics.LogEvent("ad_rewarded_success", new Parameter("placement", placement ?? string.Empty));
    }

    public void ShowAd_ToReborn(string state)
    {
        FirebaseAnalytics.LogEvent("ad_to_reborn", new Parameter("state", state), new Parameter("track", TrackId));
    }

    public void ShowAd_ToUnlock(string state)
    {
        FirebaseAnalytics.LogEvent("ad_to_unlock", new Parameter("state", state), new Parameter("track", TrackId));
    }

    public void ShowAd_ToGetLifes(string state)
    {
        // Unlike the other two ad-offer events, this one carries no track.
        FirebaseAnalytics.LogEvent("ad_to_get_lifes", new Parameter("state", state));
    }
}
