/*
 * Runs a timed gift that grants infinite lives. GiftData holds the unlock moment both as ticks and
 * as a DateTime, and GiftHelper keeps one persisted instance, shows it in a popup and lets the
 * player claim it once that moment has passed. The static GiftData property rebuilds the gift from
 * PlayerPrefs on first access and writes it back; ResetGiftData clears both, so the next access
 * schedules a fresh gift. A once-per-second coroutine calls UpdateText, which sets canCamp and
 * writes either the countdown or the claim label. ShowGift and HideGift tween the popup and track
 * stage, and Clamp, reached from the button only when canCamp is set, plays the reward and then
 * hides the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Only the public fields are serialized and dateTimeClamp is excluded, so each constructor branch
/// sets dateTimeClamp and timeClamp together to keep them in step.
/// </summary>
[Serializable]
public class GiftData
{
    /// <summary>
    /// A GiftType cast to int; Clamp compares it with GiftType.InfinityLive.
    /// </summary>
    public int type;
    /// <summary>
    /// Unlock moment as DateTime ticks; 0 means no gift, and UpdateText compares this value with
    /// DateTime.Now.Ticks.
    /// </summary>
    public long timeClamp;
    [NonSerialized] public DateTime dateTimeClamp;
    /// <summary>
    /// Set only by UpdateText: false while counting down, true once timeClamp has passed; the claim
    /// button checks it.
    /// </summary>
    public bool canCamp;
    /// <summary>
    /// Placeholder that UpdateText replaces with localized text when id is HappyTime or
    /// InfinityLive.
    /// </summary>
    public string title = "!?";
    public string id = string.Empty;
    /// <summary>
    /// Reward amount; Clamp multiplies it by its scale for the particle count and for
    /// LifeCountdownHelper.InfiniteLife.
    /// </summary>
    public int value = 30;
    /// <summary>
    /// A zero _timeClamp or a zero _value schedules the next 20:00, a _timeClamp of 1 with a
    /// non-zero value makes the gift claimable at once, and any other value is taken as ticks.
    /// </summary>
    public GiftData(GiftType giftType, long _timeClamp = 0, int _value = 0, string _id = "HappyTime")
    {
        type = (int)giftType;
        value = _value;
        id = _id;

        // Example: created at 15:10 this gives today 20:00, created at 21:00 it gives tomorrow
        // 20:00; in both cases a value of 0 becomes 30.
        if (_timeClamp == 0 || _value == 0)
        {
            if (DateTime.Now.Hour < 20)
            {
                dateTimeClamp = DateTime.Today.AddHours(20);

                if (value == 0)
                    value = 30;
            }
            else if (DateTime.Now.Hour >= 20)
            {
                dateTimeClamp = DateTime.Today.AddDays(1).AddHours(20);

                if (value == 0)
                    value = 30;
            }

            // In debug mode the unlock is one minute from now whatever the hour, overriding the
            // 20:00 choice.
            if (UILogView.isDebugMode)
            {
                dateTimeClamp = DateTime.Now.AddMinutes(1);
            }

            timeClamp = dateTimeClamp.Ticks;
        }
        else if (_timeClamp == 1)
        {
            // Five minutes in the past, so the next UpdateText already sees the gift as claimable.
            dateTimeClamp = DateTime.Now.AddMinutes(-5);
            timeClamp = dateTimeClamp.Ticks;
        }
        else
        {
            dateTimeClamp = new DateTime(_timeClamp);
            timeClamp = dateTimeClamp.Ticks;
        }
    }

    /// <summary>
    /// With no argument this picks the next of 12:00 or 20:00: before noon gives today 12:00, 12:00
    /// to 19:59 gives today 20:00, and 20:00 onward gives tomorrow 12:00. An explicit DateTime is
    /// returned as its ticks.
    /// </summary>
    public static long DateTimeToTicks(DateTime timeClamp = default(DateTime))
    {
        if (timeClamp == default(DateTime))
        {
            if (DateTime.Now.Hour < 12)
            {
                timeClamp = DateTime.Today.AddHours(12);
            }
            else
            {
                if (DateTime.Now.Hour > 8 && DateTime.Now.Hour < 20)
                {
                    timeClamp = DateTime.Today.AddHours(20);
                }
                else
                {
                    timeClamp = DateTime.Today.AddDays(1).AddHours(12);
                }
            }
        }

        return timeClamp.Ticks;
    }

    /// <summary>
    /// Ticks of now plus the given offset; the defaults give twelve hours ahead.
    /// </summary>
    public static long DelayToTicks(int hours = 12, int minutes = 0, int secords = 0)
    {
        return DateTime.Now.AddHours(hours).AddMinutes(minutes).AddSeconds(secords).Ticks;
    }
}

public class GiftHelper : MonoBehaviour
{
    [SerializeField] private Button showButton;
    [SerializeField] private Text showButtonStatus;

    [Header("GiftGroup")]
    [SerializeField] private Button hideButton;
    [SerializeField] private Image fadeImage;
    [SerializeField] private Button clampButton;
    [SerializeField] private Text clampButtonStatus;
    [SerializeField] private GameObject giftGroup;
    [SerializeField] private GameObject giftGameObject;
    [SerializeField] private Transform giftIconTransform;
    /// <summary>
    /// Emits the reward particles in Clamp.
    /// </summary>
    [SerializeField] private ParticleLockAt particleInfinityLive;
    /// <summary>
    /// Backing field; null makes the next GiftData access rebuild the gift from PlayerPrefs.
    /// </summary>
    static GiftData giftData;

    /// <summary>
    /// Last label built for showButtonStatus.
    /// </summary>
    string status = "!?";
    /// <summary>
    /// Shared animation state: click handlers ignore input while it is IsAnimation, and tween
    /// completions set it to IsShow or IsHide.
    /// </summary>
    public static UIAnimation.State stage { get; set; }
    public static UIAnimation anim { get; set; }
    /// <summary>
    /// Last GiftHelper to run Awake; the static methods act on its objects.
    /// </summary>
    static GiftHelper instance { get; set; }
    public static GiftData GiftData
    {
        get
        {
            // Stored ticks of "0" or a stored value of 0 make the constructor schedule a new 20:00
            // gift. The result is saved back, so the same unlock moment survives restarts.
            if (giftData == null)
            {
                // default value
                var giftDataTimeClamp = long.Parse(PlayerPrefs.GetString("giftDataTimeClamp", "0"));
                var giftDataValue = PlayerPrefs.GetInt("giftDataValue", 30);
                giftData = new GiftData(
                    GiftType.InfinityLive,
                    giftDataTimeClamp,
                    giftDataValue);

                PlayerPrefs.SetString("giftDataTimeClamp", giftData.timeClamp.ToString());
                PlayerPrefs.SetInt("giftDataValue", giftData.value);
                PlayerPrefs.Save();
            }

            return giftData;
        }
        set => giftData = value;
    }
    /// <summary>
    /// Callback for the current showing; Clamp runs it once at its start and then clears it.
    /// </summary>
    static Action actionOnClamp { get; set; }
    /// <summary>
    /// Runs when the reward particles finish, then is cleared.
    /// </summary>
    static Action actionOnAnimationDone { get; set; }
    /// <summary>
    /// True when ShowGift received a gift. This blocks the hide button, so the popup can only close
    /// through Clamp.
    /// </summary>
    public static bool clampToClose { get; set; }
    private void Awake()
    {
        instance = this;
        anim = GetComponent<UIAnimation>();
        // removes all delegates
        showButton.onClick.RemoveAllListeners();
        showButton.onClick.AddListener(() =>
        {
            if (stage == UIAnimation.State.IsAnimation)
            {
                return;
            }

            // Shows the stored gift. The onClamp reset clears PlayerPrefs, so claiming schedules
            // the next gift.
            ShowGift(null, 0.25f, null, () =>
            {
                ResetGiftData(true);
            });
        });

        hideButton.onClick.RemoveAllListeners();
        hideButton.onClick.AddListener(() =>
        {
            if (clampToClose)
                return;

            if (stage == UIAnimation.State.IsAnimation)
            {
                return;
            }

            HideGift();
        });

        clampButton.onClick.RemoveAllListeners();
        clampButton.onClick.AddListener(() =>
        {
            // canCamp comes from the last UpdateText, which runs each second and on show.
            if (GiftData.canCamp)
            {

                Clamp();
            }
            else
            {
                UIManager.PlaySound("sfx_lock");
                AnalyticsHelper.Clamp("NotTime", GiftData.value, GiftData.dateTimeClamp);
            }
        });

        // reset values
        fadeImage.DOFade(0f, 0f);
        // Zero-duration tweens apply the hidden look at once: transparent fade, gift scaled to 0,
        // group inactive.
        giftGameObject.transform.DOScale(0f, 0);
        giftGroup.SetActive(false);

        stage = UIAnimation.State.IsHide;
    }

    public void CheckToShow()
    {
        // Skipped once the player has started a run.
        if (MapRegenaration.instance.player.isStart)
            return;

        anim.Show();
    }
    /// <summary>
    /// Does nothing until an instance exists. onDone runs when the scale-in ends and stage becomes
    /// IsShow; the claim callbacks are stored for Clamp.
    /// </summary>
    public static void ShowGift(GiftData gift = null, float timeAnimation = 0.25f, Action onDone = null, Action onClamp = null, Action onAnimationDone = null)
    {
        if (instance != null)
        {
            stage = UIAnimation.State.IsAnimation;
            // A passed gift replaces the stored one through the setter, which writes no
            // PlayerPrefs, and locks the hide button.
            if (gift != null)
            {
                GiftData = gift;
                clampToClose = true;
            }
            else
            {
                clampToClose = false;
            }
            instance.giftGroup.SetActive(true);
            // DOKill stops a running show or hide, so the new tween starts from the current value.
            instance.fadeImage.DOKill();
            instance.fadeImage.DOFade(0.8f, timeAnimation);
            instance.giftGameObject.transform.DOKill();
            instance.giftGameObject.transform.DOScale(1f, timeAnimation).OnComplete(() =>
            {
                stage = UIAnimation.State.IsShow;
                if (onDone != null)
                {
                    onDone();
                }
            });


            // Refreshes the labels now instead of waiting for the next coroutine tick.
            instance.UpdateText();

            actionOnClamp = onClamp;
            actionOnAnimationDone = onAnimationDone;
        }
    }

    /// <summary>
    /// Needs instance set by Awake. The group is deactivated only after the scale-out completes,
    /// and onHide runs after that.
    /// </summary>
    public static void HideGift(float timeAnimation = 0.25f, Action onHide = null)
    {
        stage = UIAnimation.State.IsAnimation;
        instance.fadeImage.DOKill();
        instance.fadeImage.DOFade(0f, timeAnimation);
        instance.giftGameObject.transform.DOKill();
        instance.giftGameObject.transform.DOScale(0f, timeAnimation).OnComplete(() =>
        {
            stage = UIAnimation.State.IsHide;
            instance.giftGroup.SetActive(false);
            if (onHide != null)
            {
                onHide();
            }
        });
    }

    public static void SetNotifiGift()
    {
        // Milliseconds from now to the unlock moment, truncated to int, passed as the notification
        // delay.
        var delayTime = (int)(GiftData.dateTimeClamp - DateTime.Now).TotalMilliseconds;
        NotifiHelper.SetDailyBonus(delayTime, GiftData.title, "Reflex yourself with music games!", GiftData.value);
    }

    public void OnBeat()
    {
        OnBeat(1.05f);
    }

    /// <summary>
    /// Pulses the icon only while the helper is active and the claim button is interactable, which
    /// excludes the Clamp shake. DOKill drops an earlier pulse, and the return to 1 starts after
    /// the 0.1 s grow ends.
    /// </summary>
    public static void OnBeat(float scale)
    {
        if (instance != null && instance.gameObject.activeSelf &&
            instance.clampButton.interactable)
        {
            if (instance.giftIconTransform != null)
            {
                instance.giftIconTransform.DOKill();
                instance.giftIconTransform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
                instance.giftIconTransform.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
            }
        }
    }

    /// <summary>
    /// scale multiplies the reward amount.
    /// </summary>
    public static void Clamp(int scale = 1)
    {
        // Captured before actionOnClamp because that callback may reset GiftData; the reward, the
        // life grant and the analytics then still use the claimed gift.
        var tempGift = GiftData;

        if (actionOnClamp != null)
        {
            actionOnClamp();
        }

        actionOnClamp = null;

        // Disabled during the shake so the button cannot claim again and OnBeat stops pulsing; it
        // is enabled again when the shake ends.
        instance.clampButton.interactable = false;

        // DOKill(true) completes pending scale tweens before the shake starts.
        instance.giftGameObject.transform.DOKill(true);
        instance.giftGameObject.transform.DOShakeScale(0.5f, 0.25f, 10, 90f).OnComplete(() =>
        {
            UIManager.PlaySound("sfx_prize_reveal");

            var clampDelay = 0.3f;
            instance.clampButton.interactable = true;
            // The type is read from the current GiftData, which after a reset is the one rebuilt
            // by the getter; the amounts come from tempGift.
            if (GiftData.type == (int)GiftType.InfinityLive)
            {
                // Example: value 30 with scale 2 emits 60 particles and passes 60 to InfiniteLife.
                instance.particleInfinityLive.Emit(tempGift.value * scale, clampDelay, null, () =>
                {
                    if (actionOnAnimationDone != null)
                    {
                        actionOnAnimationDone();
                    }

                    actionOnAnimationDone = null;
                });
                LifeCountdownHelper.InfiniteLife(tempGift.value * scale, true);
            }
            HideGift(0.1f);

            AnalyticsHelper.Clamp(tempGift.title, tempGift.value, tempGift.dateTimeClamp);
        });
    }

    /// <summary>
    /// Always drops the cached gift. With resetTimeClamp it also stores zero ticks and a zero
    /// value, so the next GiftData access builds a new gift for the next 20:00 with value 30.
    /// </summary>
    public static void ResetGiftData(bool resetTimeClamp)
    {
        if (resetTimeClamp)
        {
            PlayerPrefs.SetString("giftDataTimeClamp", "0");
            PlayerPrefs.SetInt("giftDataValue", 0);
            PlayerPrefs.Save();
        }

        GiftData = null;
    }

    private void OnEnable()
    {
        // The countdown runs only while the object is enabled; OnDisable stops it.
        StartCoroutine(CountdownUpdate());
        showButton.gameObject.SetActive(true);
        showButtonStatus.gameObject.SetActive(true);
    }

    IEnumerator CountdownUpdate()
    {
        while (true)
        {
            UpdateText();
            yield return new WaitForSeconds(1);
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void UpdateText()
    {
        // Returns early while localization is unavailable or the object is inactive, leaving the
        // labels unchanged.
        if (LocalizationHelper.instance == null)
            return;

        if (!gameObject.activeSelf)
            return;

        // Titles for any other id stay as they are.
        switch (GiftData.id)
        {
            case "HappyTime":
                GiftData.title = LocalizationHelper.Key("base_HappyTime");
                break;
            case "InfinityLive":
                GiftData.title = LocalizationHelper.Key("base_InfinityLive");
                break;
        }

        // While the unlock is still ahead the label shows HH:MM:SS, or MM:SS under an hour. For
        // example, 1 h 5 min 3 s left shows 01:05:03, and 4 min 9 s left shows 04:09.
        if (GiftData.timeClamp > DateTime.Now.Ticks)
        {
            var countdown = GiftData.dateTimeClamp - DateTime.Now;
            GiftData.canCamp = false;

            status = "<size=16>" + GiftData.title.ToUpper() + "</size>";
            if (countdown.Hours > 0)
            {
                status += "\n" + countdown.Hours.ToString("00") + ":" + countdown.Minutes.ToString("00") + ":" + countdown.Seconds.ToString("00");
            }
            else
            {
                status += "\n"  + countdown.Minutes.ToString("00") + ":" + countdown.Seconds.ToString("00");
            }

            showButtonStatus.text = status;
            // The claim button label always uses HH:MM:SS.
            if (instance.giftGameObject.activeSelf)
            {
                clampButtonStatus.text = "<size=26>" + GiftData.title.ToUpper() + "</size>";
                clampButtonStatus.text += "\n" + countdown.Hours.ToString("00") + ":" + countdown.Minutes.ToString("00") + ":" + countdown.Seconds.ToString("00");
            }
        }
        else if (GiftData.timeClamp > default(DateTime).Ticks)
        {
            // A past, non-zero unlock moment makes the gift claimable, and both labels show the
            // localized Get text.
            if (GiftData.timeClamp < DateTime.Now.Ticks)
            {
                GiftData.canCamp = true;

                status = "<size=16>" + GiftData.title.ToUpper() + "</size>";
                status += "\n" + LocalizationHelper.Key("Get");
                showButtonStatus.text = status;
                if (instance.giftGameObject.activeSelf)
                {
                    clampButtonStatus.text = "<size=26>" + GiftData.title.ToUpper() + "</size>";
                    clampButtonStatus.text += "\n" + LocalizationHelper.Key("Get");
                }
            }
        }
        else
        {
            // Zero ticks drop the cache, so the next GiftData access rebuilds the gift from
            // PlayerPrefs.
            GiftData = null;
        }
    }
}
