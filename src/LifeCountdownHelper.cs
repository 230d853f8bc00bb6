/*
 * Tracks a life counter with a timed refill and a separate unlimited-life timer, all kept in
 * GameUIManager.UserData, and shows them in one Text. StartUpdate runs a coroutine that waits for
 * GameUIManager and its user data, calls Check to credit the time passed since updateTime, then
 * ticks both timers once per second and redraws the text. StopUpdate stamps updateTime so that the
 * next Check can measure the gap. The static helpers reach the object through the instance set in
 * Awake.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LifeCountdownHelper : MonoBehaviour
{
    public Text lifeText;

    public static LifeCountdownHelper instance;
    public static readonly string lifeFormat = "{0}/{1}";

    private string timeStr = string.Empty;
    private string hh = string.Empty;
    private string mm = string.Empty;
    private string ss = string.Empty;

    /// <summary>
    /// Filled by Check from the game config and the elapsed time; secondsToMaxLife reads maxLife
    /// and timePerLife, so it gives 0 until Check has run.
    /// </summary>
    private static int seconds;
    private static int maxLife;
    private static int timePerLife;
    private static int getLifeByTime;

    /// <summary>
    /// Get time in seconds until lives are full again
    /// </summary>
    public static int secondsToMaxLife
    {
        get
        {
            if (GameUIManager.UserData != null && maxLife > GameUIManager.UserData.currentLife)
            {
                // Example: lifeMax 5, currentLife 2, lifeBySeconds 1800 gives 3 * 1800 = 5400
                // seconds; whole periods are counted, ignoring how far the running countdown has
                // got.
                return (maxLife - GameUIManager.UserData.currentLife) * timePerLife;
            }
            else
            {
                return 0;
            }
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void StartUpdate()
    {
        // Stopping first keeps a single CountdownUpdate loop; two loops would tick the timers
        // twice each second.
        StopAllCoroutines();
        StartCoroutine(CountdownUpdate());
    }

    public void StopUpdate()
    {
        if (GameUIManager.instance != null && GameUIManager.UserData != null)
        {
            // Check subtracts this stamp from the current time, so calling this before pausing
            // lets the next StartUpdate credit the gap.
            GameUIManager.UserData.updateTime = System.DateTime.Now.ToString();
        }
        StopAllCoroutines();
    }

    /// <summary>
    /// Catches up lives and timers for the time since updateTime (none when it is not a date, as the
    /// "0" of a profile never saved); needs lifeBySeconds to be non-zero, or the division throws.
    /// </summary>
    public void Check()
    {
        if (GameUIManager.instance != null && GameUIManager.UserData != null)
        {
            maxLife = GameUIManager.GameConfig.lifeMax;
            timePerLife = GameUIManager.GameConfig.lifeBySeconds;

            seconds = DateTime.TryParse(GameUIManager.UserData.updateTime, out DateTime updateTime) ? (int)(System.DateTime.Now - updateTime).TotalSeconds : 0;
            if (seconds < 0)
            {
                seconds = 0;
            }
            // Example with timePerLife 1800, 4000 seconds away and 300 left on the countdown: 4000
            // / 1800 gives 2 lives with 400 left over; 400 >= 300 adds a third and lifts the
            // countdown to 2100, which the step below cuts to 2100 - 400 = 1700. With 500 left
            // instead, 2 lives come and the countdown ends at 100.
            getLifeByTime = seconds / timePerLife;
            // Leftover seconds that reach the running countdown finish it: one more life, and the
            // countdown wraps into the next period.
            if (GameUIManager.UserData.currentLifeCountDown > 0 && seconds % timePerLife >= GameUIManager.UserData.currentLifeCountDown)
            {
                getLifeByTime++;
                GameUIManager.UserData.currentLifeCountDown += timePerLife;
            }

            // A life count already above the maximum is left as it is, not clamped down.
            if (GameUIManager.UserData.currentLife <= maxLife)
            {
                GameUIManager.UserData.currentLife = Mathf.Clamp(GameUIManager.UserData.currentLife + getLifeByTime, 0, maxLife);
            }
            // Once full, no countdown runs; otherwise the leftover seconds come off the countdown,
            // kept within 0 to timePerLife.
            GameUIManager.UserData.currentLifeCountDown = GameUIManager.UserData.currentLife >= maxLife ? 0 :
                Mathf.Clamp(GameUIManager.UserData.currentLifeCountDown - (seconds % timePerLife), 0, timePerLife);

            // With no lives and no countdown the refill would stall, so a full period is started.
            if (GameUIManager.UserData.currentLife == 0 && GameUIManager.UserData.currentLifeCountDown == 0)
            {
                GameUIManager.UserData.currentLifeCountDown = timePerLife;
            }

            // The unlimited-life timer loses the whole absence, stopping at zero.
            if (GameUIManager.UserData.infinityLifeCountDown > seconds)
            {
                GameUIManager.UserData.infinityLifeCountDown -= seconds;
            }
            else
            {
                GameUIManager.UserData.infinityLifeCountDown = 0;
            }
        }
    }

    /// <summary>
    /// Update ui/text
    /// </summary>
    public void UpdateLifeText()
    {
        try
        {
            timeStr = string.Empty;
            if (GameUIManager.instance != null && GameUIManager.UserData != null)
            {
                // Unlimited lives show 999+ with the time left as hours, minutes and seconds;
                // hours do not wrap, so 3725 seconds shows 01:02:05.
                if (GameUIManager.UserData.infinityLifeCountDown > 0)
                {
                    hh = (GameUIManager.UserData.infinityLifeCountDown / 3600).ToString("00");
                    mm = ((GameUIManager.UserData.infinityLifeCountDown / 60) % 60).ToString("00");
                    ss = (GameUIManager.UserData.infinityLifeCountDown % 60).ToString("00");
                    if (GameUIManager.UserData.vip)
                    {
                        lifeText.text = "999+\n<size=16>VIP</size>";
                    }
                    else
                    {
                        lifeText.text = "999+\n" + "<size=16>" + hh + ":" + mm + ":" + ss + "</size>";
                    }
                }
                else
                {
                    // Otherwise the text is current/maximum, with the countdown as minutes:seconds
                    // below it only while one runs; 125 seconds shows 02:05.
                    if (GameUIManager.UserData.currentLifeCountDown != 0)
                    {
                        string m = (GameUIManager.UserData.currentLifeCountDown / 60).ToString("00");
                        string s = (GameUIManager.UserData.currentLifeCountDown % 60).ToString("00");
                        timeStr = "\n<size=16>" + m + ":" + s + "</size>";
                    }
                    lifeText.text = string.Format(lifeFormat, GameUIManager.UserData.currentLife, GameUIManager.GetMaxLife()) + timeStr;
                }
            }
        }
        catch (Exception e)
        {
            // Errors while drawing are logged and not rethrown, so the countdown loop keeps
            // running.
            Debug.Log("LifeCountdownHelper/UpdateLifeText: " + e.Message + " at " + e.StackTrace);
        }
    }

    /// <summary>
    /// Makes life infinity
    /// </summary>
    /// <param name="minutes">Minutes</param>
    public static void InfiniteLife(int minutes, bool emitParticle = true)
    {
        if (instance != null)
        {
            // StopUpdate stamps updateTime now, so the Check run by StartUpdate sees almost no
            // elapsed time and does not drain the added minutes.
            instance.StopUpdate();
            GameUIManager.UserData.currentLife = 15;
            GameUIManager.UserData.currentLifeCountDown = 0;
            GameUIManager.UserData.infinityLifeCountDown += (long)TimeSpan.FromMinutes(minutes).TotalSeconds;

            instance.StartUpdate();
        }
    }

    public static void AddLife(int life)
    {
        int maxLife = GameUIManager.GetMaxLife();
        GameUIManager.UserData.currentLife += life;
        // Only a one-life gain is capped at the maximum; a larger gain keeps the surplus. Either
        // way, reaching the maximum ends the refill countdown.
        if (GameUIManager.UserData.currentLife >= maxLife)
        {
            if (life == 1)
            {
                GameUIManager.UserData.currentLife = maxLife;
            }
            GameUIManager.UserData.currentLifeCountDown = 0;
        }
        instance.UpdateLifeText();
    }

    public static void ReduceLife()
    {
        // No life is lost while unlimited lives run or when none are left.
        if (GameUIManager.UserData.infinityLifeCountDown <= 0 && GameUIManager.UserData.currentLife > 0)
        {
            GameUIManager.UserData.currentLife--;

            // A countdown already running is kept, so losing a second life does not restart it.
            if (GameUIManager.UserData.currentLifeCountDown == 0 && GameUIManager.UserData.currentLife < GameUIManager.GetMaxLife())
            {
                GameUIManager.UserData.currentLifeCountDown = GameUIManager.GetTimePerLife();
            }
        }

        instance.UpdateLifeText();
    }

    private IEnumerator CountdownUpdate()
    {
        while (GameUIManager.instance == null || GameUIManager.UserData == null)
        {
            yield return null;
        }

        Check();
        UpdateLifeText();

        while (true)
        {
            // For VIP this branch holds with the counter at zero too; the counter stops there.
            if (GameUIManager.UserData.infinityLifeCountDown > 0 || GameUIManager.UserData.vip)
            {
                if (GameUIManager.UserData.infinityLifeCountDown > 0) GameUIManager.UserData.infinityLifeCountDown -= 1;
                UpdateLifeText();
                yield return new WaitForSeconds(1);
            }
            else
            {
                // Each tick takes one second off the refill countdown; reaching zero grants a life
                // through AddLife, which also redraws.
                if (GameUIManager.UserData.currentLifeCountDown > 0)
                {
                    GameUIManager.UserData.currentLifeCountDown -= 1;
                    if (GameUIManager.UserData.currentLifeCountDown == 0)
                    {
                        AddLife(1);
                    }
                    else
                    {
                        UpdateLifeText();
                    }
                    yield return new WaitForSeconds(1);
                }
                else
                {
                    // With no countdown, a new period starts if lives are below the maximum; this
                    // path waits only one frame, so the new countdown begins at once.
                    GameUIManager.UserData.currentLifeCountDown = 0;
                    if (GameUIManager.UserData.currentLife < GameUIManager.GetMaxLife())
                    {
                        GameUIManager.UserData.currentLifeCountDown = GameUIManager.GetTimePerLife();
                    }
                    yield return null;
                }
            }
        }
    }
}
