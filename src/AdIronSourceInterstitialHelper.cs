/*
 * Manages the IronSource interstitial ad for one component: it loads an ad, tracks whether one is
 * loading or ready, shows it on request and reacts to the SDK's callbacks. Start calls Init, which
 * subscribes to the ready and load-failed events and starts the first load. OnEnable and OnDisable
 * add and remove the close, click and show callbacks. The inherited available flag and the private
 * isLoading flag are shared state: Load sets isLoading, the ready and failure callbacks clear it,
 * and a successful show clears available and loads the next ad. Init, Load and Show each check
 * connectivity and the global SDK init flag first.
 */
using System;


public class AdIronSourceInterstitialHelper : AdsHelper
{

    /// <summary>
    /// True between a loadInterstitial request and the ready or load-failed callback; Load checks
    /// it so that it does not issue a second request while one is pending.
    /// </summary>
    private bool isLoading = false;

    /// <summary>
    /// Per-call success callback from Show, held until ShowSucceededEvent runs it once and clears
    /// it; a later Show call overwrites it.
    /// </summary>
    private Action actionOnShowSuccess;

    #region Mono Behaviour

    private void Start()
    {
        Init();
    }

    private void OnEnable()
    {
        try
        {
            // Only the display callbacks follow the enabled state; ready and load-failed are
            // subscribed once in Init and stay subscribed while disabled, so available keeps
            // tracking the SDK.
            IronSourceEvents.onInterstitialAdClosedEvent += ClosedEvent;
            IronSourceEvents.onInterstitialAdClickedEvent += ClickedEvent;
            IronSourceEvents.onInterstitialAdShowFailedEvent += ShowFailedEvent;
            IronSourceEvents.onInterstitialAdShowSucceededEvent += ShowSucceededEvent;
        }
        catch (Exception ex)
        {
            UILogView.LogError("[IronSource] Interstitial: Loading: " + ex.Message);
        }
    }

    private void OnDisable()
    {
        IronSourceEvents.onInterstitialAdClosedEvent -= ClosedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent -= ClickedEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent -= ShowFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent -= ShowSucceededEvent;
    }

    #endregion

    #region INIT

    /// <summary>
    /// Runs its body only once: isInit keeps the ready and load-failed handlers from being
    /// subscribed twice. When offline or before the SDK is initialized it does nothing, and Load
    /// calls it again later.
    /// </summary>
    private void Init()
    {
        if (ConnectionHelper.IsConnected && GameHelper.ironSourceInit && !isInit)
        {
            UILogView.Log("[IronSource] Interstitial: Init: Start", false);
            try
            {
                IronSourceEvents.onInterstitialAdReadyEvent += ReadyEvent;
                IronSourceEvents.onInterstitialAdLoadFailedEvent += LoadFailedEvent;

                // Set before Load so that Load's isInit check passes and does not lead back into
                // Init.
                isInit = true;

                // false: the first load only prepares an ad and does not show it.
                Load(false);
            }
            catch (Exception ex)
            {
                UILogView.LogError("[IronSource] Interstitial: Init: " + ex.Message);
            }
        }
    }

    #endregion

    #region Load And Show

    /// <summary>
    /// Load And Show When Available
    /// </summary>
    public void LoadAndShow()
    {
        // Shows right away only when an ad is ready or a load is already in flight; when neither
        // holds, it just requests a load, and the ready callback does not show anything.
        Load(true);
    }

    /// <summary>
    /// Load, and Show if already available
    /// </summary>
    public void Load(bool showIfAvailable, Action onNotAvailability = null)
    {
        // Offline calls do nothing at all, and onNotAvailability is not called either.
        if (ConnectionHelper.IsConnected)
        {
            /// Retry Init IronSource
            if (!GameHelper.ironSourceInit)
            {
                // Starts global SDK initialization and returns; this call loads nothing, so Load
                // has to be called again once initialization has finished.
                GameHelper.InitIronSoure();
                UILogView.Log("[IronSource] Interstitial: Load But NOT InitIronSoure --> InitIronSoure", false);
                return;
            }

            /// Load Ads
            if (GameHelper.ironSourceInit)
            {
                if (!isInit)
                {
                    UILogView.Log("[IronSource] Interstitial: Load But NOT Init --> Init", false);
                    Init();
                }
                                 
                if (isInit)
                {
                    // Example: isLoading false and available false start a new request; if either
                    // is true the request is skipped and, with showIfAvailable, Show takes over
                    // and re-checks readiness with the SDK.
                    if (!isLoading && !available)
                    {
                        isLoading = true;
                        IronSource.Agent.loadInterstitial();

                        UILogView.Log("[IronSource] Interstitial: Load - Loading: " + isLoading + " Available: " + available, false);
                    }
                    else
                    {
                        UILogView.Log("[IronSource] Interstitial: Load - Loading: " + isLoading + " Available: " + available, false);
                        if (showIfAvailable)
                        {
                            // onShowSuccess is null here, so a show started through Load gets no
                            // per-call callback and only OnFinished fires.
                            Show(onNotAvailability, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Show Ads 
    /// </summary>
    public void Show(Action onNotAvailability, Action onShowSuccess)
    {
        try
        {
            // Silently does nothing when offline, when the SDK is not initialized, or when Init
            // has not run.
            if (ConnectionHelper.IsConnected && GameHelper.ironSourceInit && isInit)
            {
                if (!available)
                {
                    // Asks the SDK directly in case no ready callback was received. Once set,
                    // available stays true until a successful show or a failure callback clears
                    // it.
                    available = IronSource.Agent.isInterstitialReady();
                }

                if (available)
                {
                    UILogView.Log("[IronSource] Interstitial: Show", false);
                    // The loading toast is hidden again by the closed, show-failed and
                    // show-succeeded callbacks.
                    UIToast.ShowLoading(LocalizationHelper.Key("LoadingPleaseWait"), 3f);

                    IronSource.Agent.showInterstitial(placementName);
                    // Replaces any callback left over from an earlier show that never reported
                    // success.
                    actionOnShowSuccess = onShowSuccess;
                }
                else
                {
                    if (onNotAvailability != null)
                    {
                        UILogView.Log("[IronSource] Interstitial: Show: NOT Availability --> Change Network", false);
                        // Hands control back to the caller so it can try another ad source;
                        // available stays false.
                        onNotAvailability();
                    }
                    else
                    {
                        UILogView.Log("[IronSource] Interstitial: Show: NOT Availability", false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[IronSource] Interstitial: Show Exception: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    #endregion

    #region CallBack Event 

    private void ClickedEvent()
    {
        // Each click goes to the attribution log and increments the user's click counter. The
        // counter step is skipped when no user data is loaded.
        AppsFlyerHelper.Log(AppsFlyerHelper.eventId.fullads_click);

        if (GameUIManager.UserData != null)
        {
            GameUIManager.UserData.adsIntersititialClick++;
            FirebaseHelper.UserIntersititialClick(GameUIManager.UserData.adsIntersititialClick);
        }
    }

    private void LoadFailedEvent(IronSourceError error)
    {
        // Clearing both flags lets the next Load call request a fresh ad; no retry is scheduled
        // here.
        available = false;
        isLoading = false;

        if (error != null)
        {
            UILogView.LogError("[IronSource] Interstitial: LoadFailed: " + error.getErrorCode() + " - Description: " + error.getDescription());
        }
        else
        {
            UILogView.LogError("[IronSource] Interstitial: LoadFailed: Unknow Error");
        }
    }

    private void ReadyEvent()
    {
        available = true;
        isLoading = false;

        UILogView.Log("[IronSource] Interstitial: Ready: " + available, false);
    }

    /// <summary>
    /// Only hides the toast; the flags are reset by the show-succeeded and show-failed callbacks.
    /// </summary>
    private void ClosedEvent()
    {
        if (UIToast.instance) { UIToast.Hide(true); }
    }

    private void ShowFailedEvent(IronSourceError error)
    {
        if (UIToast.instance) { UIToast.Hide(true); }

        // A failed show gives up the cached ad, so the next Load requests a new one.
        available = false;
        isLoading = false;

        if (error != null)
        {
            UILogView.LogError("[IronSource] Interstitial: ShowFailed: " + error.getErrorCode() + " - Description: " + error.getDescription());
        }
        else
        {
            UILogView.LogError("[IronSource] Interstitial: ShowFailed: Unknow Error");
        }
    }

    private void ShowSucceededEvent()
    {
        // A shown interstitial is used up, so both flags are reset before Load(false) below
        // requests the next one.
        available = false;
        isLoading = false;

        // OnFinished fires on every successful show, before the per-call callback.
        if (OnFinished != null)
        {
            OnFinished.Invoke();
        }

        if (actionOnShowSuccess != null)
        {
            actionOnShowSuccess.Invoke();
            // Cleared so that each Show call's callback runs at most once.
            actionOnShowSuccess = null;
        }

        if (UIToast.instance) { UIToast.Hide(true); }



        // Preloads the next ad without showing it.
        Load(false);

        UILogView.Log("[IronSource] Interstitial: ShowSucceeded", false);
        AnalyticsHelper.ShowAdInterstitial_Success(placementName);
        AppsFlyerHelper.Log(AppsFlyerHelper.eventId.interstitial_ads);

        if (GameUIManager.UserData != null)
        {
            GameUIManager.UserData.adsIntersititialImpression++;
            FirebaseHelper.UserIntersititialImpression(GameUIManager.UserData.adsIntersititialImpression);
        }
    }

    #endregion
}
