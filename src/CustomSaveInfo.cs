/*
 * Serializable holder for a save name, exposed read-only, defaulting to empty.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomSaveInfo
{
	public string saveName => _saveName;

	[SerializeField] private string _saveName = "";
}
