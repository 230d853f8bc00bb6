using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidiCS;
using MidiCS.Events;
using Xunit;

public class BuildTests
{
    // A format-0 file at 120 bpm (480 ticks a beat) with a note every half second from 0 s on.
    static byte[] Midi(int notes)
    {
        var track = new MemoryStream();
        track.Write(new byte[] { 0, 0xFF, 0x51, 3, 0x07, 0xA1, 0x20 }, 0, 7);
        for (int i = 0; i < notes; i++)
        {
            if (i > 0) track.Write(new byte[] { 0x81, 0x70 }, 0, 2); // 240 ticks after the last note's end
            else track.WriteByte(0);
            track.Write(new byte[] { 0x90, 60, 100, 0x81, 0x70, 0x80, 60, 0 }, 0, 8); // on, 240 ticks, off
        }
        track.Write(new byte[] { 0, 0xFF, 0x2F, 0 }, 0, 4);
        var file = new MemoryStream();
        file.Write(new byte[] { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0, (byte)'M', (byte)'T', (byte)'r', (byte)'k' }, 0, 18);
        var body = track.ToArray();
        file.Write(new byte[] { 0, 0, (byte)(body.Length >> 8), (byte)body.Length }, 0, 4);
        file.Write(body, 0, body.Length);
        return file.ToArray();
    }

    [Fact]
    public void MidiBecomesATurnAtEachKeptNote()
    {
        Play.Boot();
        var midi = MidiFile.FromBytes(Midi(20));
        var notes = midi.Tracks[0].Messages.OfType<NoteOnEvent>().Select(n => n.AtTime).ToList();
        Assert.Equal(Enumerable.Range(0, 20).Select(i => i * 0.5), notes);

        var steps = MidiUtils.midiToStepsCode(midi.Tracks[0], 0.15f, 0.12f);

        // The note at 0 s has no gap before it and the first kept one only starts the road; every later
        // note is a turn (or jump) behind a stretch of road, and the road ends 2 s after the last note.
        var turns = steps.Where(s => s.mapType >= MapType.VERTICAL).Select(s => (double)s.atTime).ToList();
        Assert.Equal(notes.Skip(2).Concat(new[] { notes.Last() + 2 }), turns.Select(t => System.Math.Round(t, 3)));
        Assert.Equal(MapType.NORMAL, steps[0].mapType);
        Assert.All(steps.Where(s => s.mapType >= MapType.VERTICAL).Skip(1), s => Assert.Contains(steps, r => r.mapType == MapType.NORMAL && r.atTime == s.atTime));
    }
}
