// Jobs 2-4: a tile of the stage list loads its stage (bundled or downloaded), and the run ends at the finish or by a fall.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class PlayTests
{
    static void Autoplay() => Play.Do("click buttonSettings", "wait 1", "toggle autoPlay on", "click closeSettings", "wait 1");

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
        Autoplay();
        Play.Do("tap", "wait 20");
        Assert.True(MapRegenaration.instance.player.isStart); // past the first turns and jumps
        Assert.True(GameUIManager.UserData.totalPerfect > 20);
        Play.Do("wait 50");
        AssertFinished();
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
        Assert.True(GameUIManager.curStage.process > 0 && GameUIManager.curStage.process < 5);
        Assert.True(((DefaultCharacter)MapRegenaration.instance.player.character).deadParticle.emitCount > 0); // the death clip's burst
        Play.Do("click buttonRestart", "wait 2", "tap", "wait 9");
        Assert.Contains("to get 1 stars", Play.Screen());
        Assert.Equal(13, GameUIManager.UserData.currentLife);
    }

    /// <summary>A loopback server for the track's audio and MIDI, made from a bundled track's files.</summary>
    sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public int Requests;

        public Server()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                var dir = Path.Combine(Path.GetDirectoryName(typeof(PlayTests).Assembly.Location), "Resources");
                while (listener.IsListening)
                    try
                    {
                        var c = listener.GetContext();
                        Interlocked.Increment(ref Requests);
                        var file = Path.Combine(dir, c.Request.Url.AbsolutePath.TrimStart('/'));
                        var bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                        c.Response.StatusCode = bytes.Length > 0 ? 200 : 404;
                        c.Response.ContentLength64 = bytes.Length;
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                    catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>A database publishing one track (it replaces the bundled ones: the server's list is the list).</summary>
    static string Database(string track) =>
        "{\"contents\":{\"served\":{\"index\":0,\"id\":\"Served Song\",\"name\":\"Served\",\"isPublished\":true,\"updateTime\":\"2026-12-01\"," + track + "}}}";

    [Fact]
    public void ATrackServedFromThisMachineIsDownloadedCachedAndPlayed()
    {
        using (var server = new Server())
        {
            Play.Boot(Database("\"urlAudio\":\"" + server.Url + "TheDubstepsfull_Yogame.wav\",\"urlMidi\":\"" + server.Url + "TheDubstepsfull_Yogame.mid.bytes\""));
            Assert.Contains("\"Served\"", Play.Screen());
            Play.Load();
            Assert.Contains("buttonPause", Play.Screen());
            Assert.True(File.Exists(Path.Combine(Play.DataPath, "served_song.mp3")));
            Assert.True(File.Exists(Path.Combine(Play.DataPath, "served_song.mid")));
            Autoplay();
            Play.Do("tap", "wait 70");
            AssertFinished();
            Assert.Equal(2, server.Requests);
        }
    }

    [Theory]
    [InlineData("unreachable", "connection was lost")]
    [InlineData("no MIDI", "#6")]
    public void AFailedLoadRollsBackToTheListWithItsError(string fault, string error)
    {
        var closed = "http://127.0.0.1:" + FreePort() + "/";
        Play.Boot(Database(fault == "unreachable" ? "\"urlAudio\":\"" + closed + "a.wav\",\"urlMidi\":\"" + closed + "a.mid\""
            : "\"source\":\"nothing\",\"note\":\"nothing.mid\"")); // a track that names MIDI nobody has
        Play.Load();
        var screen = Play.Screen();
        Assert.Contains(error, Play.Log + screen);
        Assert.DoesNotContain("buttonPause", screen);
        Assert.Contains("StageTile", screen);
    }
}
