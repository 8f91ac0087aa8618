/*
 * Unique-id asset holding a schematics section title and its sort order.
 */
using UnityEngine;

public class SchematicsHeader : UniqueIdScriptableObject {

	public string title;

	public int order;
}
