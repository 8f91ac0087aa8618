// Stands in for Unity's Unity.Jobs (IJob, IJobFor and their Schedule/Run): a job runs at once, on the calling thread.
namespace Unity.Jobs
{
	public interface IJob
	{
		void Execute();
	}

	public interface IJobFor
	{
		void Execute(int index);
	}

	public static class IJobExtensions
	{
		/// <summary>Runs the job now (its dependency is already complete) and returns a completed handle.</summary>
		public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
		{
			dependsOn.Complete();
			jobData.Execute();
			return default;
		}

		public static void Run<T>(this T jobData) where T : struct, IJob
		{
			jobData.Execute();
		}
	}

	public static class IJobForExtensions
	{
		/// <summary>Runs Execute for every index from 0 to arrayLength - 1 now, in order, on this thread, and returns a completed handle.</summary>
		public static JobHandle ScheduleParallel<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependency) where T : struct, IJobFor
		{
			dependency.Complete();
			for (int i = 0; i < arrayLength; i++)
			{
				jobData.Execute(i);
			}
			return default;
		}
	}
}
