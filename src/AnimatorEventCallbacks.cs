/*
 * Receives Unity animation events, which call these parameterless methods by name, and forwards
 * each one either to the equipment in the player's selected toolbar slot or to the first-person
 * controller. Each tool callback asks the player's equipment for one component type for the
 * current selection and does nothing when none comes back, so an event fired while a different
 * item is held is ignored. Renaming a method detaches it from any animation clip that refers to it
 * by name.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorEventCallbacks : MonoBehaviour
{
    private void OnPickaxeImpact()
    {
        Pickaxe equipment = Player.instance.equipment.GetEquipment<Pickaxe>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnImpact();
        }
    }

    private void OnPickaxeSwing()
    {
        Pickaxe equipment = Player.instance.equipment.GetEquipment<Pickaxe>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnSwing();
        }
    }

    private void OnShovelImpact()
    {
        Shovel equipment = Player.instance.equipment.GetEquipment<Shovel>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnImpact();
        }
    }

    private void OnShovelSwing()
    {
        Shovel equipment = Player.instance.equipment.GetEquipment<Shovel>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnSwing();
        }
    }

    private void OnFlashlightClick()
    {
        // Unlike the other tool callbacks, this one returns before the lookup when no toolbar slot
        // is selected.
        if (Player.instance.toolbar.selectedInfo == null) return;

        Flashlight equipment = Player.instance.equipment.GetEquipment<Flashlight>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnClick();
        }

    }
    
    private void OnRepairKitSwing()
    {
        RepairKit equipment = Player.instance.equipment.GetEquipment<RepairKit>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnSwing();
        }
    }
    
    private void OnRepairKitUse()
    {
        RepairKit equipment = Player.instance.equipment.GetEquipment<RepairKit>(Player.instance.toolbar.selectedInfo);
        if (equipment != null)
        {
            equipment.OnUse();
        }
    }
    
    private void PlayFootstep()
    {
        Player.instance.fpcontroller.PlayFootstep();
    }
}
