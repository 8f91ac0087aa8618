using UnityEngine;

/// <summary>
/// Sub-heading of a schematics category: its title, its sort priority and the category
/// (filterTag) it falls under.
/// </summary>
public class SchematicsSubHeader : UniqueIdScriptableObject {

	public string title;

	public int priority;

	public SchematicsHeader filterTag;
}
