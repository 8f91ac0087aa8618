/// <summary>
/// Detonation info shared by host and clients. ValidateExplosionShape requires every id to resolve
/// to a charge with a valid shape that has not yet detonated. Explode marks each found charge
/// detonated, plays its effects when streamed in, digs its area into the shared result, and ORs
/// together whether anything changed. Clients replay the explosion with a throwaway result, then
/// erase the charges through EraseMachineInfo.
/// </summary>
[System.Serializable]
public class ExplodeActionInfo : NetworkActionInfo {
	public enum Shape { Invalid = 0, Line = 1}

	public override void ProcessOnClient() {
		var tempDigResult = new PlayerDigger.DigResultInfo { };
		tempDigResult.Init();

		Explode(out var _, ref tempDigResult);
		var destroy = new EraseMachineInfo {
			machineIDs = explosiveIDs,
		};
		destroy.ProcessOnClient();
	}

	public void Explode(out bool madeChanges, ref PlayerDigger.DigResultInfo digResultInfo) {
		madeChanges = false;

		foreach(var explodeID in explosiveIDs) {
			if(MachineManager.instance.GetRefFromId<ExplosiveInstance>(explodeID, out var charge)) {
				ref var chargeInstance = ref charge.Get();

				if(charge.AsGeneric().GetStreamedMachineInstance(out var _)) {
					chargeInstance.myDef.TriggerDetonationFx(ref chargeInstance);
				}

				// The flag is set before digging, so validating the same charges again fails.
				chargeInstance.detonated = true;
				madeChanges |= PlayerDigger.instance.ExplodeArea(
					chargeInstance.myDef.shape,
					chargeInstance.myDef.explosionRadius,
					chargeInstance.myDef.explosionDepth,
					chargeInstance.myDef.maxHardness,
					-1,
					chargeInstance.blastDirection,
					chargeInstance.gridInfo.Center,
					chargeInstance.visualPositionOffset,
					ref digResultInfo);
				continue;
			}
		}
	}

	public bool ValidateExplosionShape() {
		foreach(var explodeID in explosiveIDs) {
			if(MachineManager.instance.GetRefFromId<ExplosiveInstance>(explodeID, out var charge)) {
				ref var chargeInstance = ref charge.Get();

				// One missing, shapeless or already detonated charge rejects the whole list; an
				// empty list passes.
				if(chargeInstance.myDef.shape == Shape.Invalid || chargeInstance.detonated)
					return false;
			} else {
				return false;
			}
		}

		return true;
	}

	public override string ToString() => $"{base.ToString()} ExplosionActionInfo: tick: {tick}, machineIDs: {(explosiveIDs.Length > 0 ? explosiveIDs[0].ToString() : "none")}{(explosiveIDs.Length > 1 ? " and others." : "")}";

	public uint[] explosiveIDs;
}
