/// <summary>
/// Marks whether a turn is still unused or has already been used.
/// </summary>
public enum TurnStates
{
    Unused,
    Used
}
