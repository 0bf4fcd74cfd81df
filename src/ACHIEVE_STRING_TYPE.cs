/// <summary>
/// Selects which text Achieve.GetString builds: goal title or progress.
/// </summary>
public enum ACHIEVE_STRING_TYPE
{
    TITLE,
    PROGRESS,
}
