// Stands in for Unity's UnityEngine.Profiling (Profiler). src/ only imports the namespace; no member is called.
namespace UnityEngine.Profiling
{
	public static class Profiler { }
}
