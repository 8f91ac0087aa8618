/*
 * Asset base giving an integer unique id, -1 until assigned.
 */
using UnityEngine;

public abstract class UniqueIdScriptableObject : ScriptableObject
{
	public int uniqueId = -1;
}
