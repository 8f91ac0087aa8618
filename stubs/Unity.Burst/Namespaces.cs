// Stands in for Unity's Unity.Burst.Intrinsics and Unity.Burst.CompilerServices: src/ names only the namespaces (a `using` line), none of their types.
namespace Unity.Burst.Intrinsics
{
	// Holds the namespace for `using Unity.Burst.Intrinsics;`; nothing in it is used.
	internal static class NamespaceMarker
	{
	}
}

namespace Unity.Burst.CompilerServices
{
	// Holds the namespace for `using Unity.Burst.CompilerServices;`; nothing in it is used.
	internal static class NamespaceMarker
	{
	}
}
