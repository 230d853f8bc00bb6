namespace MidiCS.Events.Meta
{
    /// <summary>A meta event other than the sequence number and text ones, tempo included (the game reads none of their data).</summary>
    public class RawMetaEvent : MetaEvent
    {
        internal RawMetaEvent(int deltaTime, MetaEventType metaType)
        {
            DeltaTime = deltaTime; MetaType = metaType;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get { return EventType.MetaEvent; } }
        public MetaEventType MetaType { get; private set; }
    }
}
