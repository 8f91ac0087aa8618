/*
 * Shows a grid of equippable inventory resources with a wrapping stick cursor and an inspector for
 * the slot under it. The parent menu sets hasFocus and calls UpdateToolsMenu and ProcessInput;
 * Submit on an equippable stack stores the slot in _tempSelectedIndex, passes its resource to the
 * parent's ToggleToolbarFocus to start a place, and marks the slot until ClearTempSelection.
 * Refresh and Set do nothing until Open has run, and Close stops them again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EditShortcutToolsUI : MonoBehaviour
{
	[SerializeField] private ShortcutMenuInventoryUI inventoryUI;

	[Space(10)]
	[SerializeField] private EditShortcutMenuUI shortcutMenuUI;

	[Header("UI Refs")]
	[SerializeField] private GameObject contentObj;
	[SerializeField] private TextMeshProUGUI selectedInfoName;
	[SerializeField] private TextMeshProUGUI selectedInfoDescription;
	[SerializeField] private TextMeshProUGUI selectedInfoQuantity;
	[SerializeField] private Image selectedInfoIcon;

	[Space(10)]
	[SerializeField] private CanvasGroup inspectorContentMask;
	[SerializeField] private CanvasGroup inspectorNoResourceMask;

	/// <summary>
	/// x is the column and y the row, with up decreasing y.
	/// </summary>
	Vector2Int _selectedCoords = new Vector2Int(0, 0);
	public Vector2Int selectedCoords => _selectedCoords;
	/// <summary>
	/// Coordinates outside tableDimensions are logged and the cursor stays where it was.
	/// </summary>
	public void SetCoords(Vector2Int coords)
	{
		if (coords.x >= 0 && coords.x < inventoryUI.tableDimensions.x &&
			coords.y >= 0 && coords.y < inventoryUI.tableDimensions.y)
		{
			_selectedCoords = coords;
		}
		else
		{
			Debug.LogErrorFormat("Invalid coordinates given: {0}", coords);
		}
	}
	private int selectedIndex => inventoryUI.GetIndex(_selectedCoords);
	/// <summary>
	/// Empty when the slot is missing, unset or grayed out; otherwise a simple stack of the slot's
	/// id and quantity.
	/// </summary>
	private ResourceStack selectedStack
	{
		get
		{
			InventoryResourceSlotUI_ShortcutMenu tempUISlot = inventoryUI.GetShortcutSlot(selectedIndex);

			if (tempUISlot != null && tempUISlot.hasResourceSet && !tempUISlot.grayedOut)
			{
				return ResourceStack.CreateSimpleStack(tempUISlot.curResourceId, tempUISlot.resourceQuantity);
			}
			else
			{
				return ResourceStack.CreateEmptyStack();
			}
		}
	}

	float joystickLongWait = .3f;
	float joystickShortWait = .12f;
	float joystickThreshold = .30f;

	private float leftJoystickStartTime = 0f;
	private bool leftJoystickUseShortWait = false;
	private Direction_4Way lastLeftStickDirection = Direction_4Way.None;

	[System.NonSerialized] public bool hasFocus = false;
	private bool isOpen;
	/// <summary>
	/// Value of hasFocus at the end of the last full UpdateToolsMenu; buttons are read only when
	/// both are true, so the press that gives this panel focus is not handled here as well.
	/// </summary>
	private bool hadFocus = false;
	private bool isFirstFrameOpen = false;

	private void Start()
	{
		inventoryUI.SetAsPlayerInventory(true);

		Refresh(true);

		Set();
	}

	public void UpdateToolsMenu()
	{
		// The first call after Open only syncs the cursor and inspector and returns before
		// hadFocus is recorded.
		if (isFirstFrameOpen)
		{
			isFirstFrameOpen = false;

			Set();
			UpdateInpsector();

			return;
		}

		int prev = selectedIndex;

		UpdateInpsector();
		UpdateButtonSuggestions();

		Set();

		hadFocus = hasFocus;
	}

	private void UpdateInpsector()
	{
		if (!hasFocus) return;

		ResourceStack tempStack = selectedStack;

		if (tempStack.isEmpty)
		{
			inspectorContentMask.alpha = 0f;
			inspectorNoResourceMask.alpha = 1f;
		}
		else
		{
			inspectorContentMask.alpha = 1f;
			inspectorNoResourceMask.alpha = 0f;

			selectedInfoName.text = tempStack.info.displayName;
			selectedInfoDescription.text = tempStack.info.description;
			selectedInfoIcon.sprite = tempStack.info.sprite;
			selectedInfoQuantity.text = tempStack.count + "";
		}
	}

	public void UpdateButtonSuggestions()
	{
	}

	public void ProcessInput()
	{
		ProcessJoystick();
		ProcessButtonPresses();
	}

	/// <summary>
	/// Same timing scheme as the toolbar cursor in EditShortcutMenuUI, but all four directions move
	/// the cursor.
	/// </summary>
	private void ProcessJoystick()
	{
		bool hadShortWait = leftJoystickUseShortWait;

		if (!hasFocus)
		{
			leftJoystickUseShortWait = false;
			return;
		}
		
		Direction_4Way currentDirection = Direction_4Way.None;
		if (InputHandler.instance.UIPrimaryAxes.magnitude > joystickThreshold)
		{
			bool didMove = false;

			if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x))
			{
				currentDirection = InputHandler.instance.UIPrimaryAxes.y > 0f ? Direction_4Way.Up : Direction_4Way.Down;
			}
			else if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) >= Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y))
			{
				currentDirection = InputHandler.instance.UIPrimaryAxes.x > 0f ? Direction_4Way.Right : Direction_4Way.Left;
			}

			if (currentDirection != Direction_4Way.None)
			{
				if (currentDirection != lastLeftStickDirection)
				{
					didMove = true;
					leftJoystickStartTime = Time.unscaledTime;
					leftJoystickUseShortWait = false;
				}
				else
				{
					if (leftJoystickUseShortWait)
					{
						float totalTime = WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude);

						if (totalTime >= 1f)
						{
							leftJoystickStartTime = Time.unscaledTime - ((totalTime - 1f) * joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude);
							didMove = true;
						}
					}
					else
					{
						float totalTime = WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickLongWait / InputHandler.instance.UIPrimaryAxes.magnitude);

						if (totalTime >= 1f)
						{
							leftJoystickStartTime = Time.unscaledTime;
							leftJoystickUseShortWait = true;
							didMove = true;
						}
					}
				}				
			}
			else
			{
				leftJoystickUseShortWait = false;
			}


			int prevIndex = selectedIndex;
			if (didMove)
			{
				switch (currentDirection)
				{
					case Direction_4Way.Up:
						_selectedCoords -= Vector2Int.up;
						break;
					case Direction_4Way.Down:
						_selectedCoords += Vector2Int.up;
						break;
					case Direction_4Way.Right:
						_selectedCoords += Vector2Int.right;
						break;
					case Direction_4Way.Left:
						_selectedCoords -= Vector2Int.right;
						break;
				}
			}
			// Wraps each axis, e.g. with dimensions (5, 4), x of -1 becomes 4 and y of 4 becomes
			// 0.
			_selectedCoords.y = (selectedCoords.y + inventoryUI.tableDimensions.y) % inventoryUI.tableDimensions.y;
			_selectedCoords.x = (selectedCoords.x + inventoryUI.tableDimensions.x) % inventoryUI.tableDimensions.x;

			if (prevIndex != selectedIndex)
			{
				if (hadShortWait)
				{
					Player.instance.audio.cursorTickFast.PlayRandomClip();
				}
				else
				{
					Player.instance.audio.cursorTickSlow.PlayRandomClip();
				}
			}
		}
		else
		{
			leftJoystickUseShortWait = false;
		}

		lastLeftStickDirection = currentDirection;
	}

	private void ProcessButtonPresses()
	{
		if (!hasFocus) return;
		if (!hadFocus) return;

		// Submit on an empty, grayed-out or non-equippable slot plays the error sound;
		// AddToolbarShortcut moves focus to the toolbar with nothing pending.
		if (InputHandler.instance.UISubmit && !selectedStack.isEmpty && selectedStack.info.equippable)
		{
			TryCreateShortcut();
		}
		else if (InputHandler.instance.UISubmit)
		{
			Player.instance.audio.error.PlayRandomClip();
		}
		else if(InputHandler.instance.AddToolbarShortcut)
        {
			UIManager.instance.editShortcutMenu.ToggleToolbarFocus();
		}
	}

	public void Open()
	{
		isFirstFrameOpen = true;

		isOpen = true;
		Refresh(true);
		Set();
	}
	public void Close()
	{
		isOpen = false;
	}

	private int _tempSelectedIndex = -1;
	/// <summary>
	/// Null when nothing is marked (-1) or the index lies outside the grid.
	/// </summary>
	public ResourceInfo tempSelectedInfo
	{
		get
        {
            if(_tempSelectedIndex < 0 || _tempSelectedIndex >= (inventoryUI.tableDimensions.x * inventoryUI.tableDimensions.y))
            {
				return null;
			}

			return inventoryUI.GetShortcutSlot(_tempSelectedIndex).resourceType;
		}
	}

	private void TryCreateShortcut()
	{
		// Stored before the parent call so tempSelectedInfo can read it; the slot is then marked,
		// the first argument being true since the cursor is on it.
		_tempSelectedIndex = selectedIndex;

		shortcutMenuUI.ToggleToolbarFocus(tempSelectedInfo);

		inventoryUI.GetShortcutSlot(_tempSelectedIndex).SetSelected(_tempSelectedIndex == selectedIndex, true);
	}

	public void ClearTempSelection()
	{
		// Unmarks the slot, passing whether the cursor is still on it; with nothing marked only
		// the index reset happens.
		if(_tempSelectedIndex >= 0 && _tempSelectedIndex < (inventoryUI.tableDimensions.x * inventoryUI.tableDimensions.y))
        {
			inventoryUI.GetShortcutSlot(_tempSelectedIndex).SetSelected(_tempSelectedIndex == selectedIndex, false);
		}

		_tempSelectedIndex = -1;
	}

	public void Refresh(bool hardRefresh = false)
	{
		if (!isOpen)
		{
			return;
		}

		inventoryUI.RefreshWithFilter(hardRefresh, EquippableFilter);
		Set();
	}
	/// <summary>
	/// Unknown ids are dropped; known ones pass only if equippable.
	/// </summary>
	public bool EquippableFilter(int resId)
    {
		ResourceInfo tempInfo = SaveState.GetResInfoFromId(resId);

		if (tempInfo == null)
			return false;

		return tempInfo.equippable;
	}
	/// <summary>
	/// Passes the cursor index to inventoryUI while focused and -1 otherwise.
	/// </summary>
	private void Set()
	{
		if (!isOpen)
        {
			return;
		}

		if (hasFocus)
		{
			inventoryUI.Set(selectedIndex);
		}
		else
		{
			inventoryUI.Set(-1);
		}
	}
}
