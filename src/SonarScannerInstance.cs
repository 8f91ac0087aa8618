/*
 * Holds one sonar scanner's state and on every powered tick grows the scan radius and marks each
 * scannable fragment inside it as detected. Power use is requested every tick, and the elapsed
 * time is scaled by power satisfaction, so an unpowered scanner stops growing. Detection goes
 * through the prop manager's scannable data, keyed by each fragment's type id.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct SonarScannerInstance : IMachineInstance<SonarScannerInstance, SonarScannerDefinition>
{
    #region data
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public SonarScannerDefinition _myDef;
    /// <summary>
    /// Accumulated powered time; it sets the radius and is the value the definition saves.
    /// </summary>
    public float timeRunning;
    public float radiusSpeed;

    #endregion

    public SonarScannerDefinition myDef
    {
        get => _myDef;
        set => _myDef = value;
    }

    ///Moved up for quick access.
    public FunctionContainerForMachineInstance<SonarScannerInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref SonarScannerInstance inst)
    {
        return ref inst.commonInfo;
    }

    public ref GridInfo GetGridInfoRef(ref SonarScannerInstance inst)
    {
        return ref inst.gridInfo;
    }

    public ref PowerInfo GetPowerInfoRef(ref SonarScannerInstance inst)
    {
        return ref inst.powerInfo;
    }

    #region IMachineInstanceFunctionsBase CALLBACK IMPLEMENTATIONS
    public GridInfo GetMyGridInfo()
    {
        return gridInfo;
    }

    /// <summary>
    /// Sets the value of MyGridInfo. Created as a function to allow any derived definitions to override this and resynchronize
    /// their copies.
    /// </summary>
    /// <param name="newGridInfo"></param>
    public void SetMyGridInfo(GridInfo newGridInfo)
    {
        gridInfo = newGridInfo;
    }

    public int numInventories => commonInfo.inventories.Length;

    public float curEfficiency => funcStruct.getCurEfficiency(ref this);

    #endregion //IMachineInstanceFunctionsBase CALLBACK IMPLEMENTATIONS

    public void SetGameObjReference(GameObject obj) { commonInfo.refGameObj = obj; }

    #region DON'T MODIFY! Tedius Copying + Compiler Sanity
    public void CopyFrom(in SonarScannerInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

        //Copy specific fields here
        timeRunning = src.timeRunning;
        // radiusSpeed is copied along with timeRunning so a copied scanner keeps the same growth
        // rate.
        radiusSpeed = src.radiusSpeed;
    }
    void IMachineInstance<SonarScannerInstance>.CopyFrom(in SonarScannerInstance src)
    {
        this.CopyFrom(src);
    }
    #endregion //DON'T MODIFY! Tedius Copying + Compiler Sanity

    public void SimUpdate(float dt)
    {

        if (powerInfo.shouldRefreshPowerNetwork)
        {
            powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this.CreateRef());
        }

        // The scanner always asks for power, whether or not it finds anything.
        powerInfo.UpdateSimplePowerUsage(true);
        // At zero satisfaction dt becomes 0, so timeRunning and the radius stay where they are.
        dt *= powerInfo.powerSatisfaction;

        timeRunning += dt;

        RunScan();
    }

    private float GetScanRadius()
    {
        // Max guards the square root against a negative product. Example: rate 0.1 and 1000 s give
        // sqrt(100) = 10 units.
        return Mathf.Sqrt(Mathf.Max(0f, radiusSpeed * timeRunning));
    }

    private void RunScan()
    {
        var scanRadius = GetScanRadius();
        //Get all within radius scannable
        foreach (var i in ScannableData.FindFragmentsWithinRadius(gridInfo.BottomCenter, scanRadius))
        {
            var data = i; //Make copy for ref
            // Fragments whose type has no scannable data are skipped.
            if (PropStreaming.PropManager.instance.GetScannableData(data.typeID, out var scanData))
            {
                scanData.MarkAsDetected(data);
            }
        }
    }
}
