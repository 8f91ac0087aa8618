/*
 * Shows or hides a player name text from the PlayerNames setting whenever SettingsMenu reports
 * that it changed. Start only registers, so the text keeps its initial visibility until the first
 * notification.
 */
using TMPro;
using UnityEngine;

public class PlayerNameSettingsUpdater : MonoBehaviour
{
	[SerializeField]
	private TextMeshPro playerNameText;

	private void Start()
	{
		SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.PlayerNames, OnPlayerNamesChanged);
	}

	private void OnDestroy()
	{
		SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.PlayerNames, OnPlayerNamesChanged);
	}

	public void OnPlayerNamesChanged()
	{
		playerNameText.enabled = SettingsMenu.GetBoolSettingValue(SettingsOptions.PlayerNames);
	}
}
