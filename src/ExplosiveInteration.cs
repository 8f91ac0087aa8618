/*
 * Interactable component that detonates the explosive it belongs to, resolving the instance from a
 * valid override or else from the attached visuals.
 */
using UnityEngine;

public class ExplosiveInteration : MonoBehaviour, IInteractable
{
    [SerializeField]
    ExplosiveVisuals explosiveVisuals;

    /// <summary>
    /// Starts invalid, so the getter falls back to the visuals' instance reference.
    /// </summary>
    public GenericMachineInstanceRef myMachineRefOverride = GenericMachineInstanceRef.INVALID_REFERENCE;

    public GenericMachineInstanceRef myMachineRef
    {
        get 
        {
            if (!myMachineRefOverride.IsValid())
                return explosiveVisuals.MyGenericInstRef;
            else
                return myMachineRefOverride;
        }
    }

    public string interactButtonPromptOverride => "Detonate";
    public bool interactable => true;
    Transform IInteractable.transform => this.transform;


    public bool showHudPrompt
    {
        get
        {
            // With no valid instance the prompt is still shown.
            if (!myMachineRef.IsValid())
                return true;
            return myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();
        }
    }

    public void Interact()
    {
        myMachineRef.Get<ExplosiveInstance>().Detonate();
    }

}
