// Lives: a start spends one, the countdown gives them back (also for the time away), videos give more,
// infinite lives spend nothing.
using System;
using Firebase.Analytics;
using Xunit;

public class LivesTests
{
    static string Database(int secondsPerLife = 10) =>
        "{\"config\":{\"lifeMax\":15,\"lifeBySeconds\":" + secondsPerLife + ",\"lifeEachWatchAds\":5,\"lifeInfinityInHour\":24}}";

    /// <summary>The lives display on the top menu (shown again by a pause in play).</summary>
    static string Lives()
    {
        var screen = Play.Screen();
        int at = screen.IndexOf("Lives: \"");
        Assert.True(at >= 0, "no lives display\n" + screen);
        return screen.Substring(at + 8, screen.IndexOf('\n', at) - at - 9);
    }

    /// <summary>Loads the centred stage and taps to start; the MIDI is parsed in real time on its thread.</summary>
    static void Start()
    {
        Play.Load();
        Assert.True(Play.Screen().Contains("buttonPause"), "the stage did not load\n" + Play.Log);
        Play.Do("tap", "wait 1");
    }

    [Fact]
    public void AStartSpendsALife_ItComesBackAfterLifeBySeconds()
    {
        Play.Boot(Database()); // a fresh profile: never saved, so nothing to catch up
        Assert.Equal("15/15", Lives());
        Start();
        Play.Do("click buttonPause", "wait 1");
        Assert.StartsWith("14/15\\n<size=16>00:0", Lives());
        Play.Do("wait 9");
        Assert.Equal("15/15", Lives());
    }

    // Out of lives, a tap on the tile (StageViewSnap.CheckStageToPlay) or on a loaded stage (PlayerController.CheckCanPlay)
    // shows the notice and spends nothing; the lives display opens the lives box.
    [Fact]
    public void TheLastLifeSpent_TheNextStartShowsTheNotice_TheDisplayOpensTheBox()
    {
        Play.Boot(Database(600));
        Play.EditSaved(u => u.currentLife = 1);
        Start();
        Assert.DoesNotContain("体力不足", Play.Screen());
        Play.Do("wait 8", "click buttonRestart", "wait 1", "tap", "wait 0.5"); // fell off; a new start on the same stage
        Assert.Contains("体力不足", Play.Screen());
        Assert.False(MapRegenaration.instance.player.isStart);
        Play.Do("click buttonPause", "wait 1");
        Assert.StartsWith("0/15", Lives());

        Play.Restart();
        Play.Do("click StageTile(Clone)#1", "wait 1");
        Assert.Contains("体力不足！", Play.Screen());
        Assert.DoesNotContain("buttonPause", Play.Screen());
        Play.Do("click Lives", "wait 1");
        Assert.Contains("Watch a video to get 5 lives", Play.Screen());
    }

    // The catch-up credits whole lives for the time since the last save and takes the rest off the countdown,
    // after a restart (saved data) or on resume (the stamp taken at suspend); a rest that reaches the countdown
    // finishes it, one more life.
    [Theory]
    [InlineData(true, 10, 21)]
    [InlineData(false, 10, 21)]
    [InlineData(true, 1, 13)] // the 1 s left, a whole period, 2 s of the next
    public void TimeAwayGivesLivesBack(bool restart, int countDown, int away)
    {
        Play.Boot(Database());
        Play.EditSaved(u => { u.currentLife = 10; u.currentLifeCountDown = countDown; u.updateTime = DateTime.Now.AddSeconds(restart ? -away : 0).ToString(); });
        if (!restart)
        {
            Play.Do("suspend");
            GameUIManager.UserData.updateTime = DateTime.Now.AddSeconds(-away).ToString(); // as if suspended that long
            Play.Do("resume", "wait 1"); // the display follows on the countdown's next second
        }
        Assert.StartsWith("12/15\\n<size=16>00:0", Lives()); // 2 lives, part of the next one gone
        Play.Do("wait 6");
        Assert.StartsWith("13/15", Lives());
    }

    [Fact]
    public void AVideoGivesLifeEachWatchAdsLives()
    {
        Play.Boot(Database(600));
        Play.EditSaved(u => { u.currentLife = 3; u.adsIntersititialImpression = 4; });
        Play.Do("click Lives", "wait 1", "click buttonVideoLives", "wait 1");
        Assert.StartsWith("8/15", Lives());
        // The video counts as a rewarded impression, not an interstitial one.
        Assert.Equal("1", FirebaseAnalytics.UserProperties["pro_rad_imp"]);
        Assert.Equal(4, GameUIManager.UserData.adsIntersititialImpression);
    }

    // A VIP whose unlimited play has run out: the counter stays at zero, so unlimited play granted later counts in full.
    [Fact]
    public void AVipWithNoUnlimitedPlayLeftGetsAllOfALaterGrant()
    {
        Play.Boot(Database());
        Play.EditSaved(u => u.vip = true);
        Play.Do("wait 90");
        LifeCountdownHelper.InfiniteLife(1); // as a gift's clamp grants it
        Play.Do("wait 1");
        Assert.StartsWith("999+\\n<size=16>VIP", Lives());
    }

    [Fact]
    public void InfiniteLivesShowTheirCountdown_AStartSpendsNothing()
    {
        Play.Boot(Database());
        Play.Do("push infinityLife 1", "wait 1"); // an hour, from a push message
        Assert.StartsWith("999+\\n<size=16>00:59:5", Lives());
        Start();
        Play.Do("click buttonPause", "wait 1");
        Assert.StartsWith("999+", Lives());
        Assert.Equal(15, GameUIManager.UserData.currentLife);
    }
}
