// The track editor for admins. Edit logs in through Facebook, only an email the database config lists as admin
// opens the editor on the current track, and Preview checks the fields and makes the edited track current for play.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EditorTests
{
    const string Admin = "boss@example.com";

    static void Boot(string email, bool adminList = true)
    {
        Play.Boot("{\"config\": {\"lifeMax\": 15" + (adminList ? ", \"admin\": [\"" + Admin + "\"]" : "") + "}, \"contents\": {}}");
        if (email != null) StandInSettings.Set("GAME_FACEBOOK_EMAIL", email);
    }

    [Theory]
    [InlineData(null, true)]                 // no login: Facebook reports a cancelled login
    [InlineData("guest@example.com", true)]  // logged in, but not on the admin list
    [InlineData(Admin, false)]               // the config has no admin list
    public void EditIsRefusedUnlessTheLoginIsAListedAdmin(string email, bool adminList)
    {
        Boot(email, adminList);
        Play.Do("click buttonEdit", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("Text  message: \"You're NOT admin...\"", screen);
        Assert.DoesNotContain("trackPreview", screen);
    }

    [Fact]
    public void AnAdminOpensTheEditorOnTheCurrentTrack()
    {
        Boot(Admin);
        Play.Do("click buttonEdit", "wait 1");
        var screen = Play.Screen();
        Assert.Contains("Input trackName \"Dubsteps\" (disabled)", screen); // the first three tracks are read-only
        Assert.Contains("Button trackPreview (disabled)", screen);
        Assert.DoesNotContain("NOT admin", screen);
        Assert.Contains("[Facebook] OnGetInfoDone: Done: " + Admin, Play.Log);
    }

    /// <summary>Scrolls to the fourth track (the first editable one) and opens the editor on it.</summary>
    static void EditFourthTrack(string audio, string midi)
    {
        Play.Do("click StageTile(Clone)#4", "wait 2", "click buttonEdit", "wait 1");
        Assert.Contains("Input trackName \"Club\"", Play.Screen()); // as named, not as the tile pads it
        Play.Do("type trackId NewSong", "type trackName New Song", "type trackUrlAudio " + audio, "type trackUrlMidi " + midi);
    }

    [Theory]
    [InlineData("trackIndex", "", "Index is required!")]
    [InlineData("trackId", "", "Id is required!")]
    [InlineData("trackName", "", "Name is required!")]
    [InlineData("trackUrlAudio", "", "Url Audio is required!")]
    [InlineData("trackUrlAudio", "offline content", "Url Audio is online content required")]
    [InlineData("trackUrlMidi", "", "Url Midi is required!")]
    [InlineData("trackUrlMidi", "offline content", "Url Midi is online content required")]
    public void PreviewShowsTheFirstFieldErrorAndKeepsTheTrack(string field, string text, string error)
    {
        Boot(Admin);
        EditFourthTrack("http://127.0.0.1:9/a.wav", "http://127.0.0.1:9/a.mid");
        Play.Do("type " + field + " " + text, "click trackPreview", "wait 1");
        Assert.Contains("Text  message: \"" + error, Play.Screen());
        Assert.Equal("Club_Yogame", GameUIManager.curTrack.id);
    }

    [Fact]
    public void PreviewMakesTheEditedTrackCurrentAndPlayingLoadsItsFiles()
    {
        var midi = Play.Midi(40);
        var wav = Wav(seconds: 25);
        using (var server = new Server(new Dictionary<string, byte[]> { { "/song.mid", midi }, { "/song.wav", wav } }))
        {
            Boot(Admin);
            File.WriteAllText(Path.Combine(Play.DataPath, "newsong.mid"), "stale"); // an older download under the same id
            EditFourthTrack(server.Url + "song.wav", server.Url + "song.mid");
            Play.Do("click trackPreview", "wait 1");
            var screen = Play.Screen();
            Assert.Contains("Text  message: \"Now you can go back to preview content!\"", screen);
            Assert.Contains("\"New Song\"", screen); // the centred tile now shows the edited track
            var track = GameUIManager.curTrack;
            Assert.Equal(new object[] { "NewSong", 3, server.Url + "song.mid", "newsong.mid", "newsong.mp3" },
                new object[] { track.id, track.index, track.urlMidi, track.note, track.source });
            Assert.False(File.Exists(Path.Combine(Play.DataPath, "newsong.mid"))); // the stale cache is dropped

            Play.Do("click closeEditor", "wait 1");
            Play.Load("StageTile(Clone)#4");
            Assert.Equal(2, server.Requests);
            Assert.Equal(midi, File.ReadAllBytes(Path.Combine(Play.DataPath, "newsong.mid")));
            Assert.Equal(wav, File.ReadAllBytes(Path.Combine(Play.DataPath, "newsong.mp3")));
            Assert.Contains("all notes: 40", Play.Log); // the served MIDI is the one parsed
            Assert.Equal(25f, UIManager.allMusics["newsong.mp3"].length, 2);
            Assert.Contains("buttonPause", Play.Screen());
        }
    }

    /// <summary>Silent 8-bit mono WAV at 1000 Hz, as the bundled placeholders.</summary>
    static byte[] Wav(int seconds)
    {
        int n = seconds * 1000;
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVEfmt ".ToCharArray());
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(1000); w.Write(1000); w.Write((short)1); w.Write((short)8);
        w.Write("data".ToCharArray()); w.Write(n); w.Write(Enumerable.Repeat((byte)0x80, n).ToArray());
        return m.ToArray();
    }
}
