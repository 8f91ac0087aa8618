/*
 * Holds one solar panel's state and turns the distance-scaled output from its crystal into power
 * generation each tick. Generation is written as negative consumption: the crystal's current
 * intensity scales the stored output, which is capped by the panel's own limit and by power
 * satisfaction. The crystal and base output are set by SolarPanelDefinition.OnBuild, and CopyFrom
 * carries both fields along when the struct is copied.
 */
using UnityEngine;

public struct SolarPanelInstance : IMachineInstance<SolarPanelInstance, SolarPanelDefinition>
{
    #region data
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    public CommonMachineInfo commonInfo;
    public SolarPanelDefinition _myDef;
    /// <summary>
    /// Crystal chosen on build, or null when none is in range; SimUpdate then reports zero output.
    /// </summary>
    public SolarEntity nearestEntity;
    /// <summary>
    /// Output before intensity is applied, already reduced by distance from the crystal.
    /// </summary>
    public float distanceModdedPower;
    #endregion

    public SolarPanelDefinition myDef
    {
        get => _myDef;
        set => _myDef = value;
    }

    ///Moved up for quick access.
    public FunctionContainerForMachineInstance<SolarPanelInstance> funcStruct => _myDef.funcContainer;

    public ref CommonMachineInfo GetCommonInfoRef(ref SolarPanelInstance inst)
    {
        return ref inst.commonInfo;
    }

    public ref GridInfo GetGridInfoRef(ref SolarPanelInstance inst)
    {
        return ref inst.gridInfo;
    }

    public ref PowerInfo GetPowerInfoRef(ref SolarPanelInstance inst)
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
    /// <summary>
    /// Shared machine data is copied first; the two panel fields must be copied here too, or a
    /// copied panel loses its crystal link.
    /// </summary>
    public void CopyFrom(in SolarPanelInstance src)
    {
        CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
            in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

        //Copy specific fields here
        nearestEntity = src.nearestEntity;
        distanceModdedPower = src.distanceModdedPower;
    }
    void IMachineInstance<SolarPanelInstance>.CopyFrom(in SolarPanelInstance src)
    {
        this.CopyFrom(src);
    }
    #endregion //DON'T MODIFY! Tedius Copying + Compiler Sanity

    public void SimUpdate(float dt)
    {
        if (nearestEntity != null)
        {
            // maxPowerConsumption is negative for a generator, so its negation is the upper cap.
            // Example: 60 * intensity 0.5 = 30 with a cap of 50 stays 30.
            var power = Mathf.Clamp(this.distanceModdedPower * nearestEntity.intensity, 0, -powerInfo.maxPowerConsumption);
            // The sign flip reports generation as negative consumption: 30 at satisfaction 1
            // becomes -30.
            powerInfo.curPowerConsumption = -(Mathf.RoundToInt(power * powerInfo.powerSatisfaction));
        }
        else
        {
            powerInfo.curPowerConsumption = 0;
        }
    }
}
