// Stands in for Curvy Splines' generator (FluffyUnderware.Curvy.Generator): on Refresh runs its modules (those under its object, in order: path, spots, created objects) and raises OnRefresh.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace FluffyUnderware.Curvy.Generator
{
	public class CurvyCGEventArgs : EventArgs
	{
	}

	public class CurvyCGEvent : UnityEvent<CurvyCGEventArgs>
	{
	}

	/// <summary>A generator module: makes its output from the module before it when the generator refreshes.</summary>
	public abstract class CGModule : MonoBehaviour
	{
		internal abstract void Run(CurvyGenerator generator);
	}

	public class CurvyGenerator : MonoBehaviour
	{
		public CurvyCGEvent OnRefresh = new CurvyCGEvent();

		/// <summary>Runs the modules under the generator's object in order (none: nothing runs), then tells the listeners of OnRefresh that the generator refreshed.</summary>
		public void Refresh(bool forceUpdate = false)
		{
			foreach (CGModule module in GetComponentsInChildren<CGModule>(true))
				module.Run(this);
			OnRefresh.Invoke(new CurvyCGEventArgs());
		}
	}
}
