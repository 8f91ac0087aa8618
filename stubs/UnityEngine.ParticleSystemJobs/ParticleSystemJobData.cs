// Stands in for Unity's UnityEngine.ParticleSystemJobs namespace (particle job data; no particle is simulated, so it is always empty).
namespace UnityEngine.ParticleSystemJobs
{
	public struct ParticleSystemJobData
	{
		public int count { get { return 0; } }
	}
}
