/*
 * Drives a paged, tabbed crafting list with a details panel beside it, for both mouse and
 * controller. RebuildLayout gathers the resources shown under the current filter tab, sorts them,
 * and lays them out as header rows plus an eight-column grid of pooled slot objects. It records
 * each grid cell in _slotsIndices, which maps a cell to a pool index or to -1 for an empty padding
 * cell. Selection is held as grid coordinates: ProcessInput moves them and handles craft and
 * queue-clearing buttons, and UpdateCraftingPage then redraws highlight, scroll, prompts and
 * inspector from them. Craft and clear requests are sent as CraftAction messages through the
 * network relay rather than applied here.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;

public class RecipePageUI : MonoBehaviour
{
	/// <summary>
	/// Returns the confirm-dialog state captured at the start of the last ProcessButtonPresses, not
	/// the live flag, so callers see the value from before this frame's button handling.
	/// </summary>
	public bool confirmClearOpen
	{
		get
		{
			return this._wasConfirmClearOpen;
		}
	}

	/// <summary>
	/// When set, the next Refresh does a full RebuildLayout even if a soft refresh was asked for;
	/// Refresh clears it afterwards.
	/// </summary>
	public bool needRebuildList
	{
		get
		{
			return this._needRebuildList;
		}
		set
		{
			this._needRebuildList = value;
		}
	}

	public Vector2Int selectedCoords
	{
		get
		{
			return this._selectedCoords;
		}
	}

	/// <summary>
	/// Row-major cell index into _slotsIndices, e.g. coords (3,2) give 8*2+3 = 19.
	/// </summary>
	public int selectedIndex
	{
		get
		{
			return NUM_COLUMNS * this.selectedCoords.y + this.selectedCoords.x;
		}
	}

	public int SelectedFilterIndex
	{
		get
		{
			return this.selectedFilterIndex;
		}
	}

	public RecipeSlotUI selectedRecipeUI
	{
		get
		{
			// The guard on _numSlotsUsed covers an empty list; a selected padding cell maps to -1
			// and also yields null.
			int num = (this._numSlotsUsed > 0) ? this._slotsIndices[this.selectedIndex] : -1;
			if (num < 0)
			{
				return null;
			}
			return this._slotsPool[num];
		}
	}

	public ResourceInfo selectedResourceType
	{
		get
		{
			int num = (this._numSlotsUsed > 0) ? this._slotsIndices[this.selectedIndex] : -1;
			if (num < 0)
			{
				return null;
			}
			return this._slotsPool[num].resourceType;
		}
	}

	public SchematicsRecipeData GetSelectedRecipe()
	{
		int num = (this._numSlotsUsed > 0) ? this._slotsIndices[this.selectedIndex] : -1;
		if (num < 0)
		{
			return null;
		}
		return this._slotsPool[num].recipeData;
	}

	public TabFilterUI FilterUI
	{
		get
		{
			return this.filterUI;
		}
	}

	/// <summary>
	/// The filter starts on tab 0, and the hard Refresh builds the list at once if the page is
	/// already open. Hovering the inventory section hands focus to the combined menu.
	/// </summary>
	private void Start()
	{
		this.filterUI.Init(this);
		this.filterUI.Set(0);
		this.inventorySectionMouseover.SetCallbacks(delegate()
		{
			this.combinedMenuUI.MouseoverSwitchFocus(true);
		}, null, new Action(MouseCursorBuffer.instance.TryCancel), new Action(MouseCursorBuffer.instance.TryCancel), null, null);
		this.Refresh(true);
	}

	public void InitRenderTexture()
	{
		// The aspect comes from the screen while the texture size comes from the UI camera's pixel
		// size; the old target is cleared before being replaced, and the new texture is given to
		// both the camera and the RawImage that shows it.
		this.renderCamera.aspect = (float)Screen.width / (float)Screen.height;
		WELVEREL_Utils.ClearRenderTexture(this.renderCamera.targetTexture);
		RenderTexture targetTexture = new RenderTexture(Player.instance.uiCamera.pixelWidth, Player.instance.uiCamera.pixelHeight, 24, GraphicsFormat.R8G8B8A8_UNorm);
		this.renderCamera.targetTexture = targetTexture;
		this.renderImage.texture = targetTexture;
	}

	public void UpdateCraftingPage()
	{
		this.UpdateSelectionState();
		// Only controller mode eases the scrollbar toward _targetScroll, covering 10 times the
		// frame time's share of the gap each frame; with a mouse the scrollbar stays under the
		// user's control.
		if (FlowManager.instance.useController && this._targetScroll != this.scrollbar.value)
		{
			this.scrollbar.value = Mathf.Lerp(this.scrollbar.value, this._targetScroll, 10f * Time.unscaledDeltaTime);
		}
		this.UpdateButtonSuggestions();
		this.UpdateInspector();
		WELVEREL_Utils.ToggleAlpha(this.clearQueueConfirm, this._confirmClearOpen);
	}

	/// <summary>
	/// Marks the selected slot, and when an empty padding cell is selected it moves the separate
	/// highlight cursor there instead. In controller mode it also computes the scroll target that
	/// keeps the selection in view.
	/// </summary>
	private void UpdateSelectionState()
	{
		// flag means no grid at all; flag2 later means the selected cell is padding (-1).
		bool flag = this._slotsIndices.Count <= 0;
		int num = flag ? -1 : this._slotsIndices[this.selectedIndex];
		for (int i = 0; i < this._numSlotsUsed; i++)
		{
			// Only a focused page shows a selected slot, so when focus moves away every slot is
			// drawn unselected.
			this._slotsPool[i].SetSelected(this.hasFocus && i == num);
		}
		bool flag2 = num < 0;
		WELVEREL_Utils.ToggleAlpha(this.highlightCursor, flag2 && !flag);
		if (flag)
		{
			return;
		}
		Vector2 anchoredPosition;
		if (flag2)
		{
			// The first cell of each row is always a real slot, because rows start at column 0 and
			// padding is only appended at a row's end, so its y gives the row height for the
			// cursor.
			int num2 = this._slotsIndices[NUM_COLUMNS * (this.selectedIndex / NUM_COLUMNS)];
			if (num2 < 0)
			{
				Debug.LogError(string.Format("No valid slot index for {0} when checking {1}", this.selectedIndex, num2));
				WELVEREL_Utils.ToggleAlpha(this.highlightCursor, false);
				return;
			}
			Vector2 anchoredPosition2 = this.highlightCursorXfm.anchoredPosition;
			anchoredPosition = this._slotsPool[num2].rect.anchoredPosition;
			// x is the column times the 86-unit slot pitch, e.g. index 13 gives column 5 and x =
			// 430.
			anchoredPosition.x = (float)(this.selectedIndex % 8) * 86f;
			// The cursor is moved only when the Manhattan distance exceeds 0.0001, so the
			// RectTransform is not rewritten every frame.
			if (WELVEREL_Utils.Abs(anchoredPosition2.x - anchoredPosition.x) + WELVEREL_Utils.Abs(anchoredPosition2.y - anchoredPosition.y) > 0.0001f)
			{
				this.highlightCursorXfm.anchoredPosition = anchoredPosition;
			}
		}
		else
		{
			anchoredPosition = this._slotsPool[num].rect.anchoredPosition;
		}
		if (FlowManager.instance.useController)
		{
			float y = this.viewport.rect.size.y;
			// Content shorter than the viewport needs no scrolling, so it is pinned to the top
			// (scrollbar 1).
			if (this._curHeight < y)
			{
				this.scrollbar.value = 1f;
				this._targetScroll = 1f;
				this.content.anchoredPosition = Vector2.zero;
				return;
			}
			float num3 = this._curHeight - y;
			float num4 = 43f - anchoredPosition.y;
			// Example: viewport 400, content 1000, slot y -600 give num3 = 600 and num4 = 643, so
			// target = 1 - clamp01((643 - 200) / 600) = 1 - 0.738 = 0.262, which centres the slot;
			// 1 is the top of the list.
			this._targetScroll = 1f - Mathf.Clamp01((num4 - 0.5f * y) / num3);
		}
	}

	/// <summary>
	/// Fills the details panel for the selected resource. Thresher recipes list the threshing
	/// recipes that yield the resource, and player-craftable recipes also show their raw materials.
	/// </summary>
	private void UpdateInspector()
	{
		WELVEREL_Utils.ToggleAlpha(this.inspectorMask, this.hasFocus);
		// An unfocused page stays visible at 20% opacity, and the inspector work below is skipped
		// entirely.
		this.mainMask.alpha = (this.hasFocus ? 1f : 0.2f);
		if (!this.hasFocus)
		{
			return;
		}
		ResourceInfo selectedResourceType = this.selectedResourceType;
		SchematicsRecipeData selectedRecipe = this.GetSelectedRecipe();
		bool hasSelection = selectedResourceType != null && selectedRecipe != null;
		// Thresher recipes are never treated as player-craftable, so the raw-materials section and
		// raw craft time never show for them.
		bool isThresherRecipe = hasSelection && selectedRecipe.craftingMethod == CraftingMethod.Thresher;
		bool isPlayerCraftable = hasSelection && !isThresherRecipe && selectedRecipe.IsPlayerCraftable();
		WELVEREL_Utils.ToggleAlpha(this.inspectorNoRecipeMask, !hasSelection);
		WELVEREL_Utils.ToggleAlpha(this.inspectorContentMask, hasSelection);
		WELVEREL_Utils.ToggleEverything(this.inspectorRawMaterialsMask, isPlayerCraftable);
		WELVEREL_Utils.ToggleAlpha(this.inspectorIngredientsHeaderMask, hasSelection && !isThresherRecipe);
		WELVEREL_Utils.ToggleAlpha(this.inspectorThreshableDisplayMask, hasSelection && isThresherRecipe);
		this.onlyCraftableMessage.SetTargetResource(selectedResourceType, selectedRecipe, hasSelection && !isPlayerCraftable);
		if (!hasSelection)
		{
			return;
		}
		// Only the first output's quantity is shown, e.g. quantity 2 renders "Name (x2)"; quantity
		// 1 shows the bare translated name.
		int num = selectedRecipe.outputQuantities[0];
		if (num > 1)
		{
			WELVEREL_Utils.SetLocFormatString(this.resourceName, "{0} (x{1})", new object[]
			{
				LocsUtility.TranslateString(selectedResourceType.displayName, null),
				num
			});
		}
		else
		{
			WELVEREL_Utils.SetLocFormatString(this.resourceName, selectedResourceType.displayName, Array.Empty<object>());
		}
		WELVEREL_Utils.SetLocFormatString(this.resourceDescription, selectedResourceType.description, Array.Empty<object>());
		this.resourceIcon.sprite = selectedResourceType.sprite;
		// The duration is scaled by the player's slowdown over the matching speed, with separate
		// factors for smelter recipes, e.g. duration 4, slowdown 1, speed 2 shows "2s"; "0.##"
		// keeps at most two decimals.
		float num2 = selectedRecipe.craftingMethod == CraftingMethod.Smelter ? (Player.instance.crafting.playerSmeltingSlowDown / GameState.instance.playerSmeltingSpeed) : (Player.instance.crafting.playerSlowDown / GameState.instance.playerCraftingSpeed);
		WELVEREL_Utils.SetLocFormatString(this.craftTimeDuration, "{0:0.##}s", new object[]
		{
			selectedRecipe.duration * num2
		});
		if (isPlayerCraftable)
		{
			WELVEREL_Utils.SetLocFormatString(this.rawCraftTimeDuration, "{0:0.##}s", new object[]
			{
				selectedResourceType.GetCraftDurationFromRaw()
			});
		}
		else
		{
			WELVEREL_Utils.SetTextIfChanged(this.rawCraftTimeDuration, "");
		}
		bool flag4 = false;
		// Power info appears only for builder resources whose runtime power settings are powered;
		// any other resource hides poweredCG.
		BuilderInfo builder = selectedResourceType as BuilderInfo;
		if (builder != null)
		{
			flag4 = builder.runtimePowerSettings.isPowered;
			if (flag4)
			{
				// The planter figure is the absolute consumption multiplied by 4, and all other
				// machines show it as is.
				if (builder.GetInstanceType() == MachineTypeEnum.Planter)
				{
					WELVEREL_Utils.SetTextIfChanged(this.powerInfoText, string.Format("{0} kW", WELVEREL_Utils.Abs(builder.runtimePowerSettings.GetPowerConsumption()) * 4));
				}
				else
				{
					WELVEREL_Utils.SetTextIfChanged(this.powerInfoText, string.Format("{0} kW", WELVEREL_Utils.Abs(builder.runtimePowerSettings.GetPowerConsumption())));
				}
				// A positive kW value means the machine draws power and uses the red colour; zero
				// or below is shown as production in green.
				if (builder.runtimePowerSettings.kWPowerConsumption > 0)
				{
					WELVEREL_Utils.SetLocFormatString(this.powerInfoTitle, "Power Consumption (+):", Array.Empty<object>());
					this.powerInfoTitle.color = this.takesPowerColor;
					this.powerInfoText.color = this.takesPowerColor;
				}
				else
				{
					WELVEREL_Utils.SetLocFormatString(this.powerInfoTitle, "Power Production (-):", Array.Empty<object>());
					this.powerInfoTitle.color = this.producesPowerColor;
					this.powerInfoText.color = this.producesPowerColor;
				}
			}
		}
		WELVEREL_Utils.ToggleAlpha(this.poweredCG, flag4);
		int[] num4;
		bool[] array;
		// Besides the craftable count, this call fills num4 and array per ingredient, and both
		// feed the ingredient rows below; a row is shown only where both arrays and the recipe
		// list reach its index.
		WELVEREL_Utils.SetLocFormatString(this.canCraftQuantity, "{0}", new object[]
		{
			Player.instance.crafting.GetMaxNumProducableResourcesWithIngredientCounts(selectedResourceType, out num4, out array)
		});
		if (isThresherRecipe)
		{
			int num3;
			List<SchematicsRecipeData> list;
			// If no threshing recipes are found, num3 is 0 and every ingredient row is hidden.
			num3 = (GameDefines.instance.GetThreshingRecipesToProduceResource(selectedResourceType.uniqueId, out list) ? list.Count : 0);
			SchematicsRecipeData schematicsRecipeData = null;
			for (int i = 0; i < this.ingredientListUnits.Count; i++)
			{
				bool @bool = array.Length > i && num4.Length > i && num3 > i;
				WELVEREL_Utils.ToggleActive(this.ingredientListUnits[i].gameObject, @bool);
				if (@bool)
				{
					schematicsRecipeData = list[i];
					@bool = (schematicsRecipeData != null && schematicsRecipeData.ingTypes.Length != 0);
				}
				// Each visible thresher row shows the first ingredient of the i-th threshing
				// recipe; rows that are hidden or have no ingredients get null.
				this.ingredientListUnits[i].SetForThresher(@bool ? schematicsRecipeData.ingTypes[0] : null);
			}
		}
		else
		{
			int num5 = selectedRecipe.ingTypes.Length;
			for (int j = 0; j < this.ingredientListUnits.Count; j++)
			{
				bool bool2 = array.Length > j && num4.Length > j && num5 > j;
				WELVEREL_Utils.ToggleActive(this.ingredientListUnits[j].gameObject, bool2);
				if (bool2)
				{
					// Arguments are the ingredient type, the count from num4, the recipe's
					// per-craft quantity and the flag from array, all taken at index j.
					this.ingredientListUnits[j].Set(selectedRecipe.ingTypes[j], num4[j], selectedRecipe.runtimeIngQuantities[j], array[j]);
				}
				else
				{
					this.ingredientListUnits[j].Set(null, 0, 0, false);
				}
			}
		}
		if (isPlayerCraftable)
		{
			// Raw rows beyond the raw ingredient count are cleared and hidden, so stale entries
			// from a previous selection never stay visible.
			List<ResourceStack> rawIngredients = selectedRecipe.GetRawIngredients();
			for (int k = 0; k < this.rawIngredientListUnits.Count; k++)
			{
				bool flag5 = rawIngredients.Count > k;
				if (flag5)
				{
					this.rawIngredientListUnits[k].Set(rawIngredients[k], true, 0);
				}
				else
				{
					this.rawIngredientListUnits[k].Clear();
				}
				this.rawIngredientListUnits[k].SetVisible(flag5);
			}
			return;
		}
		for (int l = 0; l < this.rawIngredientListUnits.Count; l++)
		{
			this.rawIngredientListUnits[l].Clear();
			this.rawIngredientListUnits[l].SetVisible(false);
		}
	}

	/// <summary>
	/// Shows the craft prompts whenever the focused selection has a handcrafting recipe, and for
	/// freely unlocked resources. Each prompt is dimmed when the count available is too small for
	/// it.
	/// </summary>
	private void UpdateButtonSuggestions()
	{
		this.changeTabsPrompt.gameObject.SetActive(this.hasFocus);
		ResourceInfo selectedResourceType = this.selectedResourceType;
		GameDefines instance = GameDefines.instance;
		bool flag = GameDefines.instance != null && selectedResourceType != null && instance.IsResourceFreelyUnlocked(selectedResourceType.uniqueId);
		SchematicsRecipeData schematicsRecipeData = null;
		// flag2 is true either when the focused selection has a handcrafting recipe or when the
		// resource is freely unlocked.
		bool flag2 = (this.hasFocus && PlayerCrafting.GetHandcraftingRecipe(selectedResourceType, out schematicsRecipeData)) || flag;
		if (this.hasFocus && schematicsRecipeData != null)
		{
			int num = schematicsRecipeData.outputQuantities[0];
			ResourceInfo resourceInfo = schematicsRecipeData.outputTypes[0];
			// num2 is whole crafts available: free resources use a full stack, others the
			// producible count, divided by the per-craft output, e.g. 10 producible at 2 per craft
			// gives 5.
			int num2 = (instance.IsResourceFreeToCraft(resourceInfo.uniqueId) ? resourceInfo.maxStackCount : Player.instance.crafting.GetMaxNumProducableResources(selectedResourceType)) / num;
			WELVEREL_Utils.ToggleActive(this.craft1Prompt.gameObject, flag2);
			WELVEREL_Utils.ToggleActive(this.mkCraft1Prompt.gameObject, flag2);
			WELVEREL_Utils.ToggleActive(this.craft5Prompt.gameObject, flag2);
			WELVEREL_Utils.ToggleActive(this.mkCraft5Prompt.gameObject, flag2);
			WELVEREL_Utils.ToggleActive(this.craftAllPrompt.gameObject, flag2);
			WELVEREL_Utils.ToggleActive(this.mkCraftAllPrompt.gameObject, flag2);
			WELVEREL_Utils.ToggleActive(this.clearQueuePrompt.gameObject, flag2);
			// (ok ? 1 : 0) * 0.9 + 0.1 gives 1.0 when enough can be made and 0.1 otherwise, so
			// prompts dim rather than vanish.
			this.craft1Prompt.SetAlpha((float)((num2 >= 1) ? 1 : 0) * 0.9f + 0.1f);
			this.mkCraft1Prompt.SetAlpha((float)((num2 >= 1) ? 1 : 0) * 0.9f + 0.1f);
			this.craft5Prompt.SetAlpha((float)((num2 >= 5) ? 1 : 0) * 0.9f + 0.1f);
			this.mkCraft5Prompt.SetAlpha((float)((num2 >= 5) ? 1 : 0) * 0.9f + 0.1f);
			this.craftAllPrompt.SetAlpha((float)((num2 >= 1) ? 1 : 0) * 0.9f + 0.1f);
			this.mkCraftAllPrompt.SetAlpha((float)((num2 >= 1) ? 1 : 0) * 0.9f + 0.1f);
			this.mkCraft1Prompt.SetResourceImage(selectedResourceType.rawSprite);
			this.mkCraft5Prompt.SetResourceImage(selectedResourceType.rawSprite);
			this.mkCraftAllPrompt.SetResourceImage(selectedResourceType.rawSprite);
			WELVEREL_Utils.ToggleActive(this.mkAssignToPrimarySlotPrompt.gameObject, true);
			WELVEREL_Utils.ToggleActive(this.mkAssignToSecondarySlotPrompt.gameObject, true);
			this.craft1Prompt.SetPromptLocFmtText("Craft x{0}", new object[]
			{
				1
			});
			this.mkCraft1Prompt.SetPromptLocFmtText("Craft x{0}", new object[]
			{
				1
			});
			this.craft5Prompt.SetPromptLocFmtText("Craft x{0}", new object[]
			{
				5
			});
			this.mkCraft5Prompt.SetPromptLocFmtText("Craft x{0}", new object[]
			{
				5
			});
			this.craftAllPrompt.SetPromptLocFmtText("Craft x{0}", new object[]
			{
				num2
			});
			this.mkCraftAllPrompt.SetPromptLocFmtText("Craft x{0}", new object[]
			{
				num2
			});
			this.canCraftInMenuGroup.alpha = (flag2 ? 1f : 0f);
			return;
		}
		WELVEREL_Utils.ToggleActive(this.craft1Prompt.gameObject, false);
		WELVEREL_Utils.ToggleActive(this.craft5Prompt.gameObject, false);
		WELVEREL_Utils.ToggleActive(this.craftAllPrompt.gameObject, false);
		WELVEREL_Utils.ToggleActive(this.clearQueuePrompt.gameObject, false);
		WELVEREL_Utils.ToggleActive(this.mkAssignToPrimarySlotPrompt.gameObject, false);
		WELVEREL_Utils.ToggleActive(this.mkAssignToSecondarySlotPrompt.gameObject, false);
	}

	/// <summary>
	/// Rejects coordinates outside the 8 columns or the current row count and logs them, leaving
	/// the selection unchanged.
	/// </summary>
	public void SetCoords(Vector2Int coords)
	{
		if (coords.x < 0 || coords.x >= NUM_COLUMNS || coords.y < 0 || coords.y >= this._numSlotRows)
		{
			Debug.LogErrorFormat("Invalid coordinates given: {0}", new object[]
			{
				coords
			});
			return;
		}
		this._selectedCoords = coords;
	}

	/// <summary>
	/// Switches to the tab holding the resource and selects its cell, rebuilding only when the tab
	/// actually changed.
	/// </summary>
	public void TrySetCoordsByRes(ResourceInfo resource)
	{
		int indexForFilter = this.filterUI.GetIndexForFilter(resource.headerType.filterTag);
		bool flag = this.filterUI.selectedIndex != indexForFilter;
		if (flag)
		{
			this.filterUI.Set(indexForFilter);
		}
		this.Refresh(flag);
		for (int i = 0; i < this._numSlotsUsed; i++)
		{
			if (this._slotsPool[i].resourceType == resource)
			{
				int num = this._slotsIndices.Count;
				// Scans _slotsIndices backwards for the cell that holds pool index i, then turns
				// the cell into coords, e.g. cell 19 becomes (3,2).
				while (--num >= 0)
				{
					if (this._slotsIndices[num] == i)
					{
						this.SetCoords(new Vector2Int(num % NUM_COLUMNS, num / NUM_COLUMNS));
						return;
					}
				}
				Debug.LogError(string.Format("Couldn't find coordinates that match slot {0} for {1}", i, this._slotsPool[i]), this._slotsPool[i]);
				return;
			}
		}
	}

	/// <summary>
	/// Linear search over active slots only; pooled but unused slots are never returned.
	/// </summary>
	public RecipeSlotUI GetResourceSlotUI(ResourceInfo resource)
	{
		for (int i = 0; i < this._numSlotsUsed; i++)
		{
			if (this._slotsPool[i].resourceType == resource)
			{
				return this._slotsPool[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Joystick movement runs before button presses, so a craft button acts on the selection as
	/// moved this frame.
	/// </summary>
	public void ProcessInput()
	{
		if (!this.hasFocus)
		{
			return;
		}
		this.ProcessJoystick();
		this.ProcessButtonPresses();
	}

	/// <summary>
	/// Handles auto-repeating grid navigation on the left stick and tab switching on the right
	/// stick. flag keeps whether fast repeat was active when the frame began, and selects the
	/// faster tick sound.
	/// </summary>
	private void ProcessJoystick()
	{
		bool flag = this.leftJoystickUseShortWait;
		if (!this.hasFocus || this._confirmClearOpen)
		{
			this.leftJoystickUseShortWait = false;
			return;
		}
		Direction_4Way direction_4Way = Direction_4Way.None;
		// Sticks below joystickThreshold (0.3) count as released, which also resets the repeat
		// timing.
		if (InputHandler.instance.UIPrimaryAxes.magnitude > this.joystickThreshold)
		{
			bool flag2 = false;
			// The dominant axis decides the direction; an exact tie goes to horizontal.
			if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x))
			{
				direction_4Way = ((InputHandler.instance.UIPrimaryAxes.y > 0f) ? Direction_4Way.Up : Direction_4Way.Down);
			}
			else if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) >= Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y))
			{
				direction_4Way = ((InputHandler.instance.UIPrimaryAxes.x > 0f) ? Direction_4Way.Right : Direction_4Way.Left);
			}
			if (direction_4Way != Direction_4Way.None)
			{
				// A new direction moves at once; holding it waits joystickLongWait / magnitude,
				// then repeats every joystickShortWait / magnitude, e.g. at full tilt 0.3s then
				// every 0.12s, and at half tilt 0.6s then every 0.24s.
				if (direction_4Way != this.lastLeftStickDirection)
				{
					flag2 = true;
					this.leftJoystickStartTime = Time.unscaledTime;
					this.leftJoystickUseShortWait = false;
				}
				else if (this.leftJoystickUseShortWait)
				{
					// The helper's result is compared against 1 as the fraction of the wait that
					// has passed.
					if (WELVEREL_Utils.UnscaledTimeElapsed(this.leftJoystickStartTime, this.joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
					{
						// The start time is moved back by the overshoot beyond one wait, so the
						// repeat rhythm does not drift with frame timing.
						this.leftJoystickStartTime = Time.unscaledTime - (WELVEREL_Utils.UnscaledTimeElapsed(this.leftJoystickStartTime, this.joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude) - 1f) * this.joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude;
						flag2 = true;
					}
				}
				else if (WELVEREL_Utils.UnscaledTimeElapsed(this.leftJoystickStartTime, this.joystickLongWait / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1f)
				{
					this.leftJoystickStartTime = Time.unscaledTime;
					this.leftJoystickUseShortWait = true;
					flag2 = true;
				}
			}
			else
			{
				this.leftJoystickUseShortWait = false;
			}
			int selectedIndex = this.selectedIndex;
			if (flag2)
			{
				switch (direction_4Way)
				{
				case Direction_4Way.Up:
					this._selectedCoords.y--;
					break;
				case Direction_4Way.Right:
					this._selectedCoords.x++;
					break;
				case Direction_4Way.Down:
					this._selectedCoords.y++;
					break;
				case Direction_4Way.Left:
					this._selectedCoords.x--;
					break;
				}
			}
			// Rows wrap vertically, e.g. with 3 rows moving up from row 0 gives (-1 + 3) % 3 = 2.
			this._selectedCoords.y = ((this._numSlotRows > 0) ? ((this.selectedCoords.y + this._numSlotRows) % this._numSlotRows) : 0);
			// Stepping left past column 0 leaves the page: with a grid, the inventory cell nearest
			// this slot's height is selected first, and the bool passed to SwitchFocus depends on
			// whether the grid has any cells.
			if (this._selectedCoords.x < 0)
			{
				this._selectedCoords.x = 0;
				bool flag3 = this._slotsIndices.Count > 0;
				if (flag3)
				{
					Vector2Int closestSlotCoordFromYPosition = this.combinedMenuUI.inventoryPage.GetClosestSlotCoordFromYPosition(this._slotsPool[this._slotsIndices[this.selectedIndex]].rect.position.y);
					this.combinedMenuUI.inventoryPage.SetCoords(closestSlotCoordFromYPosition);
				}
				this.combinedMenuUI.SwitchFocus(flag3, !flag3);
				this.leftJoystickUseShortWait = false;
			}
			else if (direction_4Way == Direction_4Way.Left && this._slotsPool.Count <= 0)
			{
				this.combinedMenuUI.SwitchFocus(true, true);
				this.leftJoystickUseShortWait = false;
			}
			if (this.selectedCoords.x >= NUM_COLUMNS)
			{
				// Moving right past the last column keeps the cursor in column 7, with no wrap.
				this._selectedCoords.x = 7;
			}
			// The tick sounds only when the index really changed, so a blocked move at an edge is
			// silent.
			if (selectedIndex != this.selectedIndex)
			{
				if (flag)
				{
					Player.instance.audio.cursorTickFast.PlayRandomClip(true);
				}
				else
				{
					Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
				}
			}
		}
		else
		{
			this.leftJoystickUseShortWait = false;
		}
		Direction_4Way direction_4Way2 = Direction_4Way.None;
		if (Mathf.Abs(InputHandler.instance.UISecondaryAxes.x) > this.joystickThreshold)
		{
			bool flag4 = false;
			direction_4Way2 = ((InputHandler.instance.UISecondaryAxes.x > 0f) ? Direction_4Way.Right : Direction_4Way.Left);
			if (direction_4Way2 != Direction_4Way.None)
			{
				if (direction_4Way2 != this.lastRightStickDirection)
				{
					flag4 = true;
					this.rightJoystickStartTime = Time.unscaledTime;
				}
				else if (WELVEREL_Utils.UnscaledTimeElapsed(this.rightJoystickStartTime, this.joystickLongWait / InputHandler.instance.UISecondaryAxes.magnitude) >= 1f)
				{
					this.rightJoystickStartTime = Time.unscaledTime;
					flag4 = true;
				}
			}
			if (flag4 && (direction_4Way2 == Direction_4Way.Right || direction_4Way2 == Direction_4Way.Left))
			{
				int num = this.selectedFilterIndex;
				if (direction_4Way2 != Direction_4Way.Left)
				{
					if (direction_4Way2 == Direction_4Way.Right)
					{
						this.selectedFilterIndex++;
					}
				}
				else
				{
					this.selectedFilterIndex--;
				}
				// Tabs are clamped, not wrapped, and a click plays only when the index changed;
				// the grid is always reset to (0,0) and rebuilt.
				this.selectedFilterIndex = Mathf.Clamp(this.selectedFilterIndex, 0, this.filterUI.numFilters - 1);
				if (this.selectedFilterIndex != num)
				{
					Player.instance.audio.changeTabTick.PlayRandomClip(true);
				}
				this._selectedCoords = Vector2Int.zero;
				this.filterUI.Set(this.selectedFilterIndex);
				this.Refresh(true);
			}
		}
		this.lastLeftStickDirection = direction_4Way;
		this.lastRightStickDirection = direction_4Way2;
	}

	/// <summary>
	/// Stores the current tab's scroll first so RebuildLayout can restore it when that tab is shown
	/// again.
	/// </summary>
	public void SetTabIndex(int newTabIndex)
	{
		this._tabScrollPositions[this.selectedFilterIndex] = this.scrollbar.value;
		this.selectedFilterIndex = Mathf.Clamp(newTabIndex, 0, this.filterUI.numFilters - 1);
		this._selectedCoords = Vector2Int.zero;
		this.filterUI.Set(this.selectedFilterIndex);
		this.Refresh(true);
	}

	/// <summary>
	/// Limits the request to whole crafts the inventory allows, or to one stack for free resources,
	/// then sends a CraftAction; when nothing can be crafted only the error sound plays.
	/// </summary>
	public void TryCraftResource(ResourceInfo selectedInfo, int numToTryToCraft)
	{
		SchematicsRecipeData schematicsRecipeData;
		bool handcraftingRecipe = PlayerCrafting.GetHandcraftingRecipe(selectedInfo, out schematicsRecipeData);
		int num = 0;
		if (handcraftingRecipe)
		{
			// Example: 12 producible and 2 per craft allow 6 crafts, so a craft-all request of
			// 1000 becomes 6.
			num = Player.instance.crafting.GetMaxNumProducableResources(selectedInfo) / schematicsRecipeData.outputQuantities[0];
		}
		int num2 = Math.Min(numToTryToCraft, num);
		bool flag = num2 > 0;
		GameDefines instance = GameDefines.instance;
		// Free resources bypass the inventory check; if no handcrafting recipe was found the
		// display recipe supplies the output quantity.
		if (instance.IsResourceFreeToCraft(selectedInfo.uniqueId))
		{
			if (schematicsRecipeData == null)
			{
				schematicsRecipeData = instance.GetSchematicsRecipeDataById(instance.GetRecipeForDisplayResource(selectedInfo.uniqueId));
			}
			num2 = Math.Min(numToTryToCraft, selectedInfo.maxStackCount / schematicsRecipeData.outputQuantities[0]);
			flag = true;
		}
		if (flag)
		{
			if (this.selectedRecipeUI != null)
			{
				this.selectedRecipeUI.ShowSelection();
				if (schematicsRecipeData != null)
				{
					// The quest system is told about the craft only when a slot is selected and a
					// recipe is known.
					PlayerQuestSystem.instance.OnCraftRecipe(schematicsRecipeData);
				}
			}
			CraftAction server_action = new CraftAction
			{
				info = new CraftInfo(),
				resID = selectedInfo.uniqueId,
				amount = num2
			};
			NetworkMessageRelay.instance.SendNetworkAction(server_action);
			Player.instance.audio.craft.PlayRandomClip(true);
			return;
		}
		Player.instance.audio.error.PlayRandomClip(true);
	}

	public bool CanPressControllerWestButton()
	{
		return !this._confirmClearOpen && Player.instance.crafting.craftingQueue.isEmpty;
	}

	/// <summary>
	/// A first ClearQueue press opens the confirmation, and a second sends the clear; UICancel
	/// closes it. The remaining buttons act only in controller mode and only while the confirmation
	/// is closed.
	/// </summary>
	private void ProcessButtonPresses()
	{
		if (!this.hasFocus)
		{
			return;
		}
		// This snapshot feeds confirmClearOpen, so callers see the state from before this frame's
		// presses.
		this._wasConfirmClearOpen = this._confirmClearOpen;
		if (this._confirmClearOpen && InputHandler.instance.UICancel)
		{
			this._confirmClearOpen = false;
			Player.instance.audio.cancelClearCraftingQueue.PlayRandomClip(true);
		}
		if (InputHandler.instance.ClearQueue)
		{
			if (this._confirmClearOpen)
			{
				this.ClickCancelCrafting();
			}
			else
			{
				this._confirmClearOpen = true;
				Player.instance.audio.hitClearCraftingQueue.PlayRandomClip(true);
			}
		}
		if (!FlowManager.instance.useController)
		{
			return;
		}
		if (!this._confirmClearOpen)
		{
			int num = 0;
			if (InputHandler.instance.CraftAll)
			{
				// 1000 stands for "as many as possible"; TryCraftResource cuts it down to the real
				// maximum.
				num = 1000;
			}
			else if (InputHandler.instance.CraftFive)
			{
				num = 5;
			}
			else if (InputHandler.instance.UISubmit)
			{
				num = 1;
			}
			if (num > 0 && this.selectedResourceType != null)
			{
				this.TryCraftResource(this.selectedResourceType, num);
			}
		}
		if (InputHandler.instance.UIMenuToggle && !this._confirmClearOpen && this.combinedMenuUI != null)
		{
			this.combinedMenuUI.SwitchFocus(true, true);
		}
	}

	/// <summary>
	/// Clearing is requested over the network; the local queue is not touched here.
	/// </summary>
	public void ClickCancelCrafting()
	{
		CraftAction server_action = new CraftAction
		{
			info = new CraftInfo(),
			clear = true
		};
		NetworkMessageRelay.instance.SendNetworkAction(server_action);
		this._confirmClearOpen = false;
		Player.instance.audio.confirmClearCraftingQueue.PlayRandomClip(true);
	}

	private void SetRecipeSlot(RecipeSlotUI newSlot, SchematicsRecipeData recipe, ResourceInfo info)
	{
		// A recipe marked free to craft counts as craftable with a full stack's worth of crafts;
		// otherwise the count comes from the player's producible amount.
		bool flag = GameDefines.instance.IsResourceFreeToCraft(recipe.uniqueId);
		SchematicsRecipeData schematicsRecipeData;
		bool flag2 = flag || PlayerCrafting.GetHandcraftingRecipe(info, out schematicsRecipeData);
		int num = 0;
		if (flag2)
		{
			num = (flag ? (recipe.outputTypes[0].maxStackCount / recipe.outputQuantities[0]) : Player.instance.crafting.GetMaxNumProducableResources(info));
		}
		// A slot without a resource is still marked unlocked.
		bool markUnlocked = info == null || flag2;
		newSlot.Set(recipe, info, num, markUnlocked);
		WELVEREL_Utils.ToggleActive(newSlot.gameObject, true);
	}

	/// <summary>
	/// Reuses the next pooled slot or instantiates one under content. Either way _numSlotsUsed ends
	/// up one higher, because when the pool is exhausted it already equals the pool count.
	/// </summary>
	private RecipeSlotUI GetNewRecipeSlot(SchematicsRecipeData recipe, ResourceInfo info)
	{
		RecipeSlotUI recipeSlotUI;
		if (this._slotsPool.Count <= this._numSlotsUsed)
		{
			recipeSlotUI = UnityEngine.Object.Instantiate<RecipeSlotUI>(this.recipeSlotPrefab, this.content);
			// Callbacks are wired only once, at creation, so reused slots keep their link to this
			// page.
			recipeSlotUI.MakeCallbacks(this);
			this._slotsPool.Add(recipeSlotUI);
			this._numSlotsUsed = this._slotsPool.Count;
		}
		else
		{
			recipeSlotUI = this._slotsPool[this._numSlotsUsed++];
		}
		this.SetRecipeSlot(recipeSlotUI, recipe, info);
		return recipeSlotUI;
	}

	private RecipeGroupUI GetNewRecipeGroup(SchematicsSubHeader header)
	{
		RecipeGroupUI recipeGroupUI;
		if (this._numHeaderRowsUsed >= this._headerRowsPool.Count)
		{
			recipeGroupUI = UnityEngine.Object.Instantiate<RecipeGroupUI>(this.recipeGroupPrefab, this.content);
			this._headerRowsPool.Add(recipeGroupUI);
			this._numHeaderRowsUsed = this._headerRowsPool.Count;
		}
		else
		{
			recipeGroupUI = this._headerRowsPool[this._numHeaderRowsUsed++];
		}
		recipeGroupUI.Set(header);
		WELVEREL_Utils.ToggleActive(recipeGroupUI.gameObject, true);
		return recipeGroupUI;
	}

	/// <summary>
	/// Compares only the first cell of each row against the given world-space y and always returns
	/// column 0; an empty grid returns (0,0).
	/// </summary>
	public Vector2Int GetClosestSlotCoordFromYPosition(float yPosition)
	{
		if (this._slotsIndices.Count <= 0)
		{
			return Vector2Int.zero;
		}
		float num = float.MaxValue;
		int num2 = 0;
		for (int i = 0; i < this._numSlotRows; i++)
		{
			int num3 = this._slotsIndices[NUM_COLUMNS * i];
			float num4 = WELVEREL_Utils.Abs(yPosition - this._slotsPool[num3].rect.position.y);
			if (num4 < num)
			{
				num = num4;
				num2 = i;
			}
		}
		return new Vector2Int(0, num2);
	}

	public void UpdateCancelCraftingButton()
	{
		// The mouse-only cancel button is hidden in controller mode and whenever the crafting
		// queue is empty.
		WELVEREL_Utils.ToggleEverything(this.cancelCraftingButton, !FlowManager.instance.useController && !Player.instance.crafting.craftingQueue.isEmpty);
	}

	/// <summary>
	/// Does nothing beyond the cancel button while closed. A hard refresh rebuilds the grid, while
	/// a soft one only updates counts and unlocked state on the existing slots, which is cheaper
	/// when the filter and contents are unchanged.
	/// </summary>
	public void Refresh(bool isRefreshHard = false)
	{
		this.UpdateCancelCraftingButton();
		if (!this.isOpen)
		{
			return;
		}
		this.craft1Prompt.UpdatePrompt();
		this.craft5Prompt.UpdatePrompt();
		this.craftAllPrompt.UpdatePrompt();
		this.mkCraft1Prompt.UpdatePrompt();
		this.mkCraft5Prompt.UpdatePrompt();
		this.mkCraftAllPrompt.UpdatePrompt();
		this.clearQueuePrompt.UpdatePrompt();
		this.changeTabsPrompt.UpdatePrompt();
		isRefreshHard = (isRefreshHard || this._needRebuildList);
		if (isRefreshHard)
		{
			this.RebuildLayout();
		}
		else
		{
			GameDefines instance = GameDefines.instance;
			for (int i = 0; i < this._numSlotsUsed; i++)
			{
				RecipeSlotUI recipeSlotUI = this._slotsPool[i];
				if (recipeSlotUI.resourceType == null)
				{
					Debug.LogError(string.Format("slot{0} set with null resource type!", recipeSlotUI), recipeSlotUI);
				}
				else
				{
					SchematicsRecipeData recipeData;
					bool flag = PlayerCrafting.GetHandcraftingRecipe(recipeSlotUI.resourceType, out recipeData);
					int num = Player.instance.crafting.GetMaxNumProducableResources(recipeSlotUI.resourceType);
					// Free resources override the producible count with a full stack's worth of
					// crafts and always show as unlocked.
					if (instance.IsResourceFreeToCraft(recipeSlotUI.resourceType.uniqueId))
					{
						if (recipeData == null)
						{
							recipeData = instance.GetSchematicsRecipeDataById(instance.GetRecipeForDisplayResource(recipeSlotUI.resourceType.uniqueId));
						}
						flag = true;
						num = recipeData.outputTypes[0].maxStackCount / recipeData.outputQuantities[0];
					}
					recipeSlotUI.Set(recipeSlotUI.recipeData, recipeSlotUI.resourceType, num, flag);
				}
			}
		}
		this._needRebuildList = false;
	}

	/// <summary>
	/// Resets all layout cursors and pools, collects the current tab's resources from known recipes
	/// and freely unlocked assembler recipes, and sorts them. It then lays out a header each time
	/// the header type changes, followed by slots in 8-column rows.
	/// </summary>
	private void RebuildLayout()
	{
		this._numHeaderRowsUsed = 0;
		this._numSlotRows = 0;
		this._numSlotsUsed = 0;
		this._numEmptyBackdropsUsed = 0;
		this._curHeight = 0f;
		this._curPlacementIndex = 0;
		this._curResInfoList.Clear();
		this._slotsIndices.Clear();
		GameDefines instance = GameDefines.instance;
		foreach (SchematicsRecipeData schematicsRecipeData in TechTreeState.instance.knownRecipes)
		{
			this._resListForCurRecipe.Clear();
			if (instance.GetDisplayResourcesForRecipe(schematicsRecipeData.uniqueId, this._resListForCurRecipe))
			{
				for (int i = 0; i < this._resListForCurRecipe.Count; i++)
				{
					ResourceInfo resourceInfo = this._resListForCurRecipe[i];
					if (resourceInfo.headerType.filterTag == this.filterUI.currentTag)
					{
						this._curResInfoList.Add(resourceInfo);
					}
				}
			}
		}
		foreach (SchematicsRecipeData schematicsRecipeData2 in instance.GetPossibleRecipes(CraftingMethod.Assembler, int.MaxValue, int.MaxValue, false))
		{
			if (instance.IsRecipeFreelyUnlocked(schematicsRecipeData2.uniqueId))
			{
				this._resListForCurRecipe.Clear();
				if (instance.GetDisplayResourcesForRecipe(schematicsRecipeData2.uniqueId, this._resListForCurRecipe))
				{
					for (int j = 0; j < this._resListForCurRecipe.Count; j++)
					{
						ResourceInfo resourceInfo2 = this._resListForCurRecipe[j];
						if (resourceInfo2.headerType.filterTag == this.filterUI.currentTag && !this._curResInfoList.Contains(resourceInfo2))
						{
							this._curResInfoList.Add(resourceInfo2);
						}
					}
				}
			}
		}
		int num = -1;
		// Sorting groups resources by header priority first, so a header row is emitted once per
		// run of the same header id.
		this._curResInfoList.Sort(this._resInfoSorter);
		for (int k = 0; k < this._curResInfoList.Count; k++)
		{
			ResourceInfo resourceInfo3 = this._curResInfoList[k];
			SchematicsRecipeData schematicsRecipeDataById = instance.GetSchematicsRecipeDataById(instance.GetRecipeForDisplayResource(resourceInfo3.uniqueId));
			if (resourceInfo3.headerType.uniqueId != num)
			{
				num = resourceInfo3.headerType.uniqueId;
				this.AddHeader(resourceInfo3.headerType);
			}
			this.AddSlot(schematicsRecipeDataById, resourceInfo3);
		}
		// Pads the last row, so the _slotsIndices count is a multiple of 8 before the row count is
		// derived from it.
		this.FinishPreviousRow();
		// Pooled objects beyond this build's count are only deactivated, never destroyed, so later
		// builds can reuse them.
		for (int l = this._numSlotsUsed; l < this._slotsPool.Count; l++)
		{
			WELVEREL_Utils.ToggleActive(this._slotsPool[l].gameObject, false);
		}
		for (int m = this._numHeaderRowsUsed; m < this._headerRowsPool.Count; m++)
		{
			WELVEREL_Utils.ToggleActive(this._headerRowsPool[m].gameObject, false);
		}
		for (int n = this._numEmptyBackdropsUsed; n < this._emptyBackdropsPool.Count; n++)
		{
			WELVEREL_Utils.ToggleActive(this._emptyBackdropsPool[n].gameObject, false);
		}
		Vector2 sizeDelta = this.content.sizeDelta;
		sizeDelta.y = this._curHeight;
		this.content.sizeDelta = sizeDelta;
		// At least one row is kept even when the tab is empty, so SetCoords and the y-wrap still
		// have a range to work in.
		this._numSlotRows = Math.Max(1, this._slotsIndices.Count / NUM_COLUMNS);
		float savedScroll;
		// A tab never visited before starts at the top (scrollbar 1).
		if (!this._tabScrollPositions.TryGetValue(this.selectedFilterIndex, out savedScroll))
		{
			savedScroll = 1f;
		}
		this.scrollbar.value = savedScroll;
		// A selection past the end of the new grid, e.g. after switching to a shorter tab, falls
		// back to the first cell.
		if (this.selectedIndex >= this._slotsIndices.Count)
		{
			this._selectedCoords = Vector2Int.zero;
		}
		this.UpdateSelectionState();
		float y = this.viewport.rect.size.y;
		if (this._curHeight <= y)
		{
			this.scrollbar.value = 1f;
			this.content.anchoredPosition = Vector2.zero;
		}
		else if (FlowManager.instance.useController)
		{
			this.scrollbar.value = this._targetScroll;
		}
	}

	/// <summary>
	/// Starts a new row when the current one is full. Example: after a header (height 28), the
	/// ninth slot moves placement back to 0 and height to 114, so it sits at (0, -114).
	/// </summary>
	private RecipeSlotUI AddSlot(SchematicsRecipeData recipe, ResourceInfo res)
	{
		if (this._curPlacementIndex >= NUM_COLUMNS)
		{
			this._curPlacementIndex -= NUM_COLUMNS;
			this._curHeight += SLOT_HEIGHT;
		}
		// Recorded before GetNewRecipeSlot raises _numSlotsUsed, so the value is this slot's pool
		// index.
		this._slotsIndices.Add(this._numSlotsUsed);
		RecipeSlotUI newRecipeSlot = this.GetNewRecipeSlot(recipe, res);
		newRecipeSlot.rect.anchoredPosition = new Vector2((float)this._curPlacementIndex * 86f, -this._curHeight);
		WELVEREL_Utils.ToggleActive(newRecipeSlot.gameObject, true);
		this._curPlacementIndex++;
		return newRecipeSlot;
	}

	/// <summary>
	/// Fills one grid cell with a pooled backdrop and records it as -1 in _slotsIndices, which is
	/// how selection code recognises padding.
	/// </summary>
	private RectTransform AddEmptySlotBackdrop()
	{
		RectTransform rectTransform;
		if (this._emptyBackdropsPool.Count <= this._numEmptyBackdropsUsed)
		{
			rectTransform = UnityEngine.Object.Instantiate<RectTransform>(this.emptySlotPrefab, this.backdropsParent);
			this._emptyBackdropsPool.Add(rectTransform);
			this._numEmptyBackdropsUsed = this._emptyBackdropsPool.Count;
		}
		else
		{
			rectTransform = this._emptyBackdropsPool[this._numEmptyBackdropsUsed++];
		}
		rectTransform.anchoredPosition = new Vector2((float)this._curPlacementIndex * 86f, -this._curHeight);
		WELVEREL_Utils.ToggleActive(rectTransform.gameObject, true);
		this._slotsIndices.Add(-1);
		this._curPlacementIndex++;
		return rectTransform;
	}

	/// <summary>
	/// Closes an open row by padding it to 8 cells and moving down one slot height. Example: 10
	/// slots after a header add 6 backdrops and raise height from 114 to 200; with no open row
	/// nothing changes.
	/// </summary>
	private void FinishPreviousRow()
	{
		if (this._curPlacementIndex != 0)
		{
			while (this._slotsIndices.Count % NUM_COLUMNS > 0)
			{
				this.AddEmptySlotBackdrop();
			}
			this._curHeight += SLOT_HEIGHT;
			this._curPlacementIndex = 0;
		}
	}

	/// <summary>
	/// A header always starts below a finished row and takes 28 units before the next slot row.
	/// </summary>
	private void AddHeader(SchematicsSubHeader headerType)
	{
		this.FinishPreviousRow();
		RecipeGroupUI newRecipeGroup = this.GetNewRecipeGroup(headerType);
		newRecipeGroup.rect.anchoredPosition = new Vector2(0f, -this._curHeight);
		this._curHeight += GROUP_HEADER_HEIGHT;
	}

	/// <summary>
	/// Open sets isOpen before the hard Refresh, because Refresh returns early while the page is
	/// closed.
	/// </summary>
	public void Open()
	{
		this.isOpen = true;
		this.Refresh(true);
		this.renderCamera.enabled = true;
	}

	/// <summary>
	/// Closing also drops any pending clear confirmation, so reopening never shows it.
	/// </summary>
	public void Close()
	{
		this.isOpen = false;
		this._confirmClearOpen = false;
		this._wasConfirmClearOpen = false;
		this.renderCamera.enabled = false;
	}

	[SerializeField]
	private Color producesPowerColor = Color.green;

	[SerializeField]
	private Color takesPowerColor = Color.red;

	[SerializeField]
	private CanvasGroup mainMask;

	[SerializeField]
	private Camera renderCamera;

	[SerializeField]
	private RawImage renderImage;

	[SerializeField]
	private TabFilterUI filterUI;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup highlightCursor;

	[SerializeField]
	private RectTransform highlightCursorXfm;

	[SerializeField]
	private RectTransform emptySlotPrefab;

	[SerializeField]
	private RecipeSlotUI recipeSlotPrefab;

	[SerializeField]
	private RecipeGroupUI recipeGroupPrefab;

	[Space(10f)]
	[SerializeField]
	private RectTransform viewport;

	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private RectTransform backdropsParent;

	[SerializeField]
	private Scrollbar scrollbar;

	[Space(10f)]
	[SerializeField]
	private InventoryAndCraftingUI combinedMenuUI;

	[SerializeField]
	private MouseInteraction inventorySectionMouseover;

	[Header("Button Prompts")]
	[SerializeField]
	private ButtonPromptUI craft1Prompt;

	[SerializeField]
	private ButtonPromptUI craft5Prompt;

	[SerializeField]
	private ButtonPromptUI craftAllPrompt;

	[SerializeField]
	private ButtonPromptUI mkCraft1Prompt;

	[SerializeField]
	private ButtonPromptUI mkCraft5Prompt;

	[SerializeField]
	private ButtonPromptUI mkCraftAllPrompt;

	[SerializeField]
	private ButtonPromptUI mkAssignToPrimarySlotPrompt;

	[SerializeField]
	private ButtonPromptUI mkAssignToSecondarySlotPrompt;

	[SerializeField]
	private ButtonPromptUI clearQueuePrompt;

	[SerializeField]
	private ButtonPromptUI changeTabsPrompt;

	[Space(10f)]
	[SerializeField]
	private CanvasGroup canCraftInMenuGroup;

	[SerializeField]
	private OnlyCraftableInUI onlyCraftableMessage;

	[Space(10f)]
	[Header("Inspector")]
	[SerializeField]
	private CanvasGroup inspectorMask;

	[SerializeField]
	private CanvasGroup inspectorContentMask;

	[SerializeField]
	private CanvasGroup inspectorNoRecipeMask;

	[SerializeField]
	private CanvasGroup inspectorRawMaterialsMask;

	[SerializeField]
	private CanvasGroup inspectorThreshableDisplayMask;

	[SerializeField]
	private CanvasGroup inspectorIngredientsHeaderMask;

	[SerializeField]
	private CanvasGroup cancelCraftingButton;

	[SerializeField]
	private TextMeshProUGUI resourceName;

	[SerializeField]
	private TextMeshProUGUI resourceDescription;

	[SerializeField]
	private TextMeshProUGUI canCraftQuantity;

	[SerializeField]
	private TextMeshProUGUI craftTimeDuration;

	[SerializeField]
	private TextMeshProUGUI rawCraftTimeDuration;

	[SerializeField]
	private Image resourceIcon;

	[SerializeField]
	private List<RecipeListIngredientUI> ingredientListUnits;

	[SerializeField]
	private List<ResourceSlotUI> rawIngredientListUnits;

	[Header("Queue Clearing")]
	[SerializeField]
	private CanvasGroup clearQueueConfirm;

	[Header("Power Info")]
	[SerializeField]
	private CanvasGroup poweredCG;

	[SerializeField]
	private TextMeshProUGUI powerInfoTitle;

	[SerializeField]
	private TextMeshProUGUI powerInfoText;

	public bool hasMouseOver;

	private bool _confirmClearOpen;

	private bool _wasConfirmClearOpen;

	/// <summary>
	/// In seconds; divided by stick magnitude, so weaker tilts repeat more slowly.
	/// </summary>
	private float joystickLongWait = 0.3f;

	private float joystickShortWait = 0.12f;

	private float joystickThreshold = 0.3f;

	private float leftJoystickStartTime;

	private float rightJoystickStartTime;

	/// <summary>
	/// True once the initial long wait has passed and the held direction is repeating at the short
	/// interval.
	/// </summary>
	private bool leftJoystickUseShortWait;

	private Direction_4Way lastLeftStickDirection;

	private Direction_4Way lastRightStickDirection;

	private int selectedFilterIndex;

	private bool _needRebuildList = true;

	private RecipePageUI.DisplayResourceSorter _resInfoSorter = new RecipePageUI.DisplayResourceSorter();

	private List<ResourceInfo> _curResInfoList = new List<ResourceInfo>();

	private readonly List<ResourceInfo> _resListForCurRecipe = new List<ResourceInfo>();

	/// <summary>
	/// One entry per grid cell in row-major order: an index into _slotsPool, or -1 for a padding
	/// backdrop.
	/// </summary>
	private List<int> _slotsIndices = new List<int>();

	private List<RecipeSlotUI> _slotsPool = new List<RecipeSlotUI>();

	private List<RectTransform> _emptyBackdropsPool = new List<RectTransform>();

	private List<RecipeGroupUI> _headerRowsPool = new List<RecipeGroupUI>();

	/// <summary>
	/// Running y offset while laying out; after RebuildLayout it is the total content height.
	/// </summary>
	private float _curHeight;

	private int _numSlotRows = 1;

	/// <summary>
	/// Column where the next slot or backdrop goes, 0 to 8; 8 means the row is full and AddSlot
	/// wraps.
	/// </summary>
	private int _curPlacementIndex;

	/// <summary>
	/// Count of active entries at the front of _slotsPool; entries past it are pooled and hidden.
	/// </summary>
	private int _numSlotsUsed;

	private int _numHeaderRowsUsed;

	private int _numEmptyBackdropsUsed;

	/// <summary>
	/// Controller-mode scrollbar goal that UpdateCraftingPage eases toward; 1 is the top.
	/// </summary>
	private float _targetScroll = 1f;

	private Vector2Int _selectedCoords = new Vector2Int(0, 0);

	private const float GROUP_HEADER_HEIGHT = 28f;

	private const float SLOT_HEIGHT = 86f;

	private const int NUM_COLUMNS = 8;

	[NonSerialized]
	public bool hasFocus;

	private bool isOpen;

	/// <summary>
	/// Scrollbar value per filter tab index, written by SetTabIndex and read back by RebuildLayout.
	/// </summary>
	private Dictionary<int, float> _tabScrollPositions = new Dictionary<int, float>();

	public class DisplayResourceSorter : IComparer<ResourceInfo>
	{
		/// <summary>
		/// Nulls sort last; otherwise entries with different header ids order by header priority,
		/// and those with the same header id by their own sortPriority, lower first.
		/// </summary>
		public int Compare(ResourceInfo a, ResourceInfo b)
		{
			if (a == null)
			{
				if (b == null)
				{
					return 0;
				}
				return 1;
			}
			else
			{
				if (b == null)
				{
					return -1;
				}
				if (a.headerType.uniqueId != b.headerType.uniqueId)
				{
					return a.headerType.priority.CompareTo(b.headerType.priority);
				}
				return a.sortPriority.CompareTo(b.sortPriority);
			}
		}
	}
}
