// Stands in for Unity's UnityEngine.Playables namespace (src imports it; no type from it is called).
namespace UnityEngine.Playables
{
	internal static class NamespaceMarker { }
}
