// Stands in for Unity's UnityEngine.Jobs: src/ names only the namespace (a `using` line), none of its types.
namespace UnityEngine.Jobs
{
	// Holds the namespace for `using UnityEngine.Jobs;`; nothing in it is used.
	internal static class NamespaceMarker
	{
	}
}
