using UnityEngine;

/// <summary>
/// A crystal in the world that powers solar panels built within powerRadius of it: a panel takes
/// the nearest one and gets powerOutput, falling off linearly to zero at the radius, scaled by the
/// crystal's current intensity. Each active crystal lists itself in GameState.solarCrystals.
/// </summary>
public class SolarEntity : MonoBehaviour
{
	public float intensity = 1f;

	public float powerRadius;

	public float powerOutput;

	private void OnEnable()
	{
		GameState.instance.solarCrystals.Add(this);
	}

	private void OnDisable()
	{
		if (GameState.instance != null)
		{
			GameState.instance.solarCrystals.Remove(this);
		}
	}
}
