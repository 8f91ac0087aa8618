/*
 * Drives one preset choice button on the new-game screen. Init binds a GameModePreset, or null for
 * the custom entry, fills in the label and image, and hooks up the mouse callbacks. Hovering
 * toggles a highlight and a click raises OnSelect. Each time either flag changes, the highlight
 * and selection indicators are recomputed from both flags.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewGameUIPresetButton : MonoBehaviour
{
    [SerializeField]
    private MouseInteraction mouseInteraction = null;

    [SerializeField]
    private Image backgroundImage = null;

    [SerializeField]
    private TextMeshProUGUI nameLabel = null;

    [SerializeField, Tooltip("The color of the preset's name when it's a custom preset")]
    private Color nameColorWhenCustom = Color.white;

    [SerializeField]
    private GameObject selectionIndicator = null;

    [SerializeField]
    private GameObject highlightIndicator = null;

    [SerializeField]
    private Sprite customPresetIcon = null;

    public event Action<NewGameUIPresetButton> OnSelect;

    /// <summary>
    /// A null preset marks the custom entry, and Init then uses the literal name "Custom" and
    /// customPresetIcon instead of reading the preset.
    /// </summary>
    public bool IsCustom => Preset == null;
    public GameModePreset Preset { get; private set; }
        
    public bool IsHighlighted { get; private set; }
    public bool IsSelected { get; private set; }

    public void Init(GameModePreset preset)
    {
        Preset = preset;
        string presetName = IsCustom ? "Custom" : Preset.DisplayName;
        Sprite presetImage = IsCustom ? customPresetIcon : Preset.CapsuleImage;

        nameLabel.text = "[ " + LocsUtility.TranslateString(presetName, null) + " ]";
        backgroundImage.sprite = presetImage;
        if (IsCustom)
        {
            nameLabel.color = nameColorWhenCustom;
        }
        mouseInteraction.SetCallbacks(OnPlayerMouseEnter, OnPlayerMouseExit, OnPlayerMouseClick, null, null, null);
        
        // Both flags are reset so a reused button starts with no indicator showing.
        SetHighlighted(false);
        SetSelected(false);
    }

    public void SetDefaultCustomCapsuleImage()
    {
        SetCapsuleImage(customPresetIcon);
    }

    public void SetCapsuleImage(Sprite capsuleImage)
    {
        backgroundImage.sprite = capsuleImage;
    }

    public void SetHighlighted(bool isHighlighted)
    {
        IsHighlighted = isHighlighted;

        UpdateVisuals();
    }
    
    public void SetSelected(bool isSelected)
    {
        IsSelected = isSelected;

        UpdateVisuals();
    }

    /// <summary>
    /// Raises OnSelect only when the button is not already selected, so repeated clicks on the
    /// chosen preset give no sound or event. It does not set IsSelected; that changes only through
    /// SetSelected.
    /// </summary>
    public void SelectPreset()
    {
        if (!IsSelected)
        {
            PlaySelectionAudio();
            OnSelect?.Invoke(this);
        }
    }

    public void PlaySelectionAudio()
    {
        AudioManager.TryPlayOneShot(AudioManager.instance.audioDefines.newGame_presetSelect);
    }

    /// <summary>
    /// Hover sounds are skipped on the selected button, but the highlight flag is still set.
    /// </summary>
    private void OnPlayerMouseEnter()
    {
        if (!IsSelected)
        {
            AudioManager.TryPlayOneShot(AudioManager.instance.audioDefines.ui_buttonHover);
        }
        SetHighlighted(true);
    }

    private void OnPlayerMouseExit()
    {
        if (!IsSelected)
        {
            AudioManager.TryPlayOneShot(AudioManager.instance.audioDefines.ui_buttonExit);
        }
        SetHighlighted(false);
    }

    private void OnPlayerMouseClick()
    {
        SelectPreset();
    }

    private void UpdateVisuals()
    {
        // The highlight is never shown while a controller is in use, nor on a selected button,
        // where the selection indicator takes its place.
        bool showHighlightIndicator = IsHighlighted && !FlowManager.instance.useController;
        highlightIndicator.SetActive(showHighlightIndicator && !IsSelected);
        selectionIndicator.SetActive(IsSelected);
    }
}
