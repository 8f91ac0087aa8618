/*
 * Settings menu for the terrain manipulator equipped in the selected toolbar slot. It builds rows
 * of buttons at runtime: one row for the tunnel and flatten modes that have valid size options,
 * and one row for the bit sizes of the current mode. Every button click records its row as the
 * cursor row, runs its action and rebuilds the whole menu. Opening takes a snapshot of the current
 * mode and size, which the exit input restores, while the apply input just closes. Joystick input
 * moves between rows and between items in the highlighted row, at one step per push of the stick.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class MoleUI : UIMenu
{
    public Color unselectedColor;
    public Color selectedColor;
    public Color unselectedColorSelectedRow;
    public Color selectedColorSelectedRow;
    public Color selectedTextColor;
    public Color unselectedTextColor;

    public GameObject rowContainer;
    public GameObject rowPrefab;
    public GameObject buttonPrefab;
    public GameObject referenceButton;

    public delegate void ButtonCallback();

    /// <summary>
    /// Snapshot taken in HardRefresh on open. RestoreOldSettings uses it to undo any changes made
    /// while the menu was open.
    /// </summary>
    private TerrainManipulator.Mode oldManipulatorMode;
    private string oldBitSize;
    private bool oldTargetingMode;
    private bool oldCoolantMode;

    /// <summary>
    /// Maps each row label to the layout rect its buttons are parented to. The count of entries is
    /// also the number of rows that SwitchRow wraps over.
    /// </summary>
    private Dictionary<string, RectTransform> buttonContainers = new Dictionary<string, RectTransform>();
    /// <summary>
    /// Index of the highlighted row, counted in the order rows are added. Button clicks and
    /// SwitchRow keep it up to date.
    /// </summary>
    private int cursorY;
    /// <summary>
    /// Buttons of the highlighted row, collected as they are built. SwitchItem moves through this
    /// list.
    /// </summary>
    private List<Button> currentRow = new List<Button>();
    /// <summary>
    /// Set when the stick crosses its threshold and cleared when it drops back. One push therefore
    /// moves the cursor by a single step.
    /// </summary>
    private bool justMoved;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        // Registers itself with the UI manager so other code can reach the menu through it.
        UIManager.instance.moleUI = this;
    }

    public void Open()
    {
        // When the menu would offer no real choice, it plays an error sound and does not open at
        // all.
        if (!WorthOpening())
        {
            Player.instance.audio.error.PlayRandomClip();
            return;
        }

        if (!isOpen)
        {
            Player.instance.audio.pauseMenuOpen.PlayRandomClip();
        }

        UIManager.instance.OpenMenu(this);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        canvasGroup.alpha = 1f;
        HardRefresh();
        // The snapshot is taken and the rows are rebuilt on every open, and the cursor is made
        // visible for mouse use.
        Cursor.visible = true;
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose();
        canvasGroup.alpha = 0f;
        Cursor.visible = false;
    }

    public void RestoreOldSettings()
    {
        TerrainManipulator manipulator = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo);
        manipulator.SetCurrentMode(oldManipulatorMode);
        // The mode is restored before the bit size, because the size is applied to whichever mode
        // is current afterwards.
        manipulator.currentManipulatorMode.SetCurrentDimensions(oldBitSize);
    }

    public void SetMode(TerrainManipulator.Mode mode)
    {
        Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo).SetCurrentMode(mode);
        RefreshMenu();
    }

    public void SetBitsize(string size)
    {
        // Unlike SetMode this does not rebuild the menu itself. The button listener in AddButton
        // calls RefreshMenu after the callback.
        Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo).currentManipulatorMode.SetCurrentDimensions(size);
    }

    public void SetTargetingMode(bool auto)
    {
    }

    public void SetCoolantControlMode(bool auto)
    {
    }

    public override void SoftRefresh()
    {
    }

    public void AddRow(string name)
    {
        GameObject thisRow = Instantiate(rowPrefab);
        // The buttons go under the row's HorizontalLayoutGroup child, not the row root, and the
        // container is stored under the row's label.
        buttonContainers[name] = thisRow.GetComponentInChildren<HorizontalLayoutGroup>().GetComponent<RectTransform>();
        RectTransform thisTransform = thisRow.GetComponent<RectTransform>();
        thisTransform.SetParent(rowContainer.GetComponent<RectTransform>());
        thisRow.GetComponentInChildren<TextMeshProUGUI>().text = name;
        // The scale is reset after reparenting so the row shows at its native size inside the
        // container.
        thisTransform.localScale = Vector3.one;
    }

    public Color TextColor(bool chosenItem)
    {
        if (chosenItem)
        {
            return selectedTextColor;
        }
        else
        {
            return unselectedTextColor;
        }
    }

    /// <summary>
    /// Combines item and row state. For example, the active item in the highlighted row gets
    /// selectedColorSelectedRow. SwitchItem finds the active item by comparing against that colour.
    /// </summary>
    public Color ButtonColor(bool chosenItem, bool chosenRow)
    {
        if (!chosenItem && !chosenRow)
        {
            return unselectedColor;
        }
        else if (chosenItem && !chosenRow)
        {
            return selectedColor;
        }
        else if (!chosenItem && chosenRow)
        {
            return unselectedColorSelectedRow;
        }
        else
        {
            return selectedColorSelectedRow;
        }
    }

    public void AddButton(string rowLabel, string label, ButtonCallback callback, bool on = false)
    {
        // The row index is taken as the last row added, so each button must be added right after
        // its own row, before the next AddRow.
        int rowNumber = buttonContainers.Count - 1;

        GameObject newButton = Instantiate(buttonPrefab);

        // Only buttons in the highlighted row go into currentRow, so joystick left and right move
        // within that row alone.
        if (cursorY == rowNumber)
        {
            currentRow.Add(newButton.GetComponentInChildren<Button>());
        }

        RectTransform transform = newButton.GetComponent<RectTransform>();
        transform.SetParent(buttonContainers[rowLabel]);

        TextMeshProUGUI text = newButton.GetComponentInChildren<TextMeshProUGUI>();
        text.text = label;
        text.color = TextColor(on);

        newButton.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            // A click first records its row as the cursor row, then runs its action, then
            // rebuilds, so the highlight follows whatever was last clicked.
            cursorY = rowNumber;
            callback();
            RefreshMenu();
        });

        newButton.GetComponent<Button>().image.color = ButtonColor(on, cursorY == rowNumber);

        transform.localScale = Vector3.one;

        // Every button copies the reference button's size so that runtime buttons match the
        // designed layout.
        transform.sizeDelta = referenceButton.GetComponent<RectTransform>().sizeDelta;
    }

    public void ClearRows()
    {
        foreach (Transform t in rowContainer.transform)
        {
            // Only active children are destroyed. Destroy takes effect at the end of the frame,
            // but the lookup and the row list are cleared at once.
            if (t.gameObject.activeSelf)
                Destroy(t.gameObject);
        }
        buttonContainers.Clear();
        currentRow.Clear();
    }

    /// <summary>
    /// Counts the modes that have any valid size, and the sizes of the current mode. For example,
    /// tunnel and flatten both available gives optionLines 2, so the menu opens. One mode with a
    /// single size gives false.
    /// </summary>
    public bool WorthOpening()
    {
        int optionLines = 0;
        int dimensionLines = 0;

        TerrainManipulator manipulator = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo);
        if (manipulator.tunnelMode.GetValidSizeOptions().Count > 0)
            optionLines++;

        if (manipulator.flattenMode.GetValidSizeOptions().Count > 0)
            optionLines++;

        foreach (TerrainManipulatorMode.DimensionOption option in manipulator.currentManipulatorMode.GetValidSizeOptions())
        {
            dimensionLines++;
        }

        return optionLines > 1 || dimensionLines > 1;
    }

    public void RefreshMenu()
    {
        TerrainManipulator manipulator = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo);
        // The menu is rebuilt from scratch on every change, so the colours always reflect the
        // manipulator's current state.
        ClearRows();

        AddRow("Mode");

        if (manipulator.tunnelMode.GetValidSizeOptions().Count > 0)
            AddButton("Mode", "Tunnel", () => { SetMode(TerrainManipulator.Mode.Tunnel); }, manipulator.currentMode == TerrainManipulator.Mode.Tunnel);

        if (manipulator.flattenMode.GetValidSizeOptions().Count > 0)
            AddButton("Mode", "Flatten", () => { SetMode(TerrainManipulator.Mode.Flatten); }, manipulator.currentMode == TerrainManipulator.Mode.Flatten);

        AddRow("Bit size");
        foreach (TerrainManipulatorMode.DimensionOption option in manipulator.currentManipulatorMode.GetValidSizeOptions())
        {
            string label = option.namedSprite.displayName;
            // The label is copied into a local, so each lambda captures its own size name, which
            // is also the value passed to SetCurrentDimensions.
            AddButton("Bit size", label, () => { SetBitsize(label); }, label == manipulator.currentManipulatorMode.GetCurrentDimensionsByName());
        }

    }

    public override void HardRefresh()
    {
        TerrainManipulator manipulator = Player.instance.equipment.GetEquipment<TerrainManipulator>(Player.instance.toolbar.selectedInfo);
        // The snapshot is taken before RefreshMenu, so it holds the state as the menu opened.
        oldManipulatorMode = manipulator.currentMode;
        oldBitSize = manipulator.currentManipulatorMode.GetCurrentDimensionsByName();

        RefreshMenu();
    }

    public void SwitchRow(int amt)
    {
        // The row index wraps. With 2 rows, moving up from 0 gives -1, which becomes 1, and moving
        // down from 1 gives 2, which becomes 0.
        cursorY = cursorY + amt;
        if (cursorY < 0)
        {
            cursorY = cursorY + buttonContainers.Count;
        }
        if (cursorY >= buttonContainers.Count)
        {
            cursorY = cursorY - buttonContainers.Count;
        }
        RefreshMenu();
    }

    public void SwitchItem(int amt)
    {
        // The active item is found by button colour, and the search falls back to index 0 if no
        // button matches.
        int itemIndex = 0;
        for (int i = 0; i < currentRow.Count; i++)
        {
            if (currentRow[i].GetComponent<Button>().image.color == selectedColorSelectedRow)
            {
                itemIndex = i;
            }
        }

        itemIndex = itemIndex + amt;
        if (itemIndex < 0)
        {
            itemIndex = itemIndex + currentRow.Count;
        }
        if (itemIndex >= currentRow.Count)
        {
            itemIndex = itemIndex - currentRow.Count;
        }

        // Invoking onClick runs the listener from AddButton, so moving sideways applies the choice
        // at once and rebuilds the menu.
        currentRow[itemIndex].onClick.Invoke();
    }

    public override void ProcessInput()
    {
        // Input is ignored during flow transitions.
        if (FlowManager.isTransitioning) return;

        if (InputHandler.instance.ExitSubMenu)
        {
            // Exit restores the snapshot before closing, while the apply input closes and keeps
            // the changes.
            RestoreOldSettings();
            UIManager.instance.CloseMenu(this);
        }
        else if (InputHandler.instance.TM_ApplyAndClose)
        {
            UIManager.instance.CloseMenu(this);
        }

        // Releasing the stick below the threshold re-arms movement. Holding it past the threshold
        // moves only once.
        if (!JoystickHelper.stick1OverThreshold)
        {
            justMoved = false;
            return;
        }

        if (!justMoved)
        {
            justMoved = true;
            switch (JoystickHelper.curDirection)
            {

                case Direction_4Way.Up:
                    SwitchRow(-1);
                    break;

                case Direction_4Way.Down:
                    SwitchRow(1);
                    break;

                case Direction_4Way.Left:
                    SwitchItem(-1);
                    break;

                case Direction_4Way.Right:
                    SwitchItem(1);
                    break;
            }
        }
    }
}
