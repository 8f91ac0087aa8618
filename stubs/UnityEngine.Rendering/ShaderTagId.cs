// Stands in for Unity's UnityEngine.Rendering.ShaderTagId (a shader tag name compared by value).
namespace UnityEngine.Rendering
{
	public struct ShaderTagId : System.IEquatable<ShaderTagId>
	{
		readonly string m_Name;

		public static readonly ShaderTagId none = default;

		public ShaderTagId(string name) { m_Name = name; }

		public string name { get { return m_Name ?? string.Empty; } }

		public bool Equals(ShaderTagId other) { return name == other.name; }
		public override bool Equals(object obj) { return obj is ShaderTagId t && Equals(t); }
		public override int GetHashCode() { return name.GetHashCode(); }
	}
}
