// Stands in for Curvy Splines' generator data (FluffyUnderware.Curvy.Generator): a rasterized path and volume spots; plain holders.
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
	public class CGPath
	{
		public SubArray<Vector3> Positions = new SubArray<Vector3>(new Vector3[0], 0);
		public SubArray<Vector3> Normals = new SubArray<Vector3>(new Vector3[0], 0);
		public SubArray<Vector3> Directions = new SubArray<Vector3>(new Vector3[0], 0);
		public SubArray<float> RelativeDistances = new SubArray<float>(new float[0], 0);
		public float Length;
	}

	public struct CGSpot
	{
		public Vector3 Position;
	}

	public class CGSpots
	{
		public SubArray<CGSpot> Spots = new SubArray<CGSpot>(new CGSpot[0], 0);

		public int Count => Spots.Count;
	}
}
