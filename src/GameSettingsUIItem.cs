/*
 * Controls one settings row bound to a GameModeItem, showing its label, an override toggle and,
 * for Slider settings, a value slider with a default marker. For Checkbox settings the toggle
 * holds the value itself. For other types the toggle acts as an enable switch, and the slider can
 * be dragged only while it is on. Default values come from the menu's selected preset when that
 * preset overrides the setting, otherwise from the item. Every state change ends in
 * UpdateVisualState, which recomputes tints, alpha and indicators from IsSelected and
 * IsOverrideActive. SetItem must be called first, because almost every member reads SettingsItem
 * and _menu.
 */
using System;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsUIItem : MonoBehaviour
{
	/// <summary>
	/// Colours for one graphic. Highlighted is used only when its alpha is above zero, so a
	/// transparent Highlighted falls back to Overridden or Normal.
	/// </summary>
	[Serializable]
	private struct GraphicToTint
	{
		public Graphic GraphicsToTint;

		public Color Normal;

		public Color Overridden;

		public Color Highlighted;
	}

	[SerializeField]
	private MouseInteraction m_mouseInteraction;

	[SerializeField]
	private TextMeshProUGUI m_label;

	[SerializeField]
	private ToggleUI m_overrideToggle;

	[SerializeField]
	private GameObject m_showWhenSelected;

	[SerializeField]
	private GameObject[] m_sliderValueArrows;

	[Header("Settings Slider")]
	[SerializeField]
	private CanvasGroup m_canvasGroupWhenInactive;

	[SerializeField]
	private SliderUI m_settingsSlider;

	[SerializeField]
	private RectTransform m_settingsSliderDefaultValue;

	[Header("DEBUG")]
	[SerializeField]
	private GameObject m_showWhenNotImplemented;

	[SerializeField]
	private GraphicToTint[] m_graphicsToTint = new GraphicToTint[0];

	[SerializeField]
	private float m_alphaWhenInactive = 0.5f;

	private NewGameUI _menu;

	public GameModeItem SettingsItem { get; private set; }

	public bool IsSelected { get; private set; }

	public bool HasFocus { get; private set; }

	public bool IsInteractable { get; private set; }

	public bool IsOverrideOn => m_overrideToggle.IsOn;

	public EGameModeSettingControlType ControlType => SettingsItem.ControlType;

	public bool IsOverrideActive
	{
		get
		{
			// For a checkbox, the override is active only when the toggle differs from the item's
			// default as converted by FloatToBool. A checkbox left at its default therefore counts
			// as not overridden.
			if (SettingsItem.ControlType == EGameModeSettingControlType.Checkbox)
			{
				return m_overrideToggle.IsOn != GameModeSetting.FloatToBool(SettingsItem.DefaultValue);
			}
			return m_overrideToggle.IsOn;
		}
	}

	public bool IsDifferentFromPreset
	{
		get
		{
			float value = GetValue();
			bool isInPreset;
			float defaultValue = GetDefaultValue(out isInPreset);
			// For sliders, a mismatch between whether the preset overrides this setting and the
			// toggle state counts as a difference even when the values are equal.
			if (ControlType == EGameModeSettingControlType.Slider && isInPreset != m_overrideToggle.IsOn)
			{
				return true;
			}
			// Uses an approximate comparison so float rounding in the slider value does not
			// register as a change.
			return !Mathf.Approximately(defaultValue, value);
		}
	}

	public event Action<GameSettingsUIItem> OnSelected;

	public event Action<GameSettingsUIItem> OnDeselected;

	public event Action<GameSettingsUIItem> OnOverridden;

	public void SetItem(NewGameUI menu, GameModeItem item)
	{
		_menu = menu;
		SettingsItem = item;
		if (Application.isEditor)
		{
			base.gameObject.name = "Settings: " + item.DisplayName;
		}
		WELVEREL_Utils.SetLocFormatString(m_label, item.DisplayName);
		m_mouseInteraction.SetCallbacks(OnPlayerMouseEnter, OnPlayerMouseExit, null, null, null, null);
		// A checkbox whose default is exactly 1 starts ticked, while every other row starts with
		// the toggle off.
		if (item.ControlType == EGameModeSettingControlType.Checkbox && item.DefaultValue == 1f)
		{
			m_overrideToggle.Set(state: true);
		}
		else
		{
			m_overrideToggle.Set(state: false);
		}
		// Each SetItem call adds another handler to the toggle.
		m_overrideToggle.OnToggle += OnOverrideToggleChanged;
		if (item.ControlType == EGameModeSettingControlType.Slider)
		{
			SetupUISlider(item);
			m_settingsSlider.gameObject.SetActive(value: true);
		}
		else
		{
			m_settingsSlider.gameObject.SetActive(value: false);
		}
		m_showWhenNotImplemented.SetActive(!item.isImplemented);
		// Slider arrows start hidden. UpdateVisualState shows them only on a selected, overridden
		// slider row while the mouse is in use.
		for (int i = 0; i < m_sliderValueArrows.Length; i++)
		{
			m_sliderValueArrows[i].SetActive(value: false);
		}
		// SetIsInteractable enables the slider, and UpdateVisualState then resets its interactable
		// flag to IsOverrideActive, so this order decides the final slider state.
		SetIsInteractable(isInteractable: true);
		UpdateVisualState();
	}

	public void SetIsInteractable(bool isInteractable)
	{
		IsInteractable = isInteractable;
		m_overrideToggle.toggle.interactable = IsInteractable;
		m_settingsSlider.slider.interactable = IsInteractable;
	}

	public void SetIsSelected(bool isSelected)
	{
		IsSelected = isSelected;
		UpdateVisualState();
		if (isSelected)
		{
			this.OnSelected?.Invoke(this);
			return;
		}
		// Deselection also clears HasFocus before OnDeselected fires.
		HasFocus = false;
		this.OnDeselected?.Invoke(this);
	}

	public void SetIsOverrideOn(bool isOn)
	{
		m_overrideToggle.Set(isOn);
	}

	public float GetValue()
	{
		// Checkbox rows report their toggle as a float. Dropdown rows report the preset or item
		// default. Any other control type yields 0.
		return SettingsItem.ControlType switch
		{
			EGameModeSettingControlType.Checkbox => GameModeSetting.BoolToFloat(m_overrideToggle.IsOn), 
			EGameModeSettingControlType.Dropdown => GetDefaultValue(out var _), 
			EGameModeSettingControlType.Slider => m_settingsSlider.slider.value, 
			_ => 0f, 
		};
	}

	public void ResetToDefault()
	{
		// Rows that are not interactable keep their current values.
		if (!IsInteractable)
		{
			return;
		}
		float defaultValue = GetDefaultValue(out var isInPreset);
		if (SettingsItem.ControlType == EGameModeSettingControlType.Checkbox)
		{
			// The WithoutNotify setters are used, and the visuals are refreshed explicitly at the
			// end instead.
			m_overrideToggle.SetWithoutNotify(GameModeSetting.FloatToBool(defaultValue));
		}
		else
		{
			if (SettingsItem.ControlType == EGameModeSettingControlType.Slider)
			{
				m_settingsSlider.SetWithoutNotify(defaultValue);
			}
			// For non-checkbox rows, the toggle is turned on exactly when the selected preset
			// overrides this setting.
			m_overrideToggle.SetWithoutNotify(isInPreset);
		}
		UpdateVisualState();
	}

	public void TryToggleOverrideByPlayer()
	{
		if (!IsInteractable)
		{
			AudioManager.TryPlayOneShot(AudioDefines.instance.error);
			return;
		}
		// Flips the current toggle state, playing the on or off sound to match the new state.
		bool flag = !m_overrideToggle.IsOn;
		AudioManager.TryPlayOneShot(flag ? AudioDefines.instance.mainMenu_ToggleOn : AudioDefines.instance.mainMenu_ToggleOff);
		SetIsOverrideOn(flag);
	}

	public void ControllerNavigationHorizontal(int direction)
	{
		// Stepping applies only to interactable slider rows whose override is active. Any other
		// row ignores horizontal input.
		if (ControlType != EGameModeSettingControlType.Slider || !IsOverrideActive || !IsInteractable)
		{
			return;
		}
		m_settingsSlider.StepValue(direction);
	}

	public float GetDefaultValue(out bool isInPreset)
	{
		GameModePreset selectedPreset = _menu.SelectedPreset;
		float value;
		// With no preset selected, or a preset that does not override this setting, the item's own
		// default is returned with isInPreset false.
		if (selectedPreset != null && selectedPreset.TryGetOverrideForType(SettingsItem.Setting, out value))
		{
			isInPreset = true;
			return value;
		}
		isInPreset = false;
		return SettingsItem.DefaultValue;
	}

	private void OnOverrideToggleChanged(bool _)
	{
		UpdateVisualState();
		this.OnOverridden?.Invoke(this);
	}

	private void UpdateVisualState()
	{
		// The slider can be dragged only while the override is active, whatever SetIsInteractable
		// set earlier.
		m_settingsSlider.slider.interactable = IsOverrideActive;
		GraphicToTint[] array = m_graphicsToTint;
		for (int i = 0; i < array.Length; i++)
		{
			GraphicToTint graphicToTint = array[i];
			// Priority is Highlighted (when selected and its alpha is above zero), then Overridden
			// when the override is active, then Normal.
			graphicToTint.GraphicsToTint.color = ((IsSelected && graphicToTint.Highlighted.a > 0f) ? graphicToTint.Highlighted : (IsOverrideActive ? graphicToTint.Overridden : graphicToTint.Normal));
		}
		// Rows without an active override are dimmed to m_alphaWhenInactive.
		m_canvasGroupWhenInactive.alpha = (IsOverrideActive ? 1f : m_alphaWhenInactive);
		m_showWhenSelected.gameObject.SetActive(IsSelected);
		if (SettingsItem.ControlType == EGameModeSettingControlType.Slider)
		{
			// Arrows are for mouse users only. With a controller, horizontal input steps the
			// slider through ControllerNavigationHorizontal instead.
			bool flag = IsSelected && IsOverrideActive && !FlowManager.instance.useController;
			for (int j = 0; j < m_sliderValueArrows.Length; j++)
			{
				m_sliderValueArrows[j].SetActive(flag);
			}
		}
	}

	private void OnPlayerMouseEnter()
	{
		if (!FlowManager.instance.useController)
		{
			SetIsSelected(isSelected: true);
		}
	}

	private void OnPlayerMouseExit()
	{
		if (!FlowManager.instance.useController)
		{
			SetIsSelected(isSelected: false);
		}
	}

	private string FormatSliderValue(float value)
	{
		// Each comma in the formatted value is wrapped in a TextMeshPro mspace tag, which gives it
		// a fixed 0.3em advance.
		return SettingsItem.GetFormattedValue(value).Replace(",", "<mspace=0.3em>,</mspace>");
	}

	private void SetupUISlider(GameModeItem item)
	{
		m_settingsSlider.slider.minValue = item.MinValue;
		m_settingsSlider.slider.maxValue = item.MaxValue;
		// Integral increments switch the slider to whole numbers. For example, 5 % 1 = 0 gives
		// true, while 0.25 gives false.
		m_settingsSlider.slider.wholeNumbers = item.ValueIncrements % 1f == 0f;
		// A zero increment falls back to a step multiplier of 0.1 and logs an error naming the
		// setting.
		if (Mathf.Approximately(item.ValueIncrements, 0f))
		{
			Debug.LogError("Trying to set Slider step multiplier of 0! Setting instead to 0.1f. Setting=" + item.DisplayName);
			m_settingsSlider.SetStepMultiplier(0.1f);
		}
		else
		{
			m_settingsSlider.SetStepMultiplier(item.ValueIncrements);
		}
		m_settingsSlider.SetCustomValueFormatString(FormatSliderValue);
		m_settingsSlider.SetWithoutNotify(item.DefaultValue);
		// Moves the default marker one position earlier among its siblings, which changes its draw
		// order relative to them.
		m_settingsSliderDefaultValue.SetSiblingIndex(m_settingsSliderDefaultValue.GetSiblingIndex() - 1);
		// The marker is anchored at the default's fraction of the range. For example, min 0, max
		// 200 and default 50 give 0.25, a quarter of the way along.
		float num = Mathf.InverseLerp(item.MinValue, item.MaxValue, item.DefaultValue);
		m_settingsSliderDefaultValue.anchorMin = new Vector2(num, m_settingsSliderDefaultValue.anchorMin.y);
		m_settingsSliderDefaultValue.anchorMax = new Vector2(num, m_settingsSliderDefaultValue.anchorMax.y);
		// The slider starts locked, and UpdateVisualState unlocks it once the override is active.
		m_settingsSlider.slider.interactable = false;
	}
}
