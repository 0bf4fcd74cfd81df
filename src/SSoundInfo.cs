/// <summary>
/// 소리 하나 (음높이, 세기, 길이(초))
/// </summary>
public struct SSoundInfo
{
    public byte melody;
    public byte vol;
    public float dur;
}
