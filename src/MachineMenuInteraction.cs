/*
 * Opens the machine menu for the referenced machine and relays an activation message carrying its
 * instance id.
 */
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class MachineMenuInteraction : MonoBehaviour, IInteractable
{
    private GenericMachineInstanceRef _machineRefOverride = GenericMachineInstanceRef.INVALID_REFERENCE;

    [SerializeField] private MachineBasedLogisticsObject _logisticsObject = null;
    [SerializeField] private string _objectType;

    public GenericMachineInstanceRef myMachineRef 
    {
        get 
        {
            // Uses the override first, otherwise the reference of the serialized logistics object.
            return _machineRefOverride.IsValid() ? _machineRefOverride : _logisticsObject.MyGenericInstRef;
        }
    }

    public string interactButtonPromptOverride => "Inspect";

    public virtual bool interactable => true;

    public bool showHudPrompt => !myMachineRef.IsValid() || myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();

    public void Interact()
    {
        // Unlike the inventory interaction, no validity or type check comes before opening the
        // menu, so whatever reference the getter yields is used.
        UIManager.instance.OpenMachineMenu(myMachineRef);

        ActivateMachineAction newAction = new ActivateMachineAction()
        {
            info = new ActivateMachineInfo()
            {
                machineId = myMachineRef.instanceId
            }
        };
        NetworkMessageRelay.instance.SendNetworkAction(newAction);
    }

    /// <summary>
    /// Clears the serialized object and type, which leaves the override as the only machine source.
    /// </summary>
    public void Reassign(in GenericMachineInstanceRef machineRefOverride)
    {
        _machineRefOverride = machineRefOverride;
        _logisticsObject = null;
        _objectType = "";
    }
}
