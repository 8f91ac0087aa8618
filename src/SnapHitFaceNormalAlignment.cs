/// <summary>
/// An enum that denotes the different "styles" of snapping.
/// </summary>
public enum SnapHitFaceNormalAlignment
{
    /// <summary>
    /// Default = 0 is the style an unset field takes.
    /// </summary>
    Default,
    Butting,
    Flushed,
    FlushedOnDiffFace,
    FlushedOnDiffFaceWithOffset,
}
