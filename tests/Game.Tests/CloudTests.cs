// Google Play Games: the account button signs in or out and syncs the progress with the cloud save (a file
// kept by the stand-in), the leaderboard and achievements buttons report to the platform.
using System.IO;
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using Xunit;

public class CloudTests
{
    static UserData User => GameUIManager.UserData;
    static string CloudFile => Path.Combine(Play.DataPath, "gpg-saves", "progress.bin");
    static PlayerOnCloud Cloud => JsonUtility.FromJson<PlayerOnCloud>(File.ReadAllText(CloudFile));

    /// <summary>Local progress as if played: perfects in total and the first stage's best.</summary>
    static void SetProgress(long perfects, int rank)
    {
        User.totalPerfect = perfects;
        User.stages[1].rank = rank;
        User.stages[1].perfect = (int)perfects;
    }

    static bool SignedIn => Play.Screen().Contains("Toggle authenticated on");

    [Fact]
    public void SignInUploadsAndAfterAResetTheCloudCopyComesBack()
    {
        Play.Boot();
        SetProgress(40, 2);
        User.vip = true; // as bought
        Play.Do("click buttonAccount", "wait 1");
        Assert.True(SignedIn);
        Assert.Contains("LOAD from Client and SAVE to Cloud", Play.Log);
        Assert.Equal(40, Cloud.totalPerfect);
        Assert.Equal(2, Cloud.stages[1].rank);
        Assert.Contains("Button buttonAccount\n", Play.Screen()); // usable again, the loading toast gone

        Play.Do("click buttonSettings", "wait 1", "click buttonReset", "wait 1", "click okButton", "wait 8", "click closeSettings", "wait 1");
        Assert.Equal(0, User.totalPerfect);
        Assert.Equal(0, User.stages[1].rank);
        Assert.False(User.vip);

        Play.Do("click buttonAccount", "wait 1");
        Assert.False(SignedIn);
        Play.Do("click buttonAccount", "wait 1");
        Assert.True(SignedIn);
        Assert.Contains("LOAD from Cloud and SAVE to Client", Play.Log);
        Assert.Equal(40, User.totalPerfect);
        Assert.Equal(2, User.stages[1].rank);
        Assert.True(User.vip);
        Assert.Contains("\"40% Perfect\"", Play.Screen());
    }

    // The copy with more perfects wins; stage bests take the higher of both; the winner ends up on both sides.
    [Theory]
    [InlineData(30, 10)]
    [InlineData(10, 30)]
    public void SignInMergesTheCopyWithMorePerfects(long cloud, long local)
    {
        Play.Boot();
        SetProgress(cloud, cloud > local ? 3 : 1);
        Play.Do("click buttonAccount", "wait 1", "click buttonAccount", "wait 1");
        Assert.False(SignedIn);
        SetProgress(local, cloud > local ? 1 : 3);
        Play.Do("click buttonAccount", "wait 1");

        long best = System.Math.Max(cloud, local);
        Assert.Equal(best, User.totalPerfect);
        Assert.Equal(3, User.stages[1].rank);
        Assert.Equal(best, Cloud.totalPerfect);
        Assert.Equal(3, Cloud.stages[1].rank);
    }

    // A track id that is not ASCII is saved as it is, and the cloud copy's progress finds its stage again.
    [Fact]
    public void ATrackIdThatIsNotAsciiKeepsItsProgressThroughTheCloud()
    {
        Play.Boot("{\"contents\":{\"0\":{\"index\":0,\"id\":\"Café Ñandú\",\"name\":\"Café\",\"isPublished\":true}}}");
        SetProgress(30, 3);
        Play.Do("click buttonAccount", "wait 1", "click buttonAccount", "wait 1");
        Assert.Equal("Café Ñandú", Cloud.stages[1].id);
        SetProgress(10, 1);
        Play.Do("click buttonAccount", "wait 1");
        Assert.Equal(3, User.stages[1].rank);
    }

    // Signed in, progress saved for the cloud (a rewarded video's lives) reaches the cloud save; signed out it does not.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CloudSavedProgressIsUploadedOnlyWhenSignedIn(bool signedIn)
    {
        Play.Boot();
        Play.Do("click buttonAccount", "wait 1");
        if (!signedIn) Play.Do("click buttonAccount", "wait 1");
        SetProgress(25, 1);
        Play.Do("click buttonShop", "wait 1", "click buttonWatchAdLife", "wait 1");
        Assert.Equal(signedIn ? 25 : 0, Cloud.totalPerfect);
    }

    // A cloud load that finds no save leaves the cloud free: the next progress is still uploaded.
    [Fact]
    public void ACloudLoadWithNoSaveLetsLaterSavesThrough()
    {
        Play.Boot();
        Play.Do("click buttonAccount", "wait 1");
        File.Delete(CloudFile);
        GameUIManager.instance.GPGLoad(); // nothing in the game calls it
        Play.Do("wait 1");
        SetProgress(25, 1);
        Play.Do("click buttonShop", "wait 1", "click buttonWatchAdLife", "wait 1");
        Assert.Equal(25, Cloud.totalPerfect);
    }

    [Fact]
    public void LeaderboardReportsThePerfectTotalAndAchievementsAreIncremented()
    {
        Play.Boot();
        SetProgress(37, 3);
        Play.Do("click buttonLeaderboard", "wait 1");
        Assert.Empty(PlayGamesPlatform.Scores); // signed out: nothing is reported

        Play.Do("click buttonAccount", "wait 1", "click buttonLeaderboard", "wait 1");
        Assert.Equal("LEADERBOARD_PERFECT_ID", Assert.Single(PlayGamesPlatform.Scores).Key);
        Assert.Equal(37, PlayGamesPlatform.Scores[0].Value);
        Assert.Contains("LeaderboardUIShow: Valid", Play.Log);

        User.stages[2].unlock = 1;
        User.stages[1].totalPlay = 4;
        Play.Do("click buttonAchievements", "wait 1");
        var steps = PlayGamesPlatform.Achievements.ToDictionary(a => a.Key, a => a.Value.CurrentSteps);
        Assert.Equal(User.stages.Count(s => s.unlock == 1) - 1, steps["ACHIEVEMENT_SING_A_SONG_ID"]);
        Assert.Equal(1, steps["ACHIEVEMENT_THREE_STARS_ID"]);
        Assert.Equal(User.stages.Sum(s => s.rank), steps["ACHIEVEMENT_COLLECT_STARS_ID"]);
        Assert.Equal(4, steps["ACHIEVEMENT_TOTAL_PLAY_ID"]);
    }

    // Signed out, an achievement that is not incremental is signed in for and then unlocked, not stepped.
    [Fact]
    public void AnAchievementThatNeedsASignInIsUnlockedWhenItIsNotIncremental()
    {
        Play.Boot();
        var first = PlayGamesPlatform.Achievements["ACHIEVEMENT_FIRST_ID"] = new Achievement { Id = "ACHIEVEMENT_FIRST_ID", IsIncremental = false };
        bool done = false;
        GooglePlayGamesHelper.instance.AchievementIncrementing(ok => done = ok, first.Id, 1, requireSignIn: true);
        Assert.True(done);
        Assert.True(first.IsUnlocked);
    }
}
