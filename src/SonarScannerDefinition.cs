/*
 * Defines the sonar scanner type: it passes the configured radius growth rate into each new
 * instance, and saves and restores the scanner's running time as JSON in the buildable's state
 * string. The running time drives the scan radius, so restoring it keeps the covered area after a
 * load.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class SonarScannerDefinition : MachineDefinition<SonarScannerInstance, SonarScannerDefinition>
{
    [SerializeField, Min(0f)]
    private float radiusSpeed = 0.1f; //In units^2 units per second.

    public override MachineTypeEnum GetInstanceType() { return MachineTypeEnum.SonarScanner; }

    public override void InitInstance(ref SonarScannerInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        newInstance.timeRunning = 0f;
        newInstance.radiusSpeed = radiusSpeed;
    }

    private class ExtraSonarScannerSaveData
    {
        public float runTime;
    }
    public override void SaveStateData(ref SonarScannerInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        var extraData = new ExtraSonarScannerSaveData()
        {
            runTime = inst.timeRunning
        };
        // Only runTime goes into the JSON; radiusSpeed comes from the definition again through
        // InitInstance.
        saveData.stateJson = JsonUtility.ToJson(extraData);

    }
    public override void LoadStateData(ref SonarScannerInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, saveData);
        var extraData = JsonUtility.FromJson<ExtraSonarScannerSaveData>(saveData.stateJson);
        // When the JSON fails to parse into data, timeRunning keeps the value set by InitInstance.
        if(extraData != null)
        {
            inst.timeRunning = extraData.runTime;
        }
    }
}
