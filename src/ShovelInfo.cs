using UnityEngine;

/// <summary>
/// The shovel item. Holding use swings the arms through the shovel animation, whose events
/// (AnimatorEventCallbacks.OnShovelSwing and OnShovelImpact) make the Shovel equipment dig a load
/// or put it back; strength is how hard a voxel it can dig.
/// </summary>
[CreateAssetMenu(fileName = "ShovelInfo_", menuName = "Resources/Equippable/Shovel Info")]
public class ShovelInfo : SwungToolInfo<Shovel>
{
	[Header("Shovel")]
	[Tooltip("Strength of each dig, against a voxel's hardness.")]
	public int strength = 1;

	protected override string armsAnimation => "shovel";
}
