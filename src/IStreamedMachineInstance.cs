/*
 * Contracts for streamed machine instances. A non-generic base covers outline, build, erasing
 * status and common data. A generic extension, bound to a matching instance struct and definition
 * type, adds visuals setup, enable and disable, and streamed data access.
 */
using UnityEngine;

public interface IStreamedMachineInstance
{
    MachineBasedLogisticsObject GetLogisticsObject();
    void SetErasingStatus(bool isErasing);
    ref StreamedMachineCommonData GetCommonData();
    bool UpdateMaterialPropVariations(ref StreamedMachineCommonData commonData);
    void OnBuild(ref StreamedMachineCommonData commonData);
    void SetOutline(bool on);
    void RenderOutline();
}

/// <summary>
/// MachineType must be a struct; MachineDef must be the MachineDefinition built over that same
/// pair.
/// </summary>
public interface ITypedStreamedMachineInstance<MachineType, MachineDef> : IStreamedMachineInstance
    where MachineType : struct, IMachineInstance<MachineType, MachineDef>, IMachineInstance<MachineType>
    where MachineDef : MachineDefinition<MachineType, MachineDef>
{
    /// <summary>
    /// Receives the instance by ref, so setup can read or change the stored struct directly.
    /// </summary>
    void InitForMachineVisuals(MachineVisuals<MachineType, MachineDef> vis, ref MachineType inst);
    void ClearMachineVisualsReferences();
    void OnEnable(ref StreamedMachineData<MachineType, MachineDef> visualsData);
    void OnDisable(ref StreamedMachineData<MachineType, MachineDef> visualsData);
    ref StreamedMachineData<MachineType, MachineDef> GetStreamedDataRef();
    /// <summary>
    /// Takes the array by ref, so the callee can read or reassign the caller's array variable.
    /// </summary>
    void ResetArrayRef(ref StreamedMachineData<MachineType, MachineDef>[] myArrayRef);
}
