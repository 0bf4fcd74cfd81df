/// <summary>
/// List entry kinds; Normal is another name for Music.
/// </summary>
public enum MusicDataType
{
    Music = 0,
    EmptySlot,
    AddSlot,
    WebSearch,

    Normal = Music,
}
