/*
 * Tests the MIDI controller on files built in memory with MidiTrack and MidiBytes: the summary it
 * gives when opening a file, its refusal of other data, format 0 and many-track files, analysis
 * into tile kinds under each option, where repeat phrases may fall, and key-shifted preview and
 * touch playback seen through audio lines in Output. The controller is a shared singleton, so each
 * open replaces the song loaded by the test before, and analysis works on whatever was opened
 * last. The note list and the analysis info are read after each analysis, so they show the options
 * of the latest call.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MidiEngineTests : GameTest
    {
        /// <summary>
        /// Format 1, 480 ticks a quarter: a conductor track (a 200-byte text, 100 BPM, 3/4, E minor)
        /// and a piano track: eighth notes, pairs of sixteenths, chords held a quarter, a fast run,
        /// a phrase of sixteenth pairs after ten seconds, long notes; a second instrument doubles
        /// the last note louder but shorter, and a drum track is not played. 800 ticks a second.
        /// </summary>
        public static byte[] Song()
        {
            // At 100 BPM and 480 ticks a quarter there are 800 ticks a second, which turns every
            // tick below into seconds; one sharp with the minor flag is the E minor key.
            MidiTrack conductor = new MidiTrack()
                .Text(0, new string('x', 200))
                .Tempo(0, 100).TimeSignature(0, 3, 2).KeySignature(0, 1, true);
            MidiTrack piano = new MidiTrack();
            int tick = 0;
            // Sixteen eighths, 240 ticks (0.3 s) apart, cycling through keys 60 to 67 and ending
            // at tick 3840.
            for (int i = 0; i < 16; i++, tick += 240) piano.Note(0, 60 + i % 8, 90, tick, 200);
            // Each quarter holds two sixteenths 120 ticks apart and then an eighth: 12 notes, up
            // to tick 5760.
            for (int i = 0; i < 4; i++, tick += 480) { piano.Note(0, 62, 90, tick, 100); piano.Note(0, 64, 90, tick + 120, 100); piano.Note(0, 65, 90, tick + 240, 200); }
            // Four three-note chords, each held 400 ticks: 12 notes, up to tick 7680.
            for (int i = 0; i < 4; i++, tick += 480) { piano.Note(0, 60, 90, tick, 400); piano.Note(0, 64, 90, tick, 400); piano.Note(0, 67, 90, tick, 400); }
            // Twelve notes 80 ticks (0.1 s) apart make the fast run, up to tick 8640.
            for (int i = 0; i < 12; i++, tick += 80) piano.Note(0, 72 + i % 5, 90, tick, 70);
            // Eight pairs of sixteenths start at tick 8640, which is 10.8 s, and run to tick
            // 10560.
            for (int i = 0; i < 8; i++, tick += 240) { piano.Note(0, 67, 90, tick, 100); piano.Note(0, 69, 90, tick + 120, 100); }
            piano.Note(0, 60, 90, tick, 200); tick += 240;
            // Two long notes at ticks 10800 and 12720, each held 1900 ticks, leave tick at 14640.
            for (int i = 0; i < 2; i++, tick += 1920) piano.Note(0, 55 + i, 90, tick, 1900);
            piano.Note(0, 72, 40, tick, 960);
            // The strings track moves channel 1 to program 48 and doubles key 72 at tick 14640,
            // louder (120 against 40) but shorter (240 against 960 ticks).
            MidiTrack strings = new MidiTrack().Program(0, 1, 48).Note(1, 72, 120, tick, 240);
            MidiTrack drums = new MidiTrack();
            // The drum notes on channel 9 fall on every quarter up to the last note's start.
            for (int t = 0; t < tick; t += 480) drums.Note(9, 36, 100, t, 100);
            return MidiBytes.File(1, 480, conductor, piano, strings, drums);
        }

        [Fact]
        public void OpenSummarisesTheFileAndRefusesOthers()
        {
            MidiController midi = Singleton<MidiController>.Instance;
            byte[] song = Song();

            Assert.True(midi.open(MidiBytes.Stream(song)));
            MidiFileInfo info = midi.getFileInfo();
            Assert.Equal(4, info.nTracks);
            Assert.Equal(480, info.nTPQ);
            Assert.Equal(100, info.nBPM);
            Assert.Equal(3, info.nBeat1);
            // The time signature stored denominator power 2, which reads back as 4.
            Assert.Equal(4, info.nBeat2);
            // one sharp, minor: E (G is its major)
            Assert.Equal("E", midi.getKeyString());
            Assert.False(info.bMajor);
            // every note but the drums, the doubled last note once
            Assert.Equal(16 + 12 + 12 + 12 + 16 + 1 + 2 + 1, info.nNoteCnt);
            // the last note starts at tick 14640 (18.3 s) and its longer copy lasts 960 ticks
            Assert.Equal(18.3f + 1.2f, info.fTotalSecs, 2);

            Assert.True(UtilPrivate.VerifyMidiFileType(song));
            // These are the opening bytes of a WAVE file, which neither the type check nor open
            // may accept.
            byte[] notMidi = System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVEfmt ");
            Assert.False(UtilPrivate.VerifyMidiFileType(notMidi));
            Assert.False(midi.open(MidiBytes.Stream(notMidi)));
            // The 14 header bytes and the 238-byte conductor chunk end at byte 252, so cutting at
            // 300 stops inside the piano track.
            Assert.False(midi.open(MidiBytes.Stream(song.Take(300).ToArray())));
        }

        [Fact]
        public void FormatZeroFileIsReadLikeItsTracks()
        {
            // instruments 105 and up are not played, on channel 0 as on any other
            MidiTrack one = new MidiTrack().Tempo(0, 120).Program(0, 0, 110).Program(0, 2, 105).Note(0, 50, 100, 0, 400).Note(2, 52, 100, 0, 400);
            // Only these eight channel-1 notes count, since channels 0 and 2 were given programs
            // 110 and 105.
            for (int i = 0; i < 8; i++) one.Note(1, 60 + i, 100, i * 480, 400);
            MidiController midi = Singleton<MidiController>.Instance;

            Assert.True(midi.open(MidiBytes.Stream(MidiBytes.File(0, 480, one))));
            Assert.Equal(1, midi.getFileInfo().nTracks);
            Assert.Equal(120, midi.getFileInfo().nBPM);
            Assert.Equal(8, midi.getFileInfo().nNoteCnt);
            // A format 0 file with two tracks is refused.
            Assert.False(midi.open(MidiBytes.Stream(MidiBytes.File(0, 480, one, one))));
        }

        [Fact]
        public void ManyTracksEndingTogetherJoinIntoOne()
        {
            MidiTrack[] tracks = Enumerable.Range(0, 24).Select(i =>
            {
                MidiTrack t = new MidiTrack();
                // Channel 9 is moved to 0 so that no track is drums; all 24 tracks play five
                // quarters and end together at tick 2400.
                for (int k = 0; k < 5; k++) t.Note(i % 16 == 9 ? 0 : i % 16, 48 + i, 90, k * 480, 480);
                return t;
            }).ToArray();
            MidiController midi = Singleton<MidiController>.Instance;

            Assert.True(midi.open(MidiBytes.Stream(MidiBytes.File(1, 480, tracks))));
            Assert.Equal(24, midi.getFileInfo().nTracks);
            Assert.Equal(24 * 5, midi.getFileInfo().nNoteCnt);
        }

        [Fact]
        public void AnalysisMakesTheTileKindsAndEachOptionRemovesItsKind()
        {
            MidiController midi = Singleton<MidiController>.Instance;
            Assert.True(midi.open(MidiBytes.Stream(Song())));

            // With every option on, each tile kind must appear, and the total count must match the
            // note list.
            Assert.True(midi.analysis(true, true, true, true, true));
            MidiAnalysisInfo all = new MidiAnalysisInfo(midi.getAnalysisInfo());
            // On failure, Describe puts all the counts in the message.
            Assert.True(all.nLongCnt > 0 && all.nDoubleCnt > 0 && all.nSlideCnt > 0 && all.nSpinCnt > 0, Describe(all));
            Assert.Equal(midi.getNoteList().Count, all.nTotalCnt);
            Assert.Contains(midi.getNoteList(), n => n.type == NoteType.LONG);
            Assert.Contains(midi.getNoteList(), n => n.type == NoteType.SLIDE);
            Assert.Contains(midi.getNoteList(), n => n.type == NoteType.SPIN);

            // Switching the second option off must leave no long tiles.
            Assert.True(midi.analysis(true, false, true, true, true));
            Assert.Equal(0, midi.getAnalysisInfo().nLongCnt);
            Assert.DoesNotContain(midi.getNoteList(), n => n.type == NoteType.LONG);

            // Switching the first and third options off must remove double notes and slide tiles
            // together.
            Assert.True(midi.analysis(false, true, false, true, true));
            Assert.Equal(0, midi.getAnalysisInfo().nDoubleCnt);
            Assert.DoesNotContain(midi.getNoteList(), n => n.bDouble || n.type == NoteType.SLIDE);

            // Switching the last two options off must remove repeat and spin tiles.
            Assert.True(midi.analysis(true, true, true, false, false));
            Assert.Equal(0, midi.getAnalysisInfo().nRepeatCnt + midi.getAnalysisInfo().nSpinCnt);
            Assert.DoesNotContain(midi.getNoteList(), n => n.type == NoteType.REPEAT || n.type == NoteType.SPIN);

            // drums alone: nothing to analyse
            Assert.True(midi.open(MidiBytes.Stream(MidiBytes.File(0, 480, new MidiTrack().Note(9, 36, 100, 0, 100).Note(9, 38, 100, 480, 100)))));
            Assert.False(midi.analysis(true, true, true, true, true));
        }

        [Fact]
        public void ARepeatPhraseMayStartOnePhraseLengthAfterTheLastEnds()
        {
            // after ten seconds of eighths (0.3 s), 8 eighths of pairs, 20 of triplets, then eighths again
            MidiTrack t = new MidiTrack().Tempo(0, 100);
            int tick = 0;
            // Thirty-four eighths at 240 ticks each end at tick 8160, which is 10.2 s.
            for (int i = 0; i < 34; i++, tick += 240) t.Note(0, 60 + i % 5, 90, tick, 200);
            for (int i = 0; i < 8; i++, tick += 240) { t.Note(0, 62, 90, tick, 100); t.Note(0, 64, 90, tick + 120, 100); }
            // The triplets start at tick 10080 (12.6 s) and run twenty quarters, 6 s, to 18.6 s;
            // the first repeat ends at 12.6 s, so 2.4 s later, at 15 s, is the earliest the next
            // one may start.
            for (int i = 0; i < 20; i++, tick += 240) { t.Note(0, 72, 90, tick, 100); t.Note(0, 86, 90, tick + 120, 50); t.Note(0, 88, 90, tick + 180, 50); }
            for (int i = 0; i < 8; i++, tick += 240) t.Note(0, 60 + i % 5, 90, tick, 200);
            MidiController midi = Singleton<MidiController>.Instance;
            Assert.True(midi.open(MidiBytes.Stream(MidiBytes.File(0, 480, t))));

            // The last option is off, so the trills stay repeat tiles instead of turning into
            // spins.
            Assert.True(midi.analysis(true, true, true, true, false));
            NoteData[] repeats = midi.getNoteList().Where(n => n.type == NoteType.REPEAT).ToArray();
            // the pairs from 10.2 s for 2.4 s, then the triplets from 15 s to their end
            Assert.Equal(2, repeats.Length);
            Assert.Equal(10.2f, repeats[0].secs, 2);
            Assert.Equal(15f, repeats[1].secs, 2);
            Assert.Equal(18.6f, repeats[1].secs + repeats[1].dur, 2);
        }

        [Fact]
        public void PreviewPlaysTheNotesKeyShiftedAndATouchPlaysItsNote()
        {
            StartGame();
            Wait(1f);
            MidiController midi = Singleton<MidiController>.Instance;
            Assert.True(midi.open(MidiBytes.Stream(Song())));
            Assert.True(midi.analysis(true, true, true, true, true));
            midi.setPlaySpeed(1f);
            // Shifting E up two semitones gives F#, which setKey returns as the new key name.
            Assert.Equal("F#", midi.setKey(2));
            Assert.True(midi.playAllRepeat());
            Wait(1f);
            midi.stop();
            string[] plays = Output.Split('\n').Where(l => l.StartsWith("[audio] NativeAudio.Play")).ToArray();
            // C4, C#4, D4, D#4 one eighth (0.3 s) apart, two semitones up, at velocity 90
            Assert.Equal(new[] { "p_074", "p_075", "p_076", "p_077" }, plays.Take(4).Select(l => l.Substring(l.IndexOf("p_"), 5)));
            Assert.EndsWith("volume 0.63", plays[0]);
            // After stop no more notes may be played, so the count must stay the same half a
            // second later.
            int heard = plays.Length;
            Wait(0.5f);
            Assert.Equal(heard, Output.Split('\n').Count(l => l.StartsWith("[audio] NativeAudio.Play")));

            // the last note, the doubled C5, at the louder copy's volume
            midi.setKey(0);
            // The last entry in the note list is the doubled note, and the touch is checked
            // against the last audio line in Output.
            Assert.True(midi.playTouch(midi.getNoteList().Count - 1, 0));
            Assert.EndsWith("piano/p_084.mp3 volume 0.77", Output.TrimEnd().Split('\n').Last());
        }

        /// <summary>
        /// Formats every count of an analysis for use as an assertion message.
        /// </summary>
        static string Describe(MidiAnalysisInfo a)
        {
            return string.Format("single {0} long {1} double {2} slide {3} repeat {4} spin {5} unit {6}",
                a.nSingleCnt, a.nLongCnt, a.nDoubleCnt, a.nSlideCnt, a.nRepeatCnt, a.nSpinCnt, a.fSingleNoteSecs);
        }
    }
}
