// Stands in for Unity's UnityEngine.UIElements: src/ names the namespace in a using line but calls nothing from it.
namespace UnityEngine.UIElements
{
	internal static class NamespaceMarker
	{
	}
}
