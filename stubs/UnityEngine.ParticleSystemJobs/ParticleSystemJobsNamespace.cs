// Stands in for Unity's UnityEngine.ParticleSystemJobs namespace (src imports it; no type from it is called).
namespace UnityEngine.ParticleSystemJobs
{
	internal static class NamespaceMarker { }
}
