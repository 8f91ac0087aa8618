/*
 * Equipment with an empty per-frame update and no behaviour of its own.
 */
using UnityEngine;

public class SonarMap : Equipment
{
	protected override void OnUpdate()
	{
	}
}
