// Stands in for Unity's UnityEngine.AI (NavMesh). src/ only imports the namespace; no member is called.
namespace UnityEngine.AI
{
	public static class NavMesh { }
}
