/*
 * A button that switches the control mapper between AZERTY and QWERTY keyboard layouts and labels
 * itself with the localized name of the layout now in use.
 */
using TMPro;
using UnityEngine;
using Rewired.UI.ControlMapper;
using I2.Loc;

public class ToggleKeyboardLayoutButton : MonoBehaviour
{
    /// <summary>
    /// Localization term keys passed to LocalizationManager.GetTranslation.
    /// </summary>
    private const string QWERTY_KEYBOARD_LOC = "32DB94ED4C31FCEA23617C5DF3D7A70BBED9C63FACAEF711013E3F17C2CBBA73";
    private const string AZERTY_KEYBOARD_LOC = "29F0875C36BD33CB5611E583112AA71EE01C12EB56608A407CD2881BD1525337";

    public ControlMapper controlMapper;
    public TextMeshProUGUI buttonText;

    public void Awake()
    {
        UpdateText();
    }

    private void OnEnable()
    {
        // Re-reading the flag each time the button is shown keeps the label matching the current
        // layout.
        UpdateText();
    }

    public void OnButtonClicked()
    {
        controlMapper.usingAZERTYKeyboard = !controlMapper.usingAZERTYKeyboard;
        // The mapper applies the new layout only after the flag has been flipped.
        controlMapper.SetupKeyboardLayout(false, true, true);

        UpdateText();
    }

    public void UpdateText()
    {
        buttonText.text = LocalizationManager.GetTranslation(controlMapper.usingAZERTYKeyboard ? AZERTY_KEYBOARD_LOC : QWERTY_KEYBOARD_LOC);
    }
}
