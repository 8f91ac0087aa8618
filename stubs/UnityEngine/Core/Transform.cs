// Stands in for Unity's UnityEngine.Transform: hierarchy and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using M = UnityEngine.TransformMath;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = M.Identity;
		internal Vector3 m_LocalScale = M.One;

		protected Transform() { }

		internal void CopyFrom(Transform other)
		{
			m_Parent = other.m_Parent;
			if (m_Parent != null)
			{
				int i = m_Parent.m_Children.IndexOf(other);
				if (i >= 0) m_Parent.m_Children[i] = this;
			}
			m_Children.AddRange(other.m_Children);
			foreach (Transform c in m_Children) c.m_Parent = this;
			other.m_Children.Clear();
			m_LocalPosition = other.m_LocalPosition;
			m_LocalRotation = other.m_LocalRotation;
			m_LocalScale = other.m_LocalScale;
		}

		public bool hasChanged { get; set; }

		// ----- hierarchy -----

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == this || ReferenceEquals(p, m_Parent)) return;
			for (Transform t = p; t != null; t = t.m_Parent) if (t == this) return;
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null)
			{
				p.m_Children.Add(this);
				m_GameObject.m_SceneHandle = p.root.m_GameObject.m_SceneHandle;
			}
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : M.One;
				m_LocalScale = M.InvScale(ws, ps);
			}
			hasChanged = true;
			bool nowActive = m_GameObject.activeInHierarchy;
			if (wasActive != nowActive) Lifecycle.HierarchyActiveChanged(m_GameObject, nowActive);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index) { return m_Children[index]; }

		/// <summary>
		/// A root object always gives 0 in this stub, unlike Unity, which returns its index among
		/// the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0; }

		public void SetSiblingIndex(int index)
		{
			// A root object is left where it is in this stub, while Unity reorders it among the
			// scene's root objects.
			if (m_Parent == null) return;
			List<Transform> l = m_Parent.m_Children;
			l.Remove(this);
			if (index < 0) index = 0;
			if (index > l.Count) index = l.Count;
			l.Insert(index, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public Transform Find(string n)
		{
			if (n == null) return null;
			string[] parts = n.Split('/');
			Transform cur = this;
			foreach (string part in parts)
			{
				if (part.Length == 0) continue;
				Transform next = null;
				if (part == "..") next = cur.m_Parent;
				else
					foreach (Transform c in cur.m_Children)
						if (c.name == part) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		// ----- local values -----

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = M.Normalize(value); hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return M.ToEuler(m_LocalRotation); }
			set { localRotation = M.Euler(value); }
		}

		// ----- world values -----

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : M.Mul(m_Parent.rotation, m_LocalRotation); }
			set { localRotation = m_Parent == null ? value : M.Mul(M.Inverse(m_Parent.rotation), value); }
		}

		public Vector3 eulerAngles
		{
			get { return M.ToEuler(rotation); }
			set { rotation = M.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return m_Parent == null ? m_LocalScale : M.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 forward
		{
			get { return M.Rotate(rotation, M.V(0, 0, 1)); }
			set { rotation = M.LookRotation(value, M.V(0, 1, 0)); }
		}

		public Vector3 right
		{
			get { return M.Rotate(rotation, M.V(1, 0, 0)); }
			set { rotation = M.FromToRotation(M.V(1, 0, 0), value); }
		}

		public Vector3 up
		{
			get { return M.Rotate(rotation, M.V(0, 1, 0)); }
			set { rotation = M.FromToRotation(M.V(0, 1, 0), value); }
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
		{
			this.localPosition = localPosition;
			this.localRotation = localRotation;
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		// ----- conversions -----

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = M.Add(M.Rotate(m_LocalRotation, M.Scale(m_LocalScale, p)), m_LocalPosition);
			return m_Parent == null ? v : m_Parent.TransformPoint(v);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(M.V(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
			return M.InvScale(M.Rotate(M.Inverse(m_LocalRotation), M.Sub(local, m_LocalPosition)), m_LocalScale);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(M.V(x, y, z)); }

		public Vector3 TransformDirection(Vector3 d) { return M.Rotate(rotation, d); }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(M.V(x, y, z)); }

		public Vector3 InverseTransformVector(Vector3 v)
		{
			Vector3 local = m_Parent == null ? v : m_Parent.InverseTransformVector(v);
			return M.InvScale(M.Rotate(M.Inverse(m_LocalRotation), local), m_LocalScale);
		}

		// ----- movement -----

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World) position = M.Add(position, translation);
			else position = M.Add(position, TransformDirection(translation));
		}

		public void Translate(float x, float y, float z) { Translate(M.V(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(M.V(x, y, z), relativeTo); }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = M.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = M.Mul(m_LocalRotation, q);
			else rotation = M.Mul(q, rotation);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(M.V(xAngle, yAngle, zAngle), Space.Self); }
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(M.V(xAngle, yAngle, zAngle), relativeTo); }

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Vector3 a = M.Normalize(axis);
			double h = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(h);
			Quaternion q = M.Q(a.x * s, a.y * s, a.z * s, (float)Math.Cos(h));
			if (relativeTo == Space.Self) localRotation = M.Mul(m_LocalRotation, q);
			else rotation = M.Mul(q, rotation);
		}

		public void LookAt(Transform target) { LookAt(target.position, M.V(0, 1, 0)); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, M.V(0, 1, 0)); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = M.Sub(worldPosition, position);
			if (M.Length(d) > 1e-6f) rotation = M.LookRotation(d, worldUp);
		}
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}
}
