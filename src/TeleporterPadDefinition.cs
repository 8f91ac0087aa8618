/*
 * Marks the teleporter pad machine type; instance setup uses only the base InitInstance.
 */
using UnityEngine;
using NaughtyAttributes;

public class TeleporterPadDefinition : MachineDefinition<TeleporterPadInstance, TeleporterPadDefinition>
{
	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.TeleporterPad;
	}

	public override void InitInstance(ref TeleporterPadInstance newInstance)
	{
		base.InitInstance(ref newInstance);
	}
}
