// Stands in for Unity's engine core (UnityEngine): the math value types. Declarations that every stand-in builds on.
namespace UnityEngine
{
	public partial struct Vector2 { public float x, y; }
	public partial struct Vector3 { public float x, y, z; }
	public partial struct Vector4 { public float x, y, z, w; }
	public partial struct Vector2Int { }
	public partial struct Vector3Int { }
	public partial struct Quaternion { public float x, y, z, w; }
	public partial struct Matrix4x4 { }
	public partial struct Color { public float r, g, b, a; }
	public partial struct Color32 { public byte r, g, b, a; }
	public partial struct Rect { }
	public partial struct Bounds { }
}
