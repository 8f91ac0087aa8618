/*
 * Binds one settings row to a toggle, slider or dropdown control, picked by settingType. Init
 * stores the PlayerPrefs key and loads any saved value into the control, and a Register overload
 * subscribes to that control's change event. Each change is written to PlayerPrefs under the key,
 * saved, and then passed with the registered SettingsOptions to the caller's callback.
 */
using System;
using FMODUnity;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingUI : MonoBehaviour {
	[SerializeField]
	private CanvasGroup selectionCG;

	public enum SettingType {
		None,
		Toggle,
		Slider,
		Dropdown
	}

	public SettingType settingType;

	private bool IsSlider => settingType == SettingType.Slider;

	[ShowIf("IsSlider")]
	public SliderUI slider;

	private bool IsToggle => settingType == SettingType.Toggle;

	[ShowIf("IsToggle")]
	public ToggleUI toggle;

	private bool IsDropdown => settingType == SettingType.Dropdown;

	[ShowIf("IsDropdown")]
	public DropdownUI dropdown;

	public TextMeshProUGUI label;

	public RectTransform xfm;

	public CanvasGroup canvasGroup;

	public Image grayOverlay;

	public CanvasGroup hintTextCG;

	private Action<SettingsOptions, bool> onToggleChangeCB;

	private Action<SettingsOptions, float> onSliderChangeCB;

	private Action<SettingsOptions, string> onDropdownChangeCB;

	private SettingsOptions setting;

	private string playerPrefsKey;

	/// <summary>
	/// If the key is null, empty or not stored yet, the control keeps its current value. Changes
	/// that come before Init are not persisted, because the handlers skip saving while the key is
	/// empty.
	/// </summary>
	public void Init(string prefsKey) {
		playerPrefsKey = prefsKey;
		if (string.IsNullOrEmpty(playerPrefsKey) || !PlayerPrefs.HasKey(playerPrefsKey))
			return;

		switch (settingType) {
			case SettingType.Toggle:
				// Toggles are stored as ints: 1 reads back as true, and 0 or any other number as
				// false.
				toggle?.Set(PlayerPrefs.GetInt(playerPrefsKey) == 1);
				break;
			case SettingType.Slider:
				slider?.Set(PlayerPrefs.GetFloat(playerPrefsKey));
				break;
			case SettingType.Dropdown:
				dropdown?.Set(PlayerPrefs.GetString(playerPrefsKey));
				break;
		}
	}

	/// <summary>
	/// Removing the handler before adding it stops a repeated Register from firing the callback
	/// twice per change. Every overload overwrites setting, so the last Register call decides which
	/// option gets reported.
	/// </summary>
	public void Register(SettingsOptions settingOption, Action<SettingsOptions, bool> onChangeCB) {
		onToggleChangeCB = onChangeCB;
		setting = settingOption;
		if (toggle != null) {
			toggle.OnToggle -= OnToggleChange;
			toggle.OnToggle += OnToggleChange;
		}
	}

	public void Register(SettingsOptions settingOption, Action<SettingsOptions, float> onChangeCB) {
		onSliderChangeCB = onChangeCB;
		setting = settingOption;
		if (slider != null) {
			slider.OnChange -= OnSliderChange;
			slider.OnChange += OnSliderChange;
		}
	}

	public void Register(SettingsOptions settingOption, Action<SettingsOptions, string> onChangeCB) {
		onDropdownChangeCB = onChangeCB;
		setting = settingOption;
		if (dropdown != null) {
			dropdown.OnSelection -= OnDropDownChange;
			dropdown.OnSelection += OnDropDownChange;
		}
	}

	/// <summary>
	/// The value is saved before the callback runs, so a callback that reads PlayerPrefs already
	/// sees the new value.
	/// </summary>
	private void OnToggleChange(bool newValue) {
		if (!string.IsNullOrEmpty(playerPrefsKey)) {
			PlayerPrefs.SetInt(playerPrefsKey, newValue ? 1 : 0);
			PlayerPrefs.Save();
		}

		onToggleChangeCB?.Invoke(setting, newValue);
	}

	private void OnSliderChange(float newValue) {
		if (!string.IsNullOrEmpty(playerPrefsKey)) {
			PlayerPrefs.SetFloat(playerPrefsKey, newValue);
			PlayerPrefs.Save();
		}

		onSliderChangeCB?.Invoke(setting, newValue);
	}

	/// <summary>
	/// The index is ignored, and the option text is what gets stored and reported.
	/// </summary>
	private void OnDropDownChange(int index, string newValue) {
		if (!string.IsNullOrEmpty(playerPrefsKey)) {
			PlayerPrefs.SetString(playerPrefsKey, newValue);
			PlayerPrefs.Save();
		}

		onDropdownChangeCB?.Invoke(setting, newValue);
	}

	public void SetGreyedOut(bool isGreyedOut) {
		grayOverlay.enabled = isGreyedOut;
		WELVEREL_Utils.ToggleAlpha(hintTextCG, isGreyedOut);
	}

	public void SetSelected(bool isSelected) {
		WELVEREL_Utils.ToggleAlpha(selectionCG, isSelected);
	}

	/// <summary>
	/// Only slider rows are refreshed here. If nothing was saved under the key, GetFloat returns 0.
	/// </summary>
	public void RefreshValueFromPlayerPrefs() {
		if (string.IsNullOrEmpty(playerPrefsKey)) {
			return;
		}

		if (slider != null) {
			slider.SetWithoutNotify(PlayerPrefs.GetFloat(playerPrefsKey));
		}
	}

	public void RefreshText() {
		switch (settingType) {
			case SettingType.None:
			case SettingType.Slider:
				break;
			case SettingType.Toggle:
				break;
			case SettingType.Dropdown:
				dropdown.RefreshText();
				break;
		}
	}

	/// <summary>
	/// Slider and None rows do nothing when selected. Toggle and dropdown rows pass the action on
	/// to their control.
	/// </summary>
	public void Select() {
		switch (settingType) {
			case SettingType.None:
			case SettingType.Slider:
				break;
			case SettingType.Toggle:
				toggle.Toggle();
				break;
			case SettingType.Dropdown:
				dropdown.ToggleList();
				break;
		}
	}
}
