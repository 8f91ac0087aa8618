using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using static TerrainManipulator;

/// <summary>
/// This is both a script and prefab to be used to change the Modes of the Terrain Manipulator.
/// Ideally, this is a simple and flexible way that provides freedom and variance as more Modes
/// are added without needing to implement several buttons to control only Modes.
/// </summary>
public class TerrainManipulatorOptionsUI : UIMenu {
    [Serializable]
    public class MenuOption {
        public TerrainManipulator.Mode mode;          // mode of the Terrain Manipulator
        public NamedSprite namedSprite;     // nice portrayal of the current mode
    }

    private readonly List<MenuOption> validMenuOptions = new List<MenuOption>();

    [SerializeField]
    private Image selectedImg;
    [SerializeField]
    private TextMeshProUGUI selectedName;
    [SerializeField]
    private RectTransform buttonParent;
    [SerializeField]
    private RadialMenuButtonUI radialButtonPrefab;

    [Space(10f)]
    [SerializeField]
    private List<MenuOption> menuOptions;       // list of menu options

    private List<RadialMenuButtonUI> radialButtons = new List<RadialMenuButtonUI>();

    /// <summary>
    /// The stick must be pushed past 0.85 of its full range before the selection changes, so
    /// resting drift does not move it.
    /// </summary>
    private float joystickThreshold = 0.85f;    // basically we only want to highlight buttons when selected hard enough
    /// <summary>
    /// A value of -1 means nothing is selected. OnClose then leaves the mode unchanged.
    /// </summary>
    private int selectedIndex = -1;             // keep track of current index selected

    protected override void Start() {
        base.Start();
    }

    public void Open() {
        if (!isOpen) {
            Player.instance.audio.pauseMenuOpen.PlayRandomClip(true);
        }

        UIManager.instance.OpenMenu(this, true, true);
    }

    public void Close() {
        if (isOpen) {
            Player.instance.audio.pauseMenuClose.PlayRandomClip(true);
        }
        UIManager.instance.CloseMenu(this, true);
    }

    public override void OnOpen() {
        HardRefresh();
        
        // Assumes the selected toolbar item is a TerrainManipulator when the menu opens.
        Mode currentMode = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo).currentMode;
        
        for (int i = 0; i < radialButtons.Count; i++) {
            if (i < validMenuOptions.Count && validMenuOptions[i].mode == currentMode) {
                radialButtons[i].Highlight();
                selectedImg.sprite = validMenuOptions[i].namedSprite.sprite;
                selectedName.SetLocFormatString(validMenuOptions[i].namedSprite.displayName);
                selectedIndex = i;
            } else {
                radialButtons[i].UnHighlight();
            }
        }
    }

    public override void OnClose(bool closeCarouselUI = true) {
        // actually let's set it on close to avoid a bunch of unnecessary setting
        if (selectedIndex != -1 && Player.instance.toolbar.selectedInfo is TerrainManipulatorInfo) {
            Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo).SetCurrentMode(validMenuOptions[selectedIndex].mode);
        }

        base.OnClose(closeCarouselUI);
    }

    public override void ProcessInput() {
        // only stay open if holding keybind, or possibly some item functions
        if (!InputHandler.instance.TM_ApplyAndClose) {
            Close();
        }

        if (InputHandler.instance.UISecondaryAxes.magnitude > joystickThreshold) {
            // If no modes are unlocked, this count is zero and there is nothing to select.
            var calibratedIndex = Mathf.Min(validMenuOptions.Count, radialButtons.Count);
            if (calibratedIndex == 0) {
                return;
            }
            var angleThreshold = 360f / calibratedIndex;
            
            // need to be +90 to account for start position being at the top
            var angle = (Mathf.Atan2(-InputHandler.instance.UISecondaryAxes.normalized.y,
                InputHandler.instance.UISecondaryAxes.normalized.x) * Mathf.Rad2Deg + 360) % 360 + 90 - (angleThreshold / 2f);
            
            // use the current stick angle to highlight/select radial button
            selectedIndex = Mathf.CeilToInt(angle / 360f * calibratedIndex) % calibratedIndex;
            for (int i = 0; i < radialButtons.Count; i++) {
                if (i == selectedIndex) {
                    if (!radialButtons[i].isHighlighted) {
                        Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
                    }
                    radialButtons[i].Highlight();
                    selectedImg.sprite = validMenuOptions[i].namedSprite.sprite;
                    selectedName.SetLocFormatString(validMenuOptions[i].namedSprite.displayName);
                } else {
                    radialButtons[i].UnHighlight();
                }
            }
        }
    }

    public override void SoftRefresh() {

    }

    /// <summary>
    /// Reuses button instances, trimming or adding them so their count matches the unlocked modes.
    /// The inactive branch below is unreachable after this.
    /// </summary>
    public override void HardRefresh() {
        validMenuOptions.Clear();
        foreach (var menuOption in menuOptions) {
            if (TerrainManipulator.IsModeUnlocked(menuOption.mode)) {
                validMenuOptions.Add(menuOption);
            }
        }

        for (int i = radialButtons.Count - 1; i >= validMenuOptions.Count; i--) { // delete unecessary buttons
            Destroy(radialButtons[i].gameObject);
            radialButtons.RemoveAt(i);
        }

        for (int i = radialButtons.Count; i < validMenuOptions.Count; i++) { // add necessary buttons
            radialButtons.Add(Instantiate(radialButtonPrefab.gameObject, buttonParent).GetComponent<RadialMenuButtonUI>());
        }

        for (int i = 0; i < radialButtons.Count; i++) {
            if (i < validMenuOptions.Count) {
                radialButtons[i].Set(validMenuOptions[i].namedSprite);
                radialButtons[i].SetPositionInCircle(i, validMenuOptions.Count);
                radialButtons[i].gameObject.SetActive(true);
            } else {
                radialButtons[i].gameObject.SetActive(false);
            }
        }
    }
}
