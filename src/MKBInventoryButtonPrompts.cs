/*
 * Keeps the mouse-and-keyboard inventory prompts in step with the player's state. It refreshes
 * each prompt's display and swaps between the pickup pair and the drop pair depending on whether a
 * stack is held. It also sets the take-all prompt's resource image and visibility. UpdatePrompts
 * skips prompts left unassigned, but the other methods use their prompts directly, so those
 * methods expect every prompt to be assigned.
 */
using UnityEngine;

public class MKBInventoryButtonPrompts : MonoBehaviour
{
    [HeaderAttribute("Button Prompts")]
    [SerializeField] ButtonPromptUI pickUpStackPrompt;
    [SerializeField] ButtonPromptUI dropStackPrompt;
    [SerializeField] ButtonPromptUI pickUpHalfPrompt;
    [SerializeField] ButtonPromptUI dropOnePrompt;
    [SerializeField] ButtonPromptUI transferStackPrompt;
    [SerializeField] ButtonPromptUI transferAllPrompt;    
    [SerializeField] ButtonPromptUI transferHalfStackPrompt;
    [SerializeField] ButtonPromptUI takeAllPrompt;

    /// <summary>
    /// The null-conditional calls let a prompt stay empty in the inspector without breaking the
    /// refresh of the others.
    /// </summary>
    public void UpdatePrompts()
    {
        pickUpStackPrompt?.UpdatePrompt();
        dropStackPrompt?.UpdatePrompt();
        pickUpHalfPrompt?.UpdatePrompt();
        dropOnePrompt?.UpdatePrompt();
        transferStackPrompt?.UpdatePrompt();
        transferAllPrompt?.UpdatePrompt();
        transferHalfStackPrompt?.UpdatePrompt();
        takeAllPrompt?.UpdatePrompt();
    }

    public void UpdateTakeAllResource(Sprite newSprite)
    {
        takeAllPrompt.SetResourceImage(newSprite);
    }

    public void ToggleTakeAllPrompt(bool turnOn)
    {
        takeAllPrompt.gameObject.SetActive(turnOn);
    }

    public void UpdatePickUpDropPrompts(bool holdingStack)
    {
        // Update pickup/drop prompts
        if (holdingStack)
        {
            // The pickup pair and the drop pair are never shown together. Each SetActive call runs
            // only when the state actually differs, so calling this every frame with an unchanged
            // flag does nothing.
            if (pickUpStackPrompt.gameObject.activeSelf)
                pickUpStackPrompt.gameObject.SetActive(false);
            if (pickUpHalfPrompt.gameObject.activeSelf)
                pickUpHalfPrompt.gameObject.SetActive(false);
            if (!dropStackPrompt.gameObject.activeSelf)
                dropStackPrompt.gameObject.SetActive(true);
            if (!dropOnePrompt.gameObject.activeSelf)
                dropOnePrompt.gameObject.SetActive(true);
        }
        else if (!holdingStack)
        {
            // When no stack is held, the pickup options come back and both drop options are
            // hidden.
            if (!pickUpStackPrompt.gameObject.activeSelf)
                pickUpStackPrompt.gameObject.SetActive(true);
            if (!pickUpHalfPrompt.gameObject.activeSelf)
                pickUpHalfPrompt.gameObject.SetActive(true);
            if (dropStackPrompt.gameObject.activeSelf)
                dropStackPrompt.gameObject.SetActive(false);
            if (dropOnePrompt.gameObject.activeSelf)
                dropOnePrompt.gameObject.SetActive(false);
        }
    }
}
