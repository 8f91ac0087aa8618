/*
 * Holds the five controller button prompts of the inventory screen and forwards refresh, icon,
 * text and visibility calls to them. ToggleAllTransferPrompts switches the three transfer prompts
 * together and leaves take-all and exit alone.
 */
using UnityEngine;

public class ControllerInventoryButtonPrompts : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////
    //                      ╔═══════════════╗                      //
    ////////////////////////╣ serialized fields╠////////////////////////
    //                      ╚═══════════════╝                      //
    [Header("Button Prompts")]
    [SerializeField] private ButtonPromptUI takeAllPrompt;
    [SerializeField] private ButtonPromptUI transferAllPrompt;
    [SerializeField] private ButtonPromptUI transferHalfPrompt;
    [SerializeField] private ButtonPromptUI transferOnePrompt;
    [SerializeField] private ButtonPromptUI exitMenuPrompt;

    public void UpdatePrompts()
    {
        // The ?. operator tests only for a true null reference, not Unity's destroyed-object
        // check, so unassigned prompts are skipped here. The other methods have no such check and
        // need their prompt assigned.
        takeAllPrompt?.     UpdatePrompt();
        transferAllPrompt?. UpdatePrompt();
        transferHalfPrompt?.UpdatePrompt();
        transferOnePrompt?. UpdatePrompt();
        exitMenuPrompt?.    UpdatePrompt();
    }
    public void UpdateTakeAllResource(Sprite newSprite)
    {
        takeAllPrompt.SetResourceImage(newSprite);
    }
    public void UpdateTransferAllText(string newText)
    {
        transferAllPrompt.SetPromptText(newText);
    }
    public void UpdateTransferHalfText(string newText)
    {
        transferHalfPrompt.SetPromptText(newText);
    }
    public void UpdateTransferOneText(string newText)
    {
        transferOnePrompt.SetPromptText(newText);
    }

    /// <summary>
    /// Visibility is set on the prompt's GameObject, so its components stop updating while it is
    /// hidden.
    /// </summary>
    public void ToggleTakeAllPrompt(bool turnOn)
    {
        takeAllPrompt.gameObject.SetActive(turnOn);
    }
    public void ToggleTransferAllPrompt(bool turnOn)
    {
        transferAllPrompt.gameObject.SetActive(turnOn);
    }
    public void ToggleTransferHalfPrompt(bool turnOn)
    {
        transferHalfPrompt.gameObject.SetActive(turnOn);
    }
    public void ToggleTransferOnePrompt(bool turnOn)
    {
        transferOnePrompt.gameObject.SetActive(turnOn);
    }
    public void ToggleAllTransferPrompts(bool turnOn)
    {
        ToggleTransferAllPrompt(turnOn);
        ToggleTransferHalfPrompt(turnOn);
        ToggleTransferOnePrompt(turnOn);
    }
}
