/*
 * Box-shaped component that registers with the voxel manager while enabled. Evaluate reports how
 * strongly its fog profile applies at a player position: 1 inside the unit box, falling linearly
 * to 0 across fadeDistances on each local axis, with the three axis weights multiplied together.
 */
using UnityEngine;

public class FogOverrideBox : MonoBehaviour
{
	[Header("Fog Settings")]
	public FogProfile fogProfile;

	[SerializeField]
	private Vector3 fadeDistances;

	[Range(0f, 10f)]
	public int priority;

	public float Evaluate(Vector3 playerPosn)
	{
		Vector3 vector = base.transform.InverseTransformPoint(playerPosn);
		// Dividing by lossyScale turns a world fade distance into local units. For example, fade 2
		// and scale 4 give 0.5 local; a player at local x 0.75 is 0.25 past the face, giving (0.5
		// - 0.25) / 0.5 = 0.5.
		float num = Mathf.Clamp01((fadeDistances.x / base.transform.lossyScale.x - (Mathf.Abs(vector.x) - 0.5f)) / (fadeDistances.x / base.transform.lossyScale.x));
		float num2 = Mathf.Clamp01((fadeDistances.y / base.transform.lossyScale.y - (Mathf.Abs(vector.y) - 0.5f)) / (fadeDistances.y / base.transform.lossyScale.y));
		float num3 = Mathf.Clamp01((fadeDistances.z / base.transform.lossyScale.z - (Mathf.Abs(vector.z) - 0.5f)) / (fadeDistances.z / base.transform.lossyScale.z));
		return Mathf.Clamp01(num * num2 * num3);
	}

	private void OnEnable()
	{
		VoxelManager.instance.RegisterFadeBox(this);
	}

	private void OnDisable()
	{
		// Null check so that disabling does not throw when no manager instance exists.
		if (VoxelManager.instance != null)
		{
			VoxelManager.instance.UnregisterFadeBox(this);
		}
	}
}
