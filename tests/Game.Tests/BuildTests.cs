// The MIDI becomes the road's steps.
using System.Linq;
using MidiCS;
using Xunit;

public class BuildTests
{
    [Fact]
    public void MidiBecomesATurnAtEachKeptNote()
    {
        Play.Boot();
        var notes = Enumerable.Range(0, 20).Select(i => i * 0.5).ToList(); // Play.Midi's note times
        var steps = MidiUtils.midiToStepsCode(MidiFile.FromBytes(Play.Midi(20)).Tracks[0], 0.15f, 0.12f);

        // The note at 0 s has no gap before it and the first kept one only starts the road; every later
        // note is a turn (or jump) behind a stretch of road, and the road ends 2 s after the last note.
        var turns = steps.Where(s => s.mapType >= MapType.VERTICAL).Select(s => (double)s.atTime).ToList();
        Assert.Equal(notes.Skip(2).Concat(new[] { notes.Last() + 2 }), turns.Select(t => System.Math.Round(t, 3)));
        Assert.Equal(MapType.NORMAL, steps[0].mapType);
        Assert.All(steps.Where(s => s.mapType >= MapType.VERTICAL).Skip(1), s => Assert.Contains(steps, r => r.mapType == MapType.NORMAL && r.atTime == s.atTime));
    }

    [Fact]
    public void AShortJumpRateListKeepsItsLastRateInTheLaterPhases()
    {
        Play.Boot("{\"config\": {\"jumpRatePerStar\": [1]}}");
        var steps = MidiUtils.midiToStepsCode(MidiFile.FromBytes(Play.Midi(20)).Tracks[0], 0.15f, 0.12f);
        Assert.Contains(steps, s => s.isJump && s.atTime > 0.6 * 9.5); // a jump in the last phase
    }
}
