/*
 * Runs one reusable modal popup in several modes: a generic message, a locked-stage notice, a
 * new-version download prompt, an out-of-lives notice and a rating prompt. Each mode method
 * follows the same pattern: it rewrites the title and note rich-text, switches which buttons are
 * visible, replaces the listeners on the buttons it uses, and then plays anim.Show. Buttons close
 * the popup through anim.Hide, usually passing a callback for it to run. The only state shared
 * between calls is cancelAction. Show, GetLifes and RateMe set it, ShowNewVersion clears it, and
 * the cancel and close listeners read the field when they are clicked, not when they are wired, so
 * a later call can change what an already wired button runs.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// A single component serves every mode, so each mode method must reset the visibility and
/// listeners of any button it relies on.
/// </summary>
public class PopupMesBox : MonoBehaviour
{
    public Text title;
    public Text note;
    public Button okButton;
    public Button downloadButton;
    public Button closeButton;
    public Button cancelButton;
    public Button watchAdsToUnlockButton;
    public Button rateButtonHigh;
    /// <summary>
    /// Each element gets the same low-rating listener in RateMe, and each is hidden in every other
    /// mode.
    /// </summary>
    public Button[] rateButtonLows;

    public UIAnimation anim;
    public UIAnimation contentAnim;
    /// <summary>
    /// Read at click time by the cancel and close listeners from Show, ShowNewVersion and GetLifes,
    /// and not captured when they are wired.
    /// </summary>
    public TweenCallback cancelAction;

    /// <summary>
    /// Inserted into the rich-text size tag that wraps the heading, so the default of 54 gives
    /// "&lt;size=54&gt;...&lt;/size&gt;".
    /// </summary>
    public int titleSize = 54;

    /// <summary>
    /// For example, _title "error" and _mes "Try again" give
    /// "&lt;size=54&gt;ERROR&lt;/size&gt;\n\nTry again". ToUpper is called on _title, so it must
    /// not be null. When onlyShowOk is true, OK is the only visible button, because close is always
    /// hidden in this mode.
    /// </summary>
    public void Show(string _title, string _mes, string _note = "", bool onlyShowOk = true, TweenCallback buttonOKAction = null, TweenCallback buttonCancelAction = null)
    {
        cancelAction = buttonCancelAction;

        title.text = "<size=" + titleSize + ">" + _title.ToUpper() + "</size>" + "\n\n" + _mes;
        note.text = _note;

        okButton.gameObject.SetActive(true);
        downloadButton.gameObject.SetActive(false);
        watchAdsToUnlockButton.gameObject.SetActive(false);

        rateButtonHigh.gameObject.SetActive(false);

        foreach (var b in rateButtonLows)
        {
            b.gameObject.SetActive(false);
        }

        // The buttons are shared across modes, so listeners from earlier calls are removed first.
        // Without this, one click would also fire the handlers of every earlier popup.
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() =>
        {
            // buttonOKAction is captured from this call and passed to Hide as a callback, so it
            // runs through the hide animation and not directly on click.
            anim.Hide(() =>
            {
                if (buttonOKAction != null)
                {
                    buttonOKAction();
                }
            });
        });

        cancelButton.gameObject.SetActive(!onlyShowOk);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            anim.Hide(() =>
            {
                if (cancelAction != null)
                {
                    cancelAction();
                }
            });

        });

        // Close is hidden here but still rewired, so if a later mode shows it without rewiring, it
        // runs cancelAction.
        closeButton.gameObject.SetActive(false);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide(() =>
            {
                if (cancelAction != null)
                {
                    cancelAction();
                }
            });
        });

        anim.Show();
    }

    /// <summary>
    /// Builds the locked-stage message for GameUIManager.curStage. The same index selects preTrack
    /// from UserData.tracks, and preStage is the stage whose id matches that track.
    /// </summary>
    public void Unlock()
    {
        int unlockingStageIndex = GameUIManager.curStage.index;

        // If the index is outside the stages list, nothing is changed and the popup is not shown.
        if (unlockingStageIndex >= 0 && unlockingStageIndex < GameUIManager.UserData.stages.Count)
        {
            var preTrack = GameUIManager.UserData.tracks[unlockingStageIndex];
            var preStage = GameUIManager.UserData.stages.FirstOrDefault(x => x.id == preTrack.id);

            // Outside group "A", OK is hidden in both branches. If preStage.unlockTemp, in
            // DateTime ticks, is already earlier than the current local time, the popup shows the
            // star requirement for preTrack. Otherwise it asks about unlocking curTrack.
            if (GameUIManager.UserData.ABtesting != "A")
            {
                if (preStage.unlockTemp < System.DateTime.Now.Ticks)// ngày đã qua
                {
                    title.text = LocalizationHelper.Key("YouMustGet") + " " + GameUIManager.GetRankToUnlockNewStage() + " " + LocalizationHelper.Key("starsOf") + "\n\n" + "<size=" + titleSize + ">\"" + preTrack.name.Trim().ToUpper() + "\"</size>" + "\n\n" + LocalizationHelper.Key("toUnlockIt");
                    title.text += "!";
                }
                else
                {
                    title.text = LocalizationHelper.Key("DoYouWantToUnlock") + "\n\n" + "<size=" + titleSize + ">\"" + GameUIManager.curTrack.name.Trim().ToUpper() + "\"</size>";
                }
                note.text = string.Empty;

                watchAdsToUnlockButton.gameObject.SetActive(false);

                okButton.gameObject.SetActive(false);
            }
            else
            {
                // In group "A", tracks where index + 1 is a multiple of 3 skip the time check. For
                // example, index 5 gives 6 % 3 == 0 and goes to the star message with OK hidden,
                // while index 4 gives 5 % 3 == 2 and reaches the unlockTemp test.
                if ((GameUIManager.curTrack.index + 1) % 3 != 0)
                {
                    if (preStage.unlockTemp > System.DateTime.Now.Ticks) // ngày chưa qua
                    {
                        title.text = LocalizationHelper.Key("DoYouWantToUnlock") + "\n\n" + "<size=" + titleSize + ">\"" + GameUIManager.curTrack.name.Trim().ToUpper() + "\"</size>";
                        note.text = string.Empty;

                        watchAdsToUnlockButton.gameObject.SetActive(false);
                        okButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        title.text = LocalizationHelper.Key("YouMustGet") + " " + GameUIManager.GetRankToUnlockNewStage() + " " + LocalizationHelper.Key("starsOf") + "\n\n" + "<size=" + titleSize + ">\"" + preTrack.name.Trim().ToUpper() + "\"</size>" + "\n\n" + LocalizationHelper.Key("toUnlockIt");
                        title.text += "!";
                        note.text = string.Empty;

                        watchAdsToUnlockButton.gameObject.SetActive(false);
                        // This is the only branch of Unlock that leaves OK visible.
                        okButton.gameObject.SetActive(true);
                    }
                }
                else
                {
                    title.text = LocalizationHelper.Key("YouMustGet") + " " + GameUIManager.GetRankToUnlockNewStage() + " " + LocalizationHelper.Key("starsOf") + "\n\n" + "<size=" + titleSize + ">\"" + preTrack.name.Trim().ToUpper() + "\"</size>" + "\n\n" + LocalizationHelper.Key("toUnlockIt");
                    title.text += "!";
                    note.text = string.Empty;

                    watchAdsToUnlockButton.gameObject.SetActive(false);
                    okButton.gameObject.SetActive(false);
                }
            }

            // In this mode, OK only hides the popup and runs no callback.
            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() =>
            {
                anim.Hide();
            });

            downloadButton.gameObject.SetActive(false);
            rateButtonHigh.gameObject.SetActive(false);
            foreach (var b in rateButtonLows)
            {
                b.gameObject.SetActive(false);
            }

            // Cancel stays hidden and close is shown. Both log the "Cancel" event and hide the
            // popup without touching cancelAction.
            cancelButton.gameObject.SetActive(false);
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(() =>
            {
                anim.Hide();
                if (AnalyticsHelper.instance != null)
                {
                    AnalyticsHelper.instance.ShowAd_ToUnlock("Cancel");
                }
            });

            closeButton.gameObject.SetActive(true);
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() =>
            {
                anim.Hide();
                if (AnalyticsHelper.instance != null)
                {
                    AnalyticsHelper.instance.ShowAd_ToUnlock("Cancel");
                }
            });

            // Logs the "Show" event before the popup opens, each time Unlock reaches this point.
            if (AnalyticsHelper.instance != null)
            {
                AnalyticsHelper.instance.ShowAd_ToUnlock("Show");
            }

            anim.Show();
        }
    }

    /// <summary>
    /// The texts here are fixed English strings and do not go through LocalizationHelper. Only the
    /// download and close buttons end up visible.
    /// </summary>
    public void ShowNewVersion(string appId)
    {
        // Closing this popup runs nothing, so no cancel action from an earlier popup is kept.
        cancelAction = null;

        title.text = "<size=" + titleSize + ">" + "We're sorry...!".ToUpper() + "</size>" + "\n\n" + "Support for this version of the game will end soon.\n\nPlease download the latest one for the best experience.";
        note.text = "<size=24> Download NOW </size>";

        watchAdsToUnlockButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        rateButtonHigh.gameObject.SetActive(false);
        foreach (var b in rateButtonLows)
        {
            b.gameObject.SetActive(false);
        }

        downloadButton.gameObject.SetActive(true);

        downloadButton.onClick.RemoveAllListeners();
        downloadButton.onClick.AddListener(() =>
        {
            anim.Hide(() =>
            {
                // appId is placed unchanged as the id query value; string.Format does no URL
                // escaping.
                string url = string.Format("http://play.google.com/store/apps/details?id={0}", appId);
                Application.OpenURL(url);
            });
        });

        // cancelAction was cleared at the start, so cancel and close only hide the popup, unless
        // another mode sets the field before the click.
        cancelButton.gameObject.SetActive(false);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            anim.Hide(() =>
            {
                if (cancelAction != null)
                {
                    cancelAction();
                }
            });
        });

        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide(() =>
            {
                if (cancelAction != null)
                {
                    cancelAction();
                }
            });
        });

        anim.Show();
    }

    /// <summary>
    /// The note reads the localized "WatchAVideoToGet", then the number from GetBonusLifeEachAds,
    /// then "lives"; a bonus of 3 gives "... 3 ...". Of the buttons this method sets, only close is
    /// left visible.
    /// </summary>
    public void GetLifes(TweenCallback buttonCancelAction = null)
    {
        cancelAction = buttonCancelAction;

        title.text = "<size=" + titleSize + ">" + LocalizationHelper.Key("Oops").ToUpper() + "</size>" + "\n\n" + LocalizationHelper.Key("YouHaventEnoughLiveToPlay");
        note.text = LocalizationHelper.Key("WatchAVideoToGet") + " " + GameUIManager.GetBonusLifeEachAds() + " " + LocalizationHelper.Key("lives");

        okButton.gameObject.SetActive(false);
        downloadButton.gameObject.SetActive(false);
        watchAdsToUnlockButton.gameObject.SetActive(false);

        rateButtonHigh.gameObject.SetActive(false);

        foreach (var b in rateButtonLows)
        {
            b.gameObject.SetActive(false);
        }

        cancelButton.gameObject.SetActive(false);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() =>
        {
            // Passes the cancelAction field as it is at click time, so a later reassignment
            // changes the callback.
            anim.Hide(cancelAction);
            if (AnalyticsHelper.instance != null)
            {
                AnalyticsHelper.instance.ShowAd_ToGetLifes("Cancel");
            }
        });

        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            anim.Hide(cancelAction);
            if (AnalyticsHelper.instance != null)
            {
                AnalyticsHelper.instance.ShowAd_ToGetLifes("Cancel");
            }
        });

        // Logs the "Show" event each time this mode opens.
        if (AnalyticsHelper.instance != null)
        {
            AnalyticsHelper.instance.ShowAd_ToGetLifes("Show");
        }

        anim.Show();
    }

    /// <summary>
    /// closeButton is neither shown, hidden nor rewired here, so it keeps the state left by the
    /// previous mode. Setting cancelAction to actionOnLow means that a close listener left by Show,
    /// ShowNewVersion or GetLifes also runs actionOnLow.
    /// </summary>
    public void RateMe(TweenCallback actionOnHigh, TweenCallback actionOnLow)
    {
        cancelAction = actionOnLow;

        title.text = "<size=" + titleSize + ">" + LocalizationHelper.Key("LoveIt").ToUpper() + "</size>" + "\n\n" + LocalizationHelper.Key("PleaseFeelFreeToRateAndWriteYourReview");
        note.text = LocalizationHelper.Key("ThankYou");

        okButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);

        downloadButton.gameObject.SetActive(false);
        watchAdsToUnlockButton.gameObject.SetActive(false);

        rateButtonHigh.gameObject.SetActive(true);
        rateButtonHigh.onClick.RemoveAllListeners();
        rateButtonHigh.onClick.AddListener(() =>
        {
            anim.Hide(actionOnHigh);
            AnalyticsHelper.Rate("High");
        });

        // Each listener captures the actionOnLow parameter, not the loop variable, so every low
        // button behaves the same.
        foreach (var b in rateButtonLows)
        {
            b.gameObject.SetActive(true);
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(() =>
            {
                anim.Hide(actionOnLow);
                AnalyticsHelper.Rate("Low");
            });
        }

        // Logs the "Show" rating event before the popup animates in.
        AnalyticsHelper.Rate("Show");

        anim.Show();
    }

}
