/*
 * Lets the player pick an inserter's filter resource from a picker grid. Init hooks the grid's
 * filter and its click callback. OnOpen shows the inserter's current filter. A mouse click or a
 * controller submit goes through SetFilterType, which stores the id as a default, sends a network
 * action and updates the labels. OnClose drops the machine reference, so a later Refresh only logs
 * an error.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class FilterInserterUI : MachineMenuUI<InserterInstance>
{
	[SerializeField]
	private ResourceSlotUI filterSlot;

	[SerializeField]
	private TextMeshProUGUI currentFilterText;

	[SerializeField]
	private TextMeshProUGUI highlightedItemText;

	[SerializeField]
	private List<ResourceSlotUI> slots;

	[SerializeField]
	private JoystickNavContainer navContainer;

	[SerializeField]
	private PickerResourceGrid pickerGrid;

	private bool hasInserter => _myMachineRef.IsValid();

	public override MachineTypeEnum GetMachineEnumType()
	{
		return MachineTypeEnum.Inserter;
	}

	protected override void Init()
	{
		base.Init();
		pickerGrid.myFilterFunc = OptionsFilter;
		pickerGrid.lClickCallback = PickerSelectCallback;
		navContainer.Init();
	}

	public override void Open(in MachineInstanceRef<InserterInstance> newInserterRef)
	{
		base.Open(in newInserterRef);
		UIManager.instance.OpenMenu(this);
	}

	public override void ProcessInput()
	{
		if (isOpen && hasInserter && CanRecieveInput)
		{
			if (InputHandler.instance.CloseMachineMenu)
			{
				Close();
			}
			else if (FlowManager.instance.useController && _myMachineRef.CanModifyRecipe())
			{
				ProcessJoystick();
				if (InputHandler.instance.UISubmit)
				{
					int cursorUniqueId = pickerGrid.cursorUniqueId;
					SetFilterType(cursorUniqueId);
				}
			}
		}
	}

	private void ProcessJoystick()
	{
		if (hasFocus && isOpen)
		{
			navContainer.UpdateJoystickInput();
		}
	}

	public override void SoftRefresh()
	{
		Refresh(false);
	}

	public override void HardRefresh()
	{
		Refresh(isHardRefresh: true);
	}

	protected void Refresh(bool isHardRefresh)
	{
		if (!hasInserter)
		{
			Debug.LogError($"Calling Refresh({isHardRefresh}) for FilterInserterUI with no inserter!");
			return;
		}
		navContainer.RefreshAll(isHardRefresh);
		navContainer.RefreshSelectionState();
		// A negative cursor id means no resource is highlighted, so the label shows "None".
		if (pickerGrid.cursorUniqueId >= 0)
		{
			highlightedItemText.SetLocFormatString(SaveState.GetResInfoFromId(pickerGrid.cursorUniqueId).displayName);
		}
		else
		{
			highlightedItemText.SetLocFormatString("None");
		}
	}

	public override void OnOpen()
	{
		base.OnOpen();
		filterSlot.SetSelected(true);
		UpdateFilterType(_myMachineRef.Get().filterType);
	}

	private void UpdateFilterType(int resId)
	{
		pickerGrid.SnapToSelection(resId);
		string filterName = GetFilterName(resId);
		currentFilterText.SetLocFormatString(filterName);
		highlightedItemText.SetLocFormatString(filterName);
		filterSlot.Set(resId, true);
	}

	private void SetFilterType(int resId)
	{
		if (isOpen && hasInserter)
		{
			// The chosen id is also stored in recipeDefaults under the inserter's resId, before
			// the network action is sent.
			GameState.instance.recipeDefaults[_myMachineRef.resId] = resId;
			ChangeFilterAction.SendSetFilterNetworkAction(GetGenericMachineRef(), resId);
			UpdateFilterType(resId);
		}
	}

	private string GetFilterName(int resId)
	{
		// A negative id means no filter.
		if (resId >= 0)
		{
			return SaveState.GetResInfoFromId(resId).displayName;
		}
		return "None";
	}

	public bool OptionsFilter(int resId)
	{
		return SaveState.GetResInfoFromId(resId) != null;
	}

	/// <summary>
	/// A mouse pick applies the filter and closes the menu at once.
	/// </summary>
	public void PickerSelectCallback(UniqueIdScriptableObject selectedInfo)
	{
		SetFilterType(SaveState.GetIdForResInfo(selectedInfo));
		Close();
	}

	public override void OnClose(bool closeCarouselUI = true)
	{
		base.OnClose(closeCarouselUI);
		_myMachineRef = MachineInstanceRef<InserterInstance>.INVALID_REFERENCE;
	}
}
