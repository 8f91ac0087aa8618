// Stands in for FIMSpace PGG's planner nodes (FIMSpace.Generating.Planner.Nodes): the node base classes and the ports a rule reads.
using System.Collections.Generic;
using FIMSpace.Generating.Planning;
using FIMSpace.Graph;
using UnityEngine;

namespace FIMSpace.Generating.Planner.Nodes
{
	public abstract class PGGPlanner_NodeBase : ScriptableObject
	{
		public enum EPlannerNodeType
		{
			Uncategorized,
			WholeFieldPlacement,
		}

		public bool wasCreated;
		public bool _EditorFoldout;
		public FieldPlanner ParentPlanner;

		public virtual string GetDisplayName(float maxWidth = 120f) => name;
		public virtual string GetNodeTooltipDescription => "";
		public virtual EPlannerNodeType NodeType => EPlannerNodeType.Uncategorized;
		public virtual Vector2 NodeSize => new Vector2(200, 100);
		public virtual bool IsFoldable => false;
		public virtual Color GetNodeColor() => new Color(0.3f, 0.3f, 0.3f, 1f);
	}

	public abstract class PlannerRuleBase : PGGPlanner_NodeBase
	{
		public virtual void Execute(PlanGenerationPrint print, PlannerResult newResult)
		{
		}

		/// <summary>The planner the port names: its connected planner, else the planner with its id in this preset, else this node's own.</summary>
		protected FieldPlanner GetPlannerFromPort(PGGPlannerPort port)
		{
			if (port != null && port.ConnectedPlanner != null)
				return port.ConnectedPlanner;
			if (port != null && port.UniquePlannerID >= 0 && ParentPlanner != null && ParentPlanner.ParentBuildPlanner != null)
			{
				List<FieldPlanner> all = ParentPlanner.ParentBuildPlanner.BasePlanners;
				if (port.UniquePlannerID < all.Count)
					return all[port.UniquePlannerID];
			}
			return ParentPlanner;
		}

		protected List<FieldPlanner> GetPlannersFromPort(PGGPlannerPort port, bool addSelfIfMissing = false, bool removeIgnored = true, bool addSelfIfEmpty = false)
		{
			List<FieldPlanner> result = new List<FieldPlanner>();
			FieldPlanner p = port != null && (port.ConnectedPlanner != null || port.UniquePlannerID >= 0) ? GetPlannerFromPort(port) : null;
			if (p != null && (!removeIgnored || !p.DisableWholePlanner))
				result.Add(p);
			if (ParentPlanner != null && !result.Contains(ParentPlanner) && (addSelfIfMissing || (addSelfIfEmpty && result.Count == 0)))
				result.Add(ParentPlanner);
			return result;
		}
	}

	/// <summary>A port naming a field planner, by connection or by id (-1: none).</summary>
	public class PGGPlannerPort
	{
		public int UniquePlannerID = -1;
		public FieldPlanner ConnectedPlanner;

		public EPortPinState PortState() => ConnectedPlanner != null ? EPortPinState.Connected : EPortPinState.Empty;
	}

	/// <summary>A port carrying a Vector3; reading it takes the value it was given.</summary>
	public class PGGVector3Port
	{
		public Vector3 Value;
		Vector3 read;

		public void TriggerReadPort()
		{
			read = Value;
		}

		public Vector3 GetInputValue => read;
	}
}
