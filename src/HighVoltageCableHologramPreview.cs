/*
 * Preview that exposes a connector cube object for the cable hologram.
 */
using UnityEngine;

public class HighVoltageCableHologramPreview : HologramPreview
{
	public GameObject connectorCube;
}
