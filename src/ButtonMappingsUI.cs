/*
 * Holds named groups of button prompts, editable in the inspector, that are shown or hidden as a
 * group. Showing a group refreshes each prompt before activating it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ButtonMappingSet
{
    [SerializeField] private string _name;
    public string name => _name;

    [SerializeField] private List<ButtonPromptUI> buttonPrompts;

    public void SetPromptsVisible(bool visible)
    {
        int count = buttonPrompts.Count;
        for(int i = 0; i < count; ++i)
        {
            ButtonPromptUI prompt = buttonPrompts[i];
            if(visible)
            {
                // Prompts are refreshed only when shown, so hidden prompts keep their old content.
                prompt.UpdatePrompt();
            }
            WELVEREL_Utils.ToggleActive(prompt.gameObject, visible);
        }
    }

    /// <summary>
    /// Returns the first prompt in the list, or null if the list is empty.
    /// </summary>
    public ButtonPromptUI GetDefaultPrompt()
    {
        if(buttonPrompts.Count > 0)
        {
            return buttonPrompts[0];
        }
        return null;
    }
}

public class ButtonMappingsUI : MonoBehaviour
{
    [Tooltip("Defined groups of button prompts.")]
    public List<ButtonMappingSet> buttonMappingSets;

}
