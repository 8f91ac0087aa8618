// Stands in for Unity's Unity.Jobs (JobHandle): jobs finish when they are scheduled, so every handle is complete.
using Unity.Collections;

namespace Unity.Jobs
{
	/// <summary>A scheduled job. Jobs run when scheduled here, so a handle is always complete and waiting on it returns at once.</summary>
	public struct JobHandle
	{
		public bool IsCompleted => true;

		/// <summary>Waits for the job: it has already run.</summary>
		public void Complete()
		{
		}

		public static void CompleteAll(NativeArray<JobHandle> jobs)
		{
			for (int i = 0; i < jobs.Length; i++)
			{
				jobs[i].Complete();
			}
		}

		/// <summary>Sends scheduled jobs to the workers: they have already run.</summary>
		public static void ScheduleBatchedJobs()
		{
		}

		public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs)
		{
			CompleteAll(jobs);
			return default;
		}
	}
}
