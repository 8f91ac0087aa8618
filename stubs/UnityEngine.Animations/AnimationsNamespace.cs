// Stands in for Unity's UnityEngine.Animations namespace (src imports it; no type from it is called).
namespace UnityEngine.Animations
{
	internal static class NamespaceMarker { }
}
