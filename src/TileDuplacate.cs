/// <summary>
/// FIRST, MIDDLE and LAST values, with UNKNOWN as the default zero.
/// </summary>
public enum TileDuplacate
{
    UNKNOWN,
    FIRST,
    MIDDLE,
    LAST,
}
