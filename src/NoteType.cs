/// <summary>
/// Note kinds, with SINGLE as the default zero value.
/// </summary>
public enum NoteType
{
    SINGLE,
    LONG,
    SLIDE,
    REPEAT,
    SPIN,
}
