/*
 * Quest conditions about placing and erasing machines. Most ask PlayerQuestSystem whether a
 * matching build or erase was reported; the count-based ones read MachineManager's per-type
 * machine lists for player-built totals or occupied area. Several register in wakeOnMachineBuilt
 * during Init and set dormant after a failed check, so Evaluate returns false without querying
 * until dormant is cleared again. One-shot conditions report progress as 0 or 1 from Evaluate,
 * while counting ones divide the current total by the target and clamp to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnBuildMachine : ProgressionCondition
{
    [SerializeField]
    private BuilderInfo info;

    public override string name
    {
        get
        {
            return "Build Machine";
        }
    }

    /// <summary>
    /// Progress below reuses this result, so the bar jumps straight from 0 to 1 with no partial
    /// state.
    /// </summary>
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasBuiltMachine(info);
    public override bool showProgressBar => true;
    public override int progressMax => 1;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        if(Evaluate(otherConditions) == false)
            return 0.0f;

        return 1.0f;
    }
}

/// <summary>
/// Unlike OnBuildMachine, this only matches a build reported for the current frame, optionally
/// narrowed to one variant through variantIndex.
/// </summary>
[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnBuildMachineNow : ProgressionCondition
{
    [Tooltip("Which machine to test for")]
    [SerializeField]
    private BuilderInfo info;

    [Tooltip("Whether to test for a specific variant.\nCan be left -1 to ignore variants and catch all.")]
    [SerializeField]
    private int variantIndex = -1;

    public override string name
    {
        get
        {
            return "Build Machine Now";
        }
    }

    public override bool showProgressBar => true;
    public override int progressMax => 1;

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasBuiltMachineThisFrame(info, variantIndex);

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        if (Evaluate(otherConditions) == false)
            return 0.0f;

        return 1.0f;
    }
}

/// <summary>
/// Compares a lifetime build total with count; as a SimpleIfCondition it defines no progress of its
/// own here.
/// </summary>
[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnBuildMachineOverLifetime : SimpleIfCondition
{
    [Tooltip("If left empty will use the Machine Type instead.\nMust have one or the other set!")]
    [SerializeField]
    private BuilderInfo builderInfo;
    [Tooltip("If set to NONE will use the Builder Info instead.\nMust have one or the other set!")]
    [SerializeField]
    private MachineTypeEnum machineType = MachineTypeEnum.NONE;

    [Tooltip("Condition will be true if the player built at least (equal or greater) this amount of the given machine type")]
    [SerializeField]
    private int count = 0;

    public override string name
    {
        get
        {
            return "Build Machine Over Lifetime";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        // machineType takes precedence: when it is not NONE, builderInfo is ignored even if set.
        // With count 3, a total of 3 passes and 2 fails.
        if(machineType != MachineTypeEnum.NONE)
        {
            return PlayerQuestSystem.instance.GetMachinesBuiltOverLifetime(machineType) >= count;
        }
        else if(builderInfo != null)
        {
            return PlayerQuestSystem.instance.GetMachinesBuiltOverLifetime(builderInfo) >= count;
        }
        // Reached only when machineType is NONE and builderInfo is null; the error is logged on
        // every Evaluate call and the condition stays false.
        Debug.LogError($"Quest condition '{name}' has neither a Builder Info nor a Machine Type set!");
        return false;
    }
}

[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnBuildMachineWithinTriggerBox : ProgressionCondition
{
    [SerializeField]
    private BuilderInfo info;
    [SerializeField]
    [TriggerZoneTag]
    private string triggerZoneTag;
    public override string name
    {
        get
        {
            return "Build Machine Within Trigger Box";
        }
    }
    /// <summary>
    /// Clearing dormant here makes the first Evaluate after Init perform a real trigger-box query.
    /// </summary>
    public override void Init()
    {
        PlayerQuestSystem.instance.wakeOnMachineBuilt.Add(this);

        dormant = false;
    }
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        // While dormant the query is skipped entirely and the condition reports false.
        if (dormant)
            return false;

        bool has = PlayerQuestSystem.instance.HasBuiltMachineWithinTriggerBox(info, triggerZoneTag);

        // A miss puts the condition to sleep; it keeps returning false until dormant is reset.
        if (has == false)
            dormant = true;

        return has;
    }
    public override bool showProgressBar => false;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        // Because this calls Evaluate, reading progress can also set dormant on a miss, the same
        // side effect as a check.
        if (Evaluate(otherConditions) == false)
            return 0.0f;

        return 1.0f;
    }
}

/// <summary>
/// True only for an erase of info that PlayerQuestSystem reports in the current frame.
/// </summary>
[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnEraseMachineNow : SimpleIfCondition
{
    [Tooltip("Which machine to test for")]
    [SerializeField]
    private BuilderInfo info;

    public override string name
    {
        get
        {
            return "Erase Machine Now";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasErasedMachineThisFrame(info);
}

/// <summary>
/// Unlike the build counterpart, this has no Init registration or dormant flag, so every Evaluate
/// queries PlayerQuestSystem.
/// </summary>
[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnEraseMachineWithinTriggerBox : SimpleIfCondition
{
    [SerializeField]
    private BuilderInfo info;
    [TriggerZoneTag]
    [SerializeField]
    private string triggerZoneTag;
    public override string name
    {
        get
        {
            return "Erase Machine Within Trigger Box";
        }
    }
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasErasedMachineWithinTriggerBox(info, triggerZoneTag);
}

/// <summary>
/// Counts player-built machines across a whole MachineTypeEnum rather than one BuilderInfo.
/// </summary>
[System.Serializable]
[ConditionCategory("BuildMachine")]
public class OnNumberOfPlayerBuiltMachinesExist : ProgressionCondition
{
    [SerializeField]
    private MachineTypeEnum type;
    [SerializeField]
    private int amount;
    public override string name
    {
        get
        {
            return "Number of Player Built Machines Exist";
        }
    }
    public override void Init()
    {
        PlayerQuestSystem.instance.wakeOnMachineBuilt.Add(this);

        dormant = false;
    }
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        if (dormant)
            return false;

        // count holds the machine list, not a number. With 2 built against amount 3, the check
        // fails and the condition goes dormant.
        var count = MachineManager.instance.GetMachineList(type);
        bool val = count.GetPlayerBuiltCount() >= amount;

        if (val == false)
            dormant = true;

        return val;
    }
    public override bool showProgressBar => false;

    public override int progressMax => amount;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        // Reads the list without the dormant gate, so the value stays current even while Evaluate
        // is short-circuited; 2 of 3 gives about 0.67.
        return Mathf.Clamp01((float)MachineManager.instance.GetMachineList(type).GetPlayerBuiltCount() / (float)amount);
    }
}

/// <summary>
/// Specific instance of BuildMachine
/// </summary>
[ConditionCategory("BuildMachine")]
public class OnNumberOfPlayerBuiltTargetMachinesExist : ProgressionCondition
{
    [SerializeField]
    private BuilderInfo machine;
    [SerializeField]
    private int amount;

    public override string name
    {
        get
        {
            return "Number of Player Built Target Machines Exist";
        }
    }
    public override void Init()
    {
        PlayerQuestSystem.instance.wakeOnMachineBuilt.Add(this);

        dormant = false;
    }
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        if (dormant)
            return false;

        // The list is fetched by the builder's instance type and then filtered to this
        // BuilderInfo, so other machines of the same type don't count.
        var list = MachineManager.instance.GetMachineList(machine.GetInstanceType());
        bool val = list.IsPlayerBuiltAmountGreaterThanOrEqualTo(machine, amount);

        if (val == false)
            dormant = true;

        return val;
    }
    public override bool showProgressBar => true;

    public override int progressMax => amount;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        // Uses the same per-BuilderInfo count as Evaluate but skips the dormant check; 1 of 4
        // gives 0.25.
        return Mathf.Clamp01((float)MachineManager.instance.GetMachineList(machine.GetInstanceType()).GetPlayerBuiltCount(machine) / (float)amount);
    }
}

/// <summary>
/// Measures occupied area of one SnapObjectType rather than a piece count.
/// </summary>
[ConditionCategory("Base")]
public class OnNumberOfPlayerBuiltBaseBuildingOccupiedVoxelsExist : ProgressionCondition
{
    [SerializeField]
    [Tooltip("Which types of base building pieces to count")]
    private BuilderInfo.SnapObjectType objectType;
    [SerializeField]
    [Tooltip("How many objects should be placed by the player for this to complete.\nNote this uses the area of each object - so a 5x5 Platform will count as 25")]
    private int amount;
    public override string name
    {
        get
        {
            return "Number of Player Built Base Building Pieces Exist";
        }
    }
    public override void Init()
    {
        PlayerQuestSystem.instance.wakeOnMachineBuilt.Add(this);

        dormant = false;
    }
    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        if (dormant)
            return false;

        // Base building pieces are read from the Structure machine list, which performs the area
        // comparison for objectType.
        var list = MachineManager.instance.GetMachineList(MachineTypeEnum.Structure);
        bool val = list.IsPlayerBuiltAreaGreaterThanOrEqualTo(objectType, amount);

        if (val == false)
            dormant = true;

        return val;
    }
    public override bool showProgressBar => true;

    public override int progressMax => amount;

    /// <summary>
    /// This divides the player-built area of the chosen object type, capped at the target, by the
    /// area target, matching what Evaluate checks.
    /// </summary>
    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        return Mathf.Clamp01((float)PlayerBuiltAreaCappedAtAmount() / (float)amount);
    }

    /// <summary>
    /// Uses only the list's at-least area test, binary-searching for the largest value in 0..amount
    /// that the test accepts.
    /// </summary>
    private int PlayerBuiltAreaCappedAtAmount()
    {
        var list = MachineManager.instance.GetMachineList(MachineTypeEnum.Structure);
        // If amount is 0 or negative the loop never runs and the result is 0.
        int low = 0, high = amount;
        // With amount 10 and an area of 7, the mids are 5 (yes), 8 (no), 6 (yes) and 7 (yes),
        // returning 7. With an area of 25 it returns 10, the cap.
        while (low < high)
        {
            // Rounding mid up lets low = mid always make progress; with low 4 and high 5, mid is
            // 5, so the loop cannot stall. Writing low + (high - low + 1) / 2 also avoids summing
            // low and high.
            int mid = low + (high - low + 1) / 2;
            if (list.IsPlayerBuiltAreaGreaterThanOrEqualTo(objectType, mid))
                low = mid;
            else
                high = mid - 1;
        }
        // Each iteration makes one area query, so one Progress call costs roughly log2(amount)
        // queries.
        return low;
    }
}
