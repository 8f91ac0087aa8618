using UnityEngine;

/// <summary>
/// A set of sprites kept in one asset (GameDefines' resource sprite array).
/// </summary>
public class SpriteArray : ScriptableObject
{
}
