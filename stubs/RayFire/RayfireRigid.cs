// Stands in for RayFire's RayfireRigid (RayFire): the demolition component; nothing here demolishes.
using UnityEngine;

namespace RayFire
{
	public class RayfireRigid : MonoBehaviour
	{
	}
}
