// Stands in for Final IK's demo component SecondHandOnGun (RootMotion.Demos); it moves no bones.
using UnityEngine;

namespace RootMotion.Demos
{
	public class SecondHandOnGun : MonoBehaviour
	{
	}
}
