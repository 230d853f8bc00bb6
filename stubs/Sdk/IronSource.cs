// IronSource ads SDK stand-in: after init, ads are always available; a shown ad completes at once. Its events are
// raised on the next frame (through EngineLoop.OnUpdate), as the real SDK calls back after show returns:
// interstitial: show succeeded, then closed; rewarded video: rewarded, then closed. Every show is recorded.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
}

public sealed class IronSourceError
{
    readonly int code; readonly string description;
    public IronSourceError(int code, string description) { this.code = code; this.description = description; }
    public int getErrorCode() => code;
    public string getDescription() => description;
}

public sealed class IronSourcePlacement
{
    readonly string name;
    public IronSourcePlacement(string name) { this.name = name; }
    public string getPlacementName() => name;
}

public sealed class IronSourceConfig
{
    public static IronSourceConfig Instance { get; } = new IronSourceConfig();
    public void setClientSideCallbacks(bool status) { }
}

public static class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    /// <summary>
    /// This stub never raises it; a load made before init simply leaves no interstitial ready.
    /// </summary>
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdClosedEvent;
    /// <summary>
    /// This stub never raises it, while the SDK reports rewarded video availability through this
    /// event after init and as ads load.
    /// </summary>
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdClickedEvent;
    public static event Action onRewardedVideoAdClosedEvent;

    internal static void InterstitialReady() => onInterstitialAdReadyEvent?.Invoke();
    internal static void InterstitialShown() { onInterstitialAdShowSucceededEvent?.Invoke(); onInterstitialAdClosedEvent?.Invoke(); }
    internal static void InterstitialShowFailed(IronSourceError e) => onInterstitialAdShowFailedEvent?.Invoke(e);
    internal static void VideoShown(IronSourcePlacement p) { onRewardedVideoAdRewardedEvent?.Invoke(p); onRewardedVideoAdClosedEvent?.Invoke(); }
    internal static void VideoShowFailed(IronSourceError e) => onRewardedVideoAdShowFailedEvent?.Invoke(e);

    static IronSourceEvents() { EngineLoop.OnReset += Reset; }

    static void Reset()
    {
        onInterstitialAdReadyEvent = null; onInterstitialAdLoadFailedEvent = null; onInterstitialAdShowSucceededEvent = null;
        onInterstitialAdShowFailedEvent = null; onInterstitialAdClickedEvent = null; onInterstitialAdClosedEvent = null;
        onRewardedVideoAvailabilityChangedEvent = null; onRewardedVideoAdRewardedEvent = null; onRewardedVideoAdShowFailedEvent = null;
        onRewardedVideoAdClickedEvent = null; onRewardedVideoAdClosedEvent = null;
    }
}

public sealed class IronSource
{
    public static IronSource Agent { get; } = new IronSource();
    /// <summary>Every ad shown, as "interstitial PLACEMENT" or "rewardedvideo PLACEMENT" (test hook).</summary>
    public static readonly List<string> Shown = new List<string>();
    static readonly Queue<Action> callbacks = new Queue<Action>();
    static bool initialized, interstitialLoaded;
    static IronSource() { EngineLoop.OnReset += Reset; }

    public static string unityVersion() => "stand-in";
    public void reportAppStarted() { }
    /// <summary>
    /// Does nothing here; the SDK logs the result of its integration check.
    /// </summary>
    public void validateIntegration() { }
    /// <summary>
    /// The user id is ignored here, while the SDK sends it with its requests.
    /// </summary>
    public void setUserId(string userId) { }
    public string getAdvertiserId() => "00000000-0000-0000-0000-000000000000";
    /// <summary>
    /// Ignored here; the SDK needs this call to pause and resume its own work with the app.
    /// </summary>
    public void onApplicationPause(bool pause) { }

    public void init(string appKey, params string[] adUnits)
    {
        initialized = true;
        Console.WriteLine("[IronSource] init " + appKey + " " + string.Join(",", adUnits));
    }

    public void loadInterstitial() => Later(() =>
    {
        interstitialLoaded = initialized;
        if (initialized) IronSourceEvents.InterstitialReady();
    });

    public bool isInterstitialReady() => initialized && interstitialLoaded;
    public bool isRewardedVideoAvailable() => initialized;

    public void showInterstitial(string placementName)
    {
        bool ready = isInterstitialReady();
        interstitialLoaded = false;
        Show(IronSourceAdUnits.INTERSTITIAL, placementName, ready, IronSourceEvents.InterstitialShown, IronSourceEvents.InterstitialShowFailed);
    }

    public void showRewardedVideo(string placementName) => Show(IronSourceAdUnits.REWARDED_VIDEO, placementName, isRewardedVideoAvailable(),
        () => IronSourceEvents.VideoShown(new IronSourcePlacement(placementName)), IronSourceEvents.VideoShowFailed);

    // A ready ad is recorded now; its events (shown, or failed) come on the next frame.
    static void Show(string unit, string placement, bool ready, Action shown, Action<IronSourceError> failed)
    {
        if (ready)
        {
            Shown.Add(unit + " " + placement);
            Console.WriteLine("[IronSource] show " + unit + " " + placement);
        }
        Later(() => { if (ready) shown(); else failed(new IronSourceError(509, "No ads to show")); });
    }

    static void Later(Action callback)
    {
        callbacks.Enqueue(callback);
        EngineLoop.OnUpdate -= Flush;
        EngineLoop.OnUpdate += Flush;
    }

    static void Flush()
    {
        EngineLoop.OnUpdate -= Flush;
        for (int n = callbacks.Count; n > 0; n--) callbacks.Dequeue()();
    }

    static void Reset()
    {
        initialized = interstitialLoaded = false;
        Shown.Clear(); callbacks.Clear();
        EngineLoop.OnUpdate -= Flush;
    }
}
