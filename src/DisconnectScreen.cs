using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when this client loses its host. Confirming (the button, submit or cancel) closes it and
/// returns to the main menu; a reconnect closes it from NetworkedPlayer instead.
/// </summary>
public class DisconnectScreen : UIMenu
{
    [SerializeField] private Button returnToMainMenuButton;
    [SerializeField] private ButtonPromptUI confirmPrompt;

    protected override void Start()
    {
        base.Start();
        UIManager.instance.disconnectScreen = this;

        if (returnToMainMenuButton != null)
        {
            returnToMainMenuButton.onClick.AddListener(ReturnToMainMenu);
        }
    }

    public override void ProcessInput()
    {
        if (!CanRecieveInput)
        {
            return;
        }

        if (InputHandler.instance.UISubmit || InputHandler.instance.UICancel)
        {
            ReturnToMainMenu();
        }
    }

    /// <summary>
    /// The input device can change while the screen is up, so the mouse or controller parts are
    /// swapped to match.
    /// </summary>
    public override void SoftRefresh()
    {
        ToggleMouseOrControllerGroups(FlowManager.instance.useController);
        if (confirmPrompt != null)
        {
            confirmPrompt.UpdatePrompt();
        }
    }

    public void ReturnToMainMenu()
    {
        UIManager.instance.CloseMenu(this);
        FlowManager.QuitToMainMenu();
    }
}
