/*
 * NoteData records one playable note: its NoteType, whether it is double, its start time and
 * duration in seconds, and several counters, and a new instance starts as SINGLE. NoteList is
 * their ordered list.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoteData
{
    public NoteType type;
    public bool bDouble;
    public float secs;
    public float dur;
    public int infoCnt;
    public int sndIdx;
    public int cnt;
    public int cnt2;
    public int cnt3;

    public NoteData()
    {
        init();
    }

    public void init()
    {
        type = NoteType.SINGLE;
        bDouble = false;
        secs = 0;
        dur = 0;
        infoCnt = 0;
        sndIdx = 0;
        cnt = 0;
        cnt2 = 0;
    }
}

public class NoteList : List<NoteData>
{
	public NoteList()
	{
	}
}
