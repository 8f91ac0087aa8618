/*
 * Groups visibility results for three index spaces: map, collision and visibility. Each space has
 * lists of added, removed and currently visible indices, an array of visible flags per index, and
 * a job handle.
 */
using Unity.Collections;
using Unity.Jobs;

/// <summary>
/// Native containers are handles, so copies of this struct share the same buffers, and disposing
/// them through one copy frees them for all copies.
/// </summary>
public struct VisibilityData
{
	public NativeList<int> AddedMapIndices;
	public NativeList<int> RemovedMapIndices;
	public NativeList<int> CurrentlyVisibleMapIndices;
	public NativeList<int> AddedCollisionIndices;
	public NativeList<int> RemovedCollisionIndices;
	public NativeList<int> CurrentlyVisibleCollisionIndices;
	public NativeList<int> AddedVisibilityIndices;
	public NativeList<int> RemovedVisibilityIndices;
	public NativeList<int> CurrentlyVisibleVisibilityIndices;
	public NativeArray<bool> IsMapIndexCurrentlyVisible;
	public NativeArray<bool> IsColliderIndexCurrentlyVisible;
	public NativeArray<bool> IsVisibilityIndexCurrentlyVisible;
	public JobHandle MapDependency;
	public JobHandle ColliderDependency;
	public JobHandle VisibilityDependency;

	/// <summary>
	/// Only the nine lists are set. The three flag arrays start as default, uncreated NativeArrays
	/// and must be allocated before use, and the three handles start as default JobHandles with no
	/// dependency.
	/// </summary>
	public VisibilityData(NativeList<int> addedMapIndices, NativeList<int> removedMapIndices, NativeList<int> currentlyVisibleMapIndices, NativeList<int> addedCollisionIndices, NativeList<int> removedCollisionIndices, NativeList<int> currentlyVisibleCollisionIndices, NativeList<int> addedVisibilityIndices, NativeList<int> removedVisibilityIndices, NativeList<int> currentlyVisibleVisibilityIndices)
	{
		AddedMapIndices = addedMapIndices;
		RemovedMapIndices = removedMapIndices;
		CurrentlyVisibleMapIndices = currentlyVisibleMapIndices;
		AddedCollisionIndices = addedCollisionIndices;
		RemovedCollisionIndices = removedCollisionIndices;
		CurrentlyVisibleCollisionIndices = currentlyVisibleCollisionIndices;
		AddedVisibilityIndices = addedVisibilityIndices;
		RemovedVisibilityIndices = removedVisibilityIndices;
		CurrentlyVisibleVisibilityIndices = currentlyVisibleVisibilityIndices;
		IsMapIndexCurrentlyVisible = default;
		IsColliderIndexCurrentlyVisible = default;
		IsVisibilityIndexCurrentlyVisible = default;
		MapDependency = default;
		ColliderDependency = default;
		VisibilityDependency = default;
	}
}
