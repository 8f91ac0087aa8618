/*
 * Component interaction for a machine: it acts through the assigned reference's builder info, and
 * with an invalid reference it shows an Inspect prompt and does nothing on use.
 */
using UnityEngine;

public class GenericInteraction : MonoBehaviour, IInteractable
{
    public GenericMachineInstanceRef myMachineRefOverride = GenericMachineInstanceRef.INVALID_REFERENCE;

    public GenericMachineInstanceRef myMachineRef => myMachineRefOverride;

    public string interactButtonPromptOverride => myMachineRef.IsValid() ? myMachineRef.MyBuilderInfo.GetInteractString() : "Inspect";

    public bool interactable => true;

    public bool showHudPrompt => !myMachineRef.IsValid() || myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();

    public void Interact()
    {
        if (myMachineRef.IsValid())
            myMachineRef.MyBuilderInfo.InteractAction();
    }
}
