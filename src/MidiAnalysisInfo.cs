/*
 * Summary of a note analysis: nTpqDivid, fSingleNoteSecs, and counts of notes in total and per
 * kind.
 */
using UnityEngine;

public class MidiAnalysisInfo
{
	public int nTpqDivid;
	public double fSingleNoteSecs;
    public int nTotalCnt;
    public int nSingleCnt;
    public int nLongCnt;
    public int nDoubleCnt;
    public int nSlideCnt;
    public int nRepeatCnt;
    public int nSpinCnt;

    public MidiAnalysisInfo()
    {
    }

    /// <summary>
    /// Copies every field; a null source leaves the new instance with all fields zero.
    /// </summary>
    public MidiAnalysisInfo(MidiAnalysisInfo other)
    {
        if (other == null)
            return;
        nTpqDivid = other.nTpqDivid;
        fSingleNoteSecs = other.fSingleNoteSecs;
        nTotalCnt = other.nTotalCnt;
        nSingleCnt = other.nSingleCnt;
        nLongCnt = other.nLongCnt;
        nDoubleCnt = other.nDoubleCnt;
        nSlideCnt = other.nSlideCnt;
        nRepeatCnt = other.nRepeatCnt;
        nSpinCnt = other.nSpinCnt;
    }

    /// <summary>
    /// Sets every field back to zero, so an instance can be filled again.
    /// </summary>
    public void init()
    {
        nTpqDivid = 0;
        fSingleNoteSecs = 0;
        nTotalCnt = 0;
        nSingleCnt = 0;
        nLongCnt = 0;
        nDoubleCnt = 0;
        nSlideCnt = 0;
        nRepeatCnt = 0;
        nSpinCnt = 0;
    }
}
