/// <summary>
/// Currency an achievement pays; Achieve.Run adds rewards to its counter.
/// </summary>
public enum ACHIEVE_COST_TYPE
{
    DIAMOND,
    COIN,
    DISC,
}
