using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class SnapPointPool
{
	[Serializable]
	public class SnapPointInstance
	{
		public GenericMachineInstanceRef instRef;
		public int dataIndex;

		public BoxCollider collider;
        public bool Equals(in SnapPointInstance other)
        {
			// Note that in order for this to be considered equal we must confirm
			// that we have the same machine and we have the same snap data INDEX on that machine.
			// We are NOT looking for the same Collider.
			return (this.dataIndex == other.dataIndex) && this.instRef.Equals(other.instRef);
        }
		/// <summary>
		/// Sorts by machine type index, then machine index, then snap data index.
		/// </summary>
		public int CompareTo(in SnapPointInstance other)
		{
			if (!this.instRef.Equals(other.instRef))
			{
				if (this.instRef._typeIndex != other.instRef._typeIndex)
					return this.instRef._typeIndex.CompareTo(other.instRef._typeIndex);
				return this.instRef.index.CompareTo(other.instRef.index);
			}
				
			// stairs snapIndex
			return dataIndex.CompareTo(other.dataIndex);
		}
	}

	[NonSerialized] public List<SnapPointInstance> instances = new List<SnapPointInstance>();
    [NonSerialized] public readonly Dictionary<int, int> idToIndex = new Dictionary<int, int>(); // box collider's instance id to index into the _instances list

	[NonSerialized] public List<int> unusedIndices = new List<int>();
	[NonSerialized] public List<int> usedIndices = new List<int>();

	[NonSerialized] public List<SnapPointData> srcData = new List<SnapPointData>();

	public BoxCollider prefab;
	public Transform parentXfm;
	public int[] resDataIndexStart;
	public bool GetInstanceAndData(int colliderInstanceID, out GenericMachineInstanceRef instRef, out SnapPointData data)
	{
		int index;
		if (this.idToIndex.TryGetValue(colliderInstanceID, out index))
		{
			instRef = this.instances[index].instRef;
			data = this.srcData[this.instances[index].dataIndex];
			return true;
		}

		instRef = GenericMachineInstanceRef.INVALID_REFERENCE;
		data = null;
		return false;
	}
	public void Init()
	{
		var container = new GameObject("Pooled Snap Points");
		this.prefab = GameDefines.instance.snapBoxPrefab;
		this.parentXfm = container.transform;

		// Slots stay -1 for resources that are not stairs. A resource uniqueId must be below
		// GetMaxResId.
		this.resDataIndexStart = new int[GameDefines.GetMaxResId()];
		Array.Fill(this.resDataIndexStart, -1);

		var allResources = GameDefines.instance.resources;
		for (int i = 0; i < allResources.Count; i++)
		{
			var resource = allResources[i];
			if (!(resource is BuilderInfo builderInfo) || builderInfo.GetInstanceType() != MachineTypeEnum.Stairs) continue;

            var stairsDef = (builderInfo as StairsDefinition);

            List<SnapPointData> res_src = stairsDef.snapData;
            this.resDataIndexStart[resource.uniqueId] = this.srcData.Count;
            for (int j = 0; j < res_src.Count; j++)
            {
                this.srcData.Add(res_src[j]);
            }
        }
    }

    /// <summary>
    /// Colliders are only deactivated, never destroyed. Every live slot goes back to unusedIndices
    /// for reuse.
    /// </summary>
    public void ClearAll()
	{
		foreach(var kvp in this.idToIndex)
		{
			var instance = this.instances[kvp.Value];
			instance.collider.gameObject.SetActive(false);
			this.unusedIndices.Add(kvp.Value);
		}
		this.idToIndex.Clear();
		this.usedIndices.Clear();
	}
	void ClearAt(int index)
	{
		var instance = this.instances[index];
		var instanceId = instance.collider.GetInstanceID();

		this.idToIndex.Remove(instanceId);
		instance.collider.gameObject.SetActive(false);
		this.unusedIndices.Add(index);
	}

	int _nextIndex;
	/// <summary>
	/// This resets the cursor for a pass of Add calls. Each pass is expected to feed keys in
	/// CompareTo order.
	/// </summary>
	public void AddAll()
	{
		this._nextIndex = 0;
	}
	public void Add(in GenericMachineInstanceRef machineRef, Matrix4x4 baseXfm, int dataIndex)
	{
		var compVal = new SnapPointInstance()
		{
			instRef = machineRef,
			dataIndex = dataIndex
		};

		// The cursor entry is compared against the new key. Past the end of usedIndices, compare
		// is forced to 1 so the code falls through to append.
		int compare = this._nextIndex >= this.usedIndices.Count ? 1 : this.instances[this.usedIndices[this._nextIndex]].CompareTo(in compVal);
		// Entries at the cursor that sort before the new key are released and dropped from
		// usedIndices. The cursor stays put, so the next entry slides into its place.
		while (compare < 0 && this._nextIndex < this.usedIndices.Count)
		{
			this.ClearAt(this.usedIndices[this._nextIndex]);
			this.usedIndices.RemoveAt(this._nextIndex); // wonky one, this removes from the used indices list

            compare = this._nextIndex >= this.usedIndices.Count ? 1 : this.instances[this.usedIndices[this._nextIndex]].CompareTo(in compVal);
        }
		// An identical machine and data index is already placed here. Its collider is kept as is,
		// and only the cursor advances.
		if (compare == 0)
		{
			this._nextIndex++;
			return;
		}

		// empty or didn't find a match
		int unusedIndex = this.unusedIndices.Count - 1;
		int finalIndex;
		if (unusedIndex >= 0)  // there's an unused one here, grab that
		{
			finalIndex = this.unusedIndices[unusedIndex];
			this.unusedIndices.RemoveAt(unusedIndex);

			// A reused slot keeps its old collider object, but the instance record is replaced
			// with the new key.
			compVal.collider = this.instances[finalIndex].collider;
			this.instances[finalIndex] = compVal; 
		}
		else // nothing spare, add a new one
		{
			finalIndex = this.instances.Count;

			compVal.collider = GameObject.Instantiate(this.prefab, this.parentXfm);
			this.instances.Add(compVal);
		}
		
		var data = this.srcData[dataIndex];
		compVal.collider.size = data.boxSize;
		compVal.collider.center = data.boxCenter;

		// The per-snap offset is applied after the machine transform, so it acts in the machine's
		// local space.
		var finalXfm = baseXfm * this.srcData[compVal.dataIndex].offset;
		WELVEREL_Utils.SetFromLocalMatrix(compVal.collider.transform, in finalXfm);
        compVal.collider.gameObject.SetActive(true);

		// The collider instance id is the key that GetInstanceAndData uses to map a physics hit
		// back to its slot.
		this.idToIndex[compVal.collider.GetInstanceID()] = finalIndex;


        // A positive compare means the new key sorts before the cursor entry. Inserting at the
        // cursor keeps usedIndices in CompareTo order.
        if (compare > 0 && this._nextIndex < this.usedIndices.Count)
        {
			this.usedIndices.Insert(this._nextIndex, finalIndex);  // no need for wonky sort method
			this._nextIndex++;
            return;
        }
		// Reaching here means the cursor ran past the end, so appending keeps the order.
		this.usedIndices.Add(finalIndex);  // no need for wonky sort method
		this._nextIndex++;
	}
}
