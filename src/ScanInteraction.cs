/*
 * Scannable component that passes scan calls and already-scanned checks to its serialized scan
 * target.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ScanInteraction : MonoBehaviour, IScannable
{
	[FormerlySerializedAs("recipeFragment")]
	[SerializeField]
	private ScanTarget scanTarget;

	public float Scan(bool isScanning)
	{
		return scanTarget.Scan(isScanning);
	}

	public bool HasAlreadyBeenScanned()
	{
		return scanTarget.alreadyScanned;
	}
}
