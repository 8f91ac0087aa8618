// Stands in for Unity's UnityEngine.AsyncOperation: progress of a scene load or unload, finished by the player loop.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> m_Completed;

		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone) value(this);
				else m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		internal void Complete()
		{
			if (isDone) return;
			progress = 1f;
			isDone = true;
			Action<AsyncOperation> c = m_Completed;
			m_Completed = null;
			if (c != null)
				try { c(this); }
				catch (Exception e) { Debug.LogException(e); }
		}
	}
}
