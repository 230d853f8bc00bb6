namespace MidiCS.Events
{
    /// <summary>One event of a track; DeltaTime is in ticks since the previous event of the same track.</summary>
    public interface IMidiMessage
    {
        int DeltaTime { get; set; }
        EventType Type { get; }
    }

    public interface MetaEvent : IMidiMessage
    {
        MetaEventType MetaType { get; }
    }

    public interface MetaTextEvent : MetaEvent
    {
        string Text { get; set; }
    }

    /// <summary>Channel voice messages by their status nibble (0x8..0xE), then SysEx and meta events.</summary>
    public enum EventType { NoteOff, NoteOn, KeyAftertouch, ControlChange, ProgramChange, ChannelAftertouch, PitchBend, SysEx, MetaEvent }

    /// <summary>Meta event types by their type byte in the file.</summary>
    public enum MetaEventType
    {
        SequenceNumber = 0x00, TextEvent = 0x01, Copyright = 0x02, TrackName = 0x03, InstrumentName = 0x04, Lyric = 0x05, Marker = 0x06, CuePoint = 0x07,
        ChannelPrefix = 0x20, EndOfTrack = 0x2F, Tempo = 0x51, SmpteOffset = 0x54, TimeSignature = 0x58, KeySignature = 0x59, SequencerSpecific = 0x7F
    }

    /// <summary>Note-on with a non-zero velocity (velocity 0 is read as a note-off). AtTime is in seconds from the file's tempo map.</summary>
    public class NoteOnEvent : IMidiMessage
    {
        internal NoteOnEvent(int deltaTime, byte key)
        {
            DeltaTime = deltaTime; Key = key;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get { return EventType.NoteOn; } }
        public byte Key { get; set; }
        public double AtTime { get; internal set; }
    }

    /// <summary>Any other channel message or a SysEx event (the game reads none of their data).</summary>
    public class DataEvent : IMidiMessage
    {
        internal DataEvent(int deltaTime, EventType type)
        {
            DeltaTime = deltaTime; Type = type;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get; private set; }
    }
}
