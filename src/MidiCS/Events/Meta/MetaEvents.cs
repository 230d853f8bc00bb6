namespace MidiCS.Events.Meta
{
    /// <summary>Set Tempo: microseconds per quarter note.</summary>
    public class TempoEvent : MetaEvent
    {
        internal TempoEvent(int deltaTime, int microsecondsPerQuarter)
        {
            DeltaTime = deltaTime; MicrosecondsPerQuarter = microsecondsPerQuarter;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get { return EventType.MetaEvent; } }
        public MetaEventType MetaType { get { return MetaEventType.Tempo; } }
        public int MicrosecondsPerQuarter { get; set; }
    }

    /// <summary>Any other meta event, kept with its raw data.</summary>
    public class RawMetaEvent : MetaEvent
    {
        internal RawMetaEvent(int deltaTime, MetaEventType metaType, byte[] data)
        {
            DeltaTime = deltaTime; MetaType = metaType; Data = data;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get { return EventType.MetaEvent; } }
        public MetaEventType MetaType { get; private set; }
        public byte[] Data { get; set; }
    }
}
