/*
 * Defines two MIDI meta events, a sequence number and a text event, each built internally from a
 * delta time and its value. Both report EventType.MetaEvent and a fixed MetaType naming their
 * kind, while DeltaTime and the value stay settable.
 */
namespace MidiCS.Events
{
    public class SequenceNumber : MetaEvent, IMidiMessage
    {
        internal SequenceNumber(int deltaTime, ushort number)
        {
            this.DeltaTime = deltaTime;
            this.Number = number;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get { return EventType.MetaEvent; } }
        public MetaEventType MetaType { get { return MetaEventType.SequenceNumber; } }
        public ushort Number { get; set; }
    }

    public class TextEvent : MetaTextEvent, MetaEvent, IMidiMessage
    {
        internal TextEvent(int deltaTime, string text)
        {
            this.DeltaTime = deltaTime;
            this.Text = text;
        }

        public int DeltaTime { get; set; }
        public EventType Type { get { return EventType.MetaEvent; } }
        public string Text { get; set; }
        public MetaEventType MetaType { get { return MetaEventType.TextEvent; } }
    }
}
