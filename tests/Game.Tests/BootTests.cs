using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class BootTests
{
    static readonly string[] Bundled = { "Dubsteps", "Renegade", "EDM Atracto", "Club", "Dubstep Trap" };
    static readonly string[] GetMore = { "Get more" }; // the end pad's tile

    // The tile titles in list order, as `screen` shows them ("Text  titleTextLeft#0: "...""), pads as blanks.
    static string[] Titles(string screen) =>
        Regex.Matches(screen, "Text  titleText(?:Left|Right)#\\d+: \"(.*)\"").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();

    [Fact]
    public void BootsToTheStageListAndComesBackAfterAQuit()
    {
        Play.Boot();
        var screen = Play.Screen();
        Assert.DoesNotContain("[Exception]", Play.Log);
        Assert.Equal(new[] { "" }.Concat(Bundled).Concat(GetMore), Titles(screen));
        Assert.Contains("List Stages 1/7", screen); // the first real track is centred
        Assert.Contains("Text  Lives: \"15/15\"", screen);

        Play.Restart();
        Assert.Equal(new[] { "" }.Concat(Bundled).Concat(GetMore), Titles(Play.Screen()));
        Assert.Equal(Bundled, GameUIManager.UserData.tracks.Where(t => !string.IsNullOrEmpty(t.id)).Select(t => t.name)); // drawn, saved, kept as named
        Assert.DoesNotContain("[Exception]", Play.Log);
    }

    static string Database() =>
        "{\"config\": {\"lifeMax\": 15, \"pointStar\": [40, 70]}, \"contents\": {" +
        string.Join(",", Bundled.Select((name, i) => "\"" + i + "\": {\"index\": " + i + ", \"id\": \"" + new[] { "TheDubstepsfull_Yogame", "Renegade_Yogame", "EDM_Atracto_Yogame", "Club_Yogame", "DubstepTrap_Yogame" }[i] + "\", \"name\": \"" + name + "\", \"isPublished\": true}")) +
        ", \"5\": {\"index\": 5, \"id\": \"Sixth\", \"name\": \"Sixth Track\", \"urlAudio\": \"http://127.0.0.1:9/a.mp3\", \"urlMidi\": \"http://127.0.0.1:9/a.mid\", \"isPublished\": true, \"updateTime\": \"2020-01-01\"}" +
        "}}";

    [Fact]
    public void DatabaseTracksAreMergedBetweenOneStartPadAndOneEndPad()
    {
        Play.Boot(Database());
        var screen = Play.Screen();
        Assert.Equal(new[] { "" }.Concat(Bundled).Concat(new[] { "Sixth Track" }).Concat(GetMore), Titles(screen));
        Assert.Contains("List Stages 1/8", screen);
        Assert.Equal(15, GameUIManager.GameConfig.lifeMax);

        Play.Restart(); // the saved list already holds the pads: still exactly one of each
        Assert.Contains("List Stages 1/8", Play.Screen());
    }

    // The get-more tile at the end of the list reloads the list from the database: tracks published since show.
    [Fact]
    public void GetMoreTileLoadsTheTracksPublishedSinceTheStart()
    {
        Play.Boot();
        var database = System.IO.Path.Combine(Play.DataPath, "database.json");
        System.IO.File.WriteAllText(database, Database());
        UnityEngine.StandInSettings.Set("GAME_DATABASE", database);
        Play.Do("click StageTile(Clone)#6", "wait 1", "click StageTile(Clone)#6", "wait 10"); // centre it, then tap it
        Assert.Equal(new[] { "" }.Concat(Bundled).Concat(new[] { "Sixth Track" }).Concat(GetMore), Titles(Play.Screen()));
    }
}
