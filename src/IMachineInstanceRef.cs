using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A reference to one machine instance whatever its type: its type, id and index in its list,
/// whether it still points at a live machine, its shared parts, its repair and removal, and the
/// resource exchange the inserters and the player use on it.
/// </summary>
public interface IMachineInstanceRef : System.IEquatable<IMachineInstanceRef>
{
	int index { get; }

	uint instanceId { get; }

	MachineTypeEnum typeIndex { get; }

	BuilderInfo builderInfo { get; }

	bool IsDamaged { get; }

	bool IsValid();

	bool Verify();

	bool VerifyType<U>() where U : struct, IMachineInstance<U>;

	MachineInstanceRef<T1> Cast<T1>() where T1 : struct, IMachineInstance<T1>;

	GenericMachineInstanceRef AsGeneric();

	void Repair();

	void Deconstruct();

	ref CommonMachineInfo GetCommonInfo();

	ref GridInfo GetGridInfo();

	ref PowerInfo GetPowerInfo();

	ref Inventory[] GetInventoriesList();

	ref Inventory GetInventory(int inventoryNum);

	void RefreshInventoryState();

	bool AddResources(int resId, out int remainder, int count = 1);

	bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType);

	bool AddResourcesAtPosition(int resId, out int remainder, in Vector3Int posToAddAt, int count = 1);

	bool TakeAvailableResAtPosition(out ResourceStack stack, in Vector3Int posToRemoveFrom, int filterType = -1, int maxCount = 1);

	bool CanAcceptResourceFromInserter(int resId, in Vector3Int posToAddAt);

	List<ResourceStack> GetAllResourcesOnDeconstruct();
}
