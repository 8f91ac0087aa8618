using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene definition for scene handling.
/// </summary>
[CreateAssetMenu (fileName = "SceneList", menuName = "Defines/Scene List", order = 2)]
public class SceneList : ScriptableObject {

	/// <summary>
	/// Scenes are listed by name, in the order of the list.
	/// </summary>
	public List<string> sceneNames = new List<string> ();

}
