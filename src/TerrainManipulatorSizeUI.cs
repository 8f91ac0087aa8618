/*
 * Radial menu for choosing the terrain manipulator's working dimensions. HardRefresh builds one
 * button per valid size option of the manipulator on the selected toolbar item. OnOpen highlights
 * the option matching the current dimensions. ProcessInput turns the secondary stick direction
 * into an option index. OnClose writes the chosen option back to the mode. selectedIndex is the
 * state shared by these steps, and it indexes both validOptions and radialButtons, so the two
 * lists must stay aligned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TerrainManipulatorSizeUI : UIMenu
{
    [SerializeField] private Image selectedImg;
    [SerializeField] private TextMeshProUGUI selectedName;
    [SerializeField] private RectTransform buttonParent;
    [SerializeField] private RadialMenuButtonUI radialButtonPrefab;

    private List<TerrainManipulatorMode.DimensionOption> validOptions = new List<TerrainManipulatorMode.DimensionOption>();
    private List<RadialMenuButtonUI> radialButtons = new List<RadialMenuButtonUI>();
    /// <summary>
    /// Stick deflection must exceed this before a direction is read; smaller deflections keep the
    /// last choice.
    /// </summary>
    private float joystickThreshold = 0.85f;
    /// <summary>
    /// -1 means nothing chosen, and OnClose then leaves the dimensions unchanged.
    /// </summary>
    private int selectedIndex = -1;

    protected override void Start()
    {
        base.Start();
    }

    public void Open()
    {
        // The sound plays only on a real open, not when OnMenu is called on an already open menu.
        if (!isOpen) Player.instance.audio.pauseMenuOpen.PlayRandomClip();
        UIManager.instance.OpenMenu(this);
    }

    public void Close()
    {
        if (isOpen) Player.instance.audio.pauseMenuClose.PlayRandomClip();
        UIManager.instance.CloseMenu(this);
    }

    public override void OnOpen()
    {
        // Requires the selected toolbar item to resolve to a TerrainManipulator; there is no null
        // check.
        TerrainManipulatorMode selectedMode = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo).currentManipulatorMode;
        Vector3Int selectedDimensions = selectedMode.currentDimensions;
        
        // Buttons are rebuilt before highlighting so indices into radialButtons and validOptions
        // refer to the same option.
        HardRefresh();

        for (int i = 0; i < radialButtons.Count; i++)
        {
            // Set as selected
            if (validOptions.Count > i && validOptions[i].dimensions == selectedDimensions)
            {
                radialButtons[i].Highlight();
                selectedImg.sprite = validOptions[i].namedSprite.sprite;
                selectedName.text = validOptions[i].namedSprite.displayName;
                selectedIndex = i;
            }
            else
            {
                radialButtons[i].UnHighlight();
            }
        }
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        // Applies the choice only if one was made and the selected item is still a manipulator.
        if (selectedIndex != -1)
        {
            if (Player.instance.toolbar.selectedInfo is TerrainManipulatorInfo)
            {
                Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo).currentManipulatorMode.SetCurrentDimensions(validOptions[selectedIndex].dimensions);
            }
        }
        base.OnClose(closeCarouselUI);
    }
    
    public override void ProcessInput()
    {
        // Close and apply
        if (!InputHandler.instance.TM_ApplyAndClose) Close();

        // Set selected option from circle position
        if (InputHandler.instance.UISecondaryAxes.magnitude > joystickThreshold)
        {
            // Determine selected prop
            int count = Mathf.Min(validOptions.Count, radialButtons.Count);
            // With zero options, count is 0 and there is nothing to select.
            if (count == 0) return;
            float div = 360f / (float)count;
            // Negating y makes angles grow clockwise; +360 then %360 maps them to [0,360), +90
            // puts straight up at 360, and subtracting half a sector centers each sector. With 4
            // options (div 90): up gives 315 → ceil(3.5)=4 → 0; right gives 45 → 1; down 135 → 2;
            // left 225 → 3.
            float angle = (Mathf.Rad2Deg * Mathf.Atan2(-InputHandler.instance.UISecondaryAxes.normalized.y, InputHandler.instance.UISecondaryAxes.normalized.x) + 360.0f) % 360f + 90f - (div / 2f);
            // The modulo wraps the top sector's count back to index 0.
            selectedIndex = Mathf.CeilToInt(angle / 360.0f * count) % count;

            // Highlight selected
            for (int i = 0; i < radialButtons.Count; i++)
            {
                if (i == selectedIndex)
                {
                    // The tick plays only when the highlight moves to a new button.
                    if (!radialButtons[i].isHighlighted) Player.instance.audio.cursorTickSlow.PlayRandomClip();
                    radialButtons[i].Highlight();
                    // i equals selectedIndex here, which is below count and so within
                    // validOptions.
                    selectedImg.sprite = validOptions[i].namedSprite.sprite;
                    selectedName.text = validOptions[i].namedSprite.displayName;
                }
                else
                {
                    radialButtons[i].UnHighlight();
                }
            }
        }
    }

    public override void SoftRefresh()
    {
    }

    public override void HardRefresh()
    {
        // Requires the selected toolbar item to be a terrain manipulator.
        TerrainManipulator tm = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo);

        // Get valid options
        validOptions = tm.currentManipulatorMode.GetValidSizeOptions();

        // Remove extra buttons
        for (int i = radialButtons.Count - 1; i >= validOptions.Count; i--)
        {
            // Walks backwards so RemoveAt does not shift buttons not yet visited.
            Destroy(radialButtons[i].gameObject);
            radialButtons.RemoveAt(i);
        }

        // Add required buttons
        for (int i = radialButtons.Count - 1; i < validOptions.Count; i++)
        {
            radialButtons.Add(Instantiate(radialButtonPrefab.gameObject, buttonParent).GetComponent<RadialMenuButtonUI>());
        }

        // Set each button
        for (int i = 0; i < radialButtons.Count; i++)
        {
            // Set button
            if (i < validOptions.Count)
            {
                radialButtons[i].Set(validOptions[i].namedSprite);
                // Placement depends on both the index and the option count.
                radialButtons[i].SetPositionInCircle(i, validOptions.Count);
                radialButtons[i].gameObject.SetActive(true);
            }
            else
            {
                // Buttons with no matching option are hidden, not destroyed.
                radialButtons[i].gameObject.SetActive(false);
            }
        }
    }
}
