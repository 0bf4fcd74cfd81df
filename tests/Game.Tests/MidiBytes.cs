/*
 * Builds Standard MIDI File bytes in memory for the MIDI tests. A MidiTrack gathers events at
 * absolute ticks through chainable methods; Bytes sorts them by tick, writes each with a
 * variable-length delta time, appends the end-of-track meta event and wraps all of it in an MTrk
 * chunk. MidiBytes.File puts an MThd header with format, track count and ticks per quarter in
 * front of the tracks' chunks, and Stream hands the result to code that reads streams.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Game.Tests
{
    /// <summary>Writes Standard MIDI Files for the tests.</summary>
    public class MidiTrack
    {
        /// <summary>
        /// Each entry pairs an absolute tick with the full event bytes; no running status is used,
        /// so every event carries its own status byte.
        /// </summary>
        readonly List<KeyValuePair<int, byte[]>> events = new List<KeyValuePair<int, byte[]>>();
        int order;
        readonly List<int> orders = new List<int>();

        public MidiTrack Event(int tick, params byte[] bytes) { events.Add(new KeyValuePair<int, byte[]>(tick, bytes)); orders.Add(order++); return this; }
        /// <summary>
        /// A meta event is FF, its type, the data length as a variable-length value, then the data.
        /// </summary>
        public MidiTrack Meta(int tick, byte type, byte[] data) { return Event(tick, new byte[] { 0xFF, type }.Concat(Vlv(data.Length)).Concat(data).ToArray()); }
        /// <summary>
        /// The tempo is stored as microseconds per quarter in three big-endian bytes: 100 BPM gives
        /// 600000 µs, written as 09 27 C0.
        /// </summary>
        public MidiTrack Tempo(int tick, int bpm) { int us = 60000000 / bpm; return Meta(tick, 0x51, new[] { (byte)(us >> 16), (byte)(us >> 8), (byte)us }); }
        /// <summary>
        /// The denominator is a power of two (2 means quarters); 24 clocks per click and 8
        /// thirty-seconds per quarter are fixed.
        /// </summary>
        public MidiTrack TimeSignature(int tick, int numerator, int denominatorPower) { return Meta(tick, 0x58, new[] { (byte)numerator, (byte)denominatorPower, (byte)24, (byte)8 }); }
        /// <summary>
        /// Casting through sbyte lets a negative count stand for flats in the signed key byte.
        /// </summary>
        public MidiTrack KeySignature(int tick, int sharps, bool minor) { return Meta(tick, 0x59, new[] { (byte)(sbyte)sharps, (byte)(minor ? 1 : 0) }); }
        public MidiTrack Text(int tick, string text) { return Meta(tick, 0x01, Encoding.ASCII.GetBytes(text)); }
        public MidiTrack Program(int tick, int channel, int program) { return Event(tick, (byte)(0xC0 | channel), (byte)program); }
        /// <summary>
        /// A note becomes a note-on at its start and a note-off with velocity 0 at start plus
        /// length.
        /// </summary>
        public MidiTrack Note(int channel, int key, int velocity, int start, int length)
        {
            Event(start, (byte)(0x90 | channel), (byte)key, (byte)velocity);
            return Event(start + length, (byte)(0x80 | channel), (byte)key, 0);
        }

        public byte[] Bytes()
        {
            List<byte> data = new List<byte>();
            int last = 0;
            int end = events.Count == 0 ? 0 : events.Max(e => e.Key);
            // Events on the same tick keep the order in which they were added, because the
            // insertion index breaks ties.
            foreach (var e in events.Select((e, i) => new { e, i }).OrderBy(x => x.e.Key).ThenBy(x => x.i).Select(x => x.e))
            {
                data.AddRange(Vlv(e.Key - last));
                data.AddRange(e.Value);
                last = e.Key;
            }
            data.AddRange(Vlv(end - last));
            data.AddRange(new byte[] { 0xFF, 0x2F, 0x00 });
            // The chunk length counts only the event data, not the eight bytes of the MTrk tag and
            // length.
            return Encoding.ASCII.GetBytes("MTrk").Concat(BigEndian(data.Count, 4)).Concat(data).ToArray();
        }

        /// <summary>
        /// Seven bits go in each byte, most significant group first, with the high bit set on all
        /// but the last: 200 becomes 81 48, and 0 is a single 00.
        /// </summary>
        internal static IEnumerable<byte> Vlv(int value)
        {
            List<byte> bytes = new List<byte> { (byte)(value & 0x7F) };
            while ((value >>= 7) > 0) bytes.Insert(0, (byte)(0x80 | (value & 0x7F)));
            return bytes;
        }

        /// <summary>
        /// Writes the lowest count bytes of value, most significant first: (6, 4) gives 00 00 00
        /// 06.
        /// </summary>
        internal static IEnumerable<byte> BigEndian(int value, int count)
        {
            for (int i = count - 1; i >= 0; i--) yield return (byte)(value >> (8 * i));
        }
    }

    public static class MidiBytes
    {
        public static byte[] File(int format, int ticksPerQuarter, params MidiTrack[] tracks)
        {
            // The header chunk is always 6 bytes long, and the track count is taken from the
            // number of tracks passed.
            IEnumerable<byte> head = Encoding.ASCII.GetBytes("MThd").Concat(MidiTrack.BigEndian(6, 4))
                .Concat(MidiTrack.BigEndian(format, 2)).Concat(MidiTrack.BigEndian(tracks.Length, 2)).Concat(MidiTrack.BigEndian(ticksPerQuarter, 2));
            return head.Concat(tracks.SelectMany(t => t.Bytes())).ToArray();
        }

        public static Stream Stream(byte[] bytes) { return new MemoryStream(bytes); }
    }
}
