/*
 * Asset data for a key item: its shown name and icon.
 */
using UnityEngine;

public class KeyItemData : UniqueIdScriptableObject
{
    public string displayName;
    public Sprite icon;
}
