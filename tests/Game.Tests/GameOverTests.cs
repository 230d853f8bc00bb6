// The game-over popup (result, unlock, revive, restart, back and next), pause and the back key, suspend.
using System.Linq;
using Xunit;

public class GameOverTests
{
    static PlayerController Player => MapRegenaration.instance.player;
    /// <summary>
    /// Progress is the check-point slider value. Tests compare it with realCheckpointProcess
    /// entries, so both share one scale.
    /// </summary>
    static float Progress => MapRegenaration.instance.checkPointSlider.slider.value;
    static Stage StageNumb(int numb) => GameUIManager.UserData.stages.First(s => s.numb == numb); // numb 0 is the start pad
    static UnityEngine.AudioSource Music => UIManager.instance.musicAudioSource;
    /// <summary>
    /// True once any ad whose name starts with "interstitial" has been shown during the test.
    /// </summary>
    static bool Interstitial => IronSource.Shown.Any(s => s.StartsWith("interstitial"));

    /// <summary>A new user loads the first stage and starts it on autoplay.</summary>
    static void StartWithAutoplay()
    {
        Play.Boot();
        Play.Load("StageTile(Clone)#1");
        // Autoplay is switched on after the stage loads and before the tap that starts the run.
        Play.Settings("toggle autoPlay on");
        Play.Do("tap");
    }

    [Theory]
    [InlineData("buttonRebornByNone", true)]
    [InlineData("buttonRestart", false)]
    public void AfterOneStarReviveGoesOnFromTheStarAndRestartFromTheStart(string button, bool fromStar)
    {
        StartWithAutoplay();
        Play.Do("wait 25", "click buttonPause", "wait 1"); // past the first star; then the next turn is missed
        // Autoplay goes off while paused, so on resume the next turn is a fall with one star
        // reached.
        Play.Settings("toggle autoPlay off");
        Play.Do("click buttonResume", "wait 8");
        var screen = Play.Screen();
        Assert.Contains("to get 2 stars", screen);
        Assert.Contains("Continue from the last checkpoint?", screen);
        Assert.Contains("buttonRebornByNone", screen);
        // One star gives rank 1 and the rank1 sprite.
        Assert.Equal(1, GameUIManager.curStage.rank);
        Assert.Equal("rank1", PopupGameOver.instance.rankImage.sprite.name);
        Assert.Equal(0, StageNumb(2).unlock); // one star does not unlock the next stage
        if (!fromStar)
        {
            Play.Do("wait 7"); // the countdown runs out: the normal buttons and the interstitial
            screen = Play.Screen();
            Assert.DoesNotContain("buttonRebornByNone", screen);
            Assert.Contains("buttonBack", screen);
            Assert.True(Interstitial);
        }
        // Before any new start, both buttons leave the player waiting for a tap.
        Play.Do("click " + button, "wait 2");
        var star = MapRegenaration.instance.realCheckpointProcess[0];
        // Worked range: a revive puts progress within 1 of the first star's checkpoint, and a
        // restart puts it below 1, the start.
        if (fromStar) Assert.InRange(Progress, star - 1, star + 1);
        else Assert.True(Progress < 1);
        Assert.False(Player.isStart);
        Play.Settings("toggle autoPlay on");
        // Autoplay and a tap start the run again.
        Play.Do("tap", "wait 4");
        Assert.True(Player.isStart);
        // After a revive, 4 s move progress more than 2 past the star. After a restart it lies
        // between 1 and the star.
        if (fromStar) Assert.True(Progress > star + 2);
        else Assert.InRange(Progress, 1, star - 1);
        // Two starts, the run and the second start, so two lives are gone; a single run leaves 14.
        Assert.Equal(13, GameUIManager.UserData.currentLife); // each start spends a life
        Assert.Equal(!fromStar, Interstitial); // a revive skips the ad
    }

    [Fact]
    public void ThreeStarsShowNextWhichReturnsToTheListWithTheNextStageUnlockedAndSaved()
    {
        StartWithAutoplay();
        Assert.Equal(0, StageNumb(2).unlock);
        // 70 s of autoplay finishes the stage with three stars.
        Play.Do("wait 70");
        var screen = Play.Screen();
        Assert.Contains("buttonNext", screen);
        Assert.DoesNotContain("buttonBack", screen);
        Assert.Equal("rank3", PopupGameOver.instance.rankImage.sprite.name);
        var note = PopupGameOver.instance.note.text; // perfectMesList_N of the run's best perfect rank
        // The note must be resolved text, not the raw key.
        Assert.True(note.Length > 0 && !note.StartsWith("perfectMesList"), note);
        Assert.True(Interstitial);
        // Stage 2 is unlocked as soon as the popup shows, before Next is clicked.
        Assert.Equal(1, StageNumb(2).unlock);
        // With three stars there is no back button, so the back key leaves the popup in place.
        Play.Do("back", "wait 1"); // without a back button the popup stays
        Assert.Contains("buttonNext", Play.Screen());
        Play.Do("click buttonNext", "wait 3");
        screen = Play.Screen();
        Assert.Contains("List Stages 2/7", screen); // scrolled to the stage just unlocked
        Assert.DoesNotContain("buttonPause", screen);
        Assert.False(GameUIManager.instance.gameContent.activeSelf);
        Assert.Equal(StageNumb(2), GameUIManager.curStage); // the new stage is the current one
        // The best score, rank 3 and process 100 read after the restart show that the finished run
        // was saved.
        var score = StageNumb(1).bestScore;
        Assert.True(score > 0);
        Play.Restart();
        Assert.Equal(1, StageNumb(2).unlock);
        Assert.Equal(3, StageNumb(1).rank);
        Assert.Equal(100, StageNumb(1).process);
        Assert.Equal(score, StageNumb(1).bestScore);
    }

    [Theory]
    [InlineData("back")]
    [InlineData("click buttonBack")]
    public void BackOnTheGameOverReturnsToTheList(string command)
    {
        Play.Boot();
        Play.Load("StageTile(Clone)#1");
        Play.Do("tap", "wait 9"); // no taps: a fall at the first turn, no star
        Assert.Contains("buttonBack", Play.Screen());
        // The back key and the back button are checked against the same outcome.
        Play.Do(command, "wait 3");
        var screen = Play.Screen();
        Assert.Contains("List Stages 1/7", screen);
        Assert.DoesNotContain("buttonBack", screen);
        Assert.DoesNotContain("buttonPause", screen);
        Assert.False(GameUIManager.instance.gameContent.activeSelf);
        // A fall with no star leaves stage 2 locked.
        Assert.Equal(0, StageNumb(2).unlock);
    }

    [Fact]
    public void BackPausesPlayAndItsMusicAndBackAgainResumes()
    {
        StartWithAutoplay();
        // Back during play pauses: the top menu replaces the pause button and the music stops.
        Play.Do("wait 5", "back", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("buttonResume", screen);
        Assert.Contains("buttonSettings", screen); // the top menu
        Assert.DoesNotContain("buttonPause", screen);
        Assert.True(Player.isPause);
        Assert.False(Music.isPlaying);
        var at = Progress;
        Play.Do("wait 3");
        // Progress holds still over 3 s, so the run itself is paused, not only the screen.
        Assert.Equal(at, Progress);
        Play.Do("back", "wait 3");
        Assert.Contains("buttonPause", Play.Screen());
        Assert.True(Music.isPlaying);
        // After resuming, 3 s move progress more than 2.
        Assert.True(Progress > at + 2);
    }

    [Fact]
    public void BackInMidJumpPausesOnTheLanding()
    {
        StartWithAutoplay();
        // Frames of 0.016 s are stepped, at most 3600 of them (about 58 s), until the character is
        // in a jump.
        for (int i = 0; i < 3600 && !Player.character.isJumping; i++) Play.Do("wait 0.016");
        Assert.True(Player.character.isJumping);
        Play.Do("back");
        // Back during a jump does not pause at once. The pause comes after the landing, within 1
        // s.
        Assert.False(Player.isPause);
        Play.Do("wait 1");
        Assert.True(Player.isPause);
        Assert.False(Player.character.isJumping);
        Assert.Contains("buttonResume", Play.Screen());
    }

    [Fact]
    public void SuspendMidRunPausesSavesAndSchedulesReminders()
    {
        StartWithAutoplay();
        Play.Do("wait 10", "suspend");
        // UserData is read straight from storage, showing that suspend saved it with the one start
        // counted.
        Assert.Equal(1, StorageHelper.LoadData<UserData>("UserData").totalStart); // saved after the start
        // This log line from the notifier's pause handler marks that reminders were scheduled.
        Assert.Contains("Notifer onPause", Play.Log);
        var at = Progress;
        Play.Do("wait 5", "resume", "wait 2");
        Assert.Contains("buttonResume", Play.Screen());
        Assert.True(Player.isPause);
        Assert.False(Music.isPlaying);
        // At most 0.1 of slider movement is allowed while the game sits paused after resume.
        Assert.InRange(Progress, at, at + 0.1f); // the slider only settles
    }

    [Theory]
    [InlineData("click buttonSettings", "closeSettings")] // a popup
    [InlineData("click Lives", "buttonVideoLives")]       // the message box
    [InlineData("click showButton", "clampButton")]       // the gift box
    public void BackClosesTheTopLayerThenAsksToQuitAndOkQuits(string open, string shown)
    {
        Play.Boot();
        Play.Do(open, "wait 1");
        Assert.Contains(shown, Play.Screen());
        // The first back closes only the open layer, and the stage list stays without the quit
        // question.
        Play.Do("back", "wait 1");
        var screen = Play.Screen();
        Assert.DoesNotContain(shown, screen);
        Assert.DoesNotContain("EXIT THE GAME", screen);
        Assert.Contains("StageTile", screen);
        // A second back, with nothing open, asks to quit, and ok sets Device.Quitted.
        Play.Do("back", "wait 1");
        Assert.Contains("DO YOU WANT TO EXIT THE GAME?", Play.Screen());
        Play.Do("click okButton", "wait 1");
        Assert.True(Device.Quitted);
    }
}
