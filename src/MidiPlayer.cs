/*
 * Plays a song as a list of timed sound events. FixedUpdate advances the clock dCurSecs by real
 * elapsed time times fSpeed and sends each due event through playMelody, which turns it into a
 * sample index, volume and pitch for the back end made in Awake. play sets the event range and the
 * clock, and stop resets them. playNote maps a touched note onto such a range and sounds it at
 * once. nCurIdx, dCurSecs and savedTime carry the play position between all these calls.
 */
using UnityEngine;
using System;

public class MidiPlayer : Singleton<MidiPlayer>
{
    bool bUsePitch;

    BaseAudioPlay audioPlay;

    public BaseAudioPlay AudioPlay
    {
        get
        {
            return this.audioPlay;
        }
    }
   
    /// <summary>
    /// Records when its clip will finish: the time of creation plus the clip length.
    /// </summary>
    public class PlayAudioClipData
    {
        public AudioClip audioClip;
        public float finishTime;

        public PlayAudioClipData(AudioClip audioClip)
        {
            this.audioClip = audioClip;

            this.finishTime = Time.time + audioClip.length;
        }
    }

    public void Nothing() { }

    public int _nKeyVal = 0;

    bool bPlaying = false;
    double dCurSecs = 0;
    double savedTime = 0;
    int nCurIdx = 0;
    int nEndIdx = 0;
    bool bRepeat = false;

    public TTimeSoundInfoList _timeSoundInfoList = new TTimeSoundInfoList();

    float fSpeed = 1.0f;
    public NoteList _noteList = new NoteList();

	int nLastTouchNoteIdx = -1;
	int nLastTouchNoteSubIdx = -1;

    public bool[] _listSkipTrack = new bool[64];

    public void Init()
    {
        stop();

        for (int i = 0; i < 64; i++)
        {
            _listSkipTrack[i] = false;
        }

        this._timeSoundInfoList.Clear();

        NoteInit();
    }

    public void NoteInit() 
    {
        this._noteList.Clear();
    }


    void Awake()
    {
        // Loading starts here but runs over many frames, so notes played early find sample id 0
        // and are not heard.
        audioPlay = new AndroidNativeAudioPlay();
        audioPlay.Init(this);

        audioPlay.LoadResource();
    }
    

    public void playMelody(SSoundInfo sndInfo)
    {
        //...melody를 midiNote로 변환해준다.
        int midiNote = sndInfo.melody + this._nKeyVal;

        const int Difference_27_48 = 21;     //...27과 48의 차이를 회피하기 위함.
        // Sample 0 is MIDI note 21 and sample 87 is note 108; notes outside that range are
        // dropped.
        int nIndexOfPianoSound = midiNote - Difference_27_48;

        if (nIndexOfPianoSound >= 88 || nIndexOfPianoSound < 0)
        {
            return;
        }

        // Maps vol 0 to 127 onto 0.2 to 0.8; the clamp only takes effect for vol above about 169.
        float vol = 0.2f + 0.6f * sndInfo.vol / 127.0f;        

        if (vol > 1.0f)
        {
            vol = 1.0f;
        }
        
        float pitch = 1.0f;
        if (bUsePitch == true)
        {
            float cur = 1.0f;
            // Pitch is 2 to the power semitones/12 relative to note 60, so note 72 gives 2.0 and
            // note 48 gives 0.5.
            int semitones = midiNote - 60;

            if (semitones > 0)
            {
                cur = Mathf.Pow(2.0f, semitones / 12f);
            }
            else if (semitones < 0)
            {
                cur = 1f / Mathf.Pow(2.0f, -semitones / 12f);
            }

            pitch = cur;
        }

        audioPlay.Play(nIndexOfPianoSound, vol, pitch);
    }
	    
    public bool isRepeatMode() 
    {
        return bRepeat;
    }

    public bool isPlaying() 
    {
        return bPlaying;
    }

    public double getCurPlaySecs()
    {
        if (!isPlaying()) 
        {
            return -1;
        }
        return dCurSecs;
    }

    public void setPlaySpeed( float speed ) 
    {
        if (fSpeed == speed) 
        {
            return;
        }

        // Time already elapsed is added at the old speed before the change, so the new speed
        // counts only from now. For example, 0.5 s at speed 1 adds 0.5 s even when switching to 2.
        if (bPlaying) {
            double curtime = Time.time;
            double diff = curtime - savedTime;
            diff *= fSpeed;
            savedTime = curtime;
            dCurSecs += diff;
            if (dCurSecs > Singleton<MidiController>.Instance.midi._midiInfo.fTotalSecs) {
                dCurSecs = Singleton<MidiController>.Instance.midi._midiInfo.fTotalSecs;
            }
        }

        fSpeed = speed;
    }
		
    public void play(int nSIdx, int nCnt = -1) 
    {
        // A negative count means play to the end of the list and loop. nCurIdx is reset only for a
        // start at 0 or a zero count; otherwise it keeps its place.
        bRepeat = (nCnt < 0);
        if (nSIdx == 0 || nCnt == 0) 
        {
            nCurIdx = 0;
        }
		
        nEndIdx = (nCnt < 0) ? this._timeSoundInfoList.Count : (nSIdx + nCnt);
		
        dCurSecs = 0;
        if (nSIdx > 0) 
        {
            dCurSecs = this._timeSoundInfoList[nSIdx].secs;
        }
        savedTime = Time.time;
        bPlaying = true;
    }
	
    public bool playNote(int nNoteIdx, int subCount) 
    {
        // The same note and sub index are handled only once until stop clears this memory. The
        // memory is updated before the checks below, so rejected calls also count.
        if (nLastTouchNoteIdx == nNoteIdx && nLastTouchNoteSubIdx == subCount)
            return false;
		
        nLastTouchNoteIdx = nNoteIdx;
        nLastTouchNoteSubIdx = subCount;
		
        if (nNoteIdx >= this._noteList.Count) 
        {
            return false;
        }
		
        int nSIdx = this._noteList[nNoteIdx].sndIdx;
        int nCnt = this._noteList[nNoteIdx].cnt;

        if (nCnt < 1) 
        {
            return false;
        }

        string strLog = string.Empty;
        switch (this._noteList[nNoteIdx].type) {
        case NoteType.SLIDE:
            strLog += " SLIDE " + this._noteList[nNoteIdx].infoCnt.ToString();
            break;
        case NoteType.REPEAT:
            strLog += " REPEAT " + this._noteList[nNoteIdx].infoCnt.ToString();
            // Each sub index plays one event: with infoCnt 4, sub index 6 is capped to 3 and plays
            // event sndIdx+3.
            if (subCount >= this._noteList[nNoteIdx].infoCnt) {
                subCount = this._noteList[nNoteIdx].infoCnt - 1;
            }
            nSIdx += subCount;
            nCnt = 1;
            break;
        case NoteType.SPIN:
            strLog += " SPIN " + this._noteList[nNoteIdx].infoCnt.ToString();
            if (subCount >= this._noteList[nNoteIdx].infoCnt) {
                subCount = this._noteList[nNoteIdx].infoCnt - 1;
            }
            // The target is the note's start plus the sub index's share of its duration, and the
            // scan then picks the event before the first later one. For example, start 10, dur 2,
            // infoCnt 4 and sub 2 give 11.001, so with five events at 10, 10.5, 11, 11.5 and 12 it
            // picks the one at 11; if none among the first cnt-1 is later, the last event is used.
            float t1 = (float)subCount / (float)this._noteList[nNoteIdx].infoCnt;
            float secs = this._noteList[nNoteIdx].dur*t1+0.001f;
            secs+=this._noteList[nNoteIdx].secs;
            subCount=0;
            for (;subCount < this._noteList[nNoteIdx].cnt-1; subCount++) {
                if (this._timeSoundInfoList[nSIdx + subCount].secs > secs) {
                    subCount--;
                    break;
                }
            }
            // If even the first event is later than the target, the index is -1 and nothing plays.
            if (subCount < 0) return false;
            nSIdx += subCount;
            nCnt = 1;
            break;
        }

        if (nSIdx < nCurIdx) 
        {
            return false;
        }
		
        play (nSIdx, nCnt);
        // Running one step at once sounds the first due event within this call; savedTime was just
        // set, so the clock does not move.
        FixedUpdate ();
        return true;
    }

    void Start()
    {
    }

    public void stop()
    {
        bPlaying = false;
        bRepeat = false;
        dCurSecs = 0;
        nCurIdx = 0;
        nEndIdx = 0;
        nLastTouchNoteIdx = -1;
        nLastTouchNoteSubIdx = -1;
    }

    public void miss()
    {
        this.audioPlay.Miss();
    }

    protected void FixedUpdate()
    {
        if (!bPlaying) 
        {
            return;
        }
		
        double curtime = Time.time;
        double diff = curtime - savedTime;
        diff *= fSpeed;
        savedTime = curtime;
        dCurSecs += diff;
		
        // The range is finished. A range reaching the list end waits for the song's full length,
        // then loops or stops. A partial range holds the clock at its end event's time.
        if (nEndIdx <= nCurIdx) 
		{
            if (nEndIdx >= this._timeSoundInfoList.Count) 
			{
                if (dCurSecs >= Singleton<MidiController>.Instance.midi._midiInfo.fTotalSecs) 
				{
                    dCurSecs = Singleton<MidiController>.Instance.midi._midiInfo.fTotalSecs;
                    if (bRepeat) 
					{
                        play(0);
                    } 
					else 
					{
                        stop();
                    }
                }
            } 
            else 
            {
                double endSecs = this._timeSoundInfoList[nEndIdx].secs;
                if (dCurSecs > endSecs) 
				{
                    dCurSecs = endSecs;
                }
            }
            return;
        }

        // Every event whose time has come is played in order; with music disabled its sounds are
        // skipped, but the index still advances.
        while (nCurIdx < nEndIdx) 
        {
            STimeSoundInfo timeSndInfo = _timeSoundInfoList[nCurIdx];
            if (timeSndInfo.secs > dCurSecs) {
                break;
            }
            TSoundInfoList sndInfoList = timeSndInfo.soundList;
            for (int i = 0; i < sndInfoList.Count; i++) 
            {

                if (Singleton<GameManager>.Instance.EnableMusic == true)
                {
                    playMelody(sndInfoList[i]);
                }
            }
            nCurIdx++;
        }
    }

    public void setKey(int keyVal) 
    {
        // The key value is added to every melody in playMelody, shifting later notes by that many
        // semitones.
        this._nKeyVal = keyVal; 
    }
}
