// Stands in for Unity's UnityEngine.Collider and its shapes: they hold their shape values and answer bounds, closest points, ray and sphere casts and overlap tests from them.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		bool m_Enabled = true;

		// The colliders made and not switched off since; the physics queries test those enabled on active objects.
		internal static readonly HashSet<Collider> s_Enabled = new HashSet<Collider>();

		protected Collider() { s_Enabled.Add(this); }

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				m_Enabled = value;
				if (value) s_Enabled.Add(this);
				else s_Enabled.Remove(this);
			}
		}

		public bool isTrigger { get; set; }

		// The shape in local space as a box (center and size); subclasses give theirs.
		internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.zero); }

		public Bounds bounds
		{
			get
			{
				Bounds lb = LocalBox();
				Transform t = transform;
				Vector3 c = lb.center, e = lb.extents;
				Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
					b.Encapsulate(t.TransformPoint(corner));
				}
				return b;
			}
		}

		public virtual Vector3 ClosestPoint(Vector3 position)
		{
			Transform t = transform;
			Bounds lb = LocalBox();
			Vector3 p = t.InverseTransformPoint(position);
			Vector3 min = lb.min, max = lb.max;
			Vector3 q = new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
			return t.TransformPoint(q);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!Cast(ray.origin, ray.direction.normalized, 0f, maxDistance, out float d, out Vector3 p, out Vector3 n, out bool inside) || inside) return false;
			hitInfo = new RaycastHit { point = p, normal = n, distance = d, collider = this };
			return true;
		}

		/// <summary>
		/// Where a sphere of that radius (0: a ray) moving from origin along dir (unit) first touches the shape within
		/// maxDistance: its distance, the touching point and the surface normal there. inside: it starts overlapping.
		/// This base tests the shape's local box (box colliders, meshes without triangles).
		/// </summary>
		internal virtual bool Cast(Vector3 origin, Vector3 dir, float radius, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool inside)
		{
			Bounds lb = LocalBox();
			Transform t = transform;
			Vector3 s = t.lossyScale;
			Vector3 h = Vector3.Scale(lb.extents, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))) + Vector3.one * radius;
			Quaternion r = t.rotation, inv = Quaternion.Inverse(r);
			Vector3 c = t.TransformPoint(lb.center);
			Vector3 o = inv * (origin - c), d = inv * dir;
			distance = 0f; point = origin; normal = Vector3.zero; inside = false;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 n = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-8f)
				{
					if (Mathf.Abs(o[i]) > h[i]) return false;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[i] = d[i] > 0 ? -1f : 1f; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax || tmax < 0f) return false;
			}
			if (tmin < 0f) { inside = true; return true; }
			if (tmin > maxDistance) return false;
			distance = tmin;
			normal = r * n;
			point = origin + dir * tmin - normal * radius;
			return true;
		}

		/// <summary>The point of the segment a-b nearest p.</summary>
		internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			return ab.sqrMagnitude > 0f ? a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : a;
		}

		/// <summary>Whether the shape meets an overlap query's shape. This base takes the shape as solid and convex, by its ClosestPoint (boxes, spheres, capsules, meshes without triangles).</summary>
		internal virtual bool Overlaps(OverlapShape s) { return s.Meets(ClosestPoint); }

		/// <summary>A ray or a moving sphere against a sphere (centre c, radius rad), as Cast.</summary>
		internal static bool SphereCast(Vector3 origin, Vector3 dir, float radius, float maxDistance, Vector3 c, float rad, out float distance, out Vector3 point, out Vector3 normal, out bool inside)
		{
			distance = 0f; point = origin; normal = Vector3.zero; inside = false;
			float big = rad + radius;
			Vector3 oc = origin - c;
			float b = Vector3.Dot(oc, dir), cc = Vector3.Dot(oc, oc) - big * big;
			if (cc < 0f) { inside = true; return true; }
			float disc = b * b - cc;
			if (disc < 0f || b > 0f) return false;
			float t = -b - Mathf.Sqrt(disc);
			if (t > maxDistance) return false;
			distance = t;
			normal = (origin + dir * t - c) / big;
			point = c + normal * rad;
			return true;
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBox() { return new Bounds(center, size); }
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (radius * 2f)); }

		internal override bool Cast(Vector3 origin, Vector3 dir, float castRadius, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool inside)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			return SphereCast(origin, dir, castRadius, maxDistance, t.TransformPoint(center), r, out distance, out point, out normal, out inside);
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			Vector3 c = t.TransformPoint(center);
			Vector3 d = position - c;
			return d.magnitude <= r ? position : c + d.normalized * r;
		}
	}

	public partial class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// 0 = X, 1 = Y, 2 = Z
		public int direction { get; set; } = 1;

		internal override Bounds LocalBox()
		{
			Vector3 size = Vector3.one * (radius * 2f);
			float h = Mathf.Max(height, radius * 2f);
			if (direction == 0) size.x = h;
			else if (direction == 1) size.y = h;
			else size.z = h;
			return new Bounds(center, size);
		}

		internal override bool Cast(Vector3 origin, Vector3 dir, float castRadius, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool inside)
		{
			Transform t = transform;
			Vector3 s = t.lossyScale;
			Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
			float across = direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : direction == 1 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			float along = Mathf.Abs(s[direction]);
			float r = radius * across;
			float half = Mathf.Max(0f, height * along * 0.5f - r);
			Vector3 c = t.TransformPoint(center), w = t.TransformDirection(axis);
			Vector3 a = c - w * half, b = c + w * half;
			// the ray against the cylinder around a..b, then the nearer end sphere
			float big = r + castRadius;
			Vector3 ba = b - a, oa = origin - a;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
			float k = baba > 0f ? Mathf.Clamp01(baoa / baba) : 0f;
			if ((origin - (a + ba * k)).sqrMagnitude < big * big)
			{
				distance = 0f; point = origin; normal = Vector3.zero; inside = true;
				return true;
			}
			float qa = baba - bard * bard, qb = baba * rdoa - baoa * bard, qc = baba * oaoa - baoa * baoa - big * big * baba;
			float hh = qb * qb - qa * qc;
			if (qa > 1e-8f && hh >= 0f)
			{
				float tt = (-qb - Mathf.Sqrt(hh)) / qa;
				float y = baoa + tt * bard;
				if (y > 0f && y < baba && tt >= 0f && tt <= maxDistance)
				{
					Vector3 hit = origin + dir * tt, axisPt = a + ba * (y / baba);
					distance = tt; inside = false;
					normal = (hit - axisPt) / big;
					point = axisPt + normal * r;
					return true;
				}
			}
			bool ha = SphereCast(origin, dir, castRadius, maxDistance, a, r, out float da, out Vector3 pa, out Vector3 na, out _);
			bool hb = SphereCast(origin, dir, castRadius, maxDistance, b, r, out float db, out Vector3 pb, out Vector3 nb, out _);
			inside = false;
			if (ha && (!hb || da <= db)) { distance = da; point = pa; normal = na; return true; }
			if (hb) { distance = db; point = pb; normal = nb; return true; }
			distance = 0f; point = origin; normal = Vector3.zero;
			return false;
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 p = t.InverseTransformPoint(position);
			Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
			float half = Mathf.Max(0f, height * 0.5f - radius);
			Vector3 onAxis = OnSegment(p, center - axis * half, center + axis * half);
			Vector3 d = p - onAxis;
			Vector3 local = d.magnitude <= radius ? p : onAxis + d.normalized * radius;
			return t.TransformPoint(local);
		}
	}

	public partial class MeshCollider : Collider
	{
		public bool convex { get; set; }
		public Mesh sharedMesh { get; set; }

		internal override Bounds LocalBox() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBox(); }

		/// <summary>Against the mesh's triangles (either side) when it has them, else its bounds; a moving sphere stops its radius short of the face.</summary>
		internal override bool Cast(Vector3 origin, Vector3 dir, float radius, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool inside)
		{
			int[] tris = sharedMesh != null ? sharedMesh.triangles : null;
			if (tris == null || tris.Length < 3) return base.Cast(origin, dir, radius, maxDistance, out distance, out point, out normal, out inside);
			Vector3[] v = sharedMesh.vertices;
			Transform t = transform;
			for (int i = 0; i < v.Length; i++) v[i] = t.TransformPoint(v[i]);
			distance = float.PositiveInfinity; point = origin; normal = Vector3.zero; inside = false;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 p0 = v[tris[i]], e1 = v[tris[i + 1]] - p0, e2 = v[tris[i + 2]] - p0;
				Vector3 pv = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, pv);
				if (Mathf.Abs(det) < 1e-10f) continue;
				Vector3 tv = origin - p0;
				float u = Vector3.Dot(tv, pv) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 qv = Vector3.Cross(tv, e1);
				float w = Vector3.Dot(dir, qv) / det;
				if (w < 0f || u + w > 1f) continue;
				float tt = Vector3.Dot(e2, qv) / det;
				Vector3 n = Vector3.Cross(e1, e2).normalized;
				if (Vector3.Dot(n, dir) > 0f) n = -n;
				float stop = Mathf.Max(0f, tt - radius / Mathf.Max(1e-4f, -Vector3.Dot(n, dir)));
				if (tt < 0f || stop > maxDistance || stop >= distance) continue;
				distance = stop; point = origin + dir * tt; normal = n;
			}
			return !float.IsPositiveInfinity(distance);
		}

		/// <summary>Against the mesh's triangles (its surface) when it has them, else its bounds, as Cast.</summary>
		internal override bool Overlaps(OverlapShape s)
		{
			int[] tris = sharedMesh != null ? sharedMesh.triangles : null;
			if (tris == null || tris.Length < 3) return base.Overlaps(s);
			Vector3[] v = sharedMesh.vertices;
			Transform t = transform;
			for (int i = 0; i < v.Length; i++) v[i] = t.TransformPoint(v[i]);
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
				if (s.Meets(p => OnTriangle(p, a, b, c))) return true;
			}
			return false;
		}

		/// <summary>The triangle's point nearest p: p's foot on its plane when that falls inside it, else the nearest point of its edges.</summary>
		static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 n = Vector3.Cross(b - a, c - a);
			if (n.sqrMagnitude > 1e-12f)
			{
				Vector3 q = p - n * (Vector3.Dot(p - a, n) / n.sqrMagnitude);
				if (Vector3.Dot(Vector3.Cross(b - a, q - a), n) >= 0f && Vector3.Dot(Vector3.Cross(c - b, q - b), n) >= 0f && Vector3.Dot(Vector3.Cross(a - c, q - c), n) >= 0f) return q;
			}
			Vector3 best = OnSegment(p, a, b);
			foreach (Vector3 e in new[] { OnSegment(p, b, c), OnSegment(p, c, a) })
				if ((e - p).sqrMagnitude < (best - p).sqrMagnitude) best = e;
			return best;
		}
	}

	/// <summary>An overlap query's shape: the points within radius of a box (centre, half sizes, rotation); a sphere is a box of no size.</summary>
	internal struct OverlapShape
	{
		public Vector3 center;
		public Vector3 half;
		public Quaternion rotation;
		public float radius;

		/// <summary>The world box around it.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 x = rotation * new Vector3(half.x, 0f, 0f), y = rotation * new Vector3(0f, half.y, 0f), z = rotation * new Vector3(0f, 0f, half.z);
				Vector3 e = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
				return new Bounds(center, (e + Vector3.one * radius) * 2f);
			}
		}

		/// <summary>Its point nearest p (p itself when inside).</summary>
		public Vector3 Closest(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - center);
			Vector3 b = center + rotation * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
			Vector3 d = p - b;
			return d.magnitude <= radius ? p : b + d.normalized * radius;
		}

		/// <summary>
		/// Whether it meets a convex shape, given that shape's point nearest any point: taking the nearest point on each
		/// in turn closes in on a shared point when they meet, on the nearest pair when they are apart.
		/// </summary>
		public bool Meets(System.Func<Vector3, Vector3> closest)
		{
			Vector3 x = center;
			for (int i = 0; i < 32; i++)
			{
				Vector3 y = closest(x);
				x = Closest(y);
				if ((x - y).sqrMagnitude < 1e-6f) return true;
			}
			return false;
		}
	}
}
