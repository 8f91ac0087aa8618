/*
 * Runs a two-stage tool for placing a grid of copies of one machine. In the first stage the start
 * corner follows the aim. The first valid press locks that corner, and each later update projects
 * the camera ray onto a plane or line chosen by the current build mode, then snaps the result to
 * whole footprint steps from the start corner. RefreshHolograms lays out one preview per cell and
 * validates each one. The second press returns true. GenerateNetworkData then snapshots
 * multiPlaceBuildInfo into an action and resets, and the static Build rebuilds the same cell order
 * from that info and records one id per cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static WELVEREL_Utils;
using Multiplayer.Actions.NetworkActions;

public class MultiPlaceBuilder : ProceduralBuilder
{
	/// <summary>
	/// Holds the grid-space start and end corners plus rotation, and later the machine type, mode,
	/// variation and ids; GenerateNetworkData clones it into the outgoing action.
	/// </summary>
	public MultiPlaceBuildInfo multiPlaceBuildInfo = new MultiPlaceBuildInfo();

	/// <summary>
	/// Set from CheckCanBuild on the start corner only; OnBuildPress needs it true before the
	/// second press can succeed.
	/// </summary>
	public bool canBuildHere;

	/// <summary>
	/// Grows as needed but shrinks only in OnReset; entries past numActiveHolograms stay in the
	/// list with their previews abandoned, so they can be reused when the count rises again.
	/// </summary>
	private readonly List<StreamedHologramData> holograms = new List<StreamedHologramData>();
	private int numActiveHolograms;

	/// <summary>
	/// World positions of the two ends; GetGridCursorCenter and SetGridDimensions use their
	/// midpoint while useEndPoint is set.
	/// </summary>
	private Vector3 startPoint;
	private Vector3 endPoint;
	/// <summary>
	/// True in the second stage, after the start corner is locked and the end corner follows the
	/// aim.
	/// </summary>
	private bool useEndPoint;

	/// <summary>
	/// Written only by the diagonal branch of Reassemble and drawn only by OnDrawGizmosSelected.
	/// </summary>
	private Vector3 DEBUG_RayOrigin, DEBUG_RayDir, DEBUG_IntersectionPoint;

	public BuilderInfo.BuildMode Mode => Player.instance.builder.CurrentBuildMode;

	/// <summary>
	/// Counts the cells between the two corners, one footprint per cell. Horizontal and diagonal
	/// modes ignore Y; vertical modes pair Y with Z when the machine faces along X, and with X
	/// otherwise.
	/// </summary>
	public override int currentNumUnits
	{
		get
		{
			if (curBuilderInfo == null)
			{
				return 0;
			}

			// Before the start corner is locked there is exactly one cell, which UpdateStartPoint
			// relies on when it reads holograms[0].
			if (!useEndPoint)
			{
				return 1;
			}

			int sizeX = myNewGridInfo.Dimensions.x;
			int sizeY = myNewGridInfo.Dimensions.y;
			int sizeZ = myNewGridInfo.Dimensions.z;
			Vector3Int diff = multiPlaceBuildInfo.endCorner - multiPlaceBuildInfo.startCorner;
			// The corners differ by whole footprints, so this is steps plus one: sizeX 2 and
			// diff.x -4 give (4+2)/2 = 3 cells.
			int numX = (Abs(diff.x) + sizeX) / sizeX;
			int numY = (Abs(diff.y) + sizeY) / sizeY;
			int numZ = (Abs(diff.z) + sizeZ) / sizeZ;

			if (Mode.IsHorizontal() || Mode.IsDiagonal())
			{
				return numX * numZ;
			}

			if (Mode.IsVertical())
			{
				Vector3 fwd = myNewGridInfo.FwdDir;
				if (fwd == Vector3.right || fwd == Vector3.left)
				{
					return numZ * numY;
				}

				return numX * numY;
			}

			// None and Default fall through to a single cell.
			return 1;
		}
	}

	/// <summary>
	/// Rotation and hiding are blocked once the start corner is locked, so the locked footprint
	/// cannot change under the grid.
	/// </summary>
	public override bool canRotate => !useEndPoint;

	public override bool canHideBuilder => !useEndPoint;

	/// <summary>
	/// Returns true only in the second stage, when the start corner was buildable and resources
	/// cover every cell (or infinite crafting is on); every other path plays feedback and returns
	/// false.
	/// </summary>
	public override bool OnBuildPress()
	{
		if (myHolo != null)
		{
			if (!useEndPoint)
			{
				// if ya can't afford it, play error and shake it
				if (!Player.instance.cheats.infiniteCrafting &&
					!Player.instance.inventory.HasResources(curBuilderInfo, currentNumUnits))
				{
					Player.instance.audio.buildError.PlayRandomClip();
					UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
				}
				else if (myHolo.isValidBuild)
				{
					// RefreshHolograms runs while useEndPoint is still false, so it collapses to
					// the single start hologram. endCorner is then reset to startCorner so that
					// Reassemble starts from a one-cell grid.
					canBuildHere = true;
					RefreshHolograms();
					useEndPoint = true;
					endPoint = currentAimTarget;
					startPoint = myHolo.currentHologramPosition;
					multiPlaceBuildInfo.endCorner = multiPlaceBuildInfo.startCorner;
					Reassemble();
					Player.instance.audio.secondaryBuildClick.PlayRandomClip();
				}
				else
				{
					Player.instance.audio.buildError.PlayRandomClip();
				}
			}
			else
			{
				// The cost covers all cells in the grid, including ones whose holograms show as
				// invalid.
				if (canBuildHere && (Player.instance.inventory.HasResources(curBuilderInfo, currentNumUnits) ||
					Player.instance.cheats.infiniteCrafting))
				{
					Player.instance.audio.buildClick.PlayRandomClip();
					return true;
				}

				Player.instance.audio.buildError.PlayRandomClip();
				// feedback for not having enough resources
				if (!Player.instance.cheats.infiniteCrafting &&
					!Player.instance.inventory.HasResources(curBuilderInfo, currentNumUnits))
				{
					UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
				}
			}
		}

		return false;
	}

	public override bool OnBuildRelease() => base.OnBuildRelease();

	/// <summary>
	/// Returns true when there is nothing to step back from. In the second stage it drops back to
	/// the first stage and returns false, so the cancel is consumed without leaving the builder.
	/// </summary>
	public override bool OnCancel()
	{
		if (curBuilderInfo != null)
		{
			if (useEndPoint)
			{
				useEndPoint = false;
				Player.instance.audio.buildGoBack.PlayRandomClip();
				RefreshHolograms();
			}
			else
			{
				return true;
			}
		}
		else
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each frame the start corner either follows the aim, or the raw aim is stored in endPoint and
	/// Reassemble replaces it with the snapped end.
	/// </summary>
	public override void OnUpdate()
	{
		if (myHolo == null)
		{
			return;
		}

		// Pool sizing is clamped to 100..10000 units; with no builder info currentNumUnits is 0
		// and still asks for 100.
		myHolo.type.GetMachineList().PrepoolVisuals(myHolo.type.indexAmongMyType, Math.Clamp(currentNumUnits, 100, 10000), 8);

		Vector3 placementPosition = currentAimTarget;
		float placementRotation = currentYawRotation;

		if (curBuilderInfo == null)
		{
			return;
		}

		if (!useEndPoint)
		{
			UpdateStartPoint(placementPosition);
		}
		else
		{
			// Reassemble reads this raw aim point as a distance reference before UpdateEndPoint
			// overwrites it with the snapped end-cell center.
			endPoint = placementPosition;
			Reassemble();
		}
	}

	/// <summary>
	/// Abandons every active preview through SetHologramCount(0) before clearing the list, so no
	/// preview is left shown.
	/// </summary>
	public override void OnReset()
	{
		canBuildHere = false;
		useEndPoint = false;
		SetHologramCount(0);
		holograms.Clear();
		ShowCustomHudPrompts();
	}

	public override void UpdatePlaceableInstanceVisibility(bool shouldShow, BuilderInfo info, ref StreamedHologramData curHolo)
	{
		// Hiding collapses the grid to zero active previews before the base class updates the
		// single hologram.
		if (!shouldShow)
		{
			SetHologramCount(0);
		}

		base.UpdatePlaceableInstanceVisibility(shouldShow, info, ref curHolo);
	}

	/// <summary>
	/// Turns the current aim into an end point. Each mode picks a plane or face of the start
	/// footprint to intersect with the camera ray. If nothing is hit, it falls back to a point
	/// along the camera forward. planeComputed tells UpdateEndPoint to trim a plane result down to
	/// a single line.
	/// </summary>
	public void Reassemble()
	{
		if (!useEndPoint)
		{
			UpdateStartPoint(startPoint);
			return;
		}

		Vector3 point = endPoint;
		Vector3 planeHitPos = Vector3.zero;
		// The default normal faces the camera. Branches that use a constructed plane set it to
		// zero, so UpdateEndPoint adds no nudge.
		Vector3 planeHitNormal = -currentAimDir;
		Transform camTrans = Player.instance.cam.transform;
		Vector4 plane = Vector4.zero;
		Vector3Int startMin = multiPlaceBuildInfo.startCorner;
		Vector3Int startMax = startMin + myNewGridInfo.Dimensions;

		bool planeComputed = false;
		bool planeIntersect = false;
		// Stays true unless a diagonal fallback ray runs, and only then is the range clamp at
		// END_MODE skipped.
		bool rampMode = true;

		BuilderInfo.BuildMode mode = Mode;

		if (mode is BuilderInfo.BuildMode.None or BuilderInfo.BuildMode.Default)
		{
			goto END_MODE;
		}

		// A camera ray through one of the four side faces of the start box counts as a line pick.
		// Otherwise the plane is the box top when the camera is above it, or the bottom when below
		// it.
		if (mode is BuilderInfo.BuildMode.HorizontalPlane)
		{
			// horizontal planar mode faces back to player's face if possible
			if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
					camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
					Direction_6Way.Forward, out planeHitPos, out planeHitNormal, false, true) ||
				WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
					camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
					Direction_6Way.Back, out planeHitPos, out planeHitNormal, false, true) ||
				WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
					camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
					Direction_6Way.Right, out planeHitPos, out planeHitNormal, false, true) ||
				WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
					camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
					Direction_6Way.Left, out planeHitPos, out planeHitNormal, false, true))
			{
				planeComputed = true;
				planeIntersect = true;
				goto END_MODE;
			}

			if (camTrans.position.y > startMax.y)
			{
				plane = WELVEREL_Utils.GetPlaneFromNormal(startMax, Vector3.up);
				planeHitNormal = Vector3.up;
			}
			else if (camTrans.position.y < startMin.y)
			{
				plane = WELVEREL_Utils.GetPlaneFromNormal(startMin, Vector3.down);
				planeHitNormal = Vector3.down;
			}

			planeIntersect =
				WELVEREL_Utils.GetPlaneIntersect(plane, camTrans.position, camTrans.forward, out planeHitPos);
			goto END_MODE;
		}

		// Builds a plane through the first cell that contains the line direction and faces the
		// camera. isFlatXY clears normal.z, which keeps the plane parallel to Z, and
		// UpdateEndPoint then keeps only the Z step. With dims (1,1,3) at yaw 0, isWide and
		// isFlatXY are both true.
		if (mode is BuilderInfo.BuildMode.HorizontalLine or BuilderInfo.BuildMode.HorizontalLineForcedX or BuilderInfo.BuildMode.HorizontalLineForcedZ)
		{
			// if z > x and rotation (0, 180) or z <= x and rotation (90, 270), then the plane should be XY parallel
			// else the plane should be YZ parallel
			bool isWide = myNewGridInfo.dims.z > myNewGridInfo.dims.x;
			if (Mode == BuilderInfo.BuildMode.HorizontalLineForcedX)
			{
				isWide = false;
			}
			else if (Mode == BuilderInfo.BuildMode.HorizontalLineForcedZ)
			{
				isWide = true;
			}

			bool isFlatXY = isWide && (currentYawRotation == 0 || currentYawRotation == 180) ||
							!isWide && (currentYawRotation == 90 || currentYawRotation == 270);
			Vector3 basePos = GetPos(0);
			Vector3 normal = (camTrans.position - basePos).normalized;
			if (isFlatXY)
			{
				normal.z = 0;
			}
			else
			{
				normal.x = 0;
			}

			plane = WELVEREL_Utils.GetPlaneFromNormal(basePos, normal);
			planeHitNormal = Vector3.zero;
			planeComputed = planeIntersect =
				WELVEREL_Utils.GetPlaneIntersect(plane, camTrans.position, camTrans.forward, out planeHitPos);

			goto END_MODE;
		}

		// Faces are tried in a fixed order: top and bottom first, then one pair of sides, then the
		// other pair. Only the first two groups set planeComputed. A hit on the last pair gives a
		// free plane pick, and no hit at all leaves planeIntersect false for the fallback below.
		if (mode is BuilderInfo.BuildMode.VerticalPlane)
		{
			// vertical planar modes face back to the player's face if possible
			if (currentYawRotation == 0 || currentYawRotation == 180)
			{
				if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Up, out planeHitPos, out planeHitNormal, false, true, true) ||
					WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Down, out planeHitPos, out planeHitNormal, false, true, true))
				{
					planeComputed = true;
					planeIntersect = true;
					goto END_MODE;
				}

				if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Right, out planeHitPos, out planeHitNormal, true, false, true) ||
					WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Left, out planeHitPos, out planeHitNormal, true, false, true))
				{
					planeComputed = true;
					planeIntersect = true;
					goto END_MODE;
				}

				if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Forward, out planeHitPos, out planeHitNormal) ||
					WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Back, out planeHitPos, out planeHitNormal))
				{
					planeIntersect = true;
					goto END_MODE;
				}
			}
			else
			{
				if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Up, out planeHitPos, out planeHitNormal, true, true) ||
					WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Down, out planeHitPos, out planeHitNormal, true, true))
				{
					planeComputed = true;
					planeIntersect = true;
					goto END_MODE;
				}

				if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Forward, out planeHitPos, out planeHitNormal, true, false, true) ||
					WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Back, out planeHitPos, out planeHitNormal, true, false, true))
				{
					planeComputed = true;
					planeIntersect = true;
					goto END_MODE;
				}

				if (WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Right, out planeHitPos, out planeHitNormal) ||
					WELVEREL_Utils.FaceCheckCastBoxSingle(startMin, startMax,
						camTrans.position, camTrans.forward * Player.instance.builder.BuildAimRange,
						Direction_6Way.Left, out planeHitPos, out planeHitNormal))
				{
					planeIntersect = true;
					goto END_MODE;
				}
			}

			goto END_MODE;
		}

		// Uses a vertical plane through the first cell's center, with a horizontal normal pointing
		// at the camera, so the ray can only pick a height.
		if (mode is BuilderInfo.BuildMode.VerticalLine)
		{
			// vertical line mode faces towards the point closest to the player
			Vector3 closestPoint = GetPos(0);
			Vector3 normal = WELVEREL_Utils.NoY(camTrans.position - closestPoint).normalized;
			plane = WELVEREL_Utils.GetPlaneFromNormal(closestPoint, normal);
			planeHitNormal = Vector3.zero;
			planeComputed = planeIntersect =
				WELVEREL_Utils.GetPlaneIntersect(plane, camTrans.position, camTrans.forward, out planeHitPos);
			goto END_MODE;
		}

		// The ramp plane passes through the center of the start footprint, with the ramp normal
		// for the current variation.
		if (mode is BuilderInfo.BuildMode.DiagonalPlane or BuilderInfo.BuildMode.DiagonalLine)
		{
			// diagonal planar mode intersects with the diagonal plane where the normal is the local up direction
			Vector3 dimsCenterPoint = myNewGridInfo.Dimensions;
			Vector3 startCornerPoint = multiPlaceBuildInfo.startCorner;
			Vector3 center = startCornerPoint + (dimsCenterPoint * 0.5f);
			Vector3 diagPlaneNormal =
				curBuilderInfo.bakedData.snapBoxData.GetRampNormal(myNewGridInfo.variationIndex);
			Matrix4x4 rootMatrix = myNewGridInfo.ComputeRootMatrix();
			Quaternion rot = myNewGridInfo.Rotation;
			Quaternion invRot = Quaternion.Inverse(rot);
			Vector3 origin = camTrans.position;
			Vector3 rayDir = camTrans.forward;

			plane = WELVEREL_Utils.GetPlaneFromNormal(center, diagPlaneNormal);
			planeIntersect =
				WELVEREL_Utils.GetRampPlaneIntersect(plane, rootMatrix, origin, rayDir, center, out planeHitPos);

			// fail if:
			// plane is too far away
			float distBetweenCameraAndPlaneIntersect = WELVEREL_Utils.Distance(camTrans.position, planeHitPos);
			// endPoint here is still the raw aim target from OnUpdate. A plane hit beyond the
			// multiplace range, or farther away than whatever the aim ray struck, is discarded.
			if (planeIntersect && curBuilderInfo.maxMultiplaceRange < distBetweenCameraAndPlaneIntersect)
			{
				planeIntersect = false;
			}

			// or plane is crossing other machine that has a diagonal plane
			if (planeIntersect && hasCastHit &&
				WELVEREL_Utils.Distance(camTrans.position, endPoint) < distBetweenCameraAndPlaneIntersect)
			{
				planeIntersect = false;
			}

			if (!planeIntersect && hasCastHit)
			{
				// Adding 720 keeps negative yaws non-negative before the modulo: -90 becomes 630,
				// and 630 % 180 = 90, so pitchIsFlat is false.
				bool pitchIsFlat = (myNewGridInfo.yawRot + 720) % 180 == 0;
				planeHitNormal = Player.instance.builder.CurrentAimNormal;
				var planeHitDot = WELVEREL_Utils.GetDirection_6Way(planeHitNormal);
				Vector3 diagPlaneUp = rot * diagPlaneNormal;
				// The side of the struck surface decides the fallback ray. Faces across the ramp's
				// slope use a vertical ray, and the rest use a horizontal ray along the ramp
				// normal.
				if (pitchIsFlat && planeHitDot is Direction_6Way.Forward or Direction_6Way.Back ||
					!pitchIsFlat &&
					planeHitDot is Direction_6Way.Left or Direction_6Way.Right) // up/down ray should collide with this
				{
					// up/down ray
					// the up/down ray should be offset by a small amount
					origin = currentAimHit.point + currentAimHit.normal;
					Vector3 localHitPoint = invRot * (origin - center).normalized;
					rayDir = WELVEREL_Utils.Dot(localHitPoint, diagPlaneNormal) < 0 ? Vector3.up : Vector3.down;
					planeIntersect =
						WELVEREL_Utils.GetRampPlaneIntersect(plane, rootMatrix, origin, rayDir, center,
													   out planeHitPos);
				}
				else if (planeHitDot is Direction_6Way.Up or Direction_6Way.Down ||
						 pitchIsFlat && planeHitDot is Direction_6Way.Left or Direction_6Way.Right ||
						 !pitchIsFlat && planeHitDot is Direction_6Way.Forward or Direction_6Way.Back)
							  // left/right ray should collide with this
				{
					// left/right ray
					origin = currentAimHit.point + planeHitNormal * 0.1f; // small offset to bias hitting the box
					Vector3 localHitPoint = invRot * (origin - center).normalized;
					bool isLocalHitPointForward = WELVEREL_Utils.Dot(localHitPoint, diagPlaneNormal) < 0;
					// Flattening the rotated ramp normal keeps this ray horizontal, and the sign
					// flip aims it back toward the ramp plane.
					rayDir = rot * diagPlaneNormal;
					rayDir.y = 0;
					rayDir *= isLocalHitPointForward ? 1 : -1; // if the local hit point is forward, go in the opposite direction of the diag plane up direction (pointing inward into the ramp box)
					planeIntersect =
						WELVEREL_Utils.GetRampPlaneIntersect(plane, rootMatrix, origin, rayDir, center,
													   out planeHitPos);
					// This ray starts at the struck surface rather than the camera, so the
					// camera-distance clamp at END_MODE must not apply.
					rampMode = false;
				}
			}
			else if (!planeIntersect && !hasCastHit)
			{
				// ray is straight up in the air
				// we will compute the local hit point by the max build range
				origin = camTrans.position + curBuilderInfo.maxMultiplaceRange * camTrans.forward;
				Vector3 localHitPoint = invRot * (origin - center).normalized;
				bool isLocalHitPointForward = WELVEREL_Utils.Dot(localHitPoint, diagPlaneNormal) < 0;
				rayDir = rot * diagPlaneNormal;
				rayDir.y = 0;
				rayDir *= isLocalHitPointForward ? 1 : -1; // if the local hit point is forward, go in the opposite direction of the diag plane up direction (pointing inward into the ramp box)
				planeIntersect =
					WELVEREL_Utils.GetRampPlaneIntersect(plane, rootMatrix, origin, rayDir, center,
												   out planeHitPos);
				rampMode = false;
			}

			if (planeIntersect)
			{
				// A plane hit is already on the grid plane, so UpdateEndPoint must not nudge it
				// along a face normal.
				planeHitNormal = Vector3.zero;
			}

			DEBUG_RayOrigin = origin;
			DEBUG_RayDir = rayDir;
			DEBUG_IntersectionPoint = planeHitPos;

			goto END_MODE;
		}

	END_MODE:

		if (planeIntersect)
		{
			point = planeHitPos;

			if (rampMode)
			{
				// A plane hit past maxMultiplaceRange is pulled back to the range limit along the
				// camera forward.
				float distFromPlane = WELVEREL_Utils.Distance(camTrans.position, planeHitPos);
				int max = curBuilderInfo.maxMultiplaceRange;
				if (max < distFromPlane)
				{
					point = camTrans.position + max * camTrans.forward;
				}
			}
		}
		else if (hasCastHit)
		{
			// With no plane hit, the point keeps the aim hit's distance but lies along the camera
			// forward.
			point = camTrans.position + WELVEREL_Utils.Distance(camTrans.position, endPoint) * camTrans.forward;
		}
		else
		{
			point = camTrans.position + curBuilderInfo.maxMultiplaceRange * camTrans.forward;
		}

		UpdateEndPoint(point, planeHitNormal, planeComputed);
	}

	/// <summary>
	/// Snaps the aim to the start footprint's min corner and copies the current yaw and variation
	/// into myNewGridInfo. In horizontal modes it may sink the corner one footprint height when the
	/// terrain allows. It then rebuilds the single hologram and marks it valid or invalid.
	/// </summary>
	private void UpdateStartPoint(Vector3 placementPosition)
	{
		GridManager gm = GridManager.instance;
		VoxelManager vm = VoxelManager.instance;

		startPoint = placementPosition;
		multiPlaceBuildInfo.startCorner = WELVEREL_Utils.GetNearestMinPosFromBottomCenter(in myNewGridInfo, placementPosition);
		multiPlaceBuildInfo.rotation = currentYawRotation;

		myNewGridInfo.SetYawRotation(currentYawRotation);
		myNewGridInfo.SetVariationIndex(currentVariationIndex);

		if (Mode.IsHorizontal() && CanSinkIntoTerrain(multiPlaceBuildInfo.startCorner))
		{
			startPoint.y -= myNewGridInfo.dims.y;
			multiPlaceBuildInfo.startCorner.y -= myNewGridInfo.dims.y;
		}

		RefreshHolograms();
		myHolo = holograms[0];

		canBuildHere = CheckCanBuild(in multiPlaceBuildInfo.startCorner, currentYawRotation, curBuilderInfo, gm, vm);
		myHolo.isValidBuild = canBuildHere;
	}

	/// <summary>
	/// Converts a world end point into whole-footprint steps from the start corner per axis. Each
	/// mode then zeroes the axes it does not allow, and the steps are turned back into endCorner.
	/// useLineMode further reduces a plane to one axis.
	/// </summary>
	private void UpdateEndPoint(Vector3 point, Vector3 planeHitNormal, bool useLineMode)
	{
		GridManager gm = GridManager.instance;
		VoxelManager vm = VoxelManager.instance;

		// Both points are nudged a hundredth along the face normal, so GetVoxel resolves them on
		// the side the normal points to. The float diff is used only to pick the dominant axis.
		Vector3 diff = (point + (planeHitNormal * 0.01f)) -
					   (multiPlaceBuildInfo.startCorner + (planeHitNormal * 0.01f));
		Vector3Int diff2 = WELVEREL_Utils.GetVoxel(point + (planeHitNormal * 0.01f)) -
						   WELVEREL_Utils.GetVoxel(multiPlaceBuildInfo.startCorner + (planeHitNormal * 0.01f));
		int numX = myNewGridInfo.Dimensions.x;
		int numY = myNewGridInfo.Dimensions.y;
		int numZ = myNewGridInfo.Dimensions.z;
		// Integer division truncates toward zero, so negatives are shifted first to floor instead.
		// With width 2, -3 gives (-3-2+1)/2 = -2 steps, while +3 gives 1 step.
		diff2.x = Sign(diff2.x) < 0 ? (diff2.x - numX + 1) / numX : diff2.x / numX;
		diff2.y = Sign(diff2.y) < 0 ? (diff2.y - numY + 1) / numY : diff2.y / numY;
		diff2.z = Sign(diff2.z) < 0 ? (diff2.z - numZ + 1) / numZ : diff2.z / numZ;
		diff.x = Sign(diff.x) < 0 ? (diff.x - numX + 1f) / numX : diff.x / numX;
		diff.y = Sign(diff.y) < 0 ? (diff.y - numY + 1f) / numY : diff.y / numY;
		diff.z = Sign(diff.z) < 0 ? (diff.z - numZ + 1f) / numZ : diff.z / numZ;

		BuilderInfo.BuildMode mode = Mode;
		if (mode is BuilderInfo.BuildMode.None or BuilderInfo.BuildMode.Default)
		{
			goto END_MODE;
		}

		if (mode is BuilderInfo.BuildMode.HorizontalPlane)
		{
			// one dimension is zeroed out
			diff2.y = 0;
			if (!useLineMode)
			{
				goto END_MODE;
			}

			// With a square footprint the line follows the axis with the larger drag. Otherwise it
			// follows the footprint's longer axis: dims.z > dims.x keeps Z.
			if (myNewGridInfo.dims.x == myNewGridInfo.dims.z ? Abs(diff.z) > Abs(diff.x)
					: myNewGridInfo.dims.z > myNewGridInfo.dims.x)
			{
				diff2.x = 0;
			}
			else
			{
				diff2.z = 0;
			}

			goto END_MODE;
		}

		if (mode is BuilderInfo.BuildMode.HorizontalLine or BuilderInfo.BuildMode.HorizontalLineForcedX or BuilderInfo.BuildMode.HorizontalLineForcedZ)
		{
			// two dimensions are zeroed out
			diff2.y = 0;
			// Must match the isWide/isFlatXY choice in Reassemble, so the kept axis lies in the
			// plane that was intersected.
			bool isWide = myNewGridInfo.dims.z > myNewGridInfo.dims.x;
			if (Mode == BuilderInfo.BuildMode.HorizontalLineForcedX)
			{
				isWide = false;
			}
			else if (Mode == BuilderInfo.BuildMode.HorizontalLineForcedZ)
			{
				isWide = true;
			}

			bool isFlatXY = isWide && (currentYawRotation == 0 || currentYawRotation == 180) ||
							!isWide && (currentYawRotation == 90 || currentYawRotation == 270);
			if (isFlatXY)
			{
				diff2.x = 0;
			}
			else
			{
				diff2.z = 0;
			}

			goto END_MODE;
		}

		if (mode is BuilderInfo.BuildMode.VerticalPlane)
		{
			// one dimension is zeroed out
			// default plane is XY
			bool isFlatYZ = currentYawRotation == 90 || currentYawRotation == 270;
			if (isFlatYZ)
			{
				diff2.x = 0;
			}
			else
			{
				diff2.z = 0;
			}

			if (!useLineMode)
			{
				goto END_MODE;
			}

			// In line mode the grid keeps whichever of height or horizontal run was dragged
			// farther.
			if (isFlatYZ)
			{
				if (Abs(diff.y) > Abs(diff.z))
				{
					diff2.z = 0;
				}
				else
				{
					diff2.y = 0;
				}
			}
			else
			{
				if (Abs(diff.y) > Abs(diff.x))
				{
					diff2.x = 0;
				}
				else
				{
					diff2.y = 0;
				}
			}

			goto END_MODE;
		}

		if (mode is BuilderInfo.BuildMode.VerticalLine)
		{
			// two dimensions are zeroed out
			// default plane is XY
			diff2.z = 0;
			diff2.x = 0;
			goto END_MODE;
		}

		if (mode is BuilderInfo.BuildMode.DiagonalPlane or BuilderInfo.BuildMode.DiagonalLine)
		{
			// one dimension cannot be zeroed out
			goto END_MODE;
		}

		END_MODE:
		multiPlaceBuildInfo.endCorner = multiPlaceBuildInfo.startCorner + (diff2 * myNewGridInfo.Dimensions);
		Vector3 dimsCenterPoint = myNewGridInfo.Dimensions;
		endPoint = multiPlaceBuildInfo.endCorner + dimsCenterPoint * 0.5f;

		// Only the start corner decides canBuildHere; per-cell validity lives on each hologram.
		bool canBuildWithMultiPlacement =
			CheckCanBuild(in multiPlaceBuildInfo.startCorner, currentYawRotation, curBuilderInfo, gm, vm);

		RefreshHolograms();

		canBuildHere = canBuildWithMultiPlacement;
	}

	/// <summary>
	/// Resets grid info for the new type and keeps slot 0 as myHolo, creating it only when the list
	/// is empty.
	/// </summary>
	public override void CreateNewInstance(BuilderInfo newType)
	{
		newType.InitGridInfo(ref myNewGridInfo, currentVariationIndex);
		myVisuals = null;

		if (holograms.Count == 0)
		{
			SetHologramCount(1);
		}

		myHolo = holograms[0];
		myHolo.SetHologramVariation(currentVariationIndex);
		myHolo.ShowUnbuilt(false);
	}

	/// <summary>
	/// Sets the active preview count to currentNumUnits, then places and validates each cell. The
	/// index order (x first, then rows) matches the i % numX and i / numX order in Build, so
	/// machine ids line up with cells.
	/// </summary>
	public void RefreshHolograms()
	{
		int num = currentNumUnits;
		SetHologramCount(num);

		if (num == 0)
		{
			return;
		}

		Vector3Int diff = useEndPoint
			? multiPlaceBuildInfo.endCorner - multiPlaceBuildInfo.startCorner
			: Vector3Int.zero;
		int sizeX = myNewGridInfo.Dimensions.x;
		int sizeY = myNewGridInfo.Dimensions.y;
		int sizeZ = myNewGridInfo.Dimensions.z;
		Vector3Int diff2 = useEndPoint
			? multiPlaceBuildInfo.endCorner - multiPlaceBuildInfo.startCorner
			: Vector3Int.zero;

		// this is where the holos are created
		int numX = (Abs(diff2.x) + sizeX) / sizeX;
		int numY = (Abs(diff2.y) + sizeY) / sizeY;
		int numZ = (Abs(diff2.z) + sizeZ) / sizeZ;
		Vector3 fwd = myNewGridInfo.FwdDir;

		int incX = Sign(diff.x) * sizeX;
		int incY = Sign(diff.y) * sizeY;
		int incZ = Sign(diff.z) * sizeZ;

		float halfX = sizeX * 0.5f;
		float halfZ = sizeZ * 0.5f;
		Vector3Int startMin = multiPlaceBuildInfo.startCorner;
		// Previews are placed at the cell's X/Z center and bottom Y, while validity is checked at
		// the cell's min corner.
		Vector3 placementPosCenter = new Vector3(startMin.x + halfX, startMin.y, startMin.z + halfZ);
		Vector3 placementPos = placementPosCenter;
		Vector3Int minPos = startMin;
		BuilderInfo info = curBuilderInfo;
		GridManager gm = GridManager.instance;
		VoxelManager vm = VoxelManager.instance;
		Quaternion rot = currentRotation;

		// Every slot gets the variation, inactive ones included, so reused slots show the right
		// model.
		for (int i = 0; i < holograms.Count; ++i)
		{
			holograms[i].SetHologramVariation(currentVariationIndex);
		}

		if (Mode.IsHorizontal())
		{
			for (int z = 0; z < numZ; ++z)
			{
				for (int x = 0; x < numX; ++x)
				{
					int index = x + (z * numX);
					placementPos.x = placementPosCenter.x + (x * incX);
					placementPos.z = placementPosCenter.z + (z * incZ);
					minPos.x = startMin.x + (x * incX);
					minPos.z = startMin.z + (z * incZ);
					holograms[index].isValidBuild =
						CheckCanBuild(in minPos, currentYawRotation, info, gm, vm);
					holograms[index].SetTransform(in placementPos, rot);
					holograms[index].ShowUnbuilt(false);
				}
			}
		}
		else if (Mode.IsVertical())
		{
			// When the machine faces along X the rows run along Z, and the row width comes from
			// numZ.
			bool posForward = fwd == Vector3.right || fwd == Vector3.left;
			int width = posForward ? numZ : numX;
			for (int y = 0; y < numY; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					int index = x + (y * width);
					if (posForward)
					{
						placementPos.z = placementPosCenter.z + (x * incZ);
					}
					else
					{
						placementPos.x = placementPosCenter.x + (x * incX);
					}

					placementPos.y = placementPosCenter.y + (y * incY);
					if (posForward)
					{
						minPos.z = startMin.z + (x * incZ);
					}
					else
					{
						minPos.x = startMin.x + (x * incX);
					}

					minPos.y = startMin.y + (y * incY);
					holograms[index].isValidBuild =
						CheckCanBuild(in minPos, currentYawRotation, info, gm, vm);
					holograms[index].SetTransform(in placementPos, rot, true);
					holograms[index].ShowUnbuilt(false);
				}
			}
		}
		else if (Mode.IsDiagonal())
		{
			// there is a diagonal line or plane
			if (diff2.x == 0)
			{
				incX = sizeX;
			}

			if (diff2.y == 0)
			{
				incY = sizeY;
			}

			if (diff2.z == 0)
			{
				incZ = sizeZ;
			}

			// Overwrites numX and numZ with counts along the ramp's own axes. Each row then
			// advances one footprint forward and one height up together.
			GetDiagonalOffsets(currentYawRotation, myNewGridInfo.dims, diff2, out Vector3Int localFwd,
				out Vector3Int localUp, out Vector3Int localRight, out numX, out numZ);

			for (int y = 0; y < numZ; ++y)
			{
				for (int x = 0; x < numX; ++x)
				{
					int index = x + (y * numX);
					minPos = startMin + (localRight * x) + (localFwd * y) + (localUp * y);
					placementPos = new Vector3(minPos.x + halfX, minPos.y, minPos.z + halfZ);
					holograms[index].isValidBuild =
						CheckCanBuild(in minPos, currentYawRotation, info, gm, vm);
					holograms[index].SetTransform(in placementPos, rot, true);
					holograms[index].ShowUnbuilt(false);
				}
			}
		}
	}

	/// <summary>
	/// Growing reuses myHolo as slot 0 and generates new previews for the rest. Shrinking abandons
	/// previews from count up to the old active count but keeps them in the list.
	/// </summary>
	public void SetHologramCount(int count)
	{
		if (count > holograms.Count)
		{
			for (int i = holograms.Count; i < count; ++i)
			{
				if (holograms.Count == 0 && myHolo != null)
				{
					holograms.Add(myHolo);
				}
				else
				{
					holograms.Add(curBuilderInfo.GenerateUnbuiltHologramData());
				}
			}
		}
		else if (count < numActiveHolograms)
		{
			for (int i = count; i < numActiveHolograms; ++i)
			{
				holograms[i].AbandonHologramPreview(false);
			}
		}

		numActiveHolograms = count;
	}

	/// <summary>
	/// Builds a throwaway grid description for one cell at pos with the given yaw and the current
	/// variation footprint, then runs the shared check.
	/// </summary>
	public bool CheckCanBuild(in Vector3Int pos, int yawRot, BuilderInfo info, GridManager gm, VoxelManager vm)
	{
		GridInfo gridInfo = new GridInfo
		{
			dims = info.dimensions,
			minPos = pos,
			yawRot = yawRot
		};
		gridInfo.SetVariationIndex(currentVariationIndex);
		gridInfo.ApplyVoxelFootprint(info, currentVariationIndex);

		return CheckCanBuild(ref gridInfo, gm, vm, info, currentVariationIndex);
	}

	/// <summary>
	/// Requires grid space to be free. A machine that sinks into terrain skips the voxel test.
	/// Otherwise it counts terrain voxels inside the exact custom footprint or the bounding box,
	/// and allows up to maxNumOverlappingVoxels.
	/// </summary>
	public static bool CheckCanBuild(ref GridInfo gridInfo, GridManager gm, VoxelManager vm, BuilderInfo curBuilderInfo, int currentVariationIndex)
	{
		if (!gm.CheckBuildableAt(ref gridInfo, GridManager.CheckOptions.STRUCTURE_DEFAULT))
		{
			return false;
		}

		if (curBuilderInfo.sinkInTerrain)
		{
			return true;
		}

		int numOverlaps;
		if (gridInfo.HasCustomVoxelFootprint)
		{
			gridInfo.ApplyVoxelFootprint(curBuilderInfo, currentVariationIndex);
			var coords = new List<Vector3Int>();
			WELVEREL_Utils.GetAllCoordsNonAlloc(in gridInfo, ref coords);
			numOverlaps = vm.GetVoxelCountInSpace(coords);
		}
		else
		{
			numOverlaps = vm.GetVoxelCountInSpace(gridInfo.MinInt, gridInfo.MaxInt);
		}

		return numOverlaps <= curBuilderInfo.maxNumOverlappingVoxels;
	}

	/// <summary>
	/// Applies the builder's current variation to the caller's grid info before the shared check.
	/// </summary>
	public override bool CheckBuildIsValid(ref GridInfo gridInfo)
	{
		GridManager gm = GridManager.instance;
		VoxelManager vm = VoxelManager.instance;
		gridInfo.SetVariationIndex(currentVariationIndex);
		return CheckCanBuild(ref gridInfo, gm, vm, curBuilderInfo, currentVariationIndex);
	}

	public override void ShowCustomHudPrompts()
	{
		base.ShowCustomHudPrompts();
		// The multiplace cancel prompt is shown only in the second stage.
		UIManager.instance.hud.SetButtonSetVisible("Multiplace Cancel", useEndPoint);
	}

	/// <summary>
	/// Clones the filled-in info into the action before PostBuild resets the builder. machineIds
	/// leaves empty, so the receiving Build assigns and records ids.
	/// </summary>
	public override BuildMachineAction GenerateNetworkData()
	{
		PreBuild();
		var act = new MultiPlaceBuildAction {info = (MultiPlaceBuildInfo) multiPlaceBuildInfo.Clone()};
		PostBuild();
		return act;
	}

	private void PreBuild()
	{
		// machineIds should already be empty from before, but just in case it isn't
		if (multiPlaceBuildInfo.machineIds == null)
		{
			multiPlaceBuildInfo.machineIds = new List<uint>();
		}

		multiPlaceBuildInfo.machineIds.Clear();
		multiPlaceBuildInfo.machineType = curBuilderInfo.uniqueId;
		multiPlaceBuildInfo.buildMode = (int)Mode;
		multiPlaceBuildInfo.rotation = myNewGridInfo.yawRot;
		// -1 marks a machine type with no variations.
		multiPlaceBuildInfo.variationIndex = curBuilderInfo.hasVariations ? currentVariationIndex : -1;
	}

	private void PostBuild() => OnReset();

	/// <summary>
	/// Rejects any other info type with a logged error. Network builds never remove resources here.
	/// </summary>
	public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
	{
		if (buildInfo is MultiPlaceBuildInfo mpBuildInfo)
		{
			return Build(mpBuildInfo, removeResources:false, forceBuild:forceBuild);
		}

		Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
		return false;
	}

	/// <summary>
	/// Recomputes the cell grid from the corners and the rotated footprint, builds cells in the
	/// same index order as RefreshHolograms, and returns whether any machine was built.
	/// </summary>
	private static bool Build(MultiPlaceBuildInfo buildInfo, bool removeResources, bool forceBuild)
	{
		// info used for the build
		GenericMachineInstanceRef reference = GenericMachineInstanceRef.INVALID_REFERENCE;
		// The id must resolve to a BuilderInfo whose build modes allow multiplacing; otherwise
		// nothing is built.
		if (SaveState.GetResInfoFromId(buildInfo.machineType) is not IMachineDefinition inGameSource ||
			inGameSource is not BuilderInfo {buildModes: var mode} source ||
			!BuildModeExtensions.CanBeMultiPlaced(mode))
		{
			Debug.LogError(
				$"Invalid machine definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
			return false;
		}


		Vector3Int diff = buildInfo.endCorner - buildInfo.startCorner;
		Vector3Int dims = source.dimensions;
		// Rotation can flip the sign of the footprint axes, hence the absolute sizes.
		RotateXZ(buildInfo.rotation, ref dims);
		int sizeX = Abs(dims.x);
		int sizeY = Abs(dims.y);
		int sizeZ = Abs(dims.z);
		int numX = (Abs(diff.x) + sizeX) / sizeX;
		int numY = (Abs(diff.y) + sizeY) / sizeY;
		int numZ = (Abs(diff.z) + sizeZ) / sizeZ;
		// A horizontal grid has diff.y 0, so numY is 1: footprint width 2 and diff (4,0,0) give 3
		// cells.
		int num = numX * numZ * numY;

		int incX = Sign(diff.x) * sizeX;
		int incY = Sign(diff.y) * sizeY;
		int incZ = Sign(diff.z) * sizeZ;

		Vector3Int min = buildInfo.startCorner;

		if (buildInfo.machineIds == null)
		{
			buildInfo.machineIds = new List<uint>();
		}

		bool hasPresetIds = buildInfo.machineIds.Count > 0;
		int numRealBuilds = 0;

		Vector3Int minPos = Vector3Int.zero;
		int numInRow = 0;

		var buildMode = (BuilderInfo.BuildMode) buildInfo.buildMode;

		// horizontal
		bool hasVerticalPosZOrientation = false;
		if (buildMode.IsHorizontal())
		{
			minPos.y = min.y;
		}
		// vertical
		else if (buildMode.IsVertical())
		{
			hasVerticalPosZOrientation = buildInfo.rotation == 90 || buildInfo.rotation == 270;
			numInRow = hasVerticalPosZOrientation ? numZ : numX;
			if (hasVerticalPosZOrientation)
			{
				minPos.x = min.x;
			}
			else
			{
				minPos.z = min.z;
			}
		}
		// diagonal
		else if (buildMode.IsDiagonal())
		{
			// Diagonal cells climb with each row, so Y is not its own axis in the count.
			num /= numY;

			// there is a diagonal line or plane
			if (diff.x == 0)
			{
				incX = sizeX;
			}

			if (diff.y == 0)
			{
				incY = sizeY;
			}

			if (diff.z == 0)
			{
				incZ = sizeZ;
			}
		}

		// Preset ids must map one-to-one onto cells; a count mismatch aborts before anything is
		// built.
		if (hasPresetIds)
		{
			if (buildInfo.machineIds.Count != num)
			{
				Debug.LogError(
					$"Mismatched number of ids for: {buildInfo.startCorner}=>{buildInfo.endCorner} with {buildInfo.machineIds.Count} ids");
				return false;
			}
		}

		for (int i = 0; i < num; ++i)
		{
			// A preset id of 0 marks a cell that failed where the ids were recorded, so it is
			// skipped to keep the two sides matching.
			if (hasPresetIds && buildInfo.machineIds[i] == 0)
			{
				continue;
			}

			if (buildMode.IsHorizontal())
			{
				minPos.x = min.x + ((i % numX) * incX);
				minPos.z = min.z + ((i / numX) * incZ);
			}
			else if (buildMode.IsVertical())
			{
				if (hasVerticalPosZOrientation)
				{
					minPos.z = min.z + ((i % numZ) * incZ);
				}
				else
				{
					minPos.x = min.x + ((i % numX) * incX);
				}

				minPos.y = min.y + ((i / numInRow) * incY);
			}
			else if (buildMode.IsDiagonal())
			{
				// Recomputed each iteration from the unrotated dimensions, giving the local row
				// width used for i % numX.
				GetDiagonalOffsets(buildInfo.rotation, source.dimensions, diff,
					out Vector3Int localFwd, out Vector3Int localUp, out Vector3Int localRight,
					out numX, out numZ);
				minPos = min + (localRight * (i % numX)) + (localFwd * (i / numX)) + (localUp * (i / numX));
			}

			GenericMachineInstanceRef mRef =
				source.BuildGenericHelper(buildInfo.rotation, minPos,
					hasPresetIds ? buildInfo.machineIds[i] : 0, forceBuild:forceBuild, variationIndex:buildInfo.variationIndex);
			if (!mRef.IsValid())
			{
				// Without preset ids, each cell appends exactly one entry, with 0 for a failed
				// build, so the list stays indexed by cell.
				if (!hasPresetIds)
				{
					buildInfo.machineIds.Add(0);
				}
			}
			else
			{
				if (!hasPresetIds)
				{
					buildInfo.machineIds.Add(mRef.instanceId);
				}

				numRealBuilds++;
			}
		}

		// Only machines that were actually built are charged.
		if (removeResources && numRealBuilds > 0 && !Player.instance.cheats.infiniteCrafting)
		{
			Player.instance.data.inventory.TryRemoveResources(buildInfo.machineType, numRealBuilds);
		}

		return numRealBuilds > 0;
	}

	/// <summary>
	/// Returns the bottom center of a cell. Both callers pass index 0, which yields the start
	/// cell's center: startMin plus half the footprint in X and Z.
	/// </summary>
	private Vector3 GetPos(int index)
	{
		int sizeX = myNewGridInfo.Dimensions.x;
		int sizeY = myNewGridInfo.Dimensions.y;
		int sizeZ = myNewGridInfo.Dimensions.z;
		Vector3Int diff = useEndPoint ? multiPlaceBuildInfo.endCorner - multiPlaceBuildInfo.startCorner : Vector3Int.zero;
		int numX = (Abs(diff.x) + sizeX) / sizeX;
		int numY = (Abs(diff.y) + sizeY) / sizeY;

		Vector3Int startMin = multiPlaceBuildInfo.startCorner;

		int x = (index % numX) * Sign(diff.x);
		int z = (index / numY) * Sign(diff.z);
		return new(startMin.x + ((x + 1) * sizeX * 0.5f), startMin.y, startMin.z + ((z + 1) * sizeZ * 0.5f));
	}

	/// <summary>
	/// Rotates unit forward and right by yaw, counts cells along each against the drag, scales them
	/// to footprint steps, and points them toward the end corner. Up flips together with forward,
	/// so rows climb going one way and descend going the other. A forward of (0,0,1), dims.z 3 and
	/// a drag of -6 in Z give numZ (6+3)/3 = 3, forward (0,0,-3) and up pointing down.
	/// </summary>
	public static void GetDiagonalOffsets(int yaw, Vector3Int dimensions, Vector3Int startToEndDiff,
		out Vector3Int forward, out Vector3Int up, out Vector3Int localRight, out int numX, out int numZ)
	{
		forward = Vector3Int.forward;
		localRight = Vector3Int.right;
		up = Vector3Int.up * dimensions.y;

		RotateXZ(yaw, ref forward);
		RotateXZ(yaw, ref localRight);

		bool usePosX = Dot(localRight, startToEndDiff) >= 0;
		bool usePosZ = Dot(forward, startToEndDiff) >= 0;

		numX = Abs(Dot(startToEndDiff, localRight));
		numZ = Abs(Dot(startToEndDiff, forward));
		numX = (numX + dimensions.x) / dimensions.x;
		numZ = (numZ + dimensions.z) / dimensions.z;

		forward *= dimensions.z;
		localRight *= dimensions.x;

		if (!usePosZ)
		{
			forward = -forward;
			up = -up;
		}

		if (!usePosX)
		{
			localRight = -localRight;
		}
	}

	public override Vector3 GetGridCursorCenter()
	{
		if (useEndPoint)
		{
			// In the second stage the cursor sits halfway between the start point and the snapped
			// end-cell center.
			return LerpUnclamped(in startPoint, in endPoint, 0.5f);
		}

		return base.GetGridCursorCenter();
	}

	/// <summary>
	/// Multiplies the cell count per axis by the footprint: width 2 and diff.x 4 give 3 cells, or 6
	/// units across.
	/// </summary>
	public override Vector3Int GetGridCursorDimensions()
	{
		if (useEndPoint)
		{
			int sizeX = myNewGridInfo.Dimensions.x;
			int sizeY = myNewGridInfo.Dimensions.y;
			int sizeZ = myNewGridInfo.Dimensions.z;
			Vector3Int diff = multiPlaceBuildInfo.endCorner - multiPlaceBuildInfo.startCorner;
			int numX = (Abs(diff.x) + sizeX) / sizeX;
			int numY = (Abs(diff.y) + sizeY) / sizeY;
			int numZ = (Abs(diff.z) + sizeZ) / sizeZ;

			int newSizeX = sizeX * numX;
			int newSizeY = sizeY * numY;
			int newSizeZ = sizeZ * numZ;

			Vector3Int ret = Vector3Int.one;
			ret.x = newSizeX;
			ret.y = newSizeY;
			ret.z = newSizeZ;
			return ret;
		}

		return base.GetGridCursorDimensions();
	}

	/// <summary>
	/// Scales the box to the whole grid around the two points' midpoint in the second stage. In the
	/// first stage it covers only the start footprint, centered in X and Z at bottom height.
	/// </summary>
	public override void SetGridDimensions(Transform dimensionsBox)
	{
		if (useEndPoint)
		{
			int sizeX = myNewGridInfo.Dimensions.x;
			int sizeY = myNewGridInfo.Dimensions.y;
			int sizeZ = myNewGridInfo.Dimensions.z;
			Vector3Int diff = multiPlaceBuildInfo.endCorner - multiPlaceBuildInfo.startCorner;
			int numX = (Abs(diff.x) + sizeX) / sizeX;
			int numY = (Abs(diff.y) + sizeY) / sizeY;
			int numZ = (Abs(diff.z) + sizeZ) / sizeZ;

			int newSizeX = sizeX * numX;
			int newSizeY = sizeY * numY;
			int newSizeZ = sizeZ * numZ;

			Vector3 ret = Vector3.one;
			ret.x = newSizeX;
			ret.y = newSizeY;
			ret.z = newSizeZ;
			dimensionsBox.localScale = ret;

			dimensionsBox.position = LerpUnclamped(in startPoint, in endPoint, 0.5f);
		}
		else
		{
			int sizeX = myNewGridInfo.Dimensions.x;
			int sizeZ = myNewGridInfo.Dimensions.z;
			dimensionsBox.localScale = myNewGridInfo.Dimensions;
			dimensionsBox.position = (Vector3)multiPlaceBuildInfo.startCorner +
									 new Vector3(sizeX * 0.5f, 0, sizeZ * 0.5f);
		}

		// Sizes are in world axes already, so any leftover rotation is cleared.
		dimensionsBox.rotation = Quaternion.identity;
	}

	/// <summary>
	/// Draws the last diagonal ray start, its hit on the ramp plane, and a short unit-length stub
	/// of the ray direction.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (Mode.IsDiagonal())
		{
			const float radius = 0.2f;
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(DEBUG_RayOrigin, radius);
			Gizmos.DrawLine(DEBUG_RayOrigin, DEBUG_IntersectionPoint);
			Gizmos.DrawWireCube(DEBUG_IntersectionPoint, radius * Vector3.one);
			Gizmos.color = Color.white;
			Gizmos.DrawLine(DEBUG_RayOrigin, DEBUG_RayOrigin + DEBUG_RayDir * 1);
		}
	}
}
