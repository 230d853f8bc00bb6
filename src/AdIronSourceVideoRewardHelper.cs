/*
 * Manages the IronSource rewarded video for one component: it shows a video on request, tracks
 * availability reported by the SDK and reacts to the reward, failure, close and click callbacks.
 * Start calls Init, which subscribes once to availability changes, while the display callbacks are
 * added and removed with the enabled state. No load request is made here; availability comes only
 * from the SDK's availability event or from a direct query in Show. The reward is handed out
 * through the inherited OnFinished event, which fires only from the rewarded callback.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class AdIronSourceVideoRewardHelper : AdsHelper
{
    #region Mono Behaviour

    private void Start()
    {
        Init();
    }

    private void OnEnable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += ShowFailedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += ClosedEvent;
        IronSourceEvents.onRewardedVideoAdClickedEvent += ClickedEvent;
    }

    private void OnDisable()
    {
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= ShowFailedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= ClosedEvent;
        IronSourceEvents.onRewardedVideoAdClickedEvent -= ClickedEvent;
    }

    #endregion

    /// <summary>
    /// Subscribes only when online and the SDK is initialized, and isInit prevents a double
    /// subscription. Show calls it again if it was skipped at Start.
    /// </summary>
    private void Init()
    {
        if (ConnectionHelper.IsConnected && GameHelper.ironSourceInit && !isInit)
        {
            try
            {
                IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += AvailabilityChangedEvent;
                isInit = true;
            }
            catch (Exception ex)
            {
                UILogView.Log("[IronSource] RewardedVideo: OnEnable: " + ex.Message, false);
            }
        }
    }

    /// <summary>
    /// Show Ads 
    /// </summary>
    public void Show()
    {
        try
        {
            // Every path that cannot show gives the user feedback: a warning when offline and a
            // delayed not-ready notice otherwise. The exception is when the SDK itself still needs
            // initialization.
            if (ConnectionHelper.IsConnected)
            {
                /// Retry Init IronSource
                if (!GameHelper.ironSourceInit)
                {
                    // Starts global initialization and returns without any notice, so the user has
                    // to request the video again after initialization finishes.
                    GameHelper.InitIronSoure();
                    UILogView.Log("[IronSource] RewardedVideo: Show But NOT InitIronSoure --> InitIronSoure", false);
                    return;
                }


                if (GameHelper.ironSourceInit)
                {
                    if (!isInit)
                    {
                        UILogView.Log("[IronSource] RewardedVideo: Show But NOT Init --> Init", false);
                        Init();
                    }

                    if (isInit)
                    {
                        if (!available)
                        {
                            // Re-queries the SDK while the cached flag is false, which covers an
                            // availability change that arrived before Init subscribed.
                            available = IronSource.Agent.isRewardedVideoAvailable();
                        }



                        if (available)
                        {
                            UILogView.Log("[IronSource] RewardedVideo: Show " + placementName, false);
                            // The loading toast stays up while the video opens; the rewarded,
                            // show-failed and closed callbacks hide it.
                            UIToast.ShowLoading(LocalizationHelper.Key("CheckingVideo"), 30f);

                            IronSource.Agent.showRewardedVideo(placementName);
                        }
                        else
                        {
                            UILogView.Log("[IronSource] RewardedVideo: Show But NOT Availability --> Change Network", false);
                            
                            // DOTween runs the notice 0.5 seconds later on its own timer, after
                            // Show has already returned.
                            DOVirtual.DelayedCall(0.5f, () =>
                            {
                                UIToast.ShowNotice(LocalizationHelper.Key("ShowVideoAdNotReady"), 3);
                            });
                        }
                    }
                    else
                    {
                        // Reached when Init did not complete, for example because subscribing
                        // threw.
                        DOVirtual.DelayedCall(0.5f, () =>
                        {
                            UIToast.ShowNotice(LocalizationHelper.Key("ShowVideoAdNotReady"), 3);
                        });
                    }
                }
            }
            else
            {
                UIToast.ShowWaring(LocalizationHelper.Key("PleaseConnectToTheInternet"));
            }
        }
        catch (Exception ex)
        {
            UILogView.Log("[IronSource] RewardedVideo: Exception: " + ex.Message, false);
        }
    }

    #region CallBack Event 

    private void AvailabilityChangedEvent(bool isAvailable)
    {
        // This is the only place available goes back to false, because Show only ever upgrades it.
        // After a video plays, the flag stays true until the SDK reports a change here.
        available = isAvailable;
    }

    private void ClosedEvent()
    {
        // Only hides the toast; the reward comes solely from RewardedEvent.
        if (UIToast.instance) { UIToast.Hide(true); }
    }

    private void ClickedEvent(IronSourcePlacement placement)
    {
        // Each click goes to the attribution log and increments the user's rewarded-click counter
        // when user data is loaded.
        AppsFlyerHelper.Log(AppsFlyerHelper.eventId.video_ads_click);

        if (GameUIManager.UserData != null)
        {
            GameUIManager.UserData.adsRewardedClick++;
            FirebaseHelper.UserRewardedVideoClick(GameUIManager.UserData.adsRewardedClick);
        }
    }

    private void ShowFailedEvent(IronSourceError error)
    {
        // Leaves available unchanged; only the availability event updates it.
        if (UIToast.instance) { UIToast.Hide(true); }

        if (error != null)
        {
            UILogView.LogError("[IronSource] RewardedVideoShowFailed: " + error.getErrorCode() + " - Description: " + error.getDescription());
        }
        else
        {
            UILogView.LogError("[IronSource] RewardedVideoShowFailed: Unknow Error");
        }
    }

    private void RewardedEvent(IronSourcePlacement placement)
    {
        // Listeners on OnFinished grant the reward. placementName and the SDK's reported placement
        // name are logged side by side because they can differ.
        if (UIToast.instance) { UIToast.Hide(true); }
        if (OnFinished != null) { OnFinished.Invoke(); }

        UILogView.Log("[IronSource] RewardedVideo: Rewarded " + placementName + "/" + placement.getPlacementName(), false);
        AnalyticsHelper.ShowAdRewarded_Success(placementName);
        AppsFlyerHelper.Log(AppsFlyerHelper.eventId.video_ads);

        if (GameUIManager.UserData != null)
        {
            GameUIManager.UserData.adsRewardedImpression++;
            FirebaseHelper.UserRewardedVideoImpression(GameUIManager.UserData.adsRewardedImpression);
        }
    }

    #endregion
}
