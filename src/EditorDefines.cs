/*
 * A ScriptableObject asset that gathers editor-assigned references for voxels, ports, frobs,
 * audio, scenes, map markers, fonts and shader collections, with small lookups over them.
 * GetFontOverride and GetPortVisualsPrefab read this asset's own fields, while GetVoxelMaterial
 * reads through the static instance property. OnValidate keeps the name of each voxel mesh
 * material entry equal to its action. The file also defines the serializable handle colour set and
 * the entry type used in voxelMeshMaterials.
 */
using System.Collections.Generic;
using GPUInstancer;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "EditorDefines", menuName = "Defines/Editor Defines", order = 1)]
public class EditorDefines : ScriptableObject
{
	/// <summary>
	/// Built with nameof, so renaming the class also changes the expected asset file name.
	/// </summary>
	public const string ASSET_PATH = "Assets/Prefabs/" + nameof(EditorDefines) + ".asset";

	[Tooltip("The Iron max integrity value is used for assigning the default value for GameModeSetting World_OrePerVoxel")]
	public VoxelMaterial ironVoxelMaterial;

	[Tooltip("Materials used for CsgMeshVoxeland")]
	[FormerlySerializedAs("voxelMaterials")]
	public List<VoxelMeshMaterial> voxelMeshMaterials = new List<VoxelMeshMaterial>();

	[Tooltip("All the possible voxel types that can be encountered in the game in any biome. This is automatically populated via OnValidate calls")]
	public List<VoxelMaterial> voxelMaterials;

	public VoxelGroupHandleColorSet handleColors = new VoxelGroupHandleColorSet();

	public Material templateVoxelandMaterial;
	public GameObject placeholderConveyorResourcePrefab;
	public Sprite placeholderUpgradeSprite;
	public Sprite placeholderKnowledgePanelEntrySprite;

	public GameObject networkManagerPrefab;

	[Header("Port Visuals")]
	public PortVisuals portInserterVisualsPrefab;
	public PortVisuals portAxleVisualsPrefab;
	public PortVisuals portHvcVisualsPrefab;

	[Header("Frobs")]
	public GameObject destructiblePlantPrefab;
	public GameObject destructibleRockPrefab;
	public GameObject scannablePrefab;
	public GameObject fragmentPrefab;
	public GameObject frobbableCollisionPrefab;
	public StreamableData upgradeFragmentTemplate;
	public StreamableData genericFragmentTemplate;
	public List<StreamableData> streamableProps;

	[Header("Non-outlined Materials")]
	public List<Material> nonOutlinedMaterials;

	[Header("Water Audio")]
	public FMODUnity.StudioEventEmitter riverAudioPrefab;

	[Header("Scene Lists")]
	public SceneList uiSceneList;

	public GPUInstancerPrefab testMapMarker;
	public GPUInstancerPrefab dynamicMapMarker;
	public GPUInstancerPrefab staticMapMarker;


	[ReorderableList]
	public List<string> biomeNames = new List<string>();

	[Header("UID List")]
	public List<string> takenStreamableGUIDs;
	public List<ushort> takenStreamableUIDs;

	public List<FontLocalization> localizedFonts = new List<FontLocalization>();

	[Header("Miscellaneous")]
	public QuestTag questTagNone;
	public ShaderVariantCollection referenceGpuiShaderCollection;
	public ShaderVariantCollection liveGpuiShaderCollection;

	private static EditorDefines _instance;
	public static EditorDefines instance
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Scans localizedFonts in order and writes the first entry whose locType matches language
	/// exactly (ordinal, case-sensitive) into font; if none matches, font is unchanged and the
	/// result is false.
	/// </summary>
	public bool GetFontOverride(ref TMP_FontAsset font, string language)
	{
		for (int i = 0; i < localizedFonts.Count; i++)
		{
			if (localizedFonts[i].locType.Equals(language))
			{
				font = localizedFonts[i].font;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the material of the first entry whose action matches, and null if the instance is
	/// missing or no entry matches.
	/// </summary>
	public static Material GetVoxelMaterial(VoxelActionType actionType)
	{
		if (instance == null)
		{
			return null;
		}
		foreach (VoxelMeshMaterial matDef in instance.voxelMeshMaterials)
		{
			if (matDef.action == actionType)
			{
				return matDef.mat;
			}
		}
		return null;
	}

	/// <summary>
	/// Only the three listed port types have prefabs here; any other value gives null.
	/// </summary>
	public PortVisuals GetPortVisualsPrefab(PortType portType)
	{
		switch (portType)
		{
			case PortType.Inserter:
				return portInserterVisualsPrefab;
			case PortType.Axle:
				return portAxleVisualsPrefab;
			case PortType.HighVoltage:
				return portHvcVisualsPrefab;
			default:
				return null;
		}
	}

	private void OnValidate()
	{
		foreach (VoxelMeshMaterial matDef in voxelMeshMaterials)
		{
			var defName = matDef.action.ToString();
			// Writes only when the name differs, so the serialized name tracks the action's enum
			// text after each inspector edit.
			if (defName != matDef.name)
			{
				matDef.name = defName;
			}
		}
	}

	[System.Serializable]
	public struct FontLocalization
	{
		public string locType;
		public TMP_FontAsset font;
	}
}

[System.Serializable]
public class VoxelGroupHandleColorSet
{
	/// <summary>
	/// RGBA values in the 0 to 1 range; each Always colour is a darker, more transparent partner of
	/// the colour above it.
	/// </summary>
	public Color fillColor = new Color(0.2f, 0.5f, 0.2f, 0.8f);
	public Color fillColorAlways = new Color(0.1f, 0.25f, 0.1f, 0.1f);
	public Color eraseColor = new Color(0.8f, 0, 0, 0.5f);
	public Color eraseColorAlways = new Color(0.4f, 0, 0, 0.1f);
	public Color boundsColor = new Color(0.9f, 0.9f, 0, 1);
	public Color boundsColorAlways = new Color(0.4f, 0.4f, 0, 0.5f);
	public Color fullBoundsColor = new Color(0.2f, 0.9f, 0.9f, 1f);
	public Color fullBoundsColorAlways = new Color(0.1f, 0.4f, 0.4f, 0.5f);
}

[System.Serializable]
public class VoxelMeshMaterial
{
	[HideInInspector] public string name;
	public VoxelActionType action;
	public Material mat;
}
