/*
 * Inspector tag recording an object's localization type, along with free-form notes.
 */
using I2.Loc;
using NaughtyAttributes;
using UnityEngine;

public class GDriveLocsObjectSetup : MonoBehaviour
{
	public enum LocsType
	{
		Static,
		Dynamic,
		None
	}

	public LocsType localizationType;

	[ResizableTextArea]
	public string notes;
}
