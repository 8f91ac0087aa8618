/// <summary>
/// Values of MouseCursorBuffer.type besides resource ids: what the mouse cursor holds.
/// </summary>
public static class MouseCursorType
{
    /// <summary>
    /// Holds nothing; the same -1 that marks "no resource" everywhere else.
    /// </summary>
    public const int None = -1;
}
