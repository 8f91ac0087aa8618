/*
 * Interaction with no component behind it. It holds a GameObject and a type, and through switches
 * on that type it repeats the prompt and use behaviour of the generic, inventory and machine menu
 * components, plus a detonate case for explosives. Its transform comes from the held GameObject.
 * Any type outside those four makes both the prompt and Interact throw.
 */
using System;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class NoMonoBehaviourInteraction : IInteractable
{
    public GameObject GameObject;
    public InteractableType InteractionType;

    // MonoBehaviourless Interactions should only be used for machines though, so this is fine.
    public GenericMachineInstanceRef MyMachineRefOverride; 

    public NoMonoBehaviourInteraction(InteractableType interactionType, GameObject gameObject, GenericMachineInstanceRef myMachineRefOverride)
    {
        GameObject = gameObject;
        InteractionType = interactionType;
        MyMachineRefOverride = myMachineRefOverride;
    }

    public GenericMachineInstanceRef myMachineRef => MyMachineRefOverride;
    public bool interactable => true;
    public bool showHudPrompt => !myMachineRef.IsValid() || myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();

    /// <summary>
    /// Reads the stored GameObject on each access, so that field must be set.
    /// </summary>
    public Transform transform => GameObject.transform;
    
    public string interactButtonPromptOverride
    {
        get
        {
            // Returns the same strings as the matching components; explosives show Detonate.
            switch (InteractionType)
            {
                case InteractableType.ExplosiveInteraction:
                    return "Detonate";
                case InteractableType.GenericInteraction:
                    return myMachineRef.IsValid() ? myMachineRef.MyBuilderInfo.GetInteractString() : "Inspect";
                case InteractableType.InventoryInteraction:
                    return "Inspect";
                case InteractableType.MachineMenuInteraction:
                    return "Inspect";
                default:
                    // Reached for any enum value without a case here, so each new interaction type
                    // needs one added to both switches.
                    throw new InvalidOperationException($"Unexpected Interaction type! {InteractionType}");
            }
        }
    }

    public void Interact()
    {
        switch (InteractionType)
        {
            case InteractableType.ExplosiveInteraction:
                {
                    // Detonates through the reference without checking its validity first.
                    myMachineRef.Get<ExplosiveInstance>().Detonate();
                    break;
                }
            case InteractableType.GenericInteraction:
                {
                    // Invalid references are ignored, as in the generic component.
                    if (myMachineRef.IsValid())
                        myMachineRef.MyBuilderInfo.InteractAction();
                    break;
                }
            case InteractableType.InventoryInteraction:
                {
                    // make sure this is a container
                    if (myMachineRef.IsValid())
                    {
                        // Only chests open the storage menu and send the activation.
                        if (myMachineRef.CastToInterface() is MachineInstanceRef<ChestInstance> chestRef) 
                        {
                            UIManager.instance.inventoryAndStorageMenu.Open(chestRef);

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
                    break;
                }
            case InteractableType.MachineMenuInteraction:
                {
                    // Opens the menu and relays the activation without any check, as the machine
                    // menu component does.
                    UIManager.instance.OpenMachineMenu(myMachineRef);

                    ActivateMachineAction newAction = new ActivateMachineAction()
                    {
                        info = new ActivateMachineInfo()
                        {
                            machineId = myMachineRef.instanceId
                        }
                    };
                    NetworkMessageRelay.instance.SendNetworkAction(newAction);
                    break;
                }
            default:
                // Throws rather than silently ignoring an unknown type.
                throw new InvalidOperationException($"Unexpected Interaction type! {InteractionType}");
        }
    }
}
