// Stands in for Unity's UnityEngine.PlayerLoop (phase markers). src/ only imports the namespace; the real loop is UnityEngine.PlayerLoopRunner.
namespace UnityEngine.PlayerLoop
{
	public struct TimeUpdate { }
}
