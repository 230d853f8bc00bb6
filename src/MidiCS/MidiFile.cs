/*
 * Parses Standard MIDI File bytes into tracks of event objects and stamps every sounding note with
 * its start time in seconds. A Parser keeps one read cursor over the bytes, and its small readers
 * throw InvalidDataException on any overrun, which FromBytes turns into null. Read walks the
 * header and the chunks. ReadTrack decodes each track's events and collects tempo changes and
 * note-ons, with their absolute ticks, into lists shared by all tracks. Ticks become seconds only
 * after every track is read, because a tempo change in one track applies to the notes of all the
 * others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MidiCS.Events;
using MidiCS.Events.Meta;

namespace MidiCS
{
    public class MidiTrack
    {
        internal MidiTrack() { Messages = new List<IMidiMessage>(); }

        /// <summary>The track's events in file order.</summary>
        public List<IMidiMessage> Messages { get; private set; }
    }

    /// <summary>A Standard MIDI File (format 0, 1 or 2). Times in seconds come from one tempo map made of the
    /// Set Tempo events of all tracks (120 bpm until the first one).</summary>
    public class MidiFile
    {
        MidiFile() { Tracks = new List<MidiTrack>(); }

        public List<MidiTrack> Tracks { get; private set; }
        /// <summary>Seconds from the start to the last event of the longest track.</summary>
        public double Duration { get; private set; }

        /// <summary>Parses SMF bytes; returns null when they are not a well-formed SMF.</summary>
        public static MidiFile FromBytes(byte[] bytes)
        {
            // Only InvalidDataException becomes null; any other exception thrown while parsing
            // still reaches the caller.
            try { return new Parser(bytes).Read(); }
            catch (InvalidDataException) { return null; }
        }

        class Parser
        {
            readonly byte[] b;
            int pos;
            readonly List<KeyValuePair<long, int>> tempos = new List<KeyValuePair<long, int>>(); // tick, microseconds per quarter
            readonly List<KeyValuePair<long, NoteOnEvent>> notes = new List<KeyValuePair<long, NoteOnEvent>>();

            /// <summary>
            /// Null input is read as empty, so Read fails on the header tag and FromBytes returns
            /// null.
            /// </summary>
            public Parser(byte[] bytes) { b = bytes ?? new byte[0]; }

            byte Byte()
            {
                if (pos >= b.Length) throw new InvalidDataException("Unexpected end of MIDI data");
                return b[pos++];
            }

            int Int(int size)
            {
                int v = 0;
                // Big-endian: bytes 0x01 0xE0 give 480. With size 4, a first byte of 0x80 or more
                // makes v negative.
                for (int i = 0; i < size; i++) v = (v << 8) | Byte();
                return v;
            }

            /// <summary>
            /// Reads a variable-length quantity with seven bits per byte, most significant first,
            /// and the high bit set on every byte but the last. For example, 0x81 0x00 gives 128
            /// and 0x7F gives 127.
            /// </summary>
            int VarLen()
            {
                int v = 0;
                for (int i = 0; i < 4; i++)
                {
                    byte x = Byte();
                    v = (v << 7) | (x & 0x7F);
                    if (x < 0x80) return v;
                }
                throw new InvalidDataException("Variable-length quantity longer than 4 bytes");
            }

            byte[] Bytes(int n)
            {
                if (n < 0 || pos + n > b.Length) throw new InvalidDataException("Unexpected end of MIDI data");
                var r = new byte[n];
                Array.Copy(b, pos, r, 0, n);
                pos += n;
                return r;
            }

            string Tag() { return Encoding.ASCII.GetString(Bytes(4)); }

            public MidiFile Read()
            {
                if (Tag() != "MThd") throw new InvalidDataException("Not a Standard MIDI File");
                // The header length counts from after the length field, so jumping to headerEnd
                // skips any header bytes beyond the three fields read.
                int headerEnd = Int(4) + pos;
                Int(2); // format: 0 and 1 read alike; format 2 gets the same single tempo map
                int trackCount = Int(2), division = Int(2);
                pos = headerEnd;

                var file = new MidiFile();
                long lastTick = 0;
                // Chunks not tagged MTrk are skipped. Reading stops once trackCount tracks are
                // found or the data ends.
                while (file.Tracks.Count < trackCount && pos < b.Length)
                {
                    string tag = Tag();
                    int end = Int(4) + pos;
                    // end < pos catches a length whose top bit was set, which Int turns into a
                    // negative number.
                    if (end > b.Length || end < pos) throw new InvalidDataException("Chunk runs past the end of the data");
                    if (tag == "MTrk") file.Tracks.Add(ReadTrack(end, ref lastTick));
                    pos = end;
                }
                if (file.Tracks.Count < trackCount) throw new InvalidDataException("Missing track chunks");

                // Tempo map as segments {start tick, seconds at start, seconds per tick}.
                var seg = new List<double[]>();
                if ((division & 0x8000) != 0) // SMPTE division: frames per second and ticks per frame, tempo ignored
                {
                    // The high byte holds the negated frame rate as a signed byte and the low byte
                    // the ticks per frame. A division of 0xE728 gives 25 fps and 40 ticks per
                    // frame, so a tick lasts 1/1000 s. A rate of 29 is taken as 29.97 drop-frame.
                    int fps = -(sbyte)(division >> 8);
                    seg.Add(new[] { 0, 0, 1 / ((fps == 29 ? 29.97 : fps) * (division & 0xFF)) });
                }
                else
                {
                    if (division == 0) throw new InvalidDataException("Zero ticks per quarter note");
                    // Until the first Set Tempo the rate is 500000 µs per quarter note (120 bpm),
                    // which is 0.5 s divided by the ticks per quarter.
                    seg.Add(new[] { 0, 0, 0.5 / division });
                    // OrderBy is stable, so tempos on the same tick keep their reading order, and
                    // seconds then uses the last of them.
                    foreach (var t in tempos.OrderBy(t => t.Key))
                    {
                        var last = seg[seg.Count - 1];
                        // With 480 ticks per quarter and a 600000 µs tempo at tick 960, the new
                        // segment starts at 960 × 0.5/480 = 1.0 s and runs at 0.6/480 = 0.00125 s
                        // per tick.
                        seg.Add(new[] { t.Key, last[1] + (t.Key - last[0]) * last[2], t.Value / 1e6 / division });
                    }
                }
                Func<long, double> seconds = tick =>
                {
                    // Scans for the last segment starting at or before the tick. The first segment
                    // starts at tick 0, so one is always found.
                    var s = seg.Last(x => x[0] <= tick);
                    return s[1] + (tick - s[0]) * s[2];
                };
                foreach (var n in notes) n.Value.AtTime = seconds(n.Key);
                file.Duration = seconds(lastTick);
                return file;
            }

            MidiTrack ReadTrack(int end, ref long lastTick)
            {
                var track = new MidiTrack();
                // Ticks restart at zero in each track and grow by each delta, so they are absolute
                // within the track.
                long tick = 0;
                int running = 0;
                while (pos < end)
                {
                    int delta = VarLen();
                    tick += delta;
                    // A data byte where a status is expected reuses the last channel status
                    // (running status). Before any channel event, running is 0, which ends in the
                    // bad-status error.
                    int status = b[pos] >= 0x80 ? Byte() : running;
                    IMidiMessage msg;
                    if (status == 0xFF)
                    {
                        var type = (MetaEventType)Byte();
                        var data = Bytes(VarLen());
                        if (type == MetaEventType.SequenceNumber && data.Length == 2) msg = new SequenceNumber(delta, (ushort)(data[0] << 8 | data[1]));
                        else if (type == MetaEventType.TextEvent) msg = new TextEvent(delta, Encoding.UTF8.GetString(data));
                        else
                        {
                            // Set Tempo carries three big-endian bytes of µs per quarter note, so
                            // 0x07 0xA1 0x20 gives 500000. A tempo of any other length is kept
                            // only as a raw meta event.
                            if (type == MetaEventType.Tempo && data.Length == 3) tempos.Add(new KeyValuePair<long, int>(tick, data[0] << 16 | data[1] << 8 | data[2]));
                            msg = new RawMetaEvent(delta, type);
                        }
                    }
                    else if (status == 0xF0 || status == 0xF7) { Bytes(VarLen()); msg = new DataEvent(delta, EventType.SysEx); }
                    else if (status >= 0x80 && status < 0xF0)
                    {
                        running = status;
                        // The high nibble minus 8 indexes EventType, so 0x93 gives 9 − 8 = 1; the
                        // channel nibble is not kept.
                        var type = (EventType)((status >> 4) - 8);
                        byte d1 = Byte();
                        // Program change and channel aftertouch carry one data byte; every other
                        // channel message carries two.
                        byte d2 = type == EventType.ProgramChange || type == EventType.ChannelAftertouch ? (byte)0 : Byte();
                        // A note-on with velocity 0 counts as a note-off, as MIDI allows, and gets
                        // no time.
                        if (type == EventType.NoteOn && d2 > 0)
                        {
                            var note = new NoteOnEvent(delta, d1);
                            notes.Add(new KeyValuePair<long, NoteOnEvent>(tick, note));
                            msg = note;
                        }
                        else msg = new DataEvent(delta, type == EventType.NoteOn ? EventType.NoteOff : type);
                    }
                    else throw new InvalidDataException("Bad status byte " + status.ToString("X2") + " at " + pos);
                    track.Messages.Add(msg);
                    // Reading stops at End of Track, and Read then jumps to the chunk end,
                    // skipping any bytes left.
                    if (msg is MetaEvent meta && meta.MetaType == MetaEventType.EndOfTrack) break;
                }
                if (pos > end) throw new InvalidDataException("Event runs past the end of its track");
                // The largest track end across all tracks, so Duration follows the longest track.
                lastTick = Math.Max(lastTick, tick);
                return track;
            }
        }
    }
}
