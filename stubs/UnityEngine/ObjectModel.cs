// Stands in for Unity's engine core (UnityEngine): the object model. Declarations that every stand-in builds on.
namespace UnityEngine
{
	public partial class Object { }
	public partial class Component : Object { }
	public partial class Behaviour : Component { }
	public partial class MonoBehaviour : Behaviour { }
	public sealed partial class GameObject : Object { }
	public partial class Transform : Component { }
	public sealed partial class RectTransform : Transform { }
	public partial class ScriptableObject : Object { }
}
