// Settings and language, driven through the settings popup as a player would.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    static AudioSource Music => UIManager.instance.musicAudioSource;
    static PlayerController Player => MapRegenaration.instance.player;
    static string Num(float v) => v.ToString(CultureInfo.InvariantCulture);

    [Fact]
    public void SettingsTakeEffectAndAreKeptAfterARestart()
    {
        Play.Boot();
        Play.Do("click buttonSettings", "wait 1", "slide musicVolume 0.4");
        Assert.Equal(0.4f, Music.volume, 3);
        Play.Do("toggle music off");
        Assert.Equal(0f, Music.volume);
        Play.Do("toggle sound off", "slide graphic 1", "slide latency -0.2");
        Assert.Contains("graphicText: \"Normal\"", Play.Screen());
        Assert.Equal(UIManager.Quality.Normal, UIManager.graphicQuality);

        Play.Restart();
        Play.Do("click buttonSettings", "wait 1");
        var screen = Play.Screen();
        foreach (var kept in new[] { "Toggle music off", "Slider musicVolume 0.4 (disabled)", "Toggle sound off", "Slider graphic 1", "graphicText: \"Normal\"", "Slider latency -0.2" })
            Assert.Contains(kept, screen);
        Assert.Equal(UIManager.Quality.Normal, UIManager.graphicQuality);
        Assert.Equal(-0.2f, GameUIManager.instance.latencySlider.GetValueScaled(), 3);
        // The focused tile's preview plays, silent.
        Assert.True(Music.isPlaying);
        Assert.Equal(0f, Music.volume);
    }

    // The slider's volume holds after a restart, for another tile's preview and for a run.
    [Fact]
    public void MusicPlaysAtTheSliderVolume()
    {
        Play.Boot();
        Play.Settings("slide musicVolume 0.4");
        Play.Restart();
        Assert.Equal(0.4f, Music.volume, 3);
        Play.Do("click StageTile(Clone)#3", "wait 5");
        Assert.True(Music.isPlaying);
        Assert.Equal(0.4f, Music.volume, 3);
        Play.Do("click StageTile(Clone)#1", "wait 5");
        Play.Load();
        Play.Do("tap", "wait 1");
        Assert.True(Player.isStart);
        Assert.Equal(0.4f, Music.volume, 3);
    }

    [Theory]
    [InlineData("on")]
    [InlineData("off")]
    public void SoundToggleGatesTheSoundEffects(string sound)
    {
        Play.Boot();
        Play.Settings("toggle sound " + sound);
        Play.Restart();
        // Selecting a character plays "sfx_eyepop": a sound played is loaded from Resources/Sounds and kept.
        Play.Do("click buttonCharacters", "wait 1", "toggle ball on", "wait 1");
        Assert.Equal(sound == "on", UIManager.allSounds.ContainsKey("sfx_eyepop"));
        Assert.DoesNotContain("There is no sound file", Play.Log);
    }

    [Theory]
    [InlineData(-0.2f)]
    [InlineData(0.2f)]
    public void LatencyOffsetsTheMusicFromTheRun(float latency)
    {
        Play.Boot();
        Play.Settings("slide latency " + Num(latency));
        Play.Restart();
        Play.Load();
        Play.Do("tap");
        float? runStart = null;
        for (int i = 0; i < 60; i++)
        {
            if (runStart == null && Player.isStart) runStart = Time.time;
            Play.Do("wait 0.016");
        }
        Assert.NotNull(runStart);
        Assert.True(Music.isPlaying);
        // The music played from 0: it started music.time ago. A negative latency starts the run first.
        float lead = Time.time - Music.time - runStart.Value;
        Assert.Equal(Math.Sign(-latency), Math.Sign(lead));
        Assert.InRange(Math.Abs(lead), 0.18f, 0.36f); // |latency|, to the start's 0.1 s poll
    }

    // The road pieces ahead are shown by the streaming coroutine (PlayTests' autoplay), or with it off by LateUpdate.
    [Fact]
    public void WithoutRoadStreamingAutoplayStillFindsTheRoadAhead()
    {
        Play.Boot();
        Play.Settings("toggle autoPlay on", "toggle roadStreaming off");
        Play.Load();
        Play.Do("tap", "wait 8");
        // Alone, the player would fall at the first turn; autoplay takes the turns.
        Assert.True(Player.isStart);
        Assert.True(Player.mapCount >= 8, "turns taken: " + Player.mapCount);
        Assert.DoesNotContain("buttonRestart", Play.Screen());
    }

    [Theory]
    [InlineData("on")]
    [InlineData("off")]
    public void DecorationsAndLightFollowTheirToggles(string state)
    {
        Play.Boot();
        Play.Settings("toggle decorations " + state, "toggle light " + state);
        Play.Load();
        bool on = state == "on";
        // Decorations are spawned along the road (shown as the road streams by) only when on.
        Assert.Equal(on, MapRegenaration.instance.GetComponentsInChildren<TrashChild>(true).Any());
        Assert.Equal(on, Player.dynLight.gameObject.activeSelf);
    }

    [Fact]
    public void PickingALanguageRelabelsAtOnceAndIsKept()
    {
        Play.Boot();
        Play.Do("click buttonAbout", "wait 1", "click buttonSettings", "wait 1", "slide graphic 1", "toggle fr-FR on", "wait 0.1");
        var screen = Play.Screen();
        foreach (var french in new[] { "graphicText: \"Normale\"", "Toggle fr-FR on", "Toggle en-UK off", "ThankYouForPlayingOurGame: \"Merci de jouer à notre jeu !\"" })
            Assert.Contains(french, screen);
        Assert.Equal("fr-FR", LocalizationHelper.imageCode.sprite.name);

        Play.Restart();
        Play.Do("click buttonAbout", "wait 1", "click buttonSettings", "wait 1");
        screen = Play.Screen();
        foreach (var french in new[] { "graphicText: \"Normale\"", "Toggle fr-FR on", "ThankYouForPlayingOurGame: \"Merci de jouer à notre jeu !\"" })
            Assert.Contains(french, screen);
        Assert.Equal("fr-FR", LocalizationHelper.imageCode.sprite.name);
    }

    [Fact]
    public void ASavedLanguageWithoutItsFileFallsBackToEnglish()
    {
        Play.Boot();
        Play.Settings("slide graphic 1", "toggle fr-FR on", "wait 0.1");
        PlayerPrefs.SetString("localize", "it-IT"); // a saved choice that no file answers
        Play.Restart();
        Assert.Contains("Cannot find file! it-IT", Play.Log);
        Play.Do("click buttonAbout", "wait 1", "click buttonSettings", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("Toggle en-UK on", screen);
        Assert.Contains("Toggle fr-FR off", screen);
        Assert.Contains("graphicText: \"Normal\"", screen);
        Assert.Contains("ThankYouForPlayingOurGame: \"Thank you for playing our game!\"", screen);
        Assert.Equal("en-UK", LocalizationHelper.imageCode.sprite.name);

        Play.Restart(); // English is kept
        Assert.DoesNotContain("Cannot find file!", Play.Log);
    }
}
