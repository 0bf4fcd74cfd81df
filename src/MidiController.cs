/*
 * Forwards game commands to two shared objects. File opening, analysis and key text go to the
 * midiAnalyzer in midi. Playback, speed, touches, misses and key changes go to the MidiPlayer
 * singleton. Analysis results are read back through getFileInfo, getAnalysisInfo and the player's
 * note list.
 */
using UnityEngine;
using System.IO;

public class MidiController : Singleton<MidiController>
{
	public midiAnalyzer midi = new midiAnalyzer();

    void Awake()
    {
        // Reaches the MidiPlayer singleton when this component wakes, before any command is
        // forwarded to it.
        Singleton<MidiPlayer>.Instance.Nothing();
    }

    #region basic api
    public bool open(string midiFilePath)
	{
		// A path is opened with a null stream; the stream overload passes a null path instead.
		return  midi.open(midiFilePath,null);
	}

    public bool open(Stream stream)
    {
        return midi.open(null, stream);
    }

	public MidiFileInfo getFileInfo()
	{
		return  midi._midiInfo;
	}

    public bool analysis(bool bDouble, bool bLong, bool bSlide, bool bRepeat, bool bSpin)
    {
        return midi.makeNote(bDouble, bLong, bSlide, bRepeat, bSpin);
    }

	public MidiAnalysisInfo getAnalysisInfo()
	{
		return midi._midiAnalysisInfo;
	}

	public NoteList getNoteList()
    {
        return Singleton<MidiPlayer>.Instance._noteList;
    }

	public void setPlaySpeed(float speed)
	{
		Singleton<MidiPlayer>.Instance.setPlaySpeed(speed);
	}

	public bool isPlaying()
	{
		return Singleton<MidiPlayer>.Instance.isPlaying();
	}

	public bool isAllRepeatPlaying()
	{
		return Singleton<MidiPlayer>.Instance.isRepeatMode();
	}

	public double getCurPlaySecs()
	{
		return Singleton<MidiPlayer>.Instance.getCurPlaySecs();
	}

	public void stop()	// 완전 종료
	{
		Singleton<MidiPlayer>.Instance.stop();
	}
	#endregion
	#region play control
    public bool playAllRepeat()	// single play is impossible currently
	{
        // Returns whether the player reports playing right after the call, not whether the call
        // itself succeeded.
        Singleton<MidiPlayer>.Instance.play(0, -1);	// start at first note
        return isPlaying();
	}

	public bool playTouch(int noteIdx, int subCount)
	{
        return Singleton<MidiPlayer>.Instance.playNote(noteIdx, subCount);
	}
    #endregion
    #region callback from livescene
    public void miss()
    {
        Singleton<MidiPlayer>.Instance.miss();
    }
    #endregion
    #region special key,.. zone
    public string setKey(int keyVal)
    {
        // The key is set on the player, but the returned text comes from the analyzer.
        Singleton<MidiPlayer>.Instance.setKey(keyVal);
        return getKeyString();
    }

    public string getKeyString()
    {
        return midi.getKeyString();
    }
    #endregion
}
