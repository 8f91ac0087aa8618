// Stands in for Unity's Input System (UnityEngine.InputSystem.UI): src/ names only the namespace (a `using` line), none of its types.
namespace UnityEngine.InputSystem.UI
{
	// Holds the namespace for `using UnityEngine.InputSystem.UI;`; nothing in it is used.
	internal static class NamespaceMarker
	{
	}
}
