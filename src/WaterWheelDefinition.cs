using UnityEngine;

/// <summary>
/// A water wheel: it stands in water and turns the axle chain in front of its two ports, adding
/// its torque to the chain's production (AxleConnector sums it; generators on the chain turn it
/// into power). It takes no power and holds no resources.
/// </summary>
public class WaterWheelDefinition : MachineDefinition<WaterWheelInstance, WaterWheelDefinition>
{
	public int torqueProduction = 40;

	[System.NonSerialized]
	public WaterWheelOverrideSettings runtimeSettings;

	[Header("Axle Port Settings")]
	[Min(1)] public int maxAxleExtensionAmount = 3;

	public struct WaterWheelOverrideSettings
	{
		public float torqueProduction;
	}

	public override bool ShouldTieIdleAudioWithIsOnState()
	{
		return true;
	}

	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.WaterWheel;
	}

	public override void InitOverrideSettings()
	{
		base.InitOverrideSettings();
		runtimeSettings.torqueProduction = torqueProduction;
		if (!GameState.instance.gameModeSettings.machineSettingsLookup.TryGetValue(uniqueId, out var fieldsForThisMachine))
		{
			return;
		}
		if (fieldsForThisMachine.TryGetValue(EGameModeFieldName.WaterWheel_TorqueProduction, out EGameModeSettingType fieldValue))
		{
			runtimeSettings.torqueProduction = GameState.instance.gameModeSettings.GetIntValue(fieldValue);
		}
	}

	/// <summary>
	/// The connector needs the instance's ref, so it is made once the wheel is built, with one
	/// slot for each of the two axle ports.
	/// </summary>
	public override void OnBuild(MachineInstanceRef<WaterWheelInstance> instRef, in SaveState.BuildableSaveData saveData)
	{
		base.OnBuild(instRef, in saveData);
		ref WaterWheelInstance newInstance = ref instRef.Get();
		newInstance.axleConnector = new AxleConnector(newInstance.CreateGenericRef())
		{
			hasRegisteredConnections = false,
			needRefreshConnections = true,
			connections = new AxleConnector.ConnectionInfo[2],
			maxAxleExtensionAmount = maxAxleExtensionAmount
		};
		newInstance.axleConnector.RegisterForConnections();
	}

	public override void OnDeconstruct(ref WaterWheelInstance erasedInstance)
	{
		erasedInstance.axleConnector.ClearConnections();
		base.OnDeconstruct(ref erasedInstance);
	}

	public override void RotateBy(ref WaterWheelInstance inst, int amount)
	{
		base.RotateBy(ref inst, amount);
		inst.axleConnector.RegisterForConnections();
	}
}
