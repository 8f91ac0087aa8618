/*
 * Scene object that is scanned by holding a scan on it. `Scan` is called repeatedly with the
 * current scanning state. It restarts the timer when a scan begins, starts or stops the scan
 * particles when the state changes, and returns progress clamped to 0..1. Once elapsed progress
 * reaches 1 while scanning, `CompleteScan` plays the completion effect, marks the object as
 * scanned, requests the databank unlock over the network, and shows the dialogue.
 */
using System;
using Mirror;
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// Scene object that can be scanned: plays the scan effects while scanning and, once complete,
/// unlocks its databank entry and plays its dialogue.
/// </summary>
public class ScanTarget : MonoBehaviour, IScannable {

	[Header ("Scan VFX")]
	[EditInPrefabModeOnly]
	public PooledParticleData completeScanFX;
	[EditInPrefabModeOnly]
	public PooledParticleData glintFX;
	private PoolableParticleSystem[] activeGlintFX;
	[EditInPrefabModeOnly]
	public PooledParticleData scanFX;
	private PoolableParticleSystem[] activeScanFX;

	private MaterialPropertyBlock propBlock;

	[ReadOnly]
	public Vector3 boundsSize;

	[ReadOnly]
	public Vector3 boundsCenter;

	/// <summary>
	/// Databank System
	/// </summary>
	[Header ("Databank System")]
	[EditInPrefabModeOnly]
	public DatabankEntryData onScanDatabankEntry;

	/// <summary>
	/// Dialogue System
	/// </summary>
	[Header ("Dialogue System")]
	[EditInPrefabModeOnly]
	public NarrativeEntryData onScanDialogue;

	private bool wasPlayingScanParticles;
	private float startTime;

	protected bool markedForDestruction = false;

	/// <summary>
	/// An object counts as scanned if it was scanned locally or if its databank entry is already
	/// discovered. Any object sharing that entry is therefore blocked as well.
	/// </summary>
	public virtual bool alreadyScanned {
		get {
			return _alreadyScanned || entryDiscovered;
		}
	}
	private bool _alreadyScanned = false;
	private bool wasScanning;

	private bool entryDiscovered {
		get {
			return onScanDatabankEntry != null && GameState.instance.discoveredDatabankEntries.Contains (onScanDatabankEntry);
		}
	}

	public virtual float scanDuration {
		get {
			return 1.5f;
		}
	}

	public virtual float Scan (bool isScanning) {
		if (propBlock == null) {
			propBlock = new MaterialPropertyBlock ();
		}

		// After completion, or once the object is marked for destruction, this returns 0 rather
		// than 1, and no effects run.
		if (markedForDestruction || alreadyScanned) {
			return 0f;
		}

		// `startTime` resets on the first call after a call with `isScanning` false. Releasing the
		// scan therefore restarts progress from zero.
		if (!wasScanning) {
			startTime = Time.time;
		}

		// Particles start only on the change from not scanning to scanning, and stop only on the
		// reverse change. This keeps exactly one effect alive at a time.
		if (!wasPlayingScanParticles & isScanning) {
			activeScanFX = scanFX.Play (transform.position, transform.rotation, GetBounds ());
			wasPlayingScanParticles = true;
		} else if (wasPlayingScanParticles && !isScanning) {
			scanFX.Stop (activeScanFX);
			wasPlayingScanParticles = false;
            activeScanFX = null;
		}

		// The same elapsed value decides completion here and is returned, clamped, as progress
		// below.
		if (isScanning && WELVEREL_Utils.TimeElapsed(startTime, scanDuration) >= 1f)
		{
			CompleteScan();
		}

		wasScanning = isScanning;
		return Mathf.Clamp01(WELVEREL_Utils.TimeElapsed(startTime, scanDuration));
	}

	public bool HasAlreadyBeenScanned()
	{
		return alreadyScanned;
	}

	/// <summary>
	/// The centre is moved into world space, but the size is only multiplied by the local scale,
	/// ignoring the parent's scale and any rotation.
	/// </summary>
	protected Bounds GetBounds()
	{
		// this could be cached if we want, but its not a huge difference
		return new Bounds(
			transform.TransformPoint(boundsCenter), 
			Vector3.Scale(transform.localScale, boundsSize)
		);
	}

	protected virtual void CompleteScan()
	{
		completeScanFX.Play(transform.position, transform.rotation, GetBounds());
		scanFX.Stop(activeScanFX);
		_alreadyScanned = true;
		DiscoverDatabankEntry();
		PlaybackDialogue();
	}

	public virtual void DiscoverDatabankEntry () 
	{
		// The unlock is sent as a network action instead of being written locally. The discovery
		// check stops repeat requests once `GameState` holds the entry.
		if (!entryDiscovered && onScanDatabankEntry != null) {
			UnlockDatabankEntryAction unlockDatabankEntryAction = new UnlockDatabankEntryAction () 
			{
				info = new UnlockDatabankEntryInfo () 
				{
					databankEntryID = onScanDatabankEntry.uniqueId
				}
			};
			NetworkMessageRelay.instance.SendNetworkAction (unlockDatabankEntryAction);
		}
	}

	public virtual void PlaybackDialogue () 
	{
		if (onScanDialogue != null) {
			UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry (onScanDialogue, false);
		}
	}
}
