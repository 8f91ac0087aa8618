/*
 * A planner node that reads a direction from its input port and asks the field from the hidden
 * ToPush port to step along it until it aligns against colliding fields. The colliders are either
 * the fields from the CollisionWith port or, when that port is unused, every available field in
 * the current build planner.
 */
using FIMSpace.Generating.Planner.Nodes;
using FIMSpace.Graph;
using System.Collections.Generic;
using UnityEngine;

namespace FIMSpace.Generating.Planning.PlannerNodes.Field.Special
{
    public class PR_PushInDirToAlign : PlannerRuleBase
    {
        [Tooltip("If 'Collision With' left empty or -1 then colliding with every field in the current plan stage")]
        [Port(EPortPinType.Input)] public PGGPlannerPort CollisionWith;
        [Port(EPortPinType.Input, EPortValueDisplay.HideValue)]
        public PGGVector3Port PushDirection;
        [HideInInspector][Port(EPortPinType.Input)] public PGGPlannerPort ToPush;

        public override string GetDisplayName(float maxWidth = 120f)
        {
            if (!wasCreated)
                return "Push In Dir For Align";
            else
                return "Push For Align";
        }

        public override string GetNodeTooltipDescription { get { return "If there is detected possibility to align in provided direction, algorithm will try finding alignment position there."; } }
        public override PGGPlanner_NodeBase.EPlannerNodeType NodeType { get { return PGGPlanner_NodeBase.EPlannerNodeType.WholeFieldPlacement; } }
        /// <summary>
        /// The node is 12 units taller while its foldout is open (124 versus 112).
        /// </summary>
        public override Vector2 NodeSize { get { return new Vector2(222, _EditorFoldout ? 124 : 112); } }
        public override bool IsFoldable { get { return true; } }
        public override Color GetNodeColor() { return new Color(0.1f, 0.7f, 1f, 0.95f); }

        public override void Execute(PlanGenerationPrint print, PlannerResult newResult)
        {
            // The field to move comes only from the hidden ToPush port, so it must be wired for
            // Execute to have a target.
            FieldPlanner pushed = GetPlannerFromPort(ToPush);

            // The port is read here so that GetInputValue returns the current connected value.
            PushDirection.TriggerReadPort();

            var dir = PushDirection.GetInputValue;
            dir.Normalize();
            Vector3Int pushDir = PGGUtils.V3toV3Int(dir);
            // When the converted direction is zero, for example from a zero input vector, the node
            // returns without pushing anything.
            if (pushDir == Vector3Int.zero) return;

            // The remembered first collision cell is cleared so the push does not start from a
            // cell left by an earlier check.
            pushed.LatestChecker._IsCollidingWith_MyFirstCollisionCell = null;


            bool useWholePlanStageMode = false;
            // Whole-stage mode needs both conditions at once: the port is not connected and no
            // planner ID is set.
            if (CollisionWith.PortState() != EPortPinState.Connected && CollisionWith.UniquePlannerID < 0) useWholePlanStageMode = true;

            if (useWholePlanStageMode)
            {
                // Without a parent planner or build planner, whole-stage mode does nothing.
                if (ParentPlanner && ParentPlanner.ParentBuildPlanner)
                {
                    List<FieldPlanner> collideWith = ParentPlanner.ParentBuildPlanner.CollectAllAvailablePlanners(removeIgnored: true, addSelf: true);
                    // The list was built with addSelf, so the pushed field is removed here and
                    // cannot collide with itself.
                    collideWith.Remove(pushed);
                    pushed.LatestChecker.StepPushToAlignCollision(collideWith, pushDir, constantColliding: 256);
                }
            }
            else
            {
                List<FieldPlanner> collideWith = GetPlannersFromPort(CollisionWith, addSelfIfMissing: false, removeIgnored: true, addSelfIfEmpty: true);
                pushed.LatestChecker.StepPushToAlignCollision(collideWith, pushDir, constantColliding: 256);
            }
        }

    }
}
