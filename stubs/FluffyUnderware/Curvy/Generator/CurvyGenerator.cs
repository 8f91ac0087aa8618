// Stands in for Curvy Splines' generator (FluffyUnderware.Curvy.Generator): runs its modules on Refresh and raises OnRefresh; the modules hold the data set on them.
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

	public class CurvyGenerator : MonoBehaviour
	{
		public CurvyCGEvent OnRefresh = new CurvyCGEvent();

		/// <summary>The modules keep what was set on them (nothing is rebuilt from splines here); listeners of OnRefresh are told the generator refreshed.</summary>
		public void Refresh(bool forceUpdate = false)
		{
			OnRefresh.Invoke(new CurvyCGEventArgs());
		}
	}
}
