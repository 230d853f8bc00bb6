/*
 * Shared base for the ad helpers: it holds each component's readiness and init flags, the
 * placement name passed to the SDK, and an inspector-assignable UnityEvent that subclasses fire
 * when an ad finishes.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class RewardedFinishedEvent : UnityEvent { }

public class AdsHelper : MonoBehaviour
{
    [HideInInspector] public bool available = false;
    public bool isInit = false;

    [Tooltip("Placement Name")]
    public string placementName = "DefaultRewardedVideo";

    [SerializeField]
    [Tooltip("Event Player finished watching the video ad and is being rewarded with OnFinished")]
    private RewardedFinishedEvent m_OnFinish = new RewardedFinishedEvent();

    public RewardedFinishedEvent OnFinished {
        get {return m_OnFinish;} set  {  m_OnFinish = value;}
    }
}
