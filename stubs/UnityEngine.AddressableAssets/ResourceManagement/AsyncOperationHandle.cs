// Stands in for Unity's Addressables (UnityEngine.ResourceManagement.AsyncOperations: AsyncOperationHandle, AsyncOperationStatus): operations that are done when made.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None,
		Succeeded,
		Failed,
	}

	/// <summary>A finished load: its key, result and status.</summary>
	internal sealed class LoadOperation
	{
		public readonly string key;
		public readonly object result;
		public readonly AsyncOperationStatus status;

		public LoadOperation(string key, object result, AsyncOperationStatus status)
		{
			this.key = key;
			this.result = result;
			this.status = status;
		}
	}

	/// <summary>A load operation. It completes when made, so a Completed handler runs as soon as it is added.</summary>
	public struct AsyncOperationHandle
	{
		readonly LoadOperation m_Operation;

		internal AsyncOperationHandle(LoadOperation operation)
		{
			m_Operation = operation;
		}

		internal string Key => m_Operation?.key;

		public AsyncOperationStatus Status => m_Operation?.status ?? AsyncOperationStatus.None;
		public object Result => m_Operation?.result;

		public event Action<AsyncOperationHandle> Completed
		{
			add
			{
				if (m_Operation != null)
				{
					value?.Invoke(this);
				}
			}
			// Handlers run when added (the operation is already done), so none is kept to remove.
			remove { }
		}
	}

	/// <summary>A typed load operation; like AsyncOperationHandle, done when made.</summary>
	public struct AsyncOperationHandle<TObject>
	{
		readonly LoadOperation m_Operation;

		internal AsyncOperationHandle(LoadOperation operation)
		{
			m_Operation = operation;
		}

		public AsyncOperationStatus Status => m_Operation?.status ?? AsyncOperationStatus.None;
		public TObject Result => m_Operation?.result is TObject t ? t : default;

		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
		{
			return new AsyncOperationHandle(handle.m_Operation);
		}
	}
}
