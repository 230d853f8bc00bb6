// Rate, feedback, share; reset; debug switches; beat pulses; cross-promotion relay; picker; eggs.
using System;
using System.IO;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots a new game through Play, drives it with text commands, and reads the captured
/// console, the screen dump, the analytics log or UserData. An assertion made after Play.Restart
/// checks what is still there once the game has loaded again.
/// </summary>
public class ExtrasTests
{
    // What the commands printed on the console (where Application.OpenURL prints).
    static string Printed(params string[] commands) => Play.Printed(() => Play.Do(commands));

    // Unlocked tiles on the list now (they show their perfect percentage).
    static int Unlocked() => System.Text.RegularExpressions.Regex.Matches(Play.Screen(), "% Perfect").Count;

    /// <summary>
    /// Tests compare with Contains, so this must match the printed OpenURL line character for
    /// character.
    /// </summary>
    const string Store = "[OpenURL] http://play.google.com/store/apps/details?id=com.example.rhythmgame";

    // Rate, feedback, share

    [Theory]
    [InlineData("rateButtonHigh", true)]
    [InlineData("rateLow3", false)]
    public void RateBoxOpensTheStoreOnAHighAnswerAndSavesIt(string answer, bool rated)
    {
        Play.Boot();
        // All four commands run inside one capture, so a store opening caused by the answer is
        // caught in printed.
        var printed = Printed("click buttonRate", "wait 1", "click " + answer, "wait 1");
        Assert.Equal(rated, printed.Contains(Store));
        // Last picks the newest rate event, so the event from this answer is the one counted. Its
        // choice is High for the store answer and Low for rateLow3.
        Assert.Equal(rated ? "High" : "Low", FirebaseAnalytics.Logged.Last(e => e.Name == "rate").Parameters["choice"]);
        // A low answer shows a thank-you message in the box instead of opening the store.
        if (!rated) Assert.Contains("Text  message: \"Thank you!\"", Play.Screen());
        Play.Restart();
        // isRated is read after the restart, so it shows whether the answer survived: true only
        // for the high answer.
        Assert.Equal(rated, GameUIManager.UserData.isRated);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(3, true)] // three stages ranked 2 or more (as play would leave them)
    public void RatingTileOpensTheStoreOnlyForAPlayerWithGoodRanks(int ranked, bool opens)
    {
        Play.Boot();
        // Stages with an empty id are skipped, so only real stages get rank 2. With ranked 3 the
        // first three such stages are ranked; with 0 none change.
        foreach (var s in GameUIManager.UserData.stages.Where(s => !string.IsNullOrEmpty(s.id)).Take(ranked)) s.rank = 2;
        var printed = Printed("click StageTile(Clone)#0", "wait 1", "click StageTile(Clone)#0", "wait 1"); // centre it, then tap it
        // Exactly one outcome happens for the same tile: the store for good ranks, the thank-you
        // message otherwise.
        Assert.Equal(opens, printed.Contains(Store));
        Assert.Equal(!opens, Play.Screen().Contains("Text  message: \"Thank you!\""));
    }

    // The new-version box's close runs nothing, not the action an earlier box left (the rate box's thank-you).
    [Fact]
    public void ClosingTheNewVersionBoxRunsNoEarlierAction()
    {
        Play.Boot();
        // The rate box is answered and given time to finish first, so its thank-you is the action
        // a stale close would run.
        Play.Do("click buttonRate", "wait 1", "click rateButtonHigh", "wait 4");
        GameUIManager.MesBox.ShowNewVersion("com.example.rhythmgame"); // nothing in the game calls it
        Play.Do("wait 1", "click closeButton", "wait 1");
        // Had closeButton run the earlier action, the thank-you text would be on the screen here.
        Assert.DoesNotContain("Thank you!", Play.Screen());
    }

    [Fact]
    public void FeedbackOpensTheMailWithAnEscapedBody()
    {
        Play.Boot();
        var printed = Printed("click buttonAbout", "wait 1", "click buttonFeedback", "wait 1");
        // Spaces and the newline in the subject and body appear percent-escaped as %20 and %0A, so
        // the whole mailto URL is one token.
        Assert.Contains("[OpenURL] mailto:feedback@studio.example?subject=Feedback%20from%20RhythmGame&body=Please%20enter%20your%20message%20here%0A", printed);
        // The device model is in the body, escaped the same way, with the colon as %3A.
        Assert.Contains("Device%20Model%3A%20StandIn%20Phone", printed);
    }

    [Fact]
    public void ShareCapturesTheScreenAndSharesTheFile()
    {
        Play.Boot();
        // The log is cleared so that Single below counts only the share from this click.
        AndroidJavaObject.Log.Clear();
        Play.Do("click buttonAbout", "wait 1", "click buttonShareGame", "wait 2");
        var shot = Path.Combine(Play.DataPath, "screenshot.png");
        // The capture is written as screenshot.png under the data path before it is shared.
        Assert.True(File.Exists(shot));
        var share = Assert.Single(AndroidJavaObject.Log, l => l.StartsWith("[Share] chooser"));
        Assert.Contains("action=\"android.intent.action.SEND\" STREAM=file://" + shot + " type=\"image/png\" SUBJECT=\"RhythmGame\"", share);
        Assert.Contains("details?id=com.example.rhythmgame", share);
        UtilsHelper.ShareText("RhythmGame", "Share", "Come and play"); // nothing in the game calls it
        // ShareText logs its three arguments joined by " | ", and the whole entry is compared.
        Assert.Equal("[Share] RhythmGame | Share | Come and play", AndroidJavaObject.Log.Last());
        GameHelper.instance.ShareScreenshot(""); // no subject: shared all the same, the chooser titled by the text
        // The log is read only after a wait, as after the button share above, which also waited 2
        // s.
        Play.Do("wait 2");
        Assert.StartsWith("[Share] chooser \"Are you better than me?", AndroidJavaObject.Log.Last());
    }

    // Reset

    [Theory]
    [InlineData("okButton", true)]
    [InlineData("cancelButton", false)]
    public void ResetAsksThenWipesTheSavedData(string answer, bool wiped)
    {
        Play.Boot();
        // Both cases start from all five stages unlocked; suspend and resume store that state.
        Play.Do("click buttonSettings", "wait 1", "toggle unlockAll on", "suspend", "resume"); // all unlocked, saved
        // The 6 s wait lets the reset finish and the menu come back before the tiles are counted.
        Play.Do("click buttonReset", "wait 1", "click " + answer, "wait 6");
        // Worked case: ok wipes back to the one default stage unlocked, and cancel keeps all five.
        Assert.Equal(wiped ? 1 : 5, Unlocked());
        Assert.Contains("Button buttonSettings", Play.Screen()); // the menu is back
        Play.Restart();
        // The same count after the restart shows that the wipe, or its absence, reached saved
        // data.
        Assert.Equal(wiped ? 1 : 5, Unlocked());
    }

    // Debug switches

    [Theory]
    [InlineData("on", 5)]  // on unlocks them all
    [InlineData("off", 1)] // off locks every stage past the default ones
    public void UnlockAllSwitchRedrawsTheTiles(string state, int unlocked)
    {
        Play.Boot();
        // The switch is turned off first, so both cases start from the same state before the
        // tested one is applied.
        Play.Do("click buttonSettings", "wait 1", "toggle unlockAll off", "wait 1", "toggle unlockAll " + state, "wait 1");
        // Five is every stage on the list; one is the default stage alone.
        Assert.Equal(unlocked, Unlocked());
    }

    [Theory]
    [InlineData("okButton", true)]
    [InlineData("cancelButton", false)]
    public void ContentTestReloadsFromTheTestContents(string answer, bool switched)
    {
        // The boot data adds a contents_test set with one published track, Test Track, which the
        // normal list does not show.
        Play.Boot("{\"contents_test\": {\"0\": {\"index\": 0, \"id\": \"TestTrack\", \"name\": \"Test Track\", \"isPublished\": true}}}");
        // The switch asks for confirmation. The 8 s wait covers the reload from the test contents
        // after ok.
        Play.Do("click buttonSettings", "wait 1", "toggle contentTest on", "wait 1", "click " + answer, "wait 8");
        Assert.Equal(switched, Play.Screen().Contains("Test Track"));
        Play.Do("click buttonSettings", "wait 1"); // cancel turns the switch back off
        // On reopening, the switch reads on only after ok.
        Assert.Equal(switched, Play.Screen().Contains("Toggle contentTest on"));
    }

    [Fact]
    public void ABSwitchSetsTheGroupWithANoticeInDebugMode()
    {
        Play.Boot();
        Play.Do("click buttonSettings", "wait 1", "toggle ABtesting on", "wait 1");
        // Without debug mode the group is stored as B and no notice appears.
        Assert.Equal("B", GameUIManager.UserData.ABtesting);
        Assert.DoesNotContain("B testing mode...!", Play.Screen());
        Play.Do("toggle debugMode on", "toggle ABtesting off", "wait 0.5");
        Assert.Equal("A", GameUIManager.UserData.ABtesting);
        // With debug mode on, the switch back to A shows a notice. The 0.5 s wait lets it appear
        // before the screen is read.
        Assert.Contains("A testing mode...!", Play.Screen());
    }

    [Theory]
    [InlineData("on", 0.25f)]
    [InlineData("off", 0.125f)] // the track's own speed (0.12), raised to the 0.125 floor
    public void SpeedSliderSetsThePlayersSpeedInDebugModeOnly(string debug, float speed)
    {
        Play.Boot();
        // The slider is set while settings are open, then the stage on tile #1 starts. The 0.1 s
        // wait lets the player take its speed.
        Play.Do("click buttonSettings", "wait 1", "toggle debugMode " + debug, "slide speed 0.25", "click closeSettings", "wait 1",
            "click StageTile(Clone)#1", "wait 0.1");
        // Three decimal places are compared, so float noise in the speed does not fail the test.
        Assert.Equal(speed, MapRegenaration.instance.player.speed, 3);
    }

    // Beat pulses, cross-promotion

    // The largest scale a transform reaches over the next second, after a beat if one is given (raised as the helper
    // raises it: the placeholder audio is silent, so the helper finds none).
    static float Pulse(Func<Transform> target, bool beat = true)
    {
        if (beat) RhythmHelper.instance.OnRhythm.Invoke();
        float max = 0;
        // Sixty waits of 0.02 s sample 1.2 s of frames and keep the largest x scale. A transform
        // that never pulses stays at 1.
        for (int i = 0; i < 60; i++) { Play.Do("wait 0.02"); max = Math.Max(max, target().localScale.x); }
        return max;
    }

    [Fact]
    public void MenuPulsesOnTheMusicsBeats()
    {
        Play.Boot();
        // Silent bundled audio reads zero: no beat. With beat effects off there is none either.
        Assert.Equal(1f, Pulse(() => GameUIManager.curStageView.imageInSide.transform, beat: false));
        Play.Do("click buttonSettings", "wait 1", "toggle beatEffects off", "click closeSettings", "wait 1");
        // The music must be playing for the absence of a beat to mean the helper found none.
        Assert.True(UIManager.instance.musicAudioSource.isPlaying);
        var emits = GameUIManager.curStageView.particleOnBeat.emitCount;
        Assert.Equal(1f, Pulse(() => GameUIManager.curStageView.imageInSide.transform, beat: false));
        // With no beat the particle emit count is unchanged.
        Assert.Equal(emits, GameUIManager.curStageView.particleOnBeat.emitCount);
        // A beat invoked by hand still pulses the stage image and emits particles with beat
        // effects off. The 1.01 margin rules out a resting scale of 1.
        Assert.True(Pulse(() => GameUIManager.curStageView.imageInSide.transform) > 1.01f);
        Assert.True(GameUIManager.curStageView.particleOnBeat.emitCount > emits);
        // The gift icon is found by name among all game objects and pulses on the same beat.
        Assert.True(Pulse(() => EngineLoop.AllGameObjects.First(g => g.name == "giftIconTransform").transform) > 1.01f);

        // Each screen gets its own check: the current character, then the current map image, then
        // the shop's VIP badge.
        Play.Do("click buttonCharacters", "wait 1");
        Assert.True(Pulse(() => CharacterListView.currentCharTransform) > 1.01f);
        Play.Do("click closeCharacters", "click buttonMaps", "wait 1");
        Assert.True(Pulse(() => GameUIManager.curMapView.mainImage.transform) > 1.01f);
        GameUIManager.UserData.vip = true; // as a purchase would: the shop's VIP badge pulses
        Play.Do("click closeMaps", "click buttonShop", "wait 1");
        Assert.True(Pulse(() => GameUIManager.instance.popupIAP.buttonVipDisCountTransform) > 1.01f);
    }

    [Theory]
    [InlineData("promo_app", "cross_promotion_show app=promo_app result=shown")]
    [InlineData("", "cross_promotion_show")] // "app@" has no value: the bare event
    public void CrossPromotionEventsReachAnalytics(string app, string logged)
    {
        Play.Boot(); // shown once the menu is up
        // Exactly one cross-promotion event follows the boot; Single fails if the menu showed it
        // twice.
        Assert.Equal("cross_promotion_show app=promo_app result=shown", FirebaseAnalytics.Logged.Single(e => e.Name.StartsWith("cross")).ToString());
        var promo = Evvezo.CrossPromotion.InHouseCrossPromotion.Instance;
        promo.promotedApp = app;
        // ShowAds logs the show event with app and result. With an empty app both parameters are
        // dropped, as the data row expects.
        promo.ShowAds();
        Assert.Equal(logged, FirebaseAnalytics.Logged.Last().ToString());
        // The app is set back before Click, so both cases expect the same market URL and click
        // event.
        promo.promotedApp = "promo_app";
        Assert.Contains("[OpenURL] market://details?id=promo_app", Play.Printed(promo.Click));
        Assert.Equal("cross_promotion_click app=promo_app result=clicked", FirebaseAnalytics.Logged.Last().ToString());
    }

    [Fact]
    public void NoCrossPromotionForAPlayerWithoutAds()
    {
        Play.Boot();
        GameUIManager.UserData.removedAds = true; // as a purchase would
        Play.Restart();
        // After the restart with removedAds set, no logged event name starts with "cross".
        Assert.DoesNotContain(FirebaseAnalytics.Logged, e => e.Name.StartsWith("cross"));
    }

    // File picker

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PickerAnswersWithTheFileOrAFailure(bool set)
    {
        Play.Boot();
        // A small file stands in for a song in a music folder under the data path.
        var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Play.DataPath, "music")).FullName, "song.mp3");
        File.WriteAllText(file, "music");
        // Only when GAME_PICKER_FILE names that file does the picker return it; otherwise it
        // reports Cancelled.
        if (set) StandInSettings.Set("GAME_PICKER_FILE", file);
        string done = null, failed = null;
        // Both handlers are attached before the click, so either outcome is captured.
        PickerHelper.instance.PickeCompleted += d => done = d;
        PickerHelper.instance.PickerFailed += d => failed = d;
        Play.Do("click buttonSettings", "wait 1", "click buttonPickFile", "wait 0.1");
        // Worked case: music/song.mp3 comes back as song.mp3 directly under the data path. Exactly
        // one of done and failed is set.
        Assert.Equal(set ? Path.Combine(Play.DataPath, "song.mp3") : null, done); // copied to local under its own name
        Assert.Equal(set ? null : "Cancelled", failed);
    }

    // Components nothing calls

    [Fact]
    public void RankAnimationAndToastPerfectWorkWhenCalled()
    {
        Play.Boot();
        var rank = RankAnimation.instance;
        rank.Show(2, true);
        // For Show(2, true) the stars read hidden, hidden, shown, shown.
        Assert.Equal(new[] { false, false, true, true }, new[] { rank.star_0, rank.star_1, rank.star_2, rank.star_3 }.Select(s => s.activeSelf));
        Play.Do("wait 0.2");
        // The Show trigger has fired by 0.2 s, and Hide follows by itself within the next 2 s.
        Assert.Equal("Show", rank.anim.lastTrigger);
        Play.Do("wait 2");
        Assert.Equal("Hide", rank.anim.lastTrigger);
        rank.Show(0, false);
        Assert.True(rank.star_0.activeSelf);
        rank.Hide();
        // The count is 3: the first Show, its automatic Hide, then the direct Hide. No time passes
        // after the second Show.
        Assert.Equal(3, rank.anim.triggerCount);

        // Only an inactive ToastPerfect is taken as the prefab, so an already spawned toast is
        // never picked.
        var prefab = EngineLoop.AllGameObjects.Select(g => g.GetComponent<ToastPerfect>()).First(t => t != null && !t.gameObject.activeInHierarchy);
        // The first child of the gameplay canvas holds spawned toasts, so the new toast is its
        // child 0.
        var toasts = GameUIManager.instance.gamePlayCanvas.transform.GetChild(0);
        ToastPerfect.Show(prefab, "Perfect x2");
        var toast = toasts.GetChild(0).GetComponent<ToastPerfect>();
        Assert.Equal("Perfect x2", toast.message.text);
        Play.Do("wait 1");
        // After 1 s the toast's anchored position has reached zero.
        Assert.Equal(Vector2.zero, ((RectTransform)toast.transform).anchoredPosition); // slid in
        Play.Do("wait 3");
        Assert.False(toast.gameObject.activeSelf); // faded out after 3 s and recycled
    }

    // Eggs event

    [Fact]
    public void EggsTakenPerStageAreKeptAcrossRestarts()
    {
        Play.Boot();
        // A new player starts at 25 progress.
        Assert.Equal(25, EggsEventHelper.CurrentProgress);
        Assert.Equal(0, EggsEventHelper.TakeEgg("Renegade_Yogame"));
        // Two TakeEgg calls on different stages return 0 and then 1.
        Assert.Equal(1, EggsEventHelper.TakeEgg("Club_Yogame"));
        Play.Restart();
        // After the restart progress reads 55, so the two eggs added 30 and were saved.
        Assert.Equal(55, EggsEventHelper.CurrentProgress);
        // A stage whose egg was taken is no longer valid; one not taken still is.
        Assert.False(EggsEventHelper.IsStageValid("Club_Yogame"));
        Assert.True(EggsEventHelper.IsStageValid("EDM_Atracto_Yogame"));
        // Indexes out of range both give a letter: E below the range, R above it.
        Assert.Equal("E", EggsEventHelper.GetEventContent(-1));
        Assert.Equal("R", EggsEventHelper.GetEventContent(99));
        EggsEventHelper.Reset();
        Play.Restart();
        // After Reset and a restart, progress is back to 25 and the stage is valid again.
        Assert.Equal(25, EggsEventHelper.CurrentProgress);
        Assert.True(EggsEventHelper.IsStageValid("Club_Yogame"));
    }
}
