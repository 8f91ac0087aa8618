using UnityEngine;

/// <summary>
/// A sprite with the name shown beside it.
/// </summary>
[System.Serializable]
public class NamedSprite
{
	public string displayName;

	public Sprite sprite;
}
