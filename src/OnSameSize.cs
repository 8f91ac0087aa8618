/// <summary>
/// A simple enum denoting snapping relative size constraints
/// </summary>
public enum OnSameSize
{
    /// <summary>
    /// Ignore = 0, so an unset field applies no size constraint.
    /// </summary>
    Ignore,      // Snapping different IDs or different offsets allowed.
    Same_Edge,   // Snapping different IDs allowed as long as offset is the same at the edge.
    Same_Size,   // Snapping different IDs allowed as long as Dims are the same size.
    Diff_Edge,   // Requires points from different objects. (so that when the new size is smaller, you are not stuck)
}
