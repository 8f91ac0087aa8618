// Stands in for FIMSpace PGG's planning data (FIMSpace.Generating, FIMSpace.Generating.Planning): field planners, their cell checkers and plan results; a checker holds its cells and can be pushed along a direction.
using System.Collections.Generic;
using UnityEngine;

namespace FIMSpace.Generating
{
	public static class PGGUtils
	{
		/// <summary>Rounds each component to the nearest integer.</summary>
		public static Vector3Int V3toV3Int(Vector3 v)
		{
			return new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
		}
	}
}

namespace FIMSpace.Generating.Planning
{
	public class FieldCell
	{
		public Vector3Int Pos;
	}

	/// <summary>A set of grid cells at an offset.</summary>
	public class CheckerField3D
	{
		public Vector3Int Position;
		public readonly List<Vector3Int> Cells = new List<Vector3Int>();
		public FieldCell _IsCollidingWith_MyFirstCollisionCell;

		bool Collides(Vector3Int offset, List<FieldPlanner> others)
		{
			foreach (FieldPlanner other in others)
			{
				if (other == null || other.LatestChecker == null || other.LatestChecker == this)
					continue;
				HashSet<Vector3Int> occupied = new HashSet<Vector3Int>();
				foreach (Vector3Int c in other.LatestChecker.Cells)
					occupied.Add(c + other.LatestChecker.Position);
				foreach (Vector3Int c in Cells)
				{
					if (occupied.Contains(c + offset))
					{
						_IsCollidingWith_MyFirstCollisionCell = new FieldCell { Pos = c };
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>Steps the field along dir, up to constantColliding steps, and stops it on the last free cell before it would touch one of the others; if it never would, it stays where it is.</summary>
		public void StepPushToAlignCollision(List<FieldPlanner> others, Vector3Int dir, int constantColliding)
		{
			if (dir == Vector3Int.zero || Cells.Count == 0)
				return;
			Vector3Int at = Position;
			for (int i = 0; i < constantColliding; i++)
			{
				Vector3Int next = at + dir;
				if (Collides(next, others))
				{
					Position = at;
					return;
				}
				at = next;
			}
			_IsCollidingWith_MyFirstCollisionCell = null;
		}
	}

	public class FieldPlanner : ScriptableObject
	{
		public BuildPlannerPreset ParentBuildPlanner;
		public CheckerField3D LatestChecker = new CheckerField3D();
		public bool DisableWholePlanner;
	}

	public class BuildPlannerPreset : ScriptableObject
	{
		public List<FieldPlanner> BasePlanners = new List<FieldPlanner>();

		/// <summary>The planners of this preset, without disabled ones when removeIgnored.</summary>
		public List<FieldPlanner> CollectAllAvailablePlanners(bool removeIgnored, bool addSelf)
		{
			List<FieldPlanner> result = new List<FieldPlanner>();
			foreach (FieldPlanner p in BasePlanners)
				if (p != null && (!removeIgnored || !p.DisableWholePlanner))
					result.Add(p);
			return result;
		}
	}

	public class PlanGenerationPrint
	{
	}

	public class PlannerResult
	{
	}
}
