namespace ValdeTec.ScrcpyNet;
/// <summary>
/// Point define.
/// </summary>
public record Point
{
    /// <summary>
    /// Record equality covers these fields, so two Points with equal X and Y compare equal.
    /// </summary>
    public int X;
    public int Y;
}
