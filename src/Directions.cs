/// <summary>
/// Which way a slice turns: Forward uses the axis vector, Backward its negation.
/// </summary>
public enum Directions
{
    Forward,
    Backward
}
