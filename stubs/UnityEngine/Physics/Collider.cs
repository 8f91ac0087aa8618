// Stands in for Unity's UnityEngine.Collider and its shapes: they hold their shape values and answer bounds and closest points from them.
namespace UnityEngine
{
	public partial class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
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
			return false;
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

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 p = t.InverseTransformPoint(position);
			Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
			float half = Mathf.Max(0f, height * 0.5f - radius);
			Vector3 a = center - axis * half, b = center + axis * half;
			Vector3 ab = b - a;
			float k = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
			Vector3 onAxis = a + ab * k;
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
	}
}
