/*
 * Opens the storage menu for a chest machine and announces the activation over the network.
 */
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class InventoryInteraction : MonoBehaviour, IInteractable
{
    private GenericMachineInstanceRef _machineRefOverride = GenericMachineInstanceRef.INVALID_REFERENCE;
    private MachineBasedLogisticsObject parentLogisticsObject = null;

    /// <summary>
    /// A valid override wins; otherwise the reference comes from the parent logistics object.
    /// </summary>
    public GenericMachineInstanceRef myMachineRef 
    {
        get 
        {
            return _machineRefOverride.IsValid() ? _machineRefOverride : parentLogisticsObject.MyGenericInstRef;
        }
    }

    public string interactButtonPromptOverride => "Inspect";

    public bool interactable => true;

    public bool showHudPrompt => !myMachineRef.IsValid() || myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();

    /// <summary>
    /// Stores the override and looks up its logistics object, so both sources point at the same
    /// machine.
    /// </summary>
    public void Reassign(in GenericMachineInstanceRef machineRefOverride)
    {
        _machineRefOverride = machineRefOverride;
        parentLogisticsObject = machineRefOverride.GetLogObjectRef();
    }

    public void Interact()
    {
        // make sure this is a container
        if (myMachineRef.IsValid())
        {
            // Only chest references open the menu; any other machine type does nothing.
            if (myMachineRef.CastToInterface() is MachineInstanceRef<ChestInstance> chestRef) 
            {
                UIManager.instance.inventoryAndStorageMenu.Open(chestRef);

                // Sends the machine's instance id through the relay after the menu has opened.
                ActivateMachineAction newAction = new ActivateMachineAction()
                {
                    info = new ActivateMachineInfo()
                    {
                        machineId = myMachineRef.instanceId
                    }
                };
                NetworkMessageRelay.instance.SendNetworkAction(newAction);
            }
        }
    }
}
