/*
 * Asset for one upgrade with display data, its unlock and values. Enable and Disable add it to or
 * remove it from the game's upgrade state, using upgradeType as the index.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Resources/Upgrade Info", fileName = "UpgradeInfo_")]
public class UpgradeInfo : UniqueIdScriptableObject
{
	public string displayName;

	public string description;

	public Sprite rawSprite;

	public Sprite sprite => rawSprite;

	public UpgradeType upgradeType;

	public Unlock unlock;

	public int value;

	public int value2;

	public void Enable()
	{
		GameState.instance.upgradeStates[(int)upgradeType].AddUpgrade(this);
	}

	public void Disable()
	{
		GameState.instance.upgradeStates[(int)upgradeType].RemoveUpgrade(this);
	}
}
