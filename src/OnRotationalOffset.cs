/// <summary>
/// Offsets go in 90-degree steps; Offset_0_180 allows two of the four, each Offset_Not_ allows
/// three.
/// </summary>
public enum OnRotationalOffset
{
    Ignore,      // No rotation needed. Snapping different IDs or different offsets allowed.
    Offset_0,         // Net Rotation of 0 degrees relative to old object
    Offset_90,     // Net Rotation of 90 degrees relative to old object
    Offset_180,    // Net Rotation of 180 degrees relative to old object
    Offset_270,    // Net Rotation of 270 degrees relative to old object
    Offset_0_180,  // Net Rotation of 180 or 0 degrees relative to old object
    Offset_90_270, // Net Rotation of 90 or 270 degrees relative to old object
    Offset_Not_0,   // Net Rotation cannot be 0 degrees relative to old object
    Offset_Not_90,   // Net Rotation cannot be 90 degrees relative to old object
    Offset_Not_180,   // Net Rotation cannot be 180 degrees relative to old object
    Offset_Not_270,   // Net Rotation cannot be 270 degrees relative to old object
}
