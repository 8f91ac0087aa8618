// Stands in for GPU Instancer's prefab components (GPUInstancer): prototypes, the prefab marker and the prefab manager with its per-prototype runtime data; nothing is drawn.
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace GPUInstancer
{
	public class GPUInstancerPrototype : ScriptableObject
	{
		public GameObject prefabObject;
	}

	public class GPUInstancerPrefabPrototype : GPUInstancerPrototype
	{
	}

	public class GPUInstancerPrefab : MonoBehaviour
	{
		public GPUInstancerPrefabPrototype prefabPrototype;
	}

	/// <summary>What the manager keeps for one prototype: the instance matrices, how many are drawn and the size of the buffers.</summary>
	public class GPUInstancerRuntimeData
	{
		public GPUInstancerPrototype prototype;
		public int bufferSize;
		public int instanceCount;
		public Matrix4x4[] instanceDataArray = new Matrix4x4[0];
		public readonly Dictionary<string, GPUIVariationDefinition> variations = new Dictionary<string, GPUIVariationDefinition>();

		/// <summary>The instance matrices as a buffer: SetData copies into instanceDataArray (growing it when needed).</summary>
		public MatrixBuffer transformationMatrixVisibilityBuffer => new MatrixBuffer(this);

		public struct MatrixBuffer
		{
			readonly GPUInstancerRuntimeData owner;

			internal MatrixBuffer(GPUInstancerRuntimeData owner)
			{
				this.owner = owner;
			}

			/// <summary>Copies matrices given as Matrix4x4 or as any struct of the same 64-byte layout (float4x4).</summary>
			public unsafe void SetData<T>(NativeArray<T> data) where T : struct
			{
				if (owner.instanceDataArray.Length < data.Length)
				{
					Matrix4x4[] grown = owner.instanceDataArray;
					System.Array.Resize(ref grown, data.Length);
					owner.instanceDataArray = grown;
					owner.bufferSize = data.Length;
				}
				if (data.Length == 0)
					return;
				fixed (Matrix4x4* target = owner.instanceDataArray)
					Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(target, Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.GetUnsafePtr(data), (long)data.Length * sizeof(Matrix4x4));
			}
		}
	}

	public class GPUInstancerPrefabManager : MonoBehaviour
	{
		public List<GPUInstancerPrototype> prototypeList = new List<GPUInstancerPrototype>();
		public List<GPUInstancerRuntimeData> runtimeDataList = new List<GPUInstancerRuntimeData>();

		Camera cullingCamera;

		/// <summary>The camera this manager's instances would be culled for.</summary>
		public void SetCamera(Camera camera)
		{
			cullingCamera = camera;
		}

		/// <summary>The runtime data of the prototype; with createIfNotExists, made (empty) when missing, else null.</summary>
		public GPUInstancerRuntimeData GetRuntimeData(GPUInstancerPrototype prototype, bool createIfNotExists = false)
		{
			GPUInstancerRuntimeData data = runtimeDataList.Find(r => r.prototype == prototype);
			if (data == null && createIfNotExists && prototype != null)
			{
				data = new GPUInstancerRuntimeData { prototype = prototype };
				runtimeDataList.Add(data);
			}
			return data;
		}
	}
}
