/*
 * Inventory condition that holds while PlayerQuestSystem reports the player has equipped
 * targetResource; as a SimpleIfCondition it defines no progress here.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Inventory")]
public class OnEquipItem : SimpleIfCondition
{
    [SerializeField]
    private ResourceInfo targetResource;

    public override string name
    {
        get
        {
            return "On Equip Item";
        }
    }

    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.HasEquippedItem(targetResource);
}
