/*
 * Shared definition for streamed scannable props. Every instance method takes a
 * `PropStreaming.InstanceLookup` and reads that prop's position and saved state through
 * `PropManager`. `Scan` is called repeatedly: it draws the scan overlay through `SetScanEffect`
 * and starts or stops particles on state changes, using a `wasScanning` flag owned by the caller.
 * `CompleteScan` plays the completion effect, clears the overlay, unlocks databank entries,
 * broadcasts a `ScanAction`, and can focus the tech tree. `Register` and `Deregister` maintain the
 * chunk-to-fragment map in `GameState` that `FindFragmentsWithinRadius` searches. `propBlock` and
 * `activeScanFX` live on the asset, so all instances using it share them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using NaughtyAttributes;
using Mirror;

[CreateAssetMenu(fileName = "Scannable Data_", menuName = "Prop Data/Scannable Data")]
public class ScannableData : ScriptableObject 
{
	[ReadOnly] 
	public List<ScannableMesh> scannableMeshes;

	[ReadOnly] 
	public PooledParticleData completeScanFX;

	[ReadOnly] 
	public PooledParticleData glintFX;
	
	[ReadOnly] 
	private PoolableParticleSystem[] activeGlintFX;

	[ReadOnly] 
	public PooledParticleData scanFX;

	[ReadOnly] 
	private PoolableParticleSystem[] activeScanFX;

	[ReadOnly]  [Tooltip("If true, scanning this object once prevents scanning for all other instances of this object")] 
	public bool scanGlobally;

	/// <summary>
	/// Created on the first `Scan` call and reused for every mesh drawn by `SetScanEffect`.
	/// </summary>
	private MaterialPropertyBlock propBlock;

	[ReadOnly]
	public Vector3 boundsSize;

	[ReadOnly] 
	public Vector3 boundsCenter;

	/// <summary>
	/// Databank System
	/// </summary>
	[ReadOnly]  [Header("Databank System")] 
	public DatabankEntryData onScanDatabankEntry;

	[ReadOnly] 
	public ThresholdDatabankEntry[] thresholdDatabankEntries;

	/// <summary>
	/// Dialogue System
	/// </summary>
	[ReadOnly]  [Header("Dialogue System")] 
	public NarrativeEntryData onScanDialogue;

	/// <summary>
	/// Recipe unlock system
    /// </summary>
	[ReadOnly]  [Space (10f)]
	public bool isRecipeFragment = false;

	[ReadOnly]
	public VariationIndex variationIndex;

	[ReadOnly]
	public Unlock unlock;

	[ReadOnly]
	public List<FragmentReward> altRewards;

	[ReadOnly]
	public bool destroyOnScan = false;

	/// <summary>
	/// Quest System
	/// </summary>
	[ReadOnly]  [Header("Quest System")] [QuestMarker] 
	public string questMarker = string.Empty;
	
	[ReadOnly]
	public float scanDuration = 1.5f;

	/// <summary>
	/// Built once by `SetScanEffect`. Lists the float properties copied from each mesh's own
	/// material into the overlay draw.
	/// </summary>
	private int[] shaderIDs;

	private bool entryDiscovered { 
		get { 
			return onScanDatabankEntry != null && GameState.instance.discoveredDatabankEntries.Contains(onScanDatabankEntry); 
		} 
	}

	/// <summary>
	/// Progress comes from the prop's stored state, and a prop counts as scanned at 1 or above. A
	/// lookup with no stored state counts as not scanned. With `scanGlobally`, a discovered
	/// databank entry marks every instance as scanned.
	/// </summary>
	public bool IsAlreadyScanned (PropStreaming.InstanceLookup lookup) 
	{
		if (scanGlobally && entryDiscovered) {
			return true;
		}
		PropStreaming.PropState propState;
		if (PropStreaming.PropManager.instance.GetPropState (in lookup, out propState)) {
			return propState.scanProgress >= 1f;
		}
		return false;
	}

	/// <summary>
	/// Non-fragments, or fragments without an unlock, use `scanDuration`. A fragment with no
	/// variation (index -1) uses the unlock's duration, or the fast duration once the unlock is
	/// fully scanned. With a variation, the fast duration applies once that variant has been
	/// scanned.
	/// </summary>
	public float GetScanDuration() {

		if (!isRecipeFragment || unlock == null) {
			return scanDuration;
		}

		if (variationIndex.ToSingleIndex() == -1) {
			if (unlock.IsFullyScanned()) {
				return GameDefines.instance.fastScanDuration;
			}
			return unlock.scanDuration;
		}

		if (TechTreeState.instance.HasVariantBeenScanned(in unlock, variationIndex)) {
			return GameDefines.instance.fastScanDuration;
		}
		
		return unlock.scanDuration;
	}

	/// <summary>
	/// Follows the same rules as the overload above, and also reports progress: 1 for a global
	/// discovery, 0 when the prop has no stored state.
	/// </summary>
	public bool IsAlreadyScanned (PropStreaming.InstanceLookup lookup, out float scanProgress) 
	{
		if (scanGlobally && entryDiscovered) {
			scanProgress = 1f;
			return true;
		}
		PropStreaming.PropState propState;
		if (PropStreaming.PropManager.instance.GetPropState (in lookup, out propState)) {
			scanProgress = propState.scanProgress;
			return propState.scanProgress >= 1f;
		}
        scanProgress = 0f;
		return false;
	}

	public void Scan (PropStreaming.InstanceLookup lookup, bool isScanning, ref bool wasScanning) 
	{
		if (propBlock == null) {
			propBlock = new MaterialPropertyBlock ();
		}

		// The overlay is drawn on every call while `isScanning` is true. `Graphics.DrawMesh` only
		// draws for the current frame, so it disappears as soon as scanning stops.
		SetScanEffect (lookup, isScanning);

        PropStreaming.SpawnData spawnData;
		if (PropStreaming.PropManager.instance.GetPropData (in lookup, out spawnData)) {
			// Particle state only changes when spawn data is found. Otherwise `wasScanning` is
			// left untouched.
			if (!wasScanning & isScanning) {
				Debug.Log ($"pos {spawnData.matrix.GetPositionFast()}, bound center {GetBounds (in spawnData).center}, bound " +
					$"size {GetBounds (in spawnData).size}");

				activeScanFX = scanFX.Play (spawnData.matrix.GetPositionFast(), spawnData.rot, GetBounds (in spawnData));
				wasScanning = true;
				
			} else if (wasScanning && !isScanning) {
				if (activeScanFX != null) {
					scanFX.Stop (activeScanFX);
				}
				wasScanning = false;
				activeScanFX = null;
			}
		}
	}

	/// <summary>
	/// The completion effect needs spawn data, but the unlock, the network action and the tech tree
	/// focus run even without it.
	/// </summary>
	public void CompleteScan (PropStreaming.InstanceLookup lookup) 
	{
		PropStreaming.SpawnData spawnData;
		if (PropStreaming.PropManager.instance.GetPropData (in lookup, out spawnData)) {
			completeScanFX.Play (spawnData.matrix.GetPositionFast(), spawnData.rot, GetBounds (in spawnData));
		}
		scanFX.Stop (activeScanFX);
		SetScanEffect (lookup, false);
		DiscoverDatabankEntry ();
		// The lookup travels in the action so every peer can identify the scanned prop instance.
		ScanAction scanAction = new ScanAction () 
		{
			info = new ScanInfo () 
			{
				lookup = lookup
			}
		};
		NetworkMessageRelay.instance.SendNetworkAction (scanAction);

		// The tech tree only jumps to the recipe when the fragment's unlock is blocked by scans.
		if (isRecipeFragment && unlock != null && unlock.blockedByScans) {
			UIManager.instance.techTreeMenu.FocusOnTech (unlock);
		}
	}

	/// <summary>
	/// The centre goes through the full spawn matrix, while the size is multiplied by the spawn
	/// scale but not rotated.
	/// </summary>
	private Bounds GetBounds (in PropStreaming.SpawnData spawnData) 
	{
		Matrix4x4 matrix = spawnData.matrix;
		return new Bounds (matrix.MultiplyPoint3x4 (boundsCenter), spawnData.scale * boundsSize);
	}

	private void SetScanEffect (PropStreaming.InstanceLookup lookup, bool isOn) 
	{

		PropStreaming.SpawnData spawnData;
		if (isOn && PropStreaming.PropManager.instance.GetPropData (in lookup, out spawnData)) {

			// The array is rebuilt if it is missing or shorter than 20 entries. Once built, it
			// holds 24 entries and is reused.
			if (shaderIDs == null || shaderIDs.Length < 20) {
				shaderIDs = new int [] 
				{
					ShaderIDManager.MotionMask,	    ShaderIDManager.VariationMask,     ShaderIDManager.DetailMask,		ShaderIDManager.BoundsHeight,		ShaderIDManager.BoundsRadius,
					ShaderIDManager.WindSwayStrength,

					ShaderIDManager.MotionSpeed_10,		ShaderIDManager.MotionScale_10,		ShaderIDManager.MotionVariation_10,
					ShaderIDManager.MotionAmplitude_20,	ShaderIDManager.MotionAmplitude_21,	ShaderIDManager.MotionSpeed_21,		ShaderIDManager.MotionScale_21,		ShaderIDManager.MotionVariation_20,
					ShaderIDManager.MotionAmplitude_32,	ShaderIDManager.MotionSpeed_32,		ShaderIDManager.MotionScale_32,		ShaderIDManager.MotionVariation_32,

					ShaderIDManager.LayerReactValue,	ShaderIDManager.InteractionAmplitude,
					ShaderIDManager.UseRolling,			ShaderIDManager.UseFlutter,			ShaderIDManager.UseSwaying,			ShaderIDManager.Cutoff
				};
			}

			// Each mesh is redrawn with the shared scan material. A mesh whose shader's first pass
			// has the tag SkipScan set to "True" gets no overlay.
			foreach (ScannableMesh scannableMesh in scannableMeshes) {
				if (scannableMesh.mat.shader.FindPassTagValue (0, new UnityEngine.Rendering.ShaderTagId ("SkipScan")).Equals (new UnityEngine.Rendering.ShaderTagId ("True"))) {
					continue;
				}

				// Each listed float is copied from the mesh's own material, or set to 0 when that
				// material lacks it, so no value carries over from a previous mesh in the shared
				// block.
				for (int i = 0; i < shaderIDs.Length; i++) {
					if (scannableMesh.mat.HasFloat (shaderIDs [i])) {
						propBlock.SetFloat (shaderIDs [i], scannableMesh.mat.GetFloat (shaderIDs [i]));
					} else {
						propBlock.SetFloat (shaderIDs [i], 0f);
					}
				}

				// If the material has no face culling value, 2 is used instead.
				if (scannableMesh.mat.HasFloat (ShaderIDManager.FaceCulling)) {
					propBlock.SetFloat (ShaderIDManager.FaceCulling, scannableMesh.mat.GetFloat (ShaderIDManager.FaceCulling));
				} else {
					propBlock.SetFloat (ShaderIDManager.FaceCulling, 2f);
				}

				Texture mainTex = scannableMesh.mat.GetTexture (ShaderIDManager.MainTex);
				// `is null` tests the plain reference and skips Unity's overloaded null check. A
				// missing texture falls back to the default white texture.
				if (!(mainTex is null)) {
					propBlock.SetTexture (ShaderIDManager.MainTex, mainTex);
				} else {
					propBlock.SetTexture (ShaderIDManager.MainTex, GameDefines.instance.defaultWhiteTexture);
				}

				// Bump strength comes from `BumpStrength`, then from `BumpScale`, and otherwise
				// defaults to 1.
				if (scannableMesh.mat.HasFloat (ShaderIDManager.BumpStrength)) {
					propBlock.SetFloat (ShaderIDManager.BumpStrength, scannableMesh.mat.GetFloat (ShaderIDManager.BumpStrength));
				} else if (scannableMesh.mat.HasFloat (ShaderIDManager.BumpScale)) {
					propBlock.SetFloat (ShaderIDManager.BumpStrength, scannableMesh.mat.GetFloat (ShaderIDManager.BumpScale));
				} else {
					propBlock.SetFloat (ShaderIDManager.BumpStrength, 1f);
				}

				Texture bumpTex;
				// The normal map is used only if the property exists and holds a texture. Every
				// other case falls back to the default normal texture.
				if (scannableMesh.mat.HasProperty (ShaderIDManager.BumpMap)) {
					bumpTex = scannableMesh.mat.GetTexture (ShaderIDManager.BumpMap);
					if (!(bumpTex is null)) {
						propBlock.SetTexture (ShaderIDManager.BumpMap, bumpTex);
					} else {
						propBlock.SetTexture (ShaderIDManager.BumpMap, GameDefines.instance.defaultNormalTexture);
					}
				} else {
					propBlock.SetTexture (ShaderIDManager.BumpMap, GameDefines.instance.defaultNormalTexture);
				}

				// The mesh's local matrix is applied after the spawn matrix. The draw goes to
				// layer 0 on the player camera only, with no shadows cast or received and no light
				// probes.
				Graphics.DrawMesh (
					scannableMesh.mesh,
					spawnData.matrix * scannableMesh.matrix,
					GameDefines.instance.scanEffectMaterial,
					0,
					Player.instance.cam,
					scannableMesh.submeshIndex,
					propBlock,
					false,
					false,
					false
				);
			}
		}
	}

	public void DiscoverDatabankEntry () 
	{
		// The unlock is requested over the network, and only while the entry is still
		// undiscovered.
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

		// A threshold entry unlocks once `curScanCount` reaches `scanNumber` - 1. For example,
		// with `scanNumber` 3, a `curScanCount` of 2 already qualifies. Entries already discovered
		// are skipped.
		if (isRecipeFragment && unlock != null && thresholdDatabankEntries.Length > 0) {
			foreach (ThresholdDatabankEntry entry in thresholdDatabankEntries) {
				if (unlock.curScanCount >= entry.scanNumber - 1 && entry.databankEntry != null 
					&& !GameState.instance.discoveredDatabankEntries.Contains (entry.databankEntry)) {
					UnlockDatabankEntryAction unlockDatabankEntryAction = new UnlockDatabankEntryAction () 
					{
						info = new UnlockDatabankEntryInfo () 
						{
							databankEntryID = entry.databankEntry.uniqueId
						}
					};
					NetworkMessageRelay.instance.SendNetworkAction (unlockDatabankEntryAction);
				}
			}
		}
	}

	public void PlaybackDialogue (string instigatingPlayer) 
	{
		if (onScanDialogue != null) {

			// Dialogue restricted to the instigating player still reaches other clients, but only
			// as a log entry.
			bool isInstigatingClient = Player.instance.networkedPlayer.NetworkID == instigatingPlayer;
			if (!onScanDialogue.onlyPlayForInstigatingPlayer | isInstigatingClient) {
				UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry (onScanDialogue, false);
			} else if (!isInstigatingClient) 
			{
				UIManager.instance.dialoguePopup.TryAddLogEntry(onScanDialogue);
			}
			
		}
	}

	public void Register (in PropStreaming.InstanceLookup lookup) 
	{
		// A chunk's set is created the first time one of its props registers. The `HashSet`
		// ignores a repeated registration of the same lookup.
		if (!GameState.instance.chunksToRecipeFragsMap.TryGetValue (lookup.chunkID, out HashSet<PropStreaming.InstanceLookup> lookupSet)) {
			lookupSet = new HashSet<PropStreaming.InstanceLookup> ();
			GameState.instance.chunksToRecipeFragsMap [lookup.chunkID] = lookupSet;
		}
		lookupSet.Add (lookup);
	}

	public void Deregister (in PropStreaming.InstanceLookup lookup) 
	{
		// An emptied set is removed, so the map only holds chunks that still have fragments.
		if (isRecipeFragment && GameState.instance.chunksToRecipeFragsMap.TryGetValue (lookup.chunkID, out HashSet<PropStreaming.InstanceLookup> lookupSet)) {
			lookupSet.Remove (lookup);
			if (lookupSet.Count == 0) {
				GameState.instance.chunksToRecipeFragsMap.Remove (lookup.chunkID);
			}
		}
	}

	public void TriggerQuest () {
		if (!string.IsNullOrEmpty (questMarker)) {
			PlayerQuestSystem.instance.OnTriggeredQuestMarker (questMarker);
		}
	}

	/// <summary>
	/// Candidates come from chunks in range and are then filtered by exact distance, comparing
	/// squared values to avoid a square root. Lookups without prop data are skipped. With
	/// `onlyUndetected`, props already detected are skipped too.
	/// </summary>
	public static HashSet<PropStreaming.InstanceLookup> FindFragmentsWithinRadius (Vector3 pos, float radius, bool onlyUndetected = false) {
		HashSet<int> chunkIDSet = FactorySimManager.GetChunksInRange (pos, radius);
		HashSet<PropStreaming.InstanceLookup> propIDSet = new HashSet<PropStreaming.InstanceLookup> ();
		float radiusSqr = radius * radius;
		foreach (int id in chunkIDSet) {
			if (GameState.instance.chunksToRecipeFragsMap.TryGetValue (id, out HashSet<PropStreaming.InstanceLookup> fragmentLookup)) {
				foreach (PropStreaming.InstanceLookup lookup in fragmentLookup) {
					if (PropStreaming.PropManager.instance.GetPropData (lookup, out PropStreaming.SpawnData spawnData, out PropStreaming.PropState propState)) {
						if ((!onlyUndetected || !propState.isDetected) && pos.SqrDistance (spawnData.matrix.GetPositionFast()) <= radiusSqr) {
							propIDSet.Add (lookup);
						}
					}
				}
			}
		}
		return propIDSet;
	}

	public void MarkAsDetected (in PropStreaming.InstanceLookup lookup) 
	{
		// Only recipe fragments are marked, both in the streamed prop state and in the save state.
		if (isRecipeFragment) {
			PropStreaming.PropManager.instance.MarkPropDetected (in lookup);
			SaveState.instance.MarkRecipeFragmentDetected(in lookup);
			Debug.Log ($"Detected Recipe Fragment: {name} ({lookup.chunkID}, {lookup.typeID}, {lookup.instanceIndex})", this);
		}
	}

	/// <summary>
	/// `scanNumber` is compared against the unlock's scan count in `DiscoverDatabankEntry`.
	/// </summary>
	[Serializable]
	public struct ThresholdDatabankEntry {
		public int scanNumber;
		public DatabankEntryData databankEntry;
	}
	
    [Serializable]
    public struct ScannableMesh {
        /// <summary>
        /// Local transform of the mesh relative to the prop. It is multiplied after the spawn
        /// matrix when drawn.
        /// </summary>
        public Matrix4x4 matrix;
        public Mesh mesh;
        public Material mat;
        public int submeshIndex;
    }
	
}
