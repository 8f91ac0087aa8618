// Stands in for GPU Instancer's API (GPUInstancer): registers prototypes and keeps their instance matrices, counts and variation arrays in the manager's runtime data; nothing is drawn.
using System;
using Unity.Collections;
using UnityEngine;

namespace GPUInstancer
{
	/// <summary>A named per-instance data array (for example a Vector4 per instance) of one prototype.</summary>
	public class GPUIVariationDefinition
	{
		public string bufferName;
		public Array dataArray;

		/// <summary>The array as a buffer: SetData copies into dataArray (growing it when needed).</summary>
		public VariationBuffer variationBuffer => new VariationBuffer(this);

		public struct VariationBuffer
		{
			readonly GPUIVariationDefinition owner;

			internal VariationBuffer(GPUIVariationDefinition owner)
			{
				this.owner = owner;
			}

			public void SetData<T>(NativeArray<T> data) where T : struct
			{
				if (!(owner.dataArray is T[] target) || target.Length < data.Length)
				{
					target = new T[data.Length];
					if (owner.dataArray != null && owner.dataArray.GetType().GetElementType() == typeof(T))
						Array.Copy(owner.dataArray, target, Math.Min(owner.dataArray.Length, data.Length));
					owner.dataArray = target;
				}
				for (int i = 0; i < data.Length; i++)
					target[i] = data[i];
			}
		}
	}

	public static class GPUInstancerAPI
	{
		static Camera camera;

		/// <summary>The camera instances would be culled for.</summary>
		public static void SetCamera(Camera camera)
		{
			GPUInstancerAPI.camera = camera;
		}

		/// <summary>Spelled as the plug-in spells it.</summary>
		public static void AddPrototoypeToManager(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype)
		{
			if (manager != null && prototype != null && !manager.prototypeList.Contains(prototype))
				manager.prototypeList.Add(prototype);
		}

		/// <summary>Makes the prototype's runtime data, with no instances.</summary>
		public static void InitializePrototype(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, int additionalBufferSize = 0, int instanceCount = 0)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype, true);
			data.bufferSize = instanceCount + additionalBufferSize;
			data.instanceCount = instanceCount;
			data.instanceDataArray = new Matrix4x4[data.bufferSize];
		}

		public static void SetInstanceCount(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, int count)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype);
			if (data == null)
				throw new InvalidOperationException("Prototype is not initialized: " + prototype);
			data.instanceCount = Math.Min(count, data.bufferSize);
		}

		/// <summary>The manager's data for the prototype becomes the matrices (buffer size and instance count their number).</summary>
		public static void InitializeWithMatrix4x4Array(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, Matrix4x4[] matrices)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype, true);
			data.instanceDataArray = matrices;
			data.bufferSize = matrices.Length;
			data.instanceCount = matrices.Length;
		}

		/// <summary>Copies matrices[min..max) to the same places (plus offset) in the manager's data.</summary>
		public static void UpdateVisibilityBufferWithMatrix4x4Array(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, ref Matrix4x4[] matrices, int offset, int min, int max)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype);
			if (data == null)
				throw new InvalidOperationException("Prototype is not initialized: " + prototype);
			if (data.instanceDataArray == matrices)
				return;
			int end = Math.Min(max, Math.Min(matrices.Length, data.instanceDataArray.Length - offset));
			for (int i = min; i < end; i++)
				data.instanceDataArray[i + offset] = matrices[i];
		}

		/// <summary>Registers (or replaces) the named per-instance array of the prototype and returns it.</summary>
		public static GPUIVariationDefinition DefineAndAddVariationFromArray<T>(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, string bufferName, T[] variationArray)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype, true);
			if (!data.variations.TryGetValue(bufferName, out GPUIVariationDefinition variation))
			{
				variation = new GPUIVariationDefinition { bufferName = bufferName };
				data.variations[bufferName] = variation;
			}
			variation.dataArray = variationArray;
			return variation;
		}

		/// <summary>Copies variationArray[arrayStartIndex + i] to [bufferStartIndex + i] of the registered array, for count items.</summary>
		public static void UpdateVariationFromArray<T>(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, string bufferName, T[] variationArray, int arrayStartIndex, int bufferStartIndex, int count)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype);
			if (data == null || !data.variations.TryGetValue(bufferName, out GPUIVariationDefinition variation))
				return;
			if (variation.dataArray == variationArray)
				return;
			int n = Math.Min(count, Math.Min(variationArray.Length - arrayStartIndex, variation.dataArray.Length - bufferStartIndex));
			if (n > 0)
				Array.Copy(variationArray, arrayStartIndex, variation.dataArray, bufferStartIndex, n);
		}
	}

	public static class GPUInstancerUtility
	{
		/// <summary>Sizes the prototype's buffers to bufferSize instances (keeping what fits) and clears the instance count.</summary>
		public static void InitializeWithLength(GPUInstancerPrefabManager manager, GPUInstancerPrototype prototype, int bufferSize, Camera camera)
		{
			GPUInstancerRuntimeData data = manager.GetRuntimeData(prototype, true);
			Matrix4x4[] resized = data.instanceDataArray;
			Array.Resize(ref resized, bufferSize);
			data.instanceDataArray = resized;
			data.bufferSize = bufferSize;
			data.instanceCount = 0;
		}

		/// <summary>Sizes the variation's array to length items, keeping what fits.</summary>
		public static void ResizeVariationBufferLength(GPUIVariationDefinition variation, GPUInstancerRuntimeData runtimeData, int length)
		{
			Array old = variation.dataArray;
			Array resized = Array.CreateInstance(old != null ? old.GetType().GetElementType() : typeof(Vector4), length);
			if (old != null)
				Array.Copy(old, resized, Math.Min(old.Length, length));
			variation.dataArray = resized;
		}
	}
}
