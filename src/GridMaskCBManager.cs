/*
 * Collects, from an editor button, the active mesh renderers of this object's scene into
 * serialized instanced groups of one mesh and at most 1023 transform matrices each.
 * FindAllActiveRenderers filters renderers by enabled state, first LOD, layer mask and shader,
 * buckets them by shared mesh, then splits each bucket into chunks. InstancedGroup keeps the mesh,
 * its submesh count and a fixed 1023-slot matrix array, with numInstances telling how many slots
 * are filled.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GridMaskCBManager : MonoBehaviour
{
	[SerializeField]
	private List<InstancedGroup> instancedGroups;
	[SerializeField]
	private Material targetMaterial;
	[SerializeField]
	private LayerMask layerMask;

	private MaterialPropertyBlock propBlock;

	private void Awake()
	{
		propBlock = new MaterialPropertyBlock();
	}

	[Button("Find All Active Renderers", EButtonEnableMode.Editor)]
	private void FindAllActiveRenderers()
	{
		// generate list of all mesh renderers
		
		var scene = gameObject.scene;
		var rootObjList = scene.GetRootGameObjects();
		var allRenderers = new List<Renderer>();
		foreach (var obj in rootObjList)
		{
			allRenderers.AddRange(obj.GetComponentsInChildren<MeshRenderer>());
		}
		
		// select only active renderers
		var matrixLookupTable = new Dictionary<Mesh, List<Renderer>>();
		foreach (var next in allRenderers)
		{
			if ((!next.enabled) || (!next.gameObject.activeInHierarchy))
				continue;

			// handle LOD components
			var thisLodGroup = next.GetComponentInParent<LODGroup>();
			// Inside an enabled LOD group only renderers listed in LOD 0 are kept, so each object
			// is captured once, at its most detailed level.
			if (thisLodGroup != null && thisLodGroup.enabled)
			{
				var allLods = thisLodGroup.GetLODs();
				if (allLods.Length > 0)
				{
					var maybeFirstLod = new List<Renderer>(allLods[0].renderers);
					if (!maybeFirstLod.Contains(next))
						continue;
				}
			}
			
			// Only renderers on layers set in layerMask pass.
			if (!WELVEREL_Utils.ContainsLayer(layerMask, next.gameObject.layer))
				continue;
			
			var containsPowerFloor = false;
			var sharedMaterials = next.sharedMaterials;
			foreach (var mat in sharedMaterials)
			{
				// A null material is logged with up to two parent names and skipped; the
				// renderer's other materials are still checked.
				if (mat == null)
				{
					Debug.LogFormat("{0} has a null material!", next.name);
					if (next.transform.parent != null)
					{
						Debug.LogFormat("parent name {0}", next.transform.parent.name);
						if (next.transform.parent.parent != null)
							Debug.LogFormat("parent name {0}", next.transform.parent.parent.name);
					}
					continue;
				}
				// A renderer is dropped if any of its materials uses the power floor shader,
				// matched by exact shader name.
				if (mat.shader.name == "Tech/Power Floor")
				{
					containsPowerFloor = true;
					break;
				}
			}

			// these render queue >= 2500 renderers block shadows via the CommandBuffer
			// they also cause buildings to render in wrong order with each other!?
			// so we exclude them
				
			if (containsPowerFloor)
				continue;

			// Buckets renderers by shared mesh; the renderer's object needs a MeshFilter.
			var meshToInstance = next.GetComponent<MeshFilter>().sharedMesh;
			if (!matrixLookupTable.ContainsKey(meshToInstance))
				matrixLookupTable.Add(meshToInstance, new List<Renderer>());
			matrixLookupTable[meshToInstance].Add(next);
		}
		
		// generate data for instancedGroups

		var newList = new List<InstancedGroup>();
		
		foreach (var next in matrixLookupTable)
		{
			var mesh = next.Key;
			var renderers = next.Value;
			var submeshCount = mesh.subMeshCount;
			
			// chonk the number of total instances per draw call. if we exceed 1023, then we need to break up draw calls
			
			var workingSet = new List<Matrix4x4>();
			foreach (var next1 in renderers)
			{
				// The check runs before adding, so a chunk is emitted at exactly 1023; for example
				// 2500 renderers of one mesh yield groups of 1023, 1023 and 454.
				if (workingSet.Count == 1023)
				{
					newList.Add(new InstancedGroup(mesh, submeshCount, workingSet.ToArray()));
					workingSet.Clear();
				}
				workingSet.Add(next1.transform.localToWorldMatrix);
			}
			
			if (workingSet.Count > 0)
				newList.Add(new InstancedGroup(mesh, submeshCount, workingSet.ToArray()));
		}

		// The serialized list is replaced as a whole on each run.
		instancedGroups = newList;
	}

	[System.Serializable]
	public struct InstancedGroup
	{
		public Mesh mesh;
		public int submeshCount;
		public Matrix4x4[] transformMatrices;

		public int numInstances;

		/// <summary>
		/// The matrix array is always 1023 long; numInstances records how many leading slots came
		/// from the input, and the copy stops at the shorter length, leaving the remaining slots as
		/// zero matrices.
		/// </summary>
		public InstancedGroup(Mesh mesh, int submeshCount, Matrix4x4[] transformMatrices)
		{
			this.mesh = mesh;
			this.submeshCount = submeshCount;
			this.numInstances = transformMatrices.Length;
			this.transformMatrices = new Matrix4x4[1023];
			
			for (var i = 0; i < transformMatrices.Length && i < this.transformMatrices.Length; i++)
				this.transformMatrices[i] = transformMatrices[i];
		}
	}
}
