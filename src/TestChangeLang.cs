/*
 * Debug helper that cycles the I2 Localization language with the L key, refreshing the main menu
 * if one is set, and restores the first language on quit.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class TestChangeLang : MonoBehaviour
{
	private List<string> langs;

	private int idx = 0;

	public MainMenuUI mainMenu;

	public void Start()
	{
		langs = LocalizationManager.GetAllLanguages(true);
		LocalizationManager.CurrentLanguage = langs[idx];
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.L))
		{
			// Wraps around, so with three languages idx goes 0, 1, 2, 0.
			idx = (idx + 1) % langs.Count;
			Debug.Log("Changing Language To " + langs[idx]);
			LocalizationManager.CurrentLanguage = langs[idx];
			if (mainMenu != null)
			{
				mainMenu.RefreshLocalization();
			}
		}
	}

	public void OnApplicationQuit()
	{
		LocalizationManager.CurrentLanguage = langs[0];
	}
}
