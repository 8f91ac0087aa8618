/// <summary>
/// Denotes the "space" that cable attach and socket actions are offset in
/// </summary>
public enum OffsetSpace
{
    /// <summary>
    /// Local = 0 is the default; each space has a _Face variant.
    /// </summary>
    Local,
    Local_Face,
    World,
    World_Face,
};
