/*
 * Store popup that sets its title and turns the VIP, discount and remove-ads buttons on or off
 * from the user's state. IsTimeOfDiscount computes a weekly discount window from the game config.
 * The window ends at 23:59:59 on the configured weekday and starts discountInHours earlier. As a
 * side effect, the getter stores both bounds and refreshes the countdown text. While the discount
 * button is active, a coroutine started in OnEnable updates that text every 0.33 s. ScaleOnBeat
 * pulses the discount button and emits a star particle.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupIAP : MonoBehaviour
{
    public Text titleText;
    public Text watchAdLifeTitle;
    public Text watchAdLifePrice;

    public GameObject buttonRemoveAds;
    public GameObject buttonInfinity;

    [Header("V.I.P")]
    public GameObject vipGroup;
    public GameObject isVip;
    public GameObject buttonVip;
    public GameObject buttonVipDisCount;
    public Transform buttonVipDisCountTransform;
    public ParticleSystem particleStars;

    public Text discountTimeText;

    /// <summary>
    /// Shown as the line above the countdown.
    /// </summary>
    private string discountTitleFormat = "<color=#FFFFFF><size=20>[ONLY for YOU]</size></color>";
    private string discountTimeFormat = "end in";
    /// <summary>
    /// Replaced by the config value each time IsTimeOfDiscount is read.
    /// </summary>
    public int discountInHours = 72;

    public DayOfWeek discountEndDayOfWeek;

    DateTime discountEndTime;
    DateTime discountStartTime;

    UIAnimation anim;

    void Awake()
    {
        anim = GetComponent<UIAnimation>();
    }

    public void Show(string title = "")
    {
        // An empty or null title falls back to the localized thank-you text.
        if (!string.IsNullOrEmpty(title))
        {
            titleText.text = title;
        }
        else
        {
            titleText.text = LocalizationHelper.Key("ThankYouForPlayingOurGame");
        }

        watchAdLifeTitle.text = LocalizationHelper.Key("Get") + " " + GameUIManager.GetBonusLifeEachAds() + " " + LocalizationHelper.Key("lives");
        watchAdLifePrice.text = LocalizationHelper.Key("FreeWatchAVideo");
        // VIP users see the VIP badge, and every purchase button is hidden.
        if (GameUIManager.UserData.vip)
        {
            isVip.SetActive(true);
            buttonRemoveAds.SetActive(false);
            buttonVip.SetActive(false);
            buttonVipDisCount.SetActive(false);
            vipGroup.SetActive(true);
        }
        else
        {
            // Logs a show event for the discount product ID or the regular VIP product ID,
            // depending on the window.
            if (IsTimeOfDiscount)
            {
                AnalyticsHelper.IAP("com.evvezo.db.vip_discount", "show");
                buttonVip.SetActive(true);
                buttonVipDisCount.SetActive(true);
                vipGroup.SetActive(true);
            }
            else
            {
                AnalyticsHelper.IAP("com.evvezo.db.vip", "show");
                vipGroup.SetActive(false);
                buttonVip.SetActive(true);
                buttonVipDisCount.SetActive(false);
            }
            isVip.SetActive(false);
            buttonRemoveAds.SetActive(true);

            // Users who already removed ads don't get that button.
            if (GameUIManager.UserData.removedAds)
            {
                buttonRemoveAds.SetActive(false);
            }
            else
            {
                buttonRemoveAds.SetActive(true);
            }
        }
        anim.Show();
    }

    private void OnEnable()
    {
        if (IsTimeOfDiscount)
        {
            StartCoroutine(DiscountCountDown());
        }
    }
    private void OnDisable()
    {
        StopCoroutine(DiscountCountDown());
    }

    System.Collections.IEnumerator DiscountCountDown()
    {
        // Stops once the discount button is inactive or destroyed.
        while (buttonVipDisCount != null && buttonVipDisCount.activeSelf)
        {
            UpdateStatus();

            yield return new WaitForSeconds(0.33f);
        }
    }
    public bool IsTimeOfDiscount
    {
        get
        {
            // With no user data, no config, or a VIP user, there is no discount.
            if (GameUIManager.UserData != null
                && GameUIManager.GameConfig != null
                && !GameUIManager.UserData.vip)
            {
                //the is not in VIP yet!
                discountInHours = GameUIManager.GameConfig.discountInHours;
                discountEndDayOfWeek = (DayOfWeek)GameUIManager.GameConfig.discountEndDayOfWeek;

                DateTime today = DateTime.Today;

                // Days until next desired day.
                int todayDayOfWeek = (int)today.DayOfWeek;
                int endDayOfWeek = (int)discountEndDayOfWeek;
                // Rolls the end day into next week when it has already passed. For example, today
                // Wednesday (3) and end Monday (1) become 8, so 5 days remain. If today is the end
                // day, 0 days remain and the window ends tonight.
                if (endDayOfWeek <= todayDayOfWeek && today.DayOfWeek != discountEndDayOfWeek)
                    endDayOfWeek += 7;
                int daysUntil = endDayOfWeek - todayDayOfWeek;

                discountEndTime = today.AddDays(daysUntil).AddHours(23).AddMinutes(59).AddSeconds(59);
                // With 72 hours, an end of Monday 23:59:59 gives a start of Friday 23:59:59.
                discountStartTime = discountEndTime.AddHours(-discountInHours);
                UpdateStatus();

                if (discountStartTime < DateTime.Now && DateTime.Now < discountEndTime)
                {
                    return true;
                }
            }
            return false;
        }
    }

    void UpdateStatus()
    {
        if (discountTimeText)
        {
            // Splits the remaining time; for example, 2 h 5 min 30 s gives h=2, then 125−120=5,
            // then 7530−7500=30. The "#00" format shows this as 02:05:30.
            int h = (int)(discountEndTime - DateTime.Now).TotalHours;
            int m = ((int)(discountEndTime - DateTime.Now).TotalMinutes) - (h * 60);
            int s = ((int)(discountEndTime - DateTime.Now).TotalSeconds) - ((h * 60 * 60) + (m * 60));
            discountTimeText.text = discountTitleFormat + "\n" + discountTimeFormat + " -" + string.Format("{0}:{1}:{2}", h.ToString("#00"), m.ToString("#00"), s.ToString("#00"));
        }
        else
        {
            UILogView.LogError("[Discount Helper]: DiscountTimeText NOT FOUND");
        }
    }

    public void ScaleOnBeat(float scale = 1.1f)
    {
        if (buttonVipDisCount.activeSelf || isVip.activeSelf)
        {
            // Killing earlier tweens keeps rapid beats from stacking scale changes. The button
            // scales up for 0.1 s, then back to 1 over 0.25 s after a 0.1 s delay.
            buttonVipDisCountTransform.DOKill();
            buttonVipDisCountTransform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
            buttonVipDisCountTransform.DOScale(1, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
            particleStars.Emit(1);
        }
    }
}
