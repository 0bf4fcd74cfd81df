/*
 * Converts a standard MIDI file into a timed list of game notes held by the MidiPlayer singleton.
 * open reads the file and turns note-on and note-off pairs into timed sounds with durations. It
 * reads the tempo, time signature and key meta events into _midiInfo, and merges same-pitch sounds
 * at each tick into the player's _timeSoundInfoList. makeNote does nothing until open has
 * succeeded; it groups those time slots into NoteData entries on a tick grid, rerunning at coarser
 * or finer grids until the statistics in _midiAnalysisInfo meet its thresholds. It then merges
 * phrases into repeat or spin notes, thins out double marks and applies the caller's options.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Per-file results go into _midiInfo and per-grid statistics into _midiAnalysisInfo, while the
/// time slot and note lists themselves live in the MidiPlayer singleton.
/// </summary>
public class midiAnalyzer {
    /// <summary>
    /// Set only at the end of a successful open; makeNote refuses to run while it is false.
    /// </summary>
    bool bHasFile = false;

    public MidiFileInfo _midiInfo = new MidiFileInfo();
    /// <summary>
    /// Threshold in seconds on the length of one grid slot (fSingleNoteSecs): below it makeNote
    /// coarsens the grid, and reduceDoubleNote2 and makeRepeatAndSpin skip their work.
    /// </summary>
    private const float fMinSecs = 0.1282f;
    // output info
    public MidiAnalysisInfo _midiAnalysisInfo = new MidiAnalysisInfo ();

    /// <summary>
    /// Copied from makeNote's arguments; the later passes read these fields instead of taking
    /// parameters.
    /// </summary>
    bool bOptDouble = false;
    bool bOptLong = false;
    bool bOptSlide = false;
    bool bOptRepeat = false;
    bool bOptSpin = false;

    /// <summary>
    /// Ticks per grid slot, nTPQ divided by the slot count per quarter note; realMakeNote sets it,
    /// and getDurTick and adjustAndAddNote read it.
    /// </summary>
    int adjustTick;

    /// <summary>
    /// Per mix channel, how many note-ons still wait for a duration; midiOneProcess increments it
    /// on a note-on and decrements it as pending notes are closed.
    /// </summary>
    public Dictionary<int, int> _touchMap = new Dictionary<int, int>();
    /// <summary>
    /// Note-ons grouped by their snapped tick; removeDupAndSort turns each entry into one time
    /// slot.
    /// </summary>
    public Dictionary<int, TPlayInfoList>   _mapTick2PlayInfoList = new Dictionary<int, TPlayInfoList>();
    /// <summary>
    /// Keyed by mix channel, not by tick: that channel's note-ons whose duration is still 0, in
    /// arrival order.
    /// </summary>
    public Dictionary<int, TPlayInfoList>   _mapTick2Dur0PlayInfoList = new Dictionary<int, TPlayInfoList>();
    /// <summary>
    /// Each distinct tick, in the order it was first added to _mapTick2PlayInfoList.
    /// </summary>
    public List<int>  _listTick = new List<int>();

    /// <summary>
    /// Notes counted inside LONG notes during one realMakeNote run; makeNote divides it by nLongCnt
    /// to get an average per long note.
    /// </summary>
    int noteCntInLong = 0;
    /// <summary>
    /// Time before which adjustAndAddNote makes no new slide; it is set after a slide ends and
    /// reset for each grid attempt.
    /// </summary>
    float fChkSlideStartSecs = 0f;

    /// <summary>
    /// Reads from the stream when one is given, otherwise from the path, and returns false if
    /// neither exists or reading fails. All per-file state is cleared first, so a failed open
    /// leaves the analyzer empty with bHasFile false. Note events go to midiOneProcess in event
    /// order to build the per-tick lists, and removeDupAndSort then fills the player's time slot
    /// list.
    /// </summary>
    public bool open(string filePath, Stream stream) {
        DateTime tmStart = DateTime.Now;
        bHasFile = false;

        _midiInfo.init ();
        _touchMap.Clear ();
        _mapTick2PlayInfoList.Clear ();
        _mapTick2Dur0PlayInfoList.Clear ();
        _listTick.Clear ();
        
        Singleton<MidiPlayer>.Instance.Init();

        MidiFile midiFile = new MidiFile();

        if (stream != null) {
            if( ! midiFile.read(stream) )
                return( false );
        } else if (filePath != null) {
            if( ! midiFile.read(filePath) )
                return( false );
        } else {
            return( false );
        }

        DateTime tmEnd = DateTime.Now;
        double readSecs = (tmEnd-tmStart).Ticks / 10000000.0;
        tmStart = tmEnd;

        _midiInfo.nTPQ = midiFile.getTicksPerQuarterNote();
        _midiInfo.nTracks = midiFile.getTrackCount();
        midiFile.joinTracks();
        // Default tempo, used until a tempo meta event is seen.
        _midiInfo.nBPM = 120;

        float fTotalSecs = 0;       // 全体の秒を累積していく。

        // Grid step for snapping note ticks. When nTPQ/16 is a multiple of 3 it is kept; otherwise
        // it is divided by 4 in integer math. So nTPQ 96 gives 6 and nTPQ 480 gives 30, while nTPQ
        // 64 gives 4 and then 1, and nTPQ 120 gives 7 and then 1.
        int nTPQDivid = _midiInfo.nTPQ / 16;            // 48/16 = 3 (3)  96/16 = 6 (6)
        float t = nTPQDivid / 3 * 3;
        if (t == nTPQDivid)
            nTPQDivid = (int) t;
        else
            nTPQDivid /= 4;           // 48/4/16 = 0.75 (48/3/16) 96/4/16 = 1.5 (96/6/16)

        // Stays -1 until the first note-on with a nonzero velocity. Its tick becomes tick 0 for
        // every later event, and seconds only start to accumulate after it.
        int nAdjustTick = -1;          // 最初のNote ON音の位置（Tick）
        bool bDefBPM = true;

        int nLastTick = -1;
        MidiEvent midiEvent;
        for( int j = 0 ; j < midiFile.GetTrack(0).size() ; j++ ) {
            midiEvent = midiFile.GetTrack(0).GetAt(j);

            // Ticks since the previous accepted event. An event whose tick is lower than the last
            // one is skipped entirely and does not move nLastTick.
            int nOneTick;
            if (nLastTick < 0) {
                nOneTick = midiEvent.tick;
            } else {
                nOneTick = midiEvent.tick - nLastTick;
                if (nOneTick < 0) {
                    continue;       // track 1以降にtrack 0以降可能性あり
                }
            }

            nLastTick = midiEvent.tick;
            if( nAdjustTick >= 0 ) {
                // Seconds per tick use the current nBPM: ticks per second are nBPM * nTPQ / 60 in
                // integer math, so 120 BPM at 480 TPQ gives 960 and 240 ticks add 0.25 s. Because
                // nAdjustTick is only set further down, the first note-on itself gets secs 0.
                float    fSecs = (float)nOneTick / (float)(_midiInfo.nBPM * _midiInfo.nTPQ / 60);

                fTotalSecs += fSecs;
            }

            // Shorter events have already advanced the clock above, but they carry no note or meta
            // data used here.
            if( midiEvent.size() < 3 )
                continue;

            SPlayInfo curInfo = new SPlayInfo();

            curInfo.soundInfo.melody = midiEvent.GetAt(1);  // メロディ
            curInfo.soundInfo.vol = midiEvent.GetAt(2);     // 音量
            curInfo.soundInfo.dur = 0f;
            curInfo.tick = midiEvent.tick;              // tick
            curInfo.secs = fTotalSecs;                  // 秒

            byte i1track = (byte)midiEvent.track;

            // Note on指令（1001xxxx）, Note off指令（1000xxxx）
            byte iData = midiEvent.GetAt(0);
            // The high nibble is the status type (8 note-off, 9 note-on) and the low nibble is the
            // channel. Meta events (status 255) also reach the skip check below, as command 15 on
            // channel 15. The skip list is indexed by channel for track 0 and by track number for
            // other tracks.
            byte command = (byte)((iData >> 4) & 0xF);
            int channel = ((iData ) & 0xF);

            // スキップ指定のトラックの演奏音はスキップする
            if( Singleton<MidiPlayer>.Instance._listSkipTrack[(i1track == 0) ? channel : i1track] )
                continue;

            // Channel index 9 is the General MIDI percussion channel.
            if (channel == 9)     // ドラム音は除外しよう！
                continue;

            // Unique for each track and channel pair, e.g. track 2 channel 3 gives 35;
            // midiOneProcess pairs note-ons with note-offs by this value.
            curInfo.mixChannel = i1track * 16 + (iData & 0xF);     // ミックスチャネル

            if( nAdjustTick < 0 && command == 9 && curInfo.soundInfo.vol > 0 ) {
                nAdjustTick = midiEvent.tick;
            }

            // Ticks become relative to the first note-on and are then snapped to multiples of
            // nTPQDivid. floor(tick/step + 0.25) rounds up only in the last quarter of a step:
            // with step 3, ticks 10 and 11 both give 9, and 12 stays 12.
            if( nAdjustTick >= 0 ) {
                // 先頭からの tick に
                curInfo.tick -= nAdjustTick;
            }

            // 少し間をあけて16分音符数とする    9 -> 9,   57 -> 56,  58 -> 60, 63 -> 60, 64 -> 60, 65 -> 64
            curInfo.tick = (int)(curInfo.tick / (double)nTPQDivid + 0.25) * nTPQDivid;

            // Both note-on and note-off go to midiOneProcess, since either one closes the
            // channel's pending notes.
            if( command == 8 || command == 9 ) {
                midiOneProcess( curInfo, command );
            }

            // tempo
            if( midiEvent.size() == 6 ) {
                // FF51 03 xx xx xx は テンポ変更
                if( midiEvent.GetAt(0) == 255 && midiEvent.GetAt(1) == 81 && midiEvent.GetAt(2) == 3 ){
                    // Standard tempo meta event: three bytes of microseconds per quarter note, so
                    // 500000 gives 60000000/500000 = 120 BPM.
                    int nTempoUnit = (midiEvent.GetAt(3) << 16) + (midiEvent.GetAt(4) << 8) + midiEvent.GetAt(5);
                    int nTempoBPM = 60000000 / nTempoUnit;
                    // nBPM changes only on the first tempo event or while fTotalSecs is still 0.
                    // Later tempo events only widen nBPMMin and nBPMMax and do not change how
                    // later ticks convert to seconds.
                    if( fTotalSecs == 0 || bDefBPM ) {
                        _midiInfo.nBPM = nTempoBPM;
                        _midiInfo.nBPMMin = nTempoBPM;
                        _midiInfo.nBPMMax = nTempoBPM;
                        bDefBPM = false;
                    } else if( ! bDefBPM ) {
                        _midiInfo.nBPMMin = Mathf.Min( _midiInfo.nBPMMin, nTempoBPM );
                        _midiInfo.nBPMMax = Mathf.Max( _midiInfo.nBPMMax, nTempoBPM );
                    }
                }
            } else if( midiEvent.size() == 7 ) { // 拍子
                // FF58 04 xx xx 18 08 xx は 拍子
                if( midiEvent.GetAt(0) == 255 && midiEvent.GetAt(1) == 88 && midiEvent.GetAt(2) == 4 ){
                        int nBeat1 = midiEvent.GetAt(3);
                        int nBeat2 = midiEvent.GetAt(4);
                        int nCount32 = midiEvent.GetAt(6);
                    // Time signature bytes are the numerator, the denominator as a power of two (3
                    // gives 8) and the count of 32nd notes per quarter note. Only the first
                    // occurrence is stored; later ones are just counted.
                    if( _midiInfo.nBeatCnt == 0 ){
                        _midiInfo.nBeat1 = nBeat1;
                        _midiInfo.nBeat2 = (int) Mathf.Pow( 2, nBeat2 );
                        _midiInfo.n32BeatCnt = nCount32;
                    }
                    _midiInfo.nBeatCnt++;
                }
            } else {    // キー
                // FF59 02 xx yy はキー
                if( midiEvent.size() == 5 && midiEvent.GetAt(0) == 255 && midiEvent.GetAt(1) == 89 && midiEvent.GetAt(2) == 2 ){
                    int nKey = midiEvent.GetAt(3);
                    int nMajor = midiEvent.GetAt(4);
                    // The sharps/flats byte is signed: 253 becomes -3, three flats.
                    if( nKey > 127 )
                        nKey -= 256;
                    if( _midiInfo.nKeyCnt == 0 ){
                        // Each sharp moves the tonic up a fifth (seven semitones), and a minor
                        // key's name lies nine semitones above its relative major. Two sharps
                        // major gives 14 (D), and no sharps minor gives 9 (A); getKeyStr folds
                        // these values into one octave.
                        _midiInfo.nKeyVal = nKey * 7 + ((nMajor == 0) ? 0 : 9);   // 半音: 5度の数 x 7, マイナーは主音 (+9)
                        _midiInfo.bMajor = (nMajor == 0);
                    }
                    _midiInfo.nKeyCnt++;
                }
            }
        }

        tmEnd = DateTime.Now;
        double secs = (tmEnd-tmStart).Ticks / 10000000.0;
        tmStart = tmEnd;

        // Collapses the per-tick note-on lists into the player's time slot list and sets
        // nMelodyCnt, which makeNote requires to be nonzero.
        removeDupAndSort();

        tmEnd = DateTime.Now;
        secs = (tmEnd-tmStart).Ticks / 10000000.0;
        tmStart = tmEnd;

        bHasFile = true;

        tmEnd = DateTime.Now;
        secs = (tmEnd-tmStart).Ticks / 10000000.0;

        return( true );
    }

    public string getKeyString() {
        // Adds the player's own key offset, _nKeyVal, to the file's key before naming it.
        return( getKeyStr( _midiInfo.nKeyVal + Singleton<MidiPlayer>.Instance._nKeyVal ) );
    }

    /// <summary>
    /// Indexes 0 to 11 hold flat spellings and 12 to 24 sharp spellings. The value is shifted by 12
    /// and folded into 0..24. Two sharps major, 14, becomes 26 and then 14, "D"; three flats major,
    /// -21, becomes -9 and then 3, "Eb".
    /// </summary>
    private string getKeyStr(int keyVal) {
        string[] keyStr = { "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B", "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B", "C" }; 

        // メジャー、マイナー限定
        keyVal += 12;
        while( keyVal < 0 )
            keyVal += 12;
        while( keyVal > 24 )
            keyVal -= 12;

        return( keyStr[keyVal] );
    }

    /// <summary>
    /// Returns false without touching the note list if no file is open or it has no time slots.
    /// Otherwise the loop below picks nDiv, the number of grid slots per quarter note, by rerunning
    /// realMakeNote and reading the resulting statistics. The later passes then edit the player's
    /// _noteList in place.
    /// </summary>
    public bool makeNote( bool bDouble, bool bLong, bool bSlide, bool bRepeat, bool bSpin ) {
        if (!bHasFile || _midiInfo.nMelodyCnt == 0) {
            return(false);
        }

        DateTime tmStart = DateTime.Now;

        bOptDouble = bDouble;
        bOptLong = bLong;
        bOptSlide = bSlide;
        bOptRepeat = bRepeat;
        bOptSpin = bSpin;

        // nDiv starts from the time signature: numerator/denominator times the 32nd-note count,
        // halved. 4/4 with 8 gives 4; 3/4 or 6/8 with 8 give 3, which the multiple-of-3 rule turns
        // into 4; a result of 0 also ends as 4.
        float fItv32 = (float)_midiInfo.nBeat1 / (float)_midiInfo.nBeat2;
        int nDiv = (int)(fItv32 * (float)_midiInfo.n32BeatCnt / 2.0f);

        if (nDiv % 3 == 0)
            nDiv = nDiv / 3 * 4;

        if (nDiv < 1)
            nDiv = 4;

        bool bHalf = false;
        bool bAdjOk = false;
        bool bDblMode = false;

        // Each pass rebuilds the note list from scratch. Halving nDiv doubles the slot length, and
        // doubling it halves the slot length.
        while(true) {
            noteCntInLong = 0;
            fChkSlideStartSecs = 0;

            realMakeNote( nDiv );

            // Rates are percentages of SINGLE notes, so nLongRte can exceed 100. With no singles
            // the divisor becomes 1 and nLongRte is forced to 100.
            int nTotalCnt = _midiAnalysisInfo.nSingleCnt;
            if( nTotalCnt == 0 ) nTotalCnt = 1;
            int nLongRte = _midiAnalysisInfo.nLongCnt * 100 / nTotalCnt;
            int nDblRte = _midiAnalysisInfo.nDoubleCnt * 100 / nTotalCnt;
            int nSldRte = _midiAnalysisInfo.nSlideCnt * 100 / nTotalCnt;
            if( nTotalCnt == 1 ) nLongRte = 100;

            // Slots shorter than fMinSecs, e.g. 0.1 s at nDiv 4, halve nDiv once. bAdjOk then
            // allows further halving while slots remain too short, through the next branch.
            if( ! bHalf && nDiv >= 2 && _midiAnalysisInfo.fSingleNoteSecs < fMinSecs ) {
                bHalf = true;
                bAdjOk = true;
                nDiv /= 2;
            } else if( bAdjOk && nDiv >= 2 && _midiAnalysisInfo.fSingleNoteSecs < fMinSecs ) {
                nDiv /= 2;
            } else if( nDiv >= 2 && ! bDblMode && nLongRte >= 54 ) {
                bAdjOk = true;
                float fAvgCnt = (float)noteCntInLong / (float)_midiAnalysisInfo.nLongCnt;
                // nLongRte of 400 means at least four long notes per single note.
                if( _midiAnalysisInfo.fSingleNoteSecs >= fMinSecs && nLongRte >= 400 && fAvgCnt >= 1.1f ) {
                    break;
                } else if( _midiAnalysisInfo.fSingleNoteSecs >= fMinSecs && nLongRte + nDblRte >= 190 && fAvgCnt >= 1.25f ) {
                    break;
                } else if( _midiAnalysisInfo.fSingleNoteSecs > 0.22 ) {
                    break;
                } else {
                    nDiv /= 2;
                }
            } else if( ! bAdjOk && (nDblRte >= 50 || nSldRte >= 40 || nDblRte + nSldRte >= 59) && nDiv < 4 ) {     // 同時押し、スライド
                bDblMode = true;
                nDiv *= 2;
            } else if( ! bDblMode && ! bAdjOk && _midiAnalysisInfo.fSingleNoteSecs > 0.44 ) {      // かっこの良さから考えて、長くなりすぎなのでもう1つ細かくしてみる
                bDblMode = true;
                nDiv *= 2;
            } else if( bDblMode && _midiAnalysisInfo.fSingleNoteSecs >= 0.2564f && nLongRte <= 5 ) {      // かっこの良さから考えて、長くなりすぎなのでもう1つ細かくしてみる
                bDblMode = true;
                nDiv *= 2;
            } else {
                break;
            }
        }

        // The order matters: phrase merges change the types and counters that the double reducers
        // read, repeat2Spin needs REPEAT notes, and makeFinish recomputes nDoubleCnt last.
        if (bOptRepeat || bOptSpin) {
            makeRepeatAndSpin();
        }

        reduceDoubleNote();

        reduceDoubleNote2();

        repeat2Spin();

        makeFinish();

        DateTime tmEnd = DateTime.Now;
        double secs = (tmEnd-tmStart).Ticks / 10000000.0;

        return( true );
    }

    /// <summary>
    /// First gives each SINGLE its play length: the gap to the next note, clamped between one slot
    /// and 1.3 slots. With 0.2 s slots, a gap of 0.5 s gives 0.26 s, and the last note gets at
    /// least one slot. It then thins double marks when slots are short or doubles are too frequent,
    /// spreading the removals evenly across the list.
    /// </summary>
    void reduceDoubleNote() {
        for (int i = 0; i < Singleton<MidiPlayer>.Instance._noteList.Count; i++) {
            NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];

            if (curInfo.type == NoteType.SINGLE) {
                if (i == Singleton<MidiPlayer>.Instance._noteList.Count - 1) {
                    if (curInfo.dur < _midiAnalysisInfo.fSingleNoteSecs) {
                        curInfo.dur = (float)_midiAnalysisInfo.fSingleNoteSecs;
                    }
                } else {
                    NoteData nextInfo = Singleton<MidiPlayer>.Instance._noteList[i + 1];
                    curInfo.dur = nextInfo.secs - curInfo.secs;
                    if (curInfo.dur < _midiAnalysisInfo.fSingleNoteSecs) {
                        curInfo.dur = (float)_midiAnalysisInfo.fSingleNoteSecs;
                    } else if (curInfo.dur > _midiAnalysisInfo.fSingleNoteSecs * 1.3f) {
                        curInfo.dur = (float)_midiAnalysisInfo.fSingleNoteSecs * 1.3f;
                    }
                }
            }
        }

        int singleCnt = _midiAnalysisInfo.nSingleCnt;
        if (singleCnt == 0)
            singleCnt = 1;          // divide 0 対策
        // 連打をし過ぎているかどうかのチェック
        else if( _midiAnalysisInfo.fSingleNoteSecs < 0.19 ) {
            // Slots of 0.13 s or less drop every double on SINGLE notes; between 0.13 and 0.19 s
            // the share removed falls linearly from 100 to 0 percent.
            if( _midiAnalysisInfo.fSingleNoteSecs <= 0.13 ) {
                // 0.13秒以下は全部外す
                for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
                    NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
                    if( curInfo.bDouble && curInfo.type == NoteType.SINGLE ) {
                        curInfo.bDouble = false;
                        _midiAnalysisInfo.nDoubleCnt--;
                    }
                }
            } else {
                // 0.13秒以下から0.19秒のときは徐々に比率を減らす
                float percentOfSingle = (float)(100 - (_midiAnalysisInfo.fSingleNoteSecs-0.13f) * 100 / (0.19 - 0.13));
                int dblCnt = 0;
                for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
                    NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
                    if( curInfo.bDouble && curInfo.type == NoteType.SINGLE  )
                        dblCnt++;
                }
                // newDblCnt is how many to remove, rounded up. 10 doubles at 0.16 s give 50
                // percent, so 5 removals with dec 2, clearing the 1st, 3rd, 5th, 7th and 9th.
                int newDblCnt = (int)(percentOfSingle * dblCnt / 100.0 + 0.999);
                float dec = (float)dblCnt / newDblCnt;
                float dblIdx = 0;
                int cnt = 0;
                for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
                    NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
                    if( curInfo.bDouble && curInfo.type == NoteType.SINGLE  ) {
                        if( cnt >= dblIdx ) {
                            curInfo.bDouble = false;
                            _midiAnalysisInfo.nDoubleCnt--;
                            dblIdx += dec;
                        }
                        cnt++;
                    }
                }
            }
        }

        // singleCnt is 1 here when there are no singles, so the divisor is never zero.
        int percent = _midiAnalysisInfo.nDoubleCnt * 100 / singleCnt;
        if( percent <= 30 )
            return;

        // 適正は20%～30%と考える。それ以上は外す。3割以上不適正とする。
        float dblPercent = 0;
        float cappedPercent = percent;
        if( cappedPercent > 70 ) {
            cappedPercent = 70;
            dblPercent = percent - cappedPercent;
        }
        // Sets the removal share when doubles exceed 30 percent of singles: a quarter of the
        // excess up to 70 plus all of the excess beyond 70. 50 percent gives 5, and 90 percent
        // gives 20 + 10 = 30. Unlike the pass above, this one also clears doubles on LONG and
        // other note types.
        float percentOfSngDbl = dblPercent + (cappedPercent - 30) / 4;

        // 40 doubles at a 5 percent share give 2 removals with dec2 20, clearing the 1st and the
        // 21st.
        int newDblCnt2 = (int)(percentOfSngDbl * _midiAnalysisInfo.nDoubleCnt / 100.0 + 0.999);
        float dec2 = (float)_midiAnalysisInfo.nDoubleCnt / newDblCnt2;
        float dblIdx2 = 0;
        int cnt2 = 0;

        for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
            NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
            if( curInfo.bDouble ) {
                if( cnt2 >= dblIdx2 ) {
                    curInfo.bDouble = false;
                    _midiAnalysisInfo.nDoubleCnt--;
                    dblIdx2 += dec2;
                }
                cnt2++;
            }
        }
    }

    /// <summary>
    /// Runs only when slots are at least fMinSecs. Caps doubles on SINGLE notes at 30 percent of
    /// singles, then limits runs: after three consecutive doubles, or after a REPEAT or SPIN note,
    /// the next note loses its double.
    /// </summary>
    void reduceDoubleNote2() {
        // 困難音ではない領域は処理しない
        if( _midiAnalysisInfo.fSingleNoteSecs < fMinSecs )
            return;

        int singleCnt = _midiAnalysisInfo.nSingleCnt;
        if (singleCnt == 0)
            singleCnt = 1;          // divide 0 対策

        int singleDblCnt = 0;
        for (int i = 0; i < Singleton<MidiPlayer>.Instance._noteList.Count; i++) {
            NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
            if (curInfo.type == NoteType.SINGLE && curInfo.bDouble) {
                singleDblCnt++;
            }
        }

        int newSinDblCnt = (int)(singleCnt * 0.3f);

        if (singleDblCnt > newSinDblCnt) {
            // 30%を超えていたら30%を超えるん数を外す
            int held_back = singleDblCnt - newSinDblCnt;
            // 100 singles with 40 doubles allow 30, so 10 are removed with dec 4: the 1st, 5th,
            // and so on up to the 37th.
            float dec = (float)singleDblCnt / held_back;
            float dblIdx = 0;
            int cnt = 0;
            for (int i = 0; i < Singleton<MidiPlayer>.Instance._noteList.Count; i++) {
                NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
                if (curInfo.type == NoteType.SINGLE && curInfo.bDouble) {
                    if (cnt >= dblIdx) {
                        curInfo.bDouble = false;
                        _midiAnalysisInfo.nDoubleCnt--;
                        dblIdx += dec;
                    }
                    cnt++;
                }
            }
        }

        // ダブル音の間隔を確保してやる
        int continueCnt = 0;
        // Tracing D D D D D, the fourth is cleared, which resets continueCnt, so the fifth keeps
        // its mark.
        bool canContinue = true;
        for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
            NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
            if( curInfo.bDouble ) {
                if (!canContinue) {
                    curInfo.bDouble = false;
                    _midiAnalysisInfo.nDoubleCnt--;
                } else {
                    continueCnt++;
                }
            }

            if( ! curInfo.bDouble ) {
                continueCnt = 0;
            }

            if (continueCnt >= 3 || curInfo.type == NoteType.REPEAT || curInfo.type == NoteType.SPIN) {
                canContinue = false;
            } else {
                canContinue = true;
            }
        }
    }

    /// <summary>
    /// Any note event on a channel with pending notes closes them, newest first. Each one that
    /// started strictly earlier gets a duration equal to the time difference, whatever its pitch. A
    /// note-on with a velocity above 0 then becomes pending itself and is filed under its tick.
    /// </summary>
    void midiOneProcess( SPlayInfo midiInfo, int command ) {
        // 音出力
        // NOTE_OFF : 128(command) or 156(command 9)

        bool bOnOk = false;
        // A note-on with velocity 0 closes notes like a note-off but is never recorded.
        if( command == 9 && midiInfo.soundInfo.vol > 0 )
            bOnOk = true;

            if( ! _touchMap.ContainsKey( midiInfo.mixChannel ) ) {
                _touchMap[midiInfo.mixChannel] = 0;
            } else if( _touchMap[midiInfo.mixChannel] > 0 ) {
                // かなり重かった処理なので、次のアンロールを試行させて見る
                {
                    int roopCnt = 0;
                    int entCh = midiInfo.mixChannel;
                    if( _mapTick2Dur0PlayInfoList.ContainsKey( entCh )) {
                        TPlayInfoList listDur0 = _mapTick2Dur0PlayInfoList[entCh];
                        for( int j = listDur0.Count - 1 ; j >= 0 ; j-- ) {
                            roopCnt++;
                            SPlayInfo lastInfo = listDur0[j];
                            // Notes that started at the same second stay pending, so the note-ons
                            // of a chord do not close each other. The loop stops once the
                            // channel's pending count reaches 0.
                            if( midiInfo.secs - lastInfo.secs > 0 ) {
                                lastInfo.soundInfo.dur = midiInfo.secs - lastInfo.secs;
                                listDur0.RemoveAt( j );
                                _touchMap[midiInfo.mixChannel]--;
                                if( _touchMap[midiInfo.mixChannel] == 0 )
                                    break;
                            }
                        }
                    }
                }
            }

            if( bOnOk ) {
                // Duration = 0 を保持しておく機能
                if( midiInfo.soundInfo.dur == 0 ) {
                    int entCh = midiInfo.mixChannel;
                    if( ! _mapTick2Dur0PlayInfoList.ContainsKey( entCh )) {
                        _mapTick2Dur0PlayInfoList[entCh] = new TPlayInfoList();
                    }
                    _mapTick2Dur0PlayInfoList[entCh].Add( midiInfo );
                }
                // ここまで

                if( ! _mapTick2PlayInfoList.ContainsKey( midiInfo.tick )) {
                    // The tick enters _listTick only when the first note-on at that tick arrives.
                    _mapTick2PlayInfoList[midiInfo.tick] = new TPlayInfoList();
                    _listTick.Add( midiInfo.tick );
                }
                _mapTick2PlayInfoList[midiInfo.tick].Add( midiInfo );
                _touchMap[midiInfo.mixChannel]++;
            }
    }

    /// <summary>
    /// For each tick, merges note-ons of the same pitch into one sound with the larger velocity and
    /// the larger duration, then appends one time slot. C4 at velocity 80 lasting 0.5 s, E4, and C4
    /// at velocity 100 lasting 0.3 s become C4 at 100 lasting 0.5 s, plus E4. It also raises
    /// fTotalSecs to the latest sound end, adds the merged sounds to nNoteCnt and sets nMelodyCnt
    /// to the slot count. Slots follow the dictionary's enumeration order.
    /// </summary>
    void removeDupAndSort() {
        foreach( KeyValuePair<int,TPlayInfoList> pair in _mapTick2PlayInfoList) {
            // tickの順にソートされている
            int tick = pair.Key;
            TPlayInfoList  list = pair.Value;
            STimeSoundInfo timeSoundInfo;

            timeSoundInfo = new STimeSoundInfo();
            timeSoundInfo.tick = tick;  // 何拍目か
            timeSoundInfo.soundList = new TSoundInfoList();
            // The slot takes the seconds of its first entry; snapping can put note-ons with
            // different seconds under one tick.
            timeSoundInfo.secs = list[0].secs;
            float fMaxDur = 0.0f;

            for(int j = 0 ; j < list.Count ; j++ ) {
                SPlayInfo curInfo = list[j];

                // After a removal the scan restarts from j+1, since RemoveAt shifts the later
                // entries down.
                bool bDupRest = true;
                while( bDupRest ) {
                    bDupRest = false;
                    for( int i2 = j+1; i2 < list.Count; i2++) {
                        // 最大値と最小値を取り合う
                        SPlayInfo nextInfo = list[i2];
                        if( curInfo.soundInfo.melody == nextInfo.soundInfo.melody) {
                            curInfo.soundInfo.vol = (byte)System.Math.Max(curInfo.soundInfo.vol, nextInfo.soundInfo.vol);
                            curInfo.soundInfo.dur = System.Math.Max(curInfo.soundInfo.dur, nextInfo.soundInfo.dur);
                            list.RemoveAt( i2 );
                            bDupRest = true;
                            break;
                        }
                    }
                }

                SSoundInfo soundInfo = curInfo.soundInfo;
                fMaxDur = Math.Max( fMaxDur, soundInfo.dur );
                timeSoundInfo.soundList.Add( soundInfo );
                float fTotalSecs = timeSoundInfo.secs + curInfo.soundInfo.dur;
                _midiInfo.fTotalSecs = Mathf.Max( _midiInfo.fTotalSecs, fTotalSecs );
            }
            timeSoundInfo.maxDur = fMaxDur;
            _midiInfo.nNoteCnt += timeSoundInfo.soundList.Count;
            Singleton<MidiPlayer>.Instance._timeSoundInfoList.Add( timeSoundInfo );
        }
        _midiInfo.nMelodyCnt = Singleton<MidiPlayer>.Instance._timeSoundInfoList.Count;
    }

    /// <summary>
    /// Minimum phrase length in notes for a spin merge (5) and for a repeat merge (4).
    /// </summary>
    int    nMaxSpinChkNoteCnt = 5;
    int    nMaxRepeatChkNoteCnt = 4;

    /// <summary>
    /// Groups consecutive time slots into NoteData entries: a note starts at one slot and takes the
    /// following slots until the ticks since its start reach adjustTick. With adjustTick 120 and
    /// slot ticks 0, 60, 120, 360, slots 0 and 1 form one note, slot 2 another, and slot 3 the
    /// last. Each note records its slot count (cnt), its slots with a pitch from 36 to 83 (cnt2)
    /// and its slots with a pitch of 48 or more (cnt3).
    /// </summary>
    void realMakeNote(int divid, bool bFirst = true) {
        _midiAnalysisInfo.init();
        if (divid == 0)
        {
            divid = 1;            // divide by zero への対策
        }
        _midiAnalysisInfo.nTpqDivid = divid;

        Singleton<MidiPlayer>.Instance.NoteInit();
        // TPQ 480 with divid 4 gives 120 ticks per slot.
        adjustTick = _midiInfo.nTPQ / divid;
        double singleNoteMinSecs = 0;      // メロディの最小値
        int curTickSum = 0;
        int tmiTickSum = 0;
        float sumTotalSecs = 0f;            // 全体の秒数（スピード微調整前）
        float adjSumTotalSecs = 0f;         // 全体の秒数（スピード微調整後）
        NoteData curNoteData = new NoteData();
        curNoteData.secs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[0].secs;
        for (int i = 0; i < Singleton<MidiPlayer>.Instance._timeSoundInfoList.Count; i++) {
            curTickSum += Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].tick - tmiTickSum;
            sumTotalSecs += Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].secs - adjSumTotalSecs;
            tmiTickSum = Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].tick;
            adjSumTotalSecs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].secs;

            if (singleNoteMinSecs == 0)
            {
                if (Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].secs > 0)
                    singleNoteMinSecs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].secs * adjustTick / Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].tick;
            }

            // The slot that crosses the threshold opens the next note and is counted into the new
            // curNoteData below. If the first slot's tick already reaches adjustTick, the empty
            // initial note is passed on and ignored by adjustAndAddNote.
            if (curTickSum >= adjustTick) {
                if (sumTotalSecs < singleNoteMinSecs)
                    singleNoteMinSecs = sumTotalSecs;
                adjustAndAddNote(curNoteData);

                curNoteData = new NoteData();
                curNoteData.sndIdx = i;
                curNoteData.secs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[curNoteData.sndIdx].secs;
                curTickSum = 0;
                sumTotalSecs = 0;
            }

            bool bXylophone = false;    // 真ん中より左側の音が入っている場合は、単音とする。
            bool bMelody = false;       // 真ん中以上の音が入っている場合は、楽器のためスキップする。

            // Both flags start false, so both scans run for every slot.
            if (! bXylophone) {
                TSoundInfoList soundList = Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].soundList;
                for (int j = 0; j < soundList.Count; j++) {
                    SSoundInfo curTimeSoundInfo = soundList[j];                  // curTimeSoundInfo.melody
                    if (curTimeSoundInfo.melody >= 36 && curTimeSoundInfo.melody < 84) {
                        bXylophone = true;
                        break;
                    }
                }
            }

            if (! bMelody ) {
                TSoundInfoList soundList = Singleton<MidiPlayer>.Instance._timeSoundInfoList[i].soundList;
                for (int j = 0; j < soundList.Count; j++) {
                    SSoundInfo curTimeSoundInfo = soundList[j];                  // curTimeSoundInfo.melody
                    if (curTimeSoundInfo.melody >= 48) {
                        bMelody = true;
                        break;
                    }
                }
            }

            curNoteData.cnt++;

            if (bXylophone)
                curNoteData.cnt2++;

            if (bMelody)
                curNoteData.cnt3++;
        }

        // curNoteDataに保管されている最後の分の処理
        if( curNoteData.cnt > 0 && curNoteData.cnt2 == 0 )
            curNoteData.cnt2 = 1;

        // Only the final note is given a minimum of 1 for cnt2 and cnt3.
        if( curNoteData.cnt > 0 && curNoteData.cnt3 == 0 )
            curNoteData.cnt3 = 1;

        adjustAndAddNote(curNoteData);
    }

    /// <summary>
    /// Returns the ticks from the note's first slot to slot eIdx. Past the end of the list it
    /// estimates them from the duration: 0.5 s at 0.25 s per slot with adjustTick 120 gives 240.
    /// </summary>
    int getDurTick(NoteData note, int eIdx) {
        int diff = 0;
        if (eIdx >= Singleton<MidiPlayer>.Instance._timeSoundInfoList.Count) {
            diff = (int)(adjustTick * note.dur / _midiAnalysisInfo.fSingleNoteSecs);
        } else {
            diff = Singleton<MidiPlayer>.Instance._timeSoundInfoList[eIdx].tick - Singleton<MidiPlayer>.Instance._timeSoundInfoList[note.sndIdx].tick;
        }
        return( diff );
    }

    /// <summary>
    /// Sets the note's duration from its start to the next note's first slot, or to the song end
    /// for the last note, then classifies it, updates the statistics and appends it to the player's
    /// note list. The first note added fixes fSingleNoteSecs, the length of one slot, which later
    /// notes and every later pass compare against. A slide that follows a slide is folded into the
    /// previous note instead of being appended.
    /// </summary>
    void adjustAndAddNote(NoteData note) {
        if (note.cnt < 1)
            return;

        int preNoteCnt = Singleton<MidiPlayer>.Instance._noteList.Count;

        // 先にdurを求めておく
        float endSecs = note.secs;
        int endSIdx = note.sndIdx + note.cnt;
        if (endSIdx >= Singleton<MidiPlayer>.Instance._timeSoundInfoList.Count) {
            endSecs = _midiInfo.fTotalSecs;
        } else {
            endSecs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[endSIdx].secs;
        }
        note.dur = endSecs - note.secs;
        float realDur = note.dur;

        int srcDurTick = getDurTick(note, endSIdx);
        float percentOfTick = (float)srcDurTick / (float)adjustTick;
        // percentOfTick is the note's length in slots, and infoCnt holds it in tenths: 240 ticks
        // at 120 per slot give 2.0 and 20.
        note.infoCnt = (int)(percentOfTick * 10);

        if (bOptSlide && preNoteCnt > 0) {
            NoteData lastNote = Singleton<MidiPlayer>.Instance._noteList[preNoteCnt - 1];
            // cnt2 per slot: 5 mid-range slots over 2.0 slots give 2.5, enough for a slide.
            float nPlayCnt = (float)note.cnt2 / percentOfTick;
            bool chkSlide = nPlayCnt >= 2.3;

            // Slides are blocked during the cool-down set below, and after a previous slide that
            // is already at least 5 slots long.
            if (note.secs < fChkSlideStartSecs) {
                chkSlide = false;
            } else if (lastNote.type == NoteType.SLIDE && lastNote.dur >= _midiAnalysisInfo.fSingleNoteSecs * 5) {
                chkSlide = false;
            }

            if (chkSlide) {
                note.type = NoteType.SLIDE;
                // Rounds infoCnt to whole slots, so 25 tenths becomes 3.
                note.infoCnt = (note.infoCnt + 5) / 10;

                // The early return skips calcStatic, so the extended slide is still counted once.
                if (lastNote.type == NoteType.SLIDE) {
                    lastNote.dur = endSecs - lastNote.secs;
                    lastNote.cnt += note.cnt;
                    lastNote.cnt2 += note.cnt2;
                    lastNote.cnt3 += note.cnt3;

                    int diffTick = getDurTick(lastNote, endSIdx);
                    lastNote.infoCnt = (int)((float)diffTick / adjustTick + 0.5);
                    return;
                }
            } else if (lastNote.type == NoteType.SLIDE) {
                // After a slide ends, the next slide may start no earlier than this note's time
                // plus the slide's length.
                fChkSlideStartSecs = note.secs + lastNote.dur;
            }
        }

        if (note.type == NoteType.SINGLE) {
            // More than 1.5 slots makes a LONG note. Its notes count fully toward noteCntInLong
            // only when its first two slots are at least half a slot apart; otherwise it counts as
            // 1.
            if (percentOfTick > 1.5) {
                note.type = NoteType.LONG;
                int ncnt = 1;
                if (note.cnt > 1) {
                    int sndIdx = note.sndIdx;
                    float s0 = Singleton<MidiPlayer>.Instance._timeSoundInfoList[sndIdx].secs;
                    float s1 = Singleton<MidiPlayer>.Instance._timeSoundInfoList[sndIdx + 1].secs;
                    if ((s1 - s0) >= _midiAnalysisInfo.fSingleNoteSecs / 2) {
                        ncnt = note.cnt;
                    }
                }

                noteCntInLong += ncnt;
            }

            // A single's duration becomes its length per slot: 0.5 s over 2 slots gives 0.25 s.
            if (note.type == NoteType.SINGLE) {
                note.dur = note.dur / percentOfTick;
            }
        }

        // 微妙にテンポをいじるので、秒数を再計算して、実効テンポに合わせる
        if (_midiAnalysisInfo.fSingleNoteSecs == 0) {
            // The same per-slot rule, applied to the first note, fixes the slot length. Values
            // under 0.0001 are reset to 0, so the next note sets it instead.
            _midiAnalysisInfo.fSingleNoteSecs = realDur / percentOfTick;

            // これ以下の値だと誤検出なので0に
            // インターバルに侵入していることがある
            if (_midiAnalysisInfo.fSingleNoteSecs < 0.0001)
            {
                _midiAnalysisInfo.fSingleNoteSecs = 0;
            }
        }

        // The first note is never a double. Later SINGLE or LONG notes are doubles when more than
        // one of their slots has a pitch from 36 to 83.
        note.bDouble = false;
        if (preNoteCnt > 0) {
            if (note.type == NoteType.SINGLE || note.type == NoteType.LONG) {
                note.bDouble = note.cnt2 > 1;
                if (note.bDouble) {
                    _midiAnalysisInfo.nDoubleCnt++;
                }
            }
        }
        calcStatic( note, 1 );

        Singleton<MidiPlayer>.Instance._noteList.Add(note);
    }

    /// <summary>
    /// Adds addVal to the total and to the counter for the note's type; bDouble is not touched.
    /// Merges call it with -1 for each note they remove or retype and with +1 for the result.
    /// </summary>
    void calcStatic( NoteData note, int addVal ) {
        _midiAnalysisInfo.nTotalCnt += addVal;
        switch( note.type ) {
        case NoteType.SINGLE:
            _midiAnalysisInfo.nSingleCnt += addVal;
            break;
        case NoteType.LONG:
            _midiAnalysisInfo.nLongCnt += addVal;
            break;
        case NoteType.SLIDE:
            _midiAnalysisInfo.nSlideCnt += addVal;
            break;
        case NoteType.REPEAT:
            _midiAnalysisInfo.nRepeatCnt += addVal;
            break;
        case NoteType.SPIN:
            _midiAnalysisInfo.nSpinCnt += addVal;
            break;
        }
    }

    /// <summary>
    /// Merges notes nSIdx to nSIdx+nCnt-1 when the phrase is long enough: as a repeat when bRepeat
    /// is set and it has at least 4 notes, otherwise as a spin when it has at least 5. After any
    /// attempt, dLastRepeatSecs becomes the phrase end plus the phrase length, so a phrase from
    /// 12.0 to 14.0 s blocks new phrases until 16.0 s. Returns nSIdx after a merge, nSIdx+nCnt when
    /// the needed option is off, and -1 when nothing was tried.
    /// </summary>
    private int realMakeRSNote( int nSIdx, int nCnt, bool bRepeat, double dChkSecs ) {
        int lastIdx = -1;

        if( nSIdx >= 0) {
            bool chkNow = false;
            if( bRepeat && nCnt >= nMaxRepeatChkNoteCnt ) {
                chkNow = true;
                lastIdx = mergeRepeatNote(nSIdx, nSIdx + nCnt);
            } else if( nCnt >= nMaxSpinChkNoteCnt ) {
                chkNow = true;
                lastIdx = mergeSpinNote(nSIdx, nSIdx + nCnt);
            }

            if( chkNow ) {
                // a merge leaves one note at nSIdx that lasts to the end of the phrase
                int lastNoteIdx = (lastIdx == nSIdx) ? nSIdx : nSIdx + nCnt - 1;
                if( lastNoteIdx >= Singleton<MidiPlayer>.Instance._noteList.Count ) {
                    lastNoteIdx = Singleton<MidiPlayer>.Instance._noteList.Count - 1;
                }

                double endSecs = Singleton<MidiPlayer>.Instance._noteList[lastNoteIdx].secs + Singleton<MidiPlayer>.Instance._noteList[lastNoteIdx].dur;
                double phraseSecs = endSecs - Singleton<MidiPlayer>.Instance._noteList[nSIdx].secs;
                dLastRepeatSecs = endSecs + phraseSecs;
            }
        }

        return( lastIdx );
    }

    /// <summary>
    /// Earliest second a phrase may start. makeRepeatAndSpin resets it to 10.0, so no phrase starts
    /// in the first 10 seconds.
    /// </summary>
    double dLastRepeatSecs = 10.0;

    // 注意：mergeRepeatNote,mergeSpinNote内部で、calcStatic(nIdx, -1)を実行しているので、
    //       ここでで実行すると二重に引かれます
    void makeRepeatAndSpin() {
        // Walks the note list and gathers phrases of consecutive SINGLE or SLIDE notes, each with
        // at least two slots with a pitch of 48 or more, then hands each finished phrase to
        // realMakeRSNote. A phrase closes when it reaches fChkSecs or 50 notes, at a note that
        // does not qualify, or at a rhythm break while bSkipChk holds. The pass does nothing when
        // slots are shorter than fMinSecs.
        if (_midiAnalysisInfo.fSingleNoteSecs < fMinSecs) {
            return;
        }
        if (! bOptRepeat && ! bOptSpin) {
            return;
        }

        // 2小節程度のフレーズとして見たときのおよその秒数を計算
        double fChkSecs = _midiAnalysisInfo.fSingleNoteSecs * 24;
        // The phrase limit is 24 slots, raised by 4 slots at a time until it reaches 4.2 s. 0.16 s
        // slots give 3.84 s and then 4.48 s, while 0.2 s slots give 4.8 s.
        while( fChkSecs < 4.2 ) {
            fChkSecs += _midiAnalysisInfo.fSingleNoteSecs * 4;
        }

        int nSIdx = -1;
        int nCnt = 0;
        float fSumNotesSecs = 0;

        dLastRepeatSecs = 10.0;

        int lastCnt = 0;
        bool bSkipChk = true;

        for (int noteIdx = 0; noteIdx < Singleton<MidiPlayer>.Instance._noteList.Count; noteIdx++) {
            NoteData curNoteInfo = Singleton<MidiPlayer>.Instance._noteList[noteIdx];

            double curSecs = curNoteInfo.secs;                        // 演奏開始秒数
            int curCnt = curNoteInfo.cnt3;

            if( fSumNotesSecs >= fChkSecs || nCnt >= 50 || curCnt < 2 ) {
            } else if( curNoteInfo.type == NoteType.SINGLE || curNoteInfo.type == NoteType.SLIDE ) {
                // While bSkipChk holds, a change in cnt3 from the previous phrase note counts as a
                // break. A break sends a phrase of 4 or more notes off as a repeat candidate. A
                // shorter phrase only clears bSkipChk, which stops the break checks and leaves
                // that phrase to become a spin.
                if( bSkipChk && lastCnt > 0 && lastCnt != curCnt ) {
                    if( nCnt >= nMaxRepeatChkNoteCnt ) {
                        // After a merge, noteIdx moves to the merged note, so the loop resumes at
                        // the note after it.
                        int nextIdx = realMakeRSNote(nSIdx, nCnt, bSkipChk, curSecs);
                        if( nextIdx > 0 )
                            noteIdx = nextIdx;
                        nSIdx = -1;
                        nCnt = 0;
                        fSumNotesSecs = 0;

                        bSkipChk = true;
                        lastCnt = 0;
                        continue;
                    } else {
                        bSkipChk = false;
                    }
                } else if( bSkipChk ) {
                    int sndIdx = curNoteInfo.sndIdx;
                    float fBackSecs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[sndIdx].secs;
                    float fNextSecs = Singleton<MidiPlayer>.Instance._timeSoundInfoList[sndIdx + 1].secs;
                    float fEndSecs = fBackSecs + curNoteInfo.dur;
                    float bf = fNextSecs - fBackSecs;
                    float fAf = fEndSecs - fNextSecs;

                    // Compares the first slot interval with the rest of the note. Slots at 10.0
                    // and 10.2 s with a 0.4 s duration give 0.2/0.2 = 1, no break; slots at 10.0
                    // and 10.1 s give 0.1/0.3, a break.
                    float rx = bf / fAf;
                    if( rx < 0.8 || rx > 1.25 ) {       // ちょうど1倍の場合のループを入れるとよくない
                        // 切れ目があると判別する
                        if( nCnt >= nMaxRepeatChkNoteCnt ) {
                            int nextIdx = realMakeRSNote(nSIdx, nCnt, bSkipChk, curSecs);
                            if( nextIdx > 0 )
                                noteIdx = nextIdx;
                            nSIdx = -1;
                            nCnt = 0;
                            fSumNotesSecs = 0;

                            bSkipChk = true;
                            lastCnt = 0;
                            continue;
                        } else {
                            bSkipChk = false;
                        }
                    }
                }

                // Notes join only from dLastRepeatSecs on. A phrase does not start right after a
                // slide; instead the start limit moves later by the slide's length.
                if( curSecs >= dLastRepeatSecs ) {
                    if( nSIdx < 0 ) {
                        if( noteIdx > 0 && Singleton<MidiPlayer>.Instance._noteList[noteIdx-1].type == NoteType.SLIDE ) {
                            dLastRepeatSecs += Singleton<MidiPlayer>.Instance._noteList[noteIdx-1].dur;
                        } else {
                            nSIdx = noteIdx;          // 開始
                        }
                    }

                    if( nSIdx >= 0 ) {
                        // fSumNotesSecs is the span from the phrase's first note to the end of
                        // this note.
                        fSumNotesSecs = (float)curNoteInfo.secs - Singleton<MidiPlayer>.Instance._noteList[nSIdx].secs + curNoteInfo.dur;
                        nCnt++;
                        lastCnt = curCnt;
                    }
                }
                continue;
            }

            // A note that fails the first test closes the current phrase; realMakeRSNote returns
            // -1 when no phrase was open.
            int nextIdx2 = realMakeRSNote(nSIdx, nCnt, bSkipChk, curSecs+5.0);
            if( nextIdx2 > 0 )
                noteIdx = nextIdx2;
            nSIdx = -1;
            nCnt = 0;
            fSumNotesSecs = 0;

            bSkipChk = true;
            lastCnt = 0;
        }
    }

    /// <summary>
    /// Converts some REPEAT notes into SPIN notes so that spins reach about a tenth of the repeats:
    /// 35 repeats and 1 spin give 3 - 1 = 2 conversions.
    /// </summary>
    void repeat2Spin() {
        if( ! bOptSpin )
            return;

        int nRp2Spin = (_midiAnalysisInfo.nRepeatCnt/10) - _midiAnalysisInfo.nSpinCnt;
        if( nRp2Spin <= 0 )
            return;

        List<int> listWork = new List<int>();

        // A repeat longer than the current front goes to the front and any other to the back, so
        // longer notes gather at the front without a full sort: durations 2, 5, 3, 6 end in the
        // order 6, 5, 2, 3.
        for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
            NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];
            if( curInfo.type != NoteType.REPEAT )
                continue;

            // long => spin
            if( listWork.Count == 0 ) {
                listWork.Add(i);
            } else {
                NoteData aInfo = Singleton<MidiPlayer>.Instance._noteList[ listWork[0] ];
                if( aInfo.dur < curInfo.dur )
                    listWork.Insert( 0, i );
                else
                    listWork.Add( i );
            }
        }

        // リピートの一部をスピンにする
        for( int i = 0 ; i < nRp2Spin && i < listWork.Count ; i++ ) {
            NoteData spinNote = Singleton<MidiPlayer>.Instance._noteList[ listWork[i] ];
            // infoCnt follows the same rule as in mergeSpinNote, so 3.5 s gives 100.
            spinNote.type = NoteType.SPIN;

            // 音価が３秒で436
            spinNote.infoCnt = (int)(spinNote.dur * 10f * 10f / 3.5 + 0.5);
            _midiAnalysisInfo.nRepeatCnt--;
            _midiAnalysisInfo.nSpinCnt++;
        }
    }

    /// <summary>
    /// Recounts doubles and applies the options. Without bOptLong, each LONG becomes a SINGLE whose
    /// duration is divided by its slot count: 1.0 s with infoCnt 40 gives 0.25 s. Double marks
    /// survive only with bOptDouble, and only on SINGLE or LONG notes.
    /// </summary>
    void makeFinish() {
        // 仕上げ
        _midiAnalysisInfo.nDoubleCnt = 0;

        // nLongCnt is zeroed up front because the loop converts every LONG, while nSingleCnt grows
        // by one per conversion.
        if( ! bOptLong )
            _midiAnalysisInfo.nLongCnt = 0;

        for( int i = 0 ; i < Singleton<MidiPlayer>.Instance._noteList.Count ; i++ ) {
            NoteData curInfo = Singleton<MidiPlayer>.Instance._noteList[i];

            if( ! bOptLong && curInfo.type == NoteType.LONG ) {
                curInfo.type = NoteType.SINGLE;
                _midiAnalysisInfo.nSingleCnt++;
                curInfo.dur = curInfo.dur / ( curInfo.infoCnt / 10.0f );
            }

            if( bOptDouble ) {
                if( curInfo.type == NoteType.LONG || curInfo.type == NoteType.SINGLE ) {
                    if( curInfo.bDouble ) {
                        _midiAnalysisInfo.nDoubleCnt++;
                    }
                } else {
                    curInfo.bDouble = false;
                }
            }else {
                curInfo.bDouble = false;
            }
        }
    }

    /// <summary>
    /// Folds notes nStart to nEndIdx-1 into the note at nStart as one REPEAT lasting to the end of
    /// the last folded note. Counts are summed, and infoCnt is the total slot count. Notes at 10.0,
    /// 10.5 and 11.0 s, each lasting 0.5 s, become one 1.5 s note with two removals. Without the
    /// repeat option a spin is made instead.
    /// </summary>
    private int mergeRepeatNote(int nStart, int nEndIdx) {
        if( ! bOptRepeat )
            return mergeSpinNote(nStart, nEndIdx);

        // 演奏はnStartから始まっている
        int i = nStart;
        int nCnt = 0;

        // 1つ目のNoteDataの座標
        NoteData s = Singleton<MidiPlayer>.Instance._noteList[i];
        // Every folded note and the old type of the first note are subtracted from the statistics,
        // and the result is then added once.
        calcStatic(s, -1);

        i = nStart+1;
        for (; i < Singleton<MidiPlayer>.Instance._noteList.Count && i < nEndIdx; i++) {
            NoteData d = Singleton<MidiPlayer>.Instance._noteList[i];

            // スタート座標は1つ目のNoteDataだが、演奏時間は最後のNoteDataのプラス音価されている
            s.dur = d.secs + d.dur - s.secs;
            s.cnt += d.cnt;
            s.cnt2 += d.cnt2;
            s.cnt3 += d.cnt3;

            nCnt++;

            calcStatic(d, -1);
        }
        s.type = NoteType.REPEAT;
        s.infoCnt = s.cnt;
        calcStatic(s, 1);

        // Removal always happens at nStart+1, since each RemoveAt shifts the next folded note into
        // that index.
        for (int j = 0; j < nCnt; j++)
            Singleton<MidiPlayer>.Instance._noteList.RemoveAt(nStart + 1);

        return( nStart );
    }

    /// <summary>
    /// Folds notes the same way as mergeRepeatNote but makes a SPIN whose infoCnt scales with
    /// duration, so 1.75 s gives 50. Without the spin option nothing changes and nEndIdx is
    /// returned.
    /// </summary>
    private int mergeSpinNote(int nStart, int nEndIdx) {
        if( ! bOptSpin )
            return nEndIdx;

        // 演奏はnStartから始まっている
        int i = nStart;
        int nCnt = 0;

        // 1つ目のNoteDataの座標
        NoteData s = Singleton<MidiPlayer>.Instance._noteList[i];
        calcStatic(s, -1);

        i = nStart+1;
        for (; i < Singleton<MidiPlayer>.Instance._noteList.Count && i < nEndIdx; i++) {
            NoteData d = Singleton<MidiPlayer>.Instance._noteList[i];

            // スタート座標は1つ目のNoteDataだが、演奏時間は最後のNoteDataのプラス音価されている
            s.dur = d.secs + d.dur - s.secs;
            s.cnt += d.cnt;
            s.cnt2 += d.cnt2;
            s.cnt3 += d.cnt3;

            nCnt++;

            calcStatic(d, -1);
        }

        s.type = NoteType.SPIN;

        // 通常音価だと1.6秒が617、4秒で551。リピートが3.5秒で436
        s.infoCnt = (int)(s.dur * 10f * 10f / 3.5 + 0.5);
        calcStatic(s, 1);

        for (int j = 0; j < nCnt; j++)
            Singleton<MidiPlayer>.Instance._noteList.RemoveAt(nStart + 1);

        return( nStart );
    }
}
