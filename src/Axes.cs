/// <summary>
/// The three axes a slice turns about, plus None.
/// </summary>
public enum Axes
{
    X,
    Y,
    Z,
    None
}
