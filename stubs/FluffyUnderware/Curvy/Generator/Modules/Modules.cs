// Stands in for Curvy Splines' generator modules (FluffyUnderware.Curvy.Generator.Modules): the spline rasterized to a path, a spot at each path point, a game object made at each spot through a prefab pool; each holds its output (a new one each run).
using System.Collections.Generic;
using FluffyUnderware.DevTools;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator.Modules
{
	public class BuildRasterizedPath : CGModule
	{
		public CGPath Path = new CGPath();

		/// <summary>The spline it reads (the prefab's link).</summary>
		public CurvySpline Spline;

		/// <summary>The spline's Bezier pieces sampled at most half a metre apart (by their handle polygon), in the generator's space: directions along the path, up as the normal, distances relative to its length.</summary>
		internal override void Run(CurvyGenerator generator)
		{
			List<Vector3> points = new List<Vector3>();
			CurvySplineSegment[] cps = Spline.ControlPoints;
			for (int i = 0; i + 1 < cps.Length; i++)
			{
				Vector3 p0 = cps[i].transform.position, p1 = cps[i].HandleOutPosition, p2 = cps[i + 1].HandleInPosition, p3 = cps[i + 1].transform.position;
				int n = Mathf.Max(1, Mathf.CeilToInt(((p1 - p0).magnitude + (p2 - p1).magnitude + (p3 - p2).magnitude) / 0.5f));
				for (int k = i == 0 ? 0 : 1; k <= n; k++)
				{
					float t = (float)k / n, u = 1f - t;
					points.Add(generator.transform.InverseTransformPoint(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3));
				}
			}
			int count = points.Count;
			Vector3[] directions = new Vector3[count], normals = new Vector3[count];
			float[] distances = new float[count];
			float length = 0f;
			for (int k = 0; k < count; k++)
			{
				if (k > 0)
					length += (points[k] - points[k - 1]).magnitude;
				distances[k] = length;
				directions[k] = (points[Mathf.Min(k + 1, count - 1)] - points[Mathf.Max(k - 1, 0)]).normalized;
				normals[k] = Vector3.up;
			}
			for (int k = 0; k < count; k++)
				distances[k] = length > 0f ? distances[k] / length : 0f;
			Path = new CGPath
			{
				Positions = new SubArray<Vector3>(points.ToArray(), count),
				Directions = new SubArray<Vector3>(directions, count),
				Normals = new SubArray<Vector3>(normals, count),
				RelativeDistances = new SubArray<float>(distances, count),
				Length = length,
			};
		}
	}

	public class BuildVolumeSpots : CGModule
	{
		public CGSpots SimulatedSpots = new CGSpots();

		/// <summary>The path it reads (the prefab's link).</summary>
		public BuildRasterizedPath Path;

		/// <summary>A spot at each point of the path.</summary>
		internal override void Run(CurvyGenerator generator)
		{
			SubArray<Vector3> points = Path.Path.Positions;
			CGSpot[] spots = new CGSpot[points.Count];
			for (int i = 0; i < points.Count; i++)
				spots[i] = new CGSpot { Position = points.Array[i] };
			SimulatedSpots = new CGSpots { Spots = new SubArray<CGSpot>(spots, points.Count) };
		}
	}

	public class CGGameObjectResourceCollection
	{
		public List<Transform> Items = new List<Transform>();
	}

	public class CreateGameObject : CGModule
	{
		public CGGameObjectResourceCollection GameObjects = new CGGameObjectResourceCollection();

		/// <summary>The spots it reads and the pool that makes its objects (the prefab's links).</summary>
		public BuildVolumeSpots Spots;
		public PrefabPool Pool;

		/// <summary>One object at each spot, facing along the spots, under this module: those made before are moved there, more are made by the pool, the rest destroyed.</summary>
		internal override void Run(CurvyGenerator generator)
		{
			SubArray<CGSpot> spots = Spots.SimulatedSpots.Spots;
			List<Transform> items = GameObjects.Items.FindAll(item => item != null);
			Transform space = generator.transform;
			for (int i = 0; i < spots.Count; i++)
			{
				if (i == items.Count)
					items.Add(Pool.Create(transform).transform);
				Vector3 along = space.TransformDirection(spots.Array[Mathf.Min(i + 1, spots.Count - 1)].Position - spots.Array[Mathf.Max(i - 1, 0)].Position);
				items[i].SetPositionAndRotation(space.TransformPoint(spots.Array[i].Position), along == Vector3.zero ? space.rotation : Quaternion.LookRotation(along));
			}
			for (int i = items.Count - 1; i >= spots.Count; i--)
			{
				Destroy(items[i].gameObject);
				items.RemoveAt(i);
			}
			GameObjects = new CGGameObjectResourceCollection { Items = items };
		}
	}
}
