/// <summary>
/// 같은 tick에 나는 소리들
/// </summary>
public class STimeSoundInfo
{
    public int tick;
    public float secs;
    public float maxDur;
    public TSoundInfoList soundList;
}
