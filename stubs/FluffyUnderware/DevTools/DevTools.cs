// Stands in for Curvy's DevTools (FluffyUnderware.DevTools): a prefab pool (makes copies of its prefab and hands each to its create action) and line math.
using System;
using UnityEngine;

namespace FluffyUnderware.DevTools
{
	public class PrefabPool : MonoBehaviour
	{
		/// <summary>Called with each object the pool creates.</summary>
		public Action<GameObject> createAction;

		/// <summary>What the pool makes copies of (the prefab's link).</summary>
		public GameObject Prefab;

		/// <summary>A new copy of Prefab under parent, handed to createAction.</summary>
		internal GameObject Create(Transform parent)
		{
			GameObject made = (GameObject)Instantiate(Prefab, parent);
			createAction?.Invoke(made);
			return made;
		}
	}

	public static class DTMath
	{
		/// <summary>Squared distance from p to the segment l1-l2; frag is where along the segment (0..1) the nearest point lies.</summary>
		public static float LinePointDistanceSqr(Vector3 l1, Vector3 l2, Vector3 p, ref float frag)
		{
			float dx = l2.x - l1.x, dy = l2.y - l1.y, dz = l2.z - l1.z;
			float lenSq = dx * dx + dy * dy + dz * dz;
			float px = p.x - l1.x, py = p.y - l1.y, pz = p.z - l1.z;
			frag = lenSq > 0f ? (px * dx + py * dy + pz * dz) / lenSq : 0f;
			if (frag < 0f) frag = 0f;
			else if (frag > 1f) frag = 1f;
			float ex = px - frag * dx, ey = py - frag * dy, ez = pz - frag * dz;
			return ex * ex + ey * ey + ez * ez;
		}
	}
}
