/// <summary>
/// An enum denoting different edges of a structure relative to the player. 
/// </summary>
public enum SnapBoxEdge
{
    /// <summary>
    /// None = 0; the other four pair Back/Front with Bottom/Top.
    /// </summary>
    None,
    BackBottom,
    FrontBottom,
    BackTop,
    FrontTop
}
