// Stands in for Curvy Splines' spline components (FluffyUnderware.Curvy): a spline and its control points; they hold their handles and which points are dirty, and draw nothing.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
	public enum SplineDirtyingType
	{
		Everything,
		OnlyApproximation,
	}

	public class CurvySpline : MonoBehaviour
	{
		readonly Dictionary<CurvySplineSegment, SplineDirtyingType> dirty = new Dictionary<CurvySplineSegment, SplineDirtyingType>();

		/// <summary>Marks a control point for the next Refresh (Everything wins over OnlyApproximation).</summary>
		public void SetDirty(CurvySplineSegment dirtyControlPoint, SplineDirtyingType dirtyingType)
		{
			if (dirtyControlPoint == null)
				return;
			if (dirty.TryGetValue(dirtyControlPoint, out SplineDirtyingType had) && had == SplineDirtyingType.Everything)
				return;
			dirty[dirtyControlPoint] = dirtyingType;
		}

		/// <summary>Rebuilds the dirty parts; nothing is cached here, so this clears the dirty marks.</summary>
		public void Refresh()
		{
			dirty.Clear();
		}
	}

	/// <summary>A control point. Its Bezier handles are held as world positions.</summary>
	public class CurvySplineSegment : MonoBehaviour
	{
		Vector3 handleInPosition;
		Vector3 handleOutPosition;

		public Vector3 HandleInPosition
		{
			get => handleInPosition;
			set => handleInPosition = value;
		}

		public Vector3 HandleOutPosition
		{
			get => handleOutPosition;
			set => handleOutPosition = value;
		}
	}

	/// <summary>The scene-wide Curvy manager; Instance is the one that has woken up (null when none).</summary>
	public class CurvyGlobalManager : MonoBehaviour
	{
		static CurvyGlobalManager instance;

		public static CurvyGlobalManager Instance => instance;

		void Awake()
		{
			if (instance == null)
				instance = this;
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}
	}
}
