/*
 * Game-over popup that saves the run result, animates a percentage in the title, then picks which
 * buttons to show. Show saves the data first, then plays the popup animation; once that finishes,
 * a count-up tween runs and calls CheckResult on completion. Ranks 0 and 3 show the final buttons
 * at once. Ranks 1 and 2 may instead start the DoCheckReborn countdown, which reveals the final
 * buttons when its timer runs out. The fields dieCount, rebornCount and totalPlayTime persist
 * across runs and feed CheckDieToShowSkipAds. AddRebornCount sets isClickReborn so that the
 * countdown's end skips that check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupGameOver : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other code can reach the popup.
    /// </summary>
    public static PopupGameOver instance;

    public Text title;
    public Image rankImage;
    public Slider processSlide;
    public Text processText;
    public Text note;

    [Header("Reborn Button")]
    public Button buttonRebornByAds;
    public Image timerRebornByAds;

    public Button buttonRebornByNone;
    public Image timerRebornByNone;

    [Header("Normal Button")]
    public Button buttonBack;
    public Button buttonRestart;
    public Button buttonShare;
    public Button buttonNext;

    public List<Sprite> rankImageList;

    [Header("Ads on GameOver")]
    public int currentRank;
    public int dieCount;
    public int rebornCount;
    [HideInInspector]
    public UIAnimation anim;

    //the game time play
    public float totalPlayTime;
    /// <summary>
    /// Cached from GameUIManager on each Show call.
    /// </summary>
    int dieCountToShowAds;
    int rebonrCountToShowAds;

    /// <summary>
    /// Set at the start of Show and written to the note for rank 3 or after the reborn countdown
    /// ends.
    /// </summary>
    string perfectStatus = string.Empty;

    public AdIronSourceInterstitialHelper adSkip;

    /// <summary>
    /// Cleared when a reborn countdown starts and set by AddRebornCount.
    /// </summary>
    private bool isClickReborn = false;
    int nextProcess = 0;

    void Awake()
    {
        instance = this;
        anim = GetComponent<UIAnimation>();
    }

    public void Show(int score, int perfect, int rank, int process)
    {
        perfectStatus = LocalizationHelper.Key("perfectMesList_" + MapRegenaration.instance.player.maxPerfectRanksInGame);
        try
        {
            currentRank = rank;
            adSkip.Load(false);

            UILogView.Log("[GameOver] " + GameUIManager.curTrack.name + " dieCount: " + dieCount + " / " + dieCountToShowAds + " rebornCount: " + rebornCount + " / " + rebonrCountToShowAds + "\ntotalPlay: " + GameUIManager.curStage.totalPlay + " totalTime: " + totalPlayTime + "/" + GameUIManager.curStage.totalTime);

            // Every button is hidden here so that CheckResult or DoCheckReborn reveals only the
            // ones that fit the outcome.
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);

            buttonBack.gameObject.SetActive(false);
            buttonNext.gameObject.SetActive(false);
            buttonRestart.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(false);

            title.text = "<size=48>" + GameUIManager.curTrack.name.Trim() + "</size>\n";
            note.text = string.Empty;
            processSlide.value = 0;
            processText.text = string.Empty;
            // Indexed by rank, so the list needs an entry for every rank that can be passed in.
            rankImage.sprite = rankImageList[rank];
            if (rank > 0)
            {
                UIManager.PlaySound("get_star_" + rank);
            }

            dieCountToShowAds = GameUIManager.GetMaxDieCountToShowAds();
            rebonrCountToShowAds = GameUIManager.GetMaxRebornCountToShowAds();

            // Reaching the threshold marks the next stage as unlocked; for example, stage index 4
            // sets 5. Otherwise the earlier value is kept.
            if (rank >= GameUIManager.GetRankToUnlockNewStage())
            {
                GameUIManager.newTrackUnlock = GameUIManager.curStage.index + 1;
            }

            if (GameUIManager.newTrackUnlock > 0)
            {
                // Continues only when the stage's unlockTemp tick value is already in the past.
                if (GameUIManager.curStage.unlockTemp < System.DateTime.Now.Ticks)
                {
                    // Unlocks stage newTrackUnlock + 1 only when the track count (tracks with an
                    // id) is at least that number and the stage is still locked. For example,
                    // newTrackUnlock 5 needs 6 such tracks.
                    if (GameUIManager.newTrackUnlock + 1 <= GameUIManager.UserData.tracks.Count((x) => !string.IsNullOrEmpty(x.id))
                        && GameUIManager.UserData.stages[GameUIManager.newTrackUnlock + 1].unlock == 0)
                    {
                        GameUIManager.UserData.stages[GameUIManager.newTrackUnlock + 1].unlock = 1;
                        GameUIManager.UserData.stages[GameUIManager.newTrackUnlock + 1].unlockTemp = 0;
                        UIToast.ShowUnlock(LocalizationHelper.Key("Unlocked") + " “" + GameUIManager.UserData.tracks[GameUIManager.newTrackUnlock + 1].name.Trim() + "”...");
                        // The first argument is true only on the path that just unlocked a stage.
                        GameUIManager.SaveUserData(true, score, perfect, rank, process);
                    }
                    else
                    {
                        GameUIManager.SaveUserData(false, score, perfect, rank, process);
                    }
                }
                else
                {
                    GameUIManager.SaveUserData(false, score, perfect, rank, process);
                }
            }
            else
            {
                GameUIManager.SaveUserData(false, score, perfect, rank, process);
            }
            GameUIManager.SetUserProperties();
        }
        catch (System.Exception e)
        {
            // Only the message is logged; the popup still animates and continues below.
            UILogView.LogError("[GameOver] Exception: " + e.Message);
        }
        anim.Show(false, null, () =>
        {
            int lastTickedPercent = 0;
            int wholePercent = 0;
            // Duration is perfect/100 clamped to 0.25–0.75 s; for example, 90 gives 0.75 s and 20
            // gives 0.25 s.
            if (rank == 3)
            {
                DOVirtual.Float(0, perfect, Mathf.Clamp(perfect * (1f / 100f), 0.25f, 0.75f), (p) =>
                {
                    title.text = "<size=48>" + GameUIManager.curTrack.name.Trim() + "</size>\n";
                    title.text += (int)p + "% " + LocalizationHelper.Key("perfect");

                    wholePercent = Mathf.FloorToInt(p);
                    // Plays one tick sound each time the whole-number percent changes; a tween
                    // from 0 to 3.4 ticks at 1, 2 and 3.
                    if (lastTickedPercent != wholePercent)
                    {
                        UIManager.PlaySound("sfx_progress_count");
                        lastTickedPercent = wholePercent;
                    }
                }).OnComplete(() =>
                {
                    CheckResult(score, perfect, rank, process);
                });
            }
            else
            {
                // Rank is clamped to 0–2 to index the next checkpoint. For example, a threshold of
                // 66.7 floors to 66, and with process 40 the title counts up to 26.
                nextProcess = Mathf.FloorToInt(MapRegenaration.instance.realCheckpointProcess[Mathf.Clamp(rank, 0, 2)]) - process;
                DOVirtual.Float(0, nextProcess, Mathf.Clamp(nextProcess * (1f / 100f), 0.25f, 0.75f), (p) =>
                {
                    title.text = "<size=48>" + GameUIManager.curTrack.name.Trim() + "</size>\n";
                    title.text += LocalizationHelper.Key("NeedMore") + " " + (int)p + "% " + LocalizationHelper.Key("toGet") + " " + (rank + 1) + " " + LocalizationHelper.Key("stars");

                    wholePercent = Mathf.FloorToInt(p);
                    if (lastTickedPercent != wholePercent)
                    {
                        UIManager.PlaySound("sfx_progress_count");
                        lastTickedPercent = wholePercent;
                    }
                }).OnComplete(() =>
                {
                    CheckResult(score, perfect, rank, process);
                });
            }
        });
    }

    /// <summary>
    /// Drains whichever reborn timer is visible by 0.0025 per frame, which is 400 unpaused frames
    /// from full. Draining pauses while the toast is showing. When the timer reaches zero, the
    /// final buttons appear and the reborn buttons are hidden. The ad check runs only if the player
    /// did not tap reborn.
    /// </summary>
    IEnumerator DoCheckReborn()
    {
        isClickReborn = false;
        timerRebornByAds.fillAmount = 1;
        timerRebornByNone.fillAmount = 1;

        if (buttonRebornByAds.gameObject.activeSelf)
        {
            while (timerRebornByAds.fillAmount > 0f)
            {
                if (UIToast.anim.state != UIAnimation.State.IsShow)
                {
                    timerRebornByAds.fillAmount -= 0.0025f;
                }
                yield return null;
            }
        }
        else if (buttonRebornByNone.gameObject.activeSelf)
        {
            while (timerRebornByNone.fillAmount > 0f)
            {
                if (UIToast.anim.state != UIAnimation.State.IsShow)
                {
                    timerRebornByNone.fillAmount -= 0.0025f;
                }
                yield return null;
            }
        }

        note.text = perfectStatus;
        buttonBack.gameObject.SetActive(true);
        buttonRestart.gameObject.SetActive(true);
        // Next replaces Share when a new track was unlocked.
        if (GameUIManager.newTrackUnlock > 0)
        {
            buttonNext.gameObject.SetActive(true);
            buttonShare.gameObject.SetActive(false);
        }
        else
        {
            buttonNext.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(true);
        }

        buttonRebornByNone.gameObject.SetActive(false);
        buttonRebornByAds.gameObject.SetActive(false);

        if (!isClickReborn)
        {
            CheckDieToShowSkipAds();
        }
    }

    public void ResetDieCount()
    {
        dieCount = 0;
    }

    public void ResetRebornCount()
    {
        rebornCount = 0;
    }

    /// <summary>
    /// rebornCount grows only for players who still see ads, while dieCount drops by one but never
    /// below 0.
    /// </summary>
    public void AddRebornCount()
    {
        if (!GameUIManager.UserData.removedAds)
        {
            rebornCount++;
        }

        if (dieCount > 0)
        {
            dieCount--;
        }
        isClickReborn = true;
    }

    /// <summary>
    /// Check result rank to show button
    /// </summary>
    public void CheckResult(int score, int perfect, int rank, int process)
    {
        // Rank 0 offers no reborn and goes straight to the ad check.
        if (rank == 0)
        {
            //Can't Pass: Ranked 0 (0 star)
            buttonBack.gameObject.SetActive(true);
            buttonNext.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(true);
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);
            buttonRestart.gameObject.SetActive(true);

            note.text = string.Empty;
            CheckDieToShowSkipAds();
        }
        else if (rank == 1 || rank == 2)
        {
            // Once the reborn limit is reached without ads removed, reborn is not offered and the
            // final buttons show right away.
            if (!GameUIManager.UserData.removedAds && rebornCount >= GameUIManager.GetMaxRebornCountToShowAds())
            {
                buttonRebornByAds.gameObject.SetActive(false);
                buttonRebornByNone.gameObject.SetActive(false);
                buttonBack.gameObject.SetActive(true);
                if (GameUIManager.newTrackUnlock > 0)
                {
                    buttonNext.gameObject.SetActive(true);
                }
                else
                {
                    buttonNext.gameObject.SetActive(false);
                }

                buttonRestart.gameObject.SetActive(true);
                note.text = string.Empty;
                CheckDieToShowSkipAds();
            }
            else
            {
                buttonRebornByAds.gameObject.SetActive(false);
                // Otherwise a reborn is offered, with a countdown that decides when the final
                // buttons appear.
                buttonRebornByNone.gameObject.SetActive(true);
                note.text = LocalizationHelper.Key("ContinueFromLastCheckpoint");
                StartCoroutine(DoCheckReborn());
            }
        }
        else if (rank == 3)//show perfect
        {
            // A perfect result hides Back and always offers Next.
            buttonBack.gameObject.SetActive(false);
            buttonNext.gameObject.SetActive(true);
            buttonRestart.gameObject.SetActive(true);
            buttonShare.gameObject.SetActive(true);
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);

            //Perfect Pass:
            note.text = perfectStatus;

            CheckDieToShowSkipAds();
        }
    }

    public void CheckDieToShowSkipAds()
    {
        // Players with ads removed skip this whole step, so rebornCount is also not reset for
        // them.
        if (GameUIManager.UserData.removedAds) return;

        //Reset rebornCount to 0
        rebornCount = 0;

        // Play time is turned into extra deaths once it passes the threshold. For example, 150
        // adds 150/60 = 2, while 40 gives 0 and adds 1.
        if (totalPlayTime > dieCountToShowAds)
        {
            int extraCountPlus = (int)(totalPlayTime / 60);
            if (extraCountPlus >= 1)
            {
                dieCount += extraCountPlus;
            }
            else
            {
                dieCount++;
            }
            totalPlayTime = 0;
        }

        if (currentRank >= 3
            || dieCount >= dieCountToShowAds && rebornCount < GameUIManager.GetMaxRebornCountToShowAds())
        {
            adSkip.Show(null, null);
        }
        else
        {
            adSkip.Show(null, null);
        }
    }

    /// <summary>
    /// Halves what is left of the visible timer, for example 0.6 becomes 0.3. The Cancel analytics
    /// event is sent only for the ad timer.
    /// </summary>
    public void RemoveRebornCountdown()
    {
        if (buttonRebornByAds.gameObject.activeSelf && timerRebornByAds.fillAmount > 0)
        {
            timerRebornByAds.fillAmount -= timerRebornByAds.fillAmount / 2;
            if (AnalyticsHelper.instance != null)
            {
                AnalyticsHelper.instance.ShowAd_ToReborn("Cancel");
            }
        }
        else if (buttonRebornByNone.gameObject.activeSelf && timerRebornByNone.fillAmount > 0)
        {
            timerRebornByNone.fillAmount -= timerRebornByNone.fillAmount / 2;
        }
    }

    public void BackToMain()
    {
        // Back and Next both hide the popup and then return through BackFromGamePlay.
        anim.Hide(() =>
        {
            GameUIManager.instance.BackFromGamePlay();
        });
    }

    public void NextToMain()
    {
        anim.Hide(() =>
        {
            GameUIManager.instance.BackFromGamePlay();
        });
    }

    public void Restart()
    {
        anim.Hide(() =>
        {
            // After the hide animation, touch input is turned back on and any running reborn timer
            // is halved.
            MapRegenaration.instance.player.EnableTouch(true);
            RemoveRebornCountdown();
        });
    }

    public void ShowAds()
    {
        adSkip.Load(true);
    }
}
