/*
 * Playback records: SPlayInfo ties an SSoundInfo to a tick, a time in seconds and a mix channel,
 * and the list and map types group such records, the map keyed by an integer.
 */
using UnityEngine;
using System.Collections.Generic;

public class TSoundInfoList : List<SSoundInfo>
{
}
public class SPlayInfo
{
	public SSoundInfo soundInfo;
	public int tick;
	public float secs;
	public int mixChannel;
}
public class TPlayInfoList : List<SPlayInfo>
{
};

public class TPlayInfoListMapForChannel : Dictionary<int, TPlayInfoList>
{
};	
