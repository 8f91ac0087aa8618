using UnityEngine;

/// <summary>
/// Marks a field that is only edited in prefab mode, not on instances in a scene.
/// </summary>
public class EditInPrefabModeOnlyAttribute : PropertyAttribute
{

}
