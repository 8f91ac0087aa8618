// Stands in for the Voxeland 5 plug-in (ThreadWorker).
using System;
using System.Collections.Generic;

namespace Voxeland5
{
	/// <summary>
	/// The terrain's background work queue. Here the work (rebuilding chunks, which draws nothing)
	/// is done at once when asked for; CheckForCallback then runs the callbacks waiting and raises
	/// OnCompleteAll once for the work finished since the last check.
	/// </summary>
	public static class ThreadWorker
	{
		static readonly List<Action> callbacks = new List<Action>();
		static bool workFinished;

		public static event Action OnCompleteAll;

		/// <summary>Noted by the terrain when it has done a piece of work.</summary>
		internal static void WorkDone()
		{
			lock (callbacks)
				workFinished = true;
		}

		/// <summary>Drops the work still queued (none is left waiting here) and runs the callback at the next check.</summary>
		public static void ClearCurrentOperationsWithCallback(Action callback)
		{
			lock (callbacks)
			{
				workFinished = false;
				if (callback != null)
					callbacks.Add(callback);
			}
		}

		public static void CheckForCallback()
		{
			Action[] toRun;
			bool finished;
			lock (callbacks)
			{
				toRun = callbacks.ToArray();
				callbacks.Clear();
				finished = workFinished;
				workFinished = false;
			}
			foreach (var callback in toRun)
				callback();
			if (finished)
				OnCompleteAll?.Invoke();
		}
	}
}
