/*
 * Defines the voltage stepper machine type and installs UpdateStreamedVisuals as its per-frame
 * visual update. That update reads the instance's isOn to switch on/off state, refresh audio and
 * toggle all particle systems. Idle audio is tied to the same on state.
 */
using System;
using UnityEngine;

public class VoltageStepperDefinition : MachineDefinition<VoltageStepperInstance, VoltageStepperDefinition>
{
	public override bool ShouldTieIdleAudioWithIsOnState() => true;
	
	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.VoltageStepper;
	}
	
	public override void InitInstance(ref VoltageStepperInstance newInstance)
	{
		base.InitInstance(ref newInstance);
	}

	protected override void CacheUpdateDelegates()
	{
		base.CacheUpdateDelegates();
		// Assigned after the base call so this updater takes the place of whatever the base
		// installed.
		updateStates = UpdateStreamedVisuals;
	}
	
	public static void UpdateStreamedVisuals(ref VoltageStepperInstance inst, Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<VoltageStepperInstance, VoltageStepperDefinition> streamedData, float dt)
	{
		streamedData.ToggleOnOff(inst.isOn);
		streamedData.RefreshAudioState();
		
		// The particle count comes from the definition's baked data, so every baked particle
		// system follows isOn.
		streamedData.commonData.ToggleAllParticles(inst.isOn, inst._myDef.bakedData.particleData.Length);
	}
}
