// Stands in for Unity's UnityEngine.Physics: ray and sphere casts and sphere and box overlaps test every enabled collider on an active object (layer mask and trigger flag as asked); nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		/// <summary>
		/// Always the collider's own transform; Unity gives the attached Rigidbody's transform when
		/// there is one.
		/// </summary>
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public int colliderInstanceID { get { return collider != null ? collider.GetInstanceID() : 0; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool queriesHitTriggers { get; set; } = true;

		/// <summary>Every hit of a ray (radius 0) or a moving sphere, nearest first; withInside keeps the colliders it starts in (at distance 0).</summary>
		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, bool withInside)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-8f || float.IsNaN(len)) return hits;
			Vector3 dir = direction / len;
			foreach (Collider c in Candidates(layerMask, q))
			{
				if (!c.Cast(origin, dir, radius, maxDistance, out float d, out Vector3 p, out Vector3 n, out bool inside)) continue;
				if (inside && !withInside) continue;
				hits.Add(inside ? new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c } : new RaycastHit { point = p, normal = n, distance = d, collider = c });
			}
			// Hits always come back nearest first, so RaycastAll, SphereCastAll and
			// RaycastNonAlloc are sorted here. Unity leaves the order of their results undefined.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		/// <summary>The enabled colliders of active objects in the layer mask, triggers as asked: those a query tests.</summary>
		static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			Collider.s_Enabled.RemoveWhere(c => c.m_Destroyed);
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Collider.s_Enabled)
			{
				GameObject go = c.gameObject;
				if (c.enabled && (!c.isTrigger || triggers) && (layerMask & (1 << go.layer)) != 0 && go.activeInHierarchy) found.Add(c);
			}
			return found;
		}

		/// <summary>The colliders that meet the points within radius of the box (centre, half sizes, rotation).</summary>
		static Collider[] Overlap(Vector3 center, Vector3 half, Quaternion rotation, float radius, int layerMask, QueryTriggerInteraction q)
		{
			OverlapShape s = new OverlapShape { center = center, half = half, rotation = rotation, radius = radius };
			Bounds b = s.bounds;
			return Candidates(layerMask, q).FindAll(c => c.bounds.Intersects(b) && c.Overlaps(s)).ToArray();
		}

		static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
			return hits.Count > 0;
		}

		static int Fill(List<RaycastHit> hits, RaycastHit[] results)
		{
			int n = System.Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo); }
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray(); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results); }
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results); }

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo); }
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray(); }
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Overlap(position, Vector3.zero, Quaternion.identity, radius, layerMask, queryTriggerInteraction); }
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { return Overlap(center, halfExtents, orientation, 0f, layerMask, queryTriggerInteraction); }
	}
}
