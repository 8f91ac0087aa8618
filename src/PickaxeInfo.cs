using UnityEngine;

/// <summary>
/// The pickaxe item. Holding use swings the arms through the pickaxe animation, whose events
/// (AnimatorEventCallbacks.OnPickaxeSwing and OnPickaxeImpact) make the Pickaxe equipment swing and
/// strike; digPower and machineTier are how hard and how high a tier it mines.
/// </summary>
[CreateAssetMenu(fileName = "PickaxeInfo_", menuName = "Resources/Equippable/Pickaxe Info")]
public class PickaxeInfo : SwungToolInfo<Pickaxe>
{
	[Header("Pickaxe")]
	[Tooltip("Strength of each hit, against a voxel's or a prop's hardness.")]
	public int digPower = 1;

	[Tooltip("The highest ore mining tier this pickaxe can mine.")]
	public int machineTier = 1;

	protected override string armsAnimation => "pickaxe";
}
