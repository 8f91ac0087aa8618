/// <summary>
/// What a face snap tries when its first rule finds no spot: overlap, centre, or both in either order.
/// </summary>
public enum FallbackApproach
{
	None,
	Overlap,
	Center,
	Overlap_Center,
	Center_Overlap
}
