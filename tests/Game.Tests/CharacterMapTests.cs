// Characters and map themes: lists, unlocks by stars or videos, the choice kept and used in play.
using System.Linq;
using UnityEngine;
using Xunit;

public class CharacterMapTests
{
    // The player earns stars: the first real track's saved stage gets the rank, then the program starts again.
    static void SetStars(int stars) => Play.EditSaved(u => u.stages.First(s => s.id != "").rank = stars);

    static bool Notice(string menuButton) => GameObject.Find(menuButton).transform.Find("notice").gameObject.activeSelf;

    // Loads the centred stage, as a tap on it does; the game spawns its character and builds the road.
    static void LoadStage()
    {
        Play.Load();
        Assert.True(MapRegenaration.instance.player.character != null, "the stage did not load\n" + Play.Log);
    }

    static string PlayedCharacter() => MapRegenaration.instance.player.character.name.Replace("(Clone)", "");

    static string[] RoadThemes() => EngineLoop.AllGameObjects.Where(g => g.activeInHierarchy && g.name.EndsWith("Road(Clone)"))
        .Select(g => g.name.Replace("Road(Clone)", "")).Distinct().ToArray();

    [Fact]
    public void StarsUnlockACharacter_TheChosenOnePlaysAfterRestart()
    {
        Play.Boot();
        Play.Do("click buttonCharacters", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("Toggle ball on", screen);
        Assert.Contains("collect\\n<color=#FFCC00>0/1*</color>", screen); // star needs one star
        Play.Do("click star", "wait 1"); // a locked one shows what it needs but is not chosen
        Assert.Contains("Collect <color=#FFCC00>0/1*</color>", Play.Screen());
        Assert.Equal(0, GameUIManager.UserData.currentChar);

        SetStars(1);
        Play.Do("click buttonCharacters", "wait 1");
        Assert.True(Notice("buttonCharacters")); // the new unlock is announced once
        Assert.DoesNotContain("0/1*", Play.Screen());
        Play.Do("click star", "wait 1", "click closeCharacters", "wait 1", "click buttonCharacters", "wait 1");
        Assert.False(Notice("buttonCharacters"));
        Assert.Contains("Toggle star on", Play.Screen());

        Play.Restart();
        Assert.Equal(1, GameUIManager.UserData.currentChar);
        LoadStage();
        Assert.Equal("Star", PlayedCharacter());
    }

    [Fact]
    public void VideosUnlockACharacterAtItsCost_AndTheUnlockIsKept()
    {
        Play.Boot();
        Play.Do("click buttonCharacters", "wait 1", "click star", "wait 1");
        for (int i = 0; i < 4; i++) Play.Do("click buttonVideo", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("<color=#FFCC00>1</color> left", screen); // five videos, four watched
        Assert.Contains("0/1*", screen);
        Assert.Equal(0, GameUIManager.UserData.currentChar);

        Play.Do("click buttonVideo", "wait 1");
        Assert.DoesNotContain("buttonVideo", Play.Screen()); // the unlock prompt goes at once
        Play.Do("click star", "wait 1");
        screen = Play.Screen();
        Assert.DoesNotContain("0/1*", screen);
        Assert.DoesNotContain("buttonVideo", screen);
        Assert.Equal(1, GameUIManager.UserData.currentChar);

        // Unlocks are worked out again on every opening: paid progress keeps it open with no stars.
        Play.Restart();
        Play.Do("click buttonCharacters", "wait 1");
        screen = Play.Screen();
        Assert.Contains("Toggle star on", screen);
        Assert.DoesNotContain("0/1*", screen);
    }

    // "random" picks among the unlocked characters only (by their data index, as a choice is kept): with no
    // stars that is the ball alone, whatever the draw, also with a saved entry ahead of the others (a view not shown).
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RandomPlaysOneOfTheUnlockedCharacters(bool entryAhead)
    {
        Play.Boot();
        Play.Do("click buttonCharacters", "wait 1", "click random", "wait 1");
        Assert.Equal(-1, GameUIManager.UserData.currentChar);
        if (entryAhead) Play.EditSaved(u => u.chars.Insert(0, new CharacterData { id = "hidden", index = -1 }));
        else Play.Restart();
        LoadStage();
        Assert.Equal("Ball", PlayedCharacter());
        Assert.DoesNotContain("CharaterIndex", Play.Log);
    }

    [Fact]
    public void StarsUnlockAMapTheme_TheChosenThemeBuildsTheRoadAfterRestart()
    {
        Play.Boot();
        Play.Do("click buttonMaps", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("Toggle classic on", screen);
        Assert.Contains("Toggle neon off (disabled)", screen);
        Assert.Contains("0/3*", screen);
        Play.Do("toggle neon on", "wait 1");
        Assert.Equal(0, GameUIManager.UserData.currentMap);

        SetStars(2);
        Play.Do("click buttonMaps", "wait 1");
        Assert.Contains("2/3*", Play.Screen()); // one short: still locked
        Assert.False(MapListView.instance.notice.activeSelf);

        SetStars(3);
        Assert.True(MapListView.instance.notice.activeSelf); // announced on the menu at launch
        Play.Do("click buttonMaps", "wait 1", "toggle neon on", "wait 1", "click closeMaps", "wait 1");
        Assert.Equal(1, GameUIManager.UserData.currentMap);
        Assert.False(MapListView.instance.notice.activeSelf); // once

        // After a restart the theme reaches play without the popup being opened.
        Play.Restart();
        LoadStage();
        Assert.Equal(new[] { "neon" }, RoadThemes());
    }
}
