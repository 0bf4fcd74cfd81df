/// <summary>
/// Bit flags, so values combine, for example FIRST | BONUS = 5.
/// </summary>
[System.Flags]
public enum TileSubType
{
    NONE = 0,
    FIRST = 1,
    LAST = 2,
    BONUS = 4,
    REMOVE_NEXT_TIME = 8,
}
