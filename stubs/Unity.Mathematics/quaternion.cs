// Stands in for Unity.Mathematics (quaternion, held as a float4 x, y, z, w).
using System;

namespace Unity.Mathematics
{
	[Serializable]
	public partial struct quaternion : IEquatable<quaternion>
	{
		public float4 value;

		public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
		public quaternion(float4 value) { this.value = value; }

		public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

		// Rotation whose z axis is forward and y axis as close to up as it can be (both expected normalized).
		public static quaternion LookRotation(float3 forward, float3 up)
		{
			UnityEngine.Vector3 f = forward;
			UnityEngine.Vector3 t = UnityEngine.Vector3.Normalize(UnityEngine.Vector3.Cross(up, f));
			UnityEngine.Vector3 u = UnityEngine.Vector3.Cross(f, t);
			return UnityEngine.Quaternion.FromBasis(t, u, f);
		}

		public static implicit operator quaternion(UnityEngine.Quaternion q) { return new quaternion(q.x, q.y, q.z, q.w); }
		public static implicit operator UnityEngine.Quaternion(quaternion q) { return new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w); }

		public bool Equals(quaternion other) { return value.Equals(other.value); }
		public override bool Equals(object o) { return o is quaternion v && Equals(v); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return "quaternion(" + value.x + "f, " + value.y + "f, " + value.z + "f, " + value.w + "f)"; }
	}
}
