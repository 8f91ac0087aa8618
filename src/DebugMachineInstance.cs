/*
 * A serializable debug snapshot with one field per supported machine kind, plus curType naming
 * which field is current. Set<T> reads the type from the instance's common info and uses GetFunc
 * to obtain a static delegate that stores the instance into the matching field. The untyped Set
 * overload resets curType to NONE and hands the copy to the definition's
 * ConvertCopyToDebugInstance.
 */
using System;
using UnityEngine;

[Serializable]
public struct DebugMachineInstance
{
    // Common
    public MachineTypeEnum curType;

    public AssemblerInstance myAssembler;

    public ChestInstance myChest;

    public PlanterInstance myPlanter;

    public PowerGeneratorInstance myPowerGenerator;

    public SmelterInstance mySmelter;

    /// <summary>
    /// Each case builds a ReadFrom for its concrete instance type and casts it with 'as'. If T
    /// differs from that type, the cast yields null. Types without a case also return null.
    /// </summary>
    public ReadFrom<T> GetFunc<T>(MachineTypeEnum machineType) where T : struct, IMachineInstance<T>
    {
        switch (machineType)
        {
            case MachineTypeEnum.Assembler:
                return new ReadFrom<AssemblerInstance>(static (ref DebugMachineInstance me, ref AssemblerInstance inst) => me.myAssembler = inst) as ReadFrom<T>;
            case MachineTypeEnum.Chest:
                return new ReadFrom<ChestInstance>(static (ref DebugMachineInstance me, ref ChestInstance inst) => me.myChest = inst) as ReadFrom<T>;
            case MachineTypeEnum.Planter:
                return new ReadFrom<PlanterInstance>(static (ref DebugMachineInstance me, ref PlanterInstance inst) => me.myPlanter = inst) as ReadFrom<T>;
            case MachineTypeEnum.PowerGenerator:
                return new ReadFrom<PowerGeneratorInstance>(static (ref DebugMachineInstance me, ref PowerGeneratorInstance inst) => me.myPowerGenerator = inst) as ReadFrom<T>;
            case MachineTypeEnum.Smelter:
                return new ReadFrom<SmelterInstance>(static (ref DebugMachineInstance me, ref SmelterInstance inst) => me.mySmelter = inst) as ReadFrom<T>;
        }

        return null;
    }

    public void Set<T>(ref T newInstance) where T : struct, IMachineInstance<T>
    {
        this.curType = newInstance.GetCommonInfo().typeIndex;

        // The null-conditional skips the store for unsupported types or a mismatched T, leaving
        // curType set but no field written.
        GetFunc<T>(this.curType)?.Invoke(ref this, ref newInstance);
    }

    public void Set(IUntypedMachineInstance newInstance, IMachineDefinition def)
    {
        // If def is null, nothing else runs and the snapshot keeps reading NONE.
        curType = MachineTypeEnum.NONE;
        if (def != null)
        {
            def.ConvertCopyToDebugInstance(ref newInstance, ref this);
        }
    }

    public delegate void ReadFrom<T>(ref DebugMachineInstance me, ref T target) where T : struct, IMachineInstance<T>;
}
