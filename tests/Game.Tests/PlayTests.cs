// A tile of the stage list loads its stage (bundled or downloaded), and the run ends at the finish or by a fall.
using System.IO;
using System.Linq;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Both full runs use this, so a bundled stage and a downloaded one must reach the same end
    /// state.
    /// </summary>
    static void AssertFinished()
    {
        var screen = Play.Screen();
        Assert.Contains("buttonNext", screen);
        Assert.Contains("% Perfect", screen); // the popup counts up the perfect rate with all three stars
        Assert.Equal(3, GameUIManager.curStage.rank);
        Assert.Equal(100, GameUIManager.curStage.process);
        Assert.True(GameUIManager.curStage.bestScore > 100);
    }

    [Fact]
    public void AutoplayRunsABundledStageToTheEnd()
    {
        Play.Boot();
        Play.Load();
        Assert.Contains("buttonPause", Play.Screen());
        Play.Settings("toggle autoPlay on");
        Play.Do("tap", "wait 20");
        // At 20 s the run is still going, with more than 20 perfects counted.
        Assert.True(MapRegenaration.instance.player.isStart); // past the first turns and jumps
        Assert.True(GameUIManager.UserData.totalPerfect > 20);
        Play.Do("wait 50");
        AssertFinished();
        // One start spends one life, leaving 14.
        Assert.Equal(14, GameUIManager.UserData.currentLife);
    }

    [Fact]
    public void NoTapsFallOffAtTheFirstTurnAndEachStartSpendsALife()
    {
        Play.Boot();
        Play.Load();
        Play.Do("tap", "wait 1");
        Assert.True(MapRegenaration.instance.player.isStart);
        Play.Do("wait 8");
        var screen = Play.Screen();
        Assert.Contains("to get 1 stars", screen);
        Assert.Contains("buttonRestart", screen);
        Assert.Equal(0, GameUIManager.curStage.rank);
        // A fall at the first turn leaves process strictly between 0 and 5.
        Assert.True(GameUIManager.curStage.process > 0 && GameUIManager.curStage.process < 5);
        Assert.True(((DefaultCharacter)MapRegenaration.instance.player.character).deadParticle.emitCount > 0); // the death clip's burst
        Play.Do("click buttonRestart", "wait 2", "tap", "wait 9");
        Assert.Contains("to get 1 stars", Play.Screen());
        // A restart and a second fall spend a second life, leaving 13.
        Assert.Equal(13, GameUIManager.UserData.currentLife);
    }

    [Fact]
    public void TheConfiguredCameraBehaviourIsTheOnePlayed()
    {
        Play.Boot("{\"config\": {\"cameraBehaviour\": [2]}}"); // each camera change a turn
        Play.Load();
        Play.Settings("toggle autoPlay on");
        Play.Do("tap");
        bool turned = false;
        for (int i = 0; i < 60 && !turned; i++)
        {
            Play.Do("wait 1");
            var z = CameraFollow.instance.transform.GetRotation2D(); // 0 to 360
            // The rotation reads 0 to 360, so values within 2 degrees of 0 on either side, such as
            // 1 or 359, count as not turned.
            turned = z > 2 && z < 358;
        }
        Assert.True(turned, "the camera never turned");
    }

    /// <summary>A database publishing one track (it replaces the bundled ones: the server's list is the list).</summary>
    static string Database(string track) =>
        "{\"contents\":{\"served\":{\"index\":0,\"id\":\"Served Song\",\"name\":\"Served\",\"isPublished\":true,\"updateTime\":\"2026-12-01\"," + track + "}}}";

    [Fact]
    public void ATrackServedFromThisMachineIsDownloadedCachedAndPlayed()
    {
        var served = new[] { "TheDubstepsfull_Yogame.wav", "TheDubstepsfull_Yogame.mid.bytes" }; // a bundled track's files
        var dir = Path.Combine(Path.GetDirectoryName(typeof(PlayTests).Assembly.Location), "Resources");
        // The server serves two bundled resource files at paths of the form /name, read from
        // Resources next to the test assembly.
        using (var server = new Server(served.ToDictionary(f => "/" + f, f => File.ReadAllBytes(Path.Combine(dir, f)))))
        {
            Play.Boot(Database("\"urlAudio\":\"" + server.Url + served[0] + "\",\"urlMidi\":\"" + server.Url + served[1] + "\""));
            Assert.Contains("\"Served\"", Play.Screen());
            Play.Load();
            Assert.Contains("buttonPause", Play.Screen());
            // Downloads are cached under the data path with a name from the id: "Served Song"
            // becomes served_song.mp3 and served_song.mid.
            Assert.True(File.Exists(Path.Combine(Play.DataPath, "served_song.mp3")));
            Assert.True(File.Exists(Path.Combine(Play.DataPath, "served_song.mid")));
            Play.Settings("toggle autoPlay on");
            Play.Do("tap", "wait 70");
            AssertFinished();
            // Exactly two requests: the audio and the MIDI are each fetched once and not fetched
            // again for play.
            Assert.Equal(2, server.Requests);
        }
    }

    [Theory]
    [InlineData("unreachable", "connection was lost")]
    [InlineData("no MIDI", "#6")]
    [InlineData("no note kept", "#7")]
    public void AFailedLoadRollsBackToTheListWithItsError(string fault, string error)
    {
        // FreePort gives a port with no server on it, so the downloads fail as unreachable.
        var closed = "http://127.0.0.1:" + Server.FreePort() + "/";
        Play.Boot(Database(fault == "unreachable" ? "\"urlAudio\":\"" + closed + "a.wav\",\"urlMidi\":\"" + closed + "a.mid\""
            : "\"source\":\"nothing\",\"note\":\"nothing.mid\"")); // a track that names MIDI nobody has
        // With this MIDI file present, the expected error moves from #6 to #7.
        if (fault == "no note kept") File.WriteAllBytes(Path.Combine(Play.DataPath, "nothing.mid"), Play.Midi(1)); // its one note at 0 s
        Play.Load();
        var screen = Play.Screen();
        // The error may appear in the log or on the screen, so both are searched together.
        Assert.Contains(error, Play.Log + screen);
        Assert.DoesNotContain("buttonPause", screen);
        // No pause button and tiles on screen mean the load rolled back to the list.
        Assert.Contains("StageTile", screen);
    }
}
