// Stands in for Curvy Splines' spline components (FluffyUnderware.Curvy): a spline and its control points; they hold their handles and which points are dirty, and draw nothing; a generator's path module reads the curve through them.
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

		/// <summary>The control points: the segments under the spline's object, in order; each pair is a cubic Bezier through the first's out handle and the second's in handle.</summary>
		internal CurvySplineSegment[] ControlPoints => GetComponentsInChildren<CurvySplineSegment>(true);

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

	/// <summary>A control point. Its Bezier handles are set and read as world positions and kept relative to the point (a handle never set sits on the point).</summary>
	public class CurvySplineSegment : MonoBehaviour
	{
		Vector3 handleIn;
		Vector3 handleOut;

		public Vector3 HandleInPosition
		{
			get => transform.position + handleIn;
			set => handleIn = value - transform.position;
		}

		public Vector3 HandleOutPosition
		{
			get => transform.position + handleOut;
			set => handleOut = value - transform.position;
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
