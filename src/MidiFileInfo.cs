/*
 * Holds summary values of a MIDI song: track count, ticks per quarter, length in seconds, time
 * signature, tempo and its range, key, and note counts. The copy constructor copies every field,
 * and init resets them to a blank 4/4 state.
 */
using UnityEngine;


public class MidiFileInfo
{
    public int nTracks;
    public int nTPQ; // Tick per quarter
    public float fTotalSecs;

    public int nBeat1; // 분자 기보법의 위쪽 수
    public int nBeat2; // 분모 기보법의 아래쪽 수
    public int nBeatCnt;
    public int n32BeatCnt;

    public int nBPM;
    public int nBPMMin;
    public int nBPMMax;

    public int nKeyVal;
    public bool bMajor;
    public int nKeyCnt;

    public int nNoteCnt;
    public int nMelodyCnt;

    /// <summary>
    /// Leaves every field at zero or false, the beat fields included, so callers that want the 4/4
    /// defaults must call init.
    /// </summary>
    public MidiFileInfo()
    {
    }

    public MidiFileInfo(MidiFileInfo otherMidiFileInfo)
    {
        this.nTracks = otherMidiFileInfo.nTracks;
        this.nTPQ = otherMidiFileInfo.nTPQ;
        this.fTotalSecs = otherMidiFileInfo.fTotalSecs;

        this.nBeat1 = otherMidiFileInfo.nBeat1;
        this.nBeat2 = otherMidiFileInfo.nBeat2;
        this.nBeatCnt = otherMidiFileInfo.nBeatCnt;
        this.n32BeatCnt = otherMidiFileInfo.n32BeatCnt;

        this.nBPM = otherMidiFileInfo.nBPM;
        this.nBPMMin = otherMidiFileInfo.nBPMMin;
        this.nBPMMax = otherMidiFileInfo.nBPMMax;

        this.nKeyVal = otherMidiFileInfo.nKeyVal;
        this.bMajor = otherMidiFileInfo.bMajor;
        this.nKeyCnt = otherMidiFileInfo.nKeyCnt;

        this.nNoteCnt = otherMidiFileInfo.nNoteCnt;
        this.nMelodyCnt = otherMidiFileInfo.nMelodyCnt;
    }

    public void init()
    {
        nTracks = 0;
        nTPQ = 0;
        fTotalSecs = 0;

        // The time signature defaults to 4/4 while all counts stay zero.
        nBeat1 = 4;
        nBeat2 = 4;
        n32BeatCnt = 8;
        nBeatCnt = 0;

        nBPM = 0;
        nBPMMin = 0;
        nBPMMax = 0;

        nKeyVal = 0;
        bMajor = false;
        nKeyCnt = 0;

        nNoteCnt = 0;
        nMelodyCnt = 0;
    }
}
