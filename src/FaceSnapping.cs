/*
 * Chooses where the block being placed should snap against a face of the machine the player is
 * aiming at, and moves the placement grid there when a rule allows it. FaceSnap walks the target's
 * face-snap rules in array order. Each rule is filtered by object type, rotational offset and
 * size, and then tried by SnapWithRule. SnapWithRule finds the aimed face with a ray cast into the
 * target's unrotated frame, picks a snap direction from where on the face the aim falls, and calls
 * TrySnapToTarget. TrySnapToTarget computes a voxel position, tests it with the builder, and keeps
 * it or restores the old one. The last ray hit and the rule cursor are kept in fields shared
 * between these calls.
 */
using UnityEngine;

public class FaceSnapping{

    #region Private Variables

    PlayerBuilder playerBuilder;
    /// <summary>
    /// World-space point where the last successful GetHitFace cast struck the target's snap box.
    /// GetFaceAimPosition reads it, so GetHitFace must run first against the same target.
    /// </summary>
    Vector3 snapBoxRaycastHitPos;
    /// <summary>
    /// Cursor into the current profile's rule array. FaceSnap resets it, and TryGetSnapRule moves
    /// it past each rule it returns.
    /// </summary>
    int currentRuleIndex;
    /// <summary>
    /// Fetches the builder from the player singleton on first access and caches it for later
    /// accesses.
    /// </summary>
    PlayerBuilder Builder{
        get{
            if(playerBuilder == null)
				playerBuilder = Player.instance.builder;
			return playerBuilder;
        }
    }
    /// <summary>
    /// These pass-throughs read the builder on every access, so they reflect its current aim rather
    /// than a snapshot taken when snapping began.
    /// </summary>
    protected Vector3 raycastHitPos{
        get{
            return Builder.raycastHitPos;
        }
    }
	protected Vector3 currentAimNormal{
        get{
            return Builder.CurrentAimNormal;
        }
    }
    GenericMachineInstanceRef targetSnapAgainstMachineRef{
        get{
            return Builder.TargetSnapAgainstMachineRef;
        }
    }

    #endregion

    #region Main Logic

    /// <summary>
    /// Returns true as soon as one rule both passes its filters and snaps. Rule order in the
    /// profile is therefore the priority order. It returns false when the target reference is
    /// invalid, when there is no profile or the profile has no rules, or when every rule fails.
    /// </summary>
    public bool FaceSnap(){
		//============================================================================
		//> AutoSnap
		//============================================================================

		if(targetSnapAgainstMachineRef.IsValid() == false)
			return false;

		//============================================================================
		//  Prepare
		//============================================================================

        FaceSnapDataProfile faceSnapDataProfile = targetSnapAgainstMachineRef.MyBuilderInfo.GetFaceSnapDataProfile(targetSnapAgainstMachineRef.GetCommonInfo().variationIndex);
        // Reset so every call scans the rules from the first one.
        currentRuleIndex = 0;
        if(faceSnapDataProfile != null && faceSnapDataProfile.SnapRules.Length > 0){
            while(currentRuleIndex < faceSnapDataProfile.SnapRules.Length){
                // TryGetSnapRule always advances currentRuleIndex, either past the rule it returns
                // or to the array length when none qualifies. This is what ends the loop.
                if(TryGetSnapRule(in faceSnapDataProfile.SnapRules, out FaceSnapRuleSet rule) && SnapWithRule(rule, out _))
                    return true;
            }
        }
        return false;

		//============================================================================
		//< AutoSnap
		//============================================================================
	}

	/// <summary>
	/// Tries one rule. It finds the aimed face, works out the target face's world direction and the
	/// aim's slice on that face, and turns those into candidate snap directions. It then calls
	/// TrySnapToTarget with the primary direction, followed by the rule's fallback order.
	/// directionSnapped returns the last direction attempted, or zero if no face was hit. With
	/// applyPositionChange false the grid is always restored, so the call only predicts success and
	/// direction.
	/// </summary>
	bool SnapWithRule(FaceSnapRuleSet rule, out Vector3 directionSnapped, bool applyPositionChange = true){
		directionSnapped = Vector3.zero;
		// Taken by reference so the snap reads the target's live grid info rather than a copy.
		ref GridInfo gridInfo = ref targetSnapAgainstMachineRef.MyGridInfo;
		if(GetHitFace(ref gridInfo, out BakedFaceData hitFace) == false)
			return false;
        FacePlaneSliceDirection hitXSlice = FacePlaneSliceDirection.None;
        FacePlaneSliceDirection hitYSlice = FacePlaneSliceDirection.None;
        Direction_6Way targetSnapDirection_6Way = Direction_6Way.None;
		// Yaw-rotates the baked face normal into world space. Up and down are tested first, with a
		// 0.5 threshold per axis. For example, a baked normal (0,0,1) on a target with yaw 90
		// becomes (1,0,0) and classifies as Right.
		Vector3 hitNormal = Quaternion.Euler(0, gridInfo.yawRot, 0) * hitFace.normal;
		if(hitNormal.y >= 0.5f)
			targetSnapDirection_6Way = Direction_6Way.Up;
		else if(hitNormal.y <= -0.5f)
			targetSnapDirection_6Way = Direction_6Way.Down;
		else if(hitNormal.z >= 0.5f)
			targetSnapDirection_6Way = Direction_6Way.Forward;
		else if(hitNormal.z <= -0.5f)
			targetSnapDirection_6Way = Direction_6Way.Back;
		else if(hitNormal.x >= 0.5f)
			targetSnapDirection_6Way = Direction_6Way.Right;
		else if(hitNormal.x <= -0.5f)
			targetSnapDirection_6Way = Direction_6Way.Left;

		// Aim position on the face, as fractions of the face's width and height measured from its
		// bottom-left corner. It depends on snapBoxRaycastHitPos having just been set by
		// GetHitFace.
		Vector2 aimPosition = GetFaceAimPosition(gridInfo.ComputeRootMatrix(), hitFace);
		// True when the target's snap check offset is an odd multiple of 90. For example, 90 gives
		// 810 % 180 = 90, so it is true, while 180 gives 900 % 180 = 0, so it is false. Adding 720
		// keeps the remainder non-negative for offsets down to -720.
		bool needXZ = (gridInfo.myRef.MyBuilderInfo.snapRotationCheckOffset + 720) % 180 == 90;
		// With needXZ set, X faces use the rule's Z-face slice settings and Z faces use its X-face
		// settings. Y faces always use their own.
		switch(hitFace.faceAxis)
		{
			case FaceAxis.X:
				hitFace.GetHitSliceDirection(aimPosition, needXZ ? rule.zFaceXSlice : rule.xFaceXSlice, needXZ ? rule.zFaceYSlice : rule.xFaceYSlice, out hitXSlice, out hitYSlice);
				break;
			case FaceAxis.Y:
				hitFace.GetHitSliceDirection(aimPosition, rule.yFaceXSlice, rule.yFaceYSlice, out hitXSlice, out hitYSlice);
				break;
			case FaceAxis.Z:
				hitFace.GetHitSliceDirection(aimPosition, needXZ ? rule.xFaceXSlice : rule.zFaceXSlice, needXZ ? rule.xFaceYSlice : rule.zFaceYSlice, out hitXSlice, out hitYSlice);
				break;
		}

		// Each slice result becomes a direction vector. The plain versions stay in the target's
		// local frame, and the Backup versions are rotated by the target's grid rotation into
		// world space.
		Vector3 hitY = hitFace.GetDirectionVector(hitXSlice);
		Vector3 hitYBackup = hitFace.GetDirectionVector(hitXSlice, gridInfo.Rotation);
		Vector3 hitX = hitFace.GetDirectionVector(hitYSlice);
		Vector3 hitXBackup = hitFace.GetDirectionVector(hitYSlice, gridInfo.Rotation);
		// For World and World_Face offset spaces, the alignments are looked up from world-space
		// directions. For the local spaces they are looked up from the unrotated ones.
		bool yRelevant = rule.offsetSpace == OffsetSpace.World || rule.offsetSpace == OffsetSpace.World_Face;
		Vector3 rotatedHitY = yRelevant ? hitYBackup : hitY;
		Vector3 rotatedHitX = yRelevant ? hitXBackup : hitX;
		Vector3 faceNormal = yRelevant ? hitNormal : hitFace.normal;
		SnapYAlignment yAlignment = rule.GetAlignment(WELVEREL_Utils.GetDirection_6Way(rotatedHitY));
		SnapYAlignment xAlignment = rule.GetAlignment(WELVEREL_Utils.GetDirection_6Way(rotatedHitX));
		SnapYAlignment faceAlignment = rule.GetAlignment(WELVEREL_Utils.GetDirection_6Way(faceNormal));

		// The primary attempt snaps along the world direction derived from hitXSlice.
		directionSnapped = hitYBackup;

		// The Overlap fallbacks need the second slice. When GetHitSliceDirection found none, those
		// fallbacks fail immediately instead of snapping along a zero-based direction.
		bool hitXSliceExists = hitYSlice != FacePlaneSliceDirection.None;

		// Primary attempt. On success the rule has snapped and no fallback runs.
		if(TrySnapToTarget(
			ref Builder.CurrentGridPlacementInfo, 
			ref gridInfo, 
			WELVEREL_Utils.GetDirection_6Way(directionSnapped), 
			yAlignment, 
			rule.allowSliding, 
			rule.forceSlidingOnYCenterSlices,
			applyPositionChange,
			rule.hitFaceNormalAlignment, 
			targetSnapDirection_6Way, 
			rule.onSameSize) == false)
		{
			// Fallbacks run only after the primary attempt fails. Overlap tries the other slice's
			// world direction, and Center tries the face's own world normal. Overlap_Center and
			// Center_Overlap try both, in the order their names give, and fail only if both do.
			switch(rule.fallbackApproach)
			{
				case FallbackApproach.Overlap:
					directionSnapped = hitXBackup;
					if(hitXSliceExists == false || TrySnapToTarget(ref Builder.CurrentGridPlacementInfo, ref gridInfo, WELVEREL_Utils.GetDirection_6Way(directionSnapped), xAlignment, rule.allowSliding, rule.forceSlidingOnYCenterSlices, applyPositionChange, rule.hitFaceNormalAlignment, targetSnapDirection_6Way, rule.onSameSize) == false)
						return false;
					break;
				case FallbackApproach.Center:
					directionSnapped = gridInfo.Rotation * hitFace.normal;
					if(TrySnapToTarget(ref Builder.CurrentGridPlacementInfo, ref gridInfo, WELVEREL_Utils.GetDirection_6Way(directionSnapped), faceAlignment, rule.allowSliding, rule.forceSlidingOnYCenterSlices, applyPositionChange, rule.hitFaceNormalAlignment, targetSnapDirection_6Way, rule.onSameSize) == false)
						return false;
					break;
				case FallbackApproach.Overlap_Center:
					directionSnapped = hitXBackup;
					if(hitXSliceExists == false || TrySnapToTarget(ref Builder.CurrentGridPlacementInfo, ref gridInfo, WELVEREL_Utils.GetDirection_6Way(directionSnapped), xAlignment, rule.allowSliding, rule.forceSlidingOnYCenterSlices, applyPositionChange, rule.hitFaceNormalAlignment, targetSnapDirection_6Way, rule.onSameSize) == false)
					{
						directionSnapped = gridInfo.Rotation * hitFace.normal;
						if(TrySnapToTarget(ref Builder.CurrentGridPlacementInfo, ref gridInfo, WELVEREL_Utils.GetDirection_6Way(directionSnapped), faceAlignment, rule.allowSliding, rule.forceSlidingOnYCenterSlices, applyPositionChange, rule.hitFaceNormalAlignment, targetSnapDirection_6Way, rule.onSameSize) == false)
							return false;
					}
					break;
				case FallbackApproach.Center_Overlap:
					directionSnapped = gridInfo.Rotation * hitFace.normal;
					if(TrySnapToTarget(ref Builder.CurrentGridPlacementInfo, ref gridInfo, WELVEREL_Utils.GetDirection_6Way(directionSnapped), faceAlignment, rule.allowSliding, rule.forceSlidingOnYCenterSlices, applyPositionChange, rule.hitFaceNormalAlignment, targetSnapDirection_6Way, rule.onSameSize) == false)
					{
						directionSnapped = hitXBackup;
						if(hitXSliceExists == false || TrySnapToTarget(ref Builder.CurrentGridPlacementInfo, ref gridInfo, WELVEREL_Utils.GetDirection_6Way(directionSnapped), xAlignment, rule.allowSliding, rule.forceSlidingOnYCenterSlices, applyPositionChange, rule.hitFaceNormalAlignment, targetSnapDirection_6Way, rule.onSameSize) == false)
							return false;
					}
					break;
				// A rule with no fallback, or an unrecognised one, fails as soon as the primary
				// attempt fails.
				case FallbackApproach.None:
				default:
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Casts the camera ray against the target's baked snap box to find which face is aimed at. On
	/// a hit it stores the world hit point in snapBoxRaycastHitPos and returns the baked face for
	/// the hit direction. On a miss, face is a default value.
	/// </summary>
	bool GetHitFace(ref GridInfo hitGridInfo, out BakedFaceData face){
		Vector3 snapDirection = WELVEREL_Utils.SnapToWorldAxis(currentAimNormal);
		Vector3 cameraOrigin = Player.instance.builder.CameraOrigin;
		Vector3 cameraDir = Player.instance.builder.CameraDirection;
		// The segment starts 20 units behind the camera and runs 120 units along the view
		// direction, so it reaches 100 units in front of the camera.
		Vector3 rayOrigin = cameraOrigin + (-cameraDir) * 20f;
		Vector3 rayEnd = rayOrigin + cameraDir * 120f;

		Vector3 hitRayOrigin;
		Vector3 hitRayEnd;

		Vector3 hitGridInfoBottomCenter = hitGridInfo.BottomCenter;
		Quaternion hitGridInfoRotation = hitGridInfo.Rotation;
		Quaternion inverseHitGridRot = Quaternion.Inverse(hitGridInfo.Rotation);

		// Rotating the ray endpoints by the inverse grid rotation about the bottom center
		// expresses the ray in the target's unrotated frame, which is the frame FaceCheckCast
		// tests against.
		hitRayOrigin = (inverseHitGridRot * (rayOrigin - hitGridInfoBottomCenter)) + hitGridInfoBottomCenter;
		hitRayEnd = (inverseHitGridRot * (rayEnd - hitGridInfoBottomCenter)) + hitGridInfoBottomCenter;

		bool success = false;
		Vector3 hitPos;

		// On a hit, FaceCheckCast writes the hit point in that unrotated frame, along with the
		// direction of the face that was struck. That direction is then used to look up the baked
		// face.
		success = targetSnapAgainstMachineRef.MyBuilderInfo.bakedData.snapBoxData.FaceCheckCast(hitGridInfoBottomCenter, hitRayOrigin, hitRayEnd - hitRayOrigin, out hitPos, out snapDirection, hitGridInfo.variationIndex);
        if(success){
			// The hit point is rotated back into world space about the same bottom center before
			// it is stored.
			snapBoxRaycastHitPos = (hitGridInfoRotation * (hitPos - hitGridInfoBottomCenter)) + hitGridInfoBottomCenter;
			success = targetSnapAgainstMachineRef.MyBuilderInfo.bakedData.GetFace(snapDirection, out face);
		}
		else
			face = new BakedFaceData();
		return success;
	}

    /// <summary>
    /// Projects the stored world hit point onto the face's right and up axes, measured from the
    /// face's bottom-left corner, and divides by the face size. For example, with xSize 2, a hit
    /// 1.5 units along the right axis gives x = 0.75. Points on the face therefore fall between 0
    /// and 1 on both axes.
    /// </summary>
    Vector2 GetFaceAimPosition(Matrix4x4 hitObjRootMatrix, BakedFaceData hitFace){
        //get hitPos relative to hitObj
        Vector2 faceCenter = Vector2.zero;
        Vector3 hitFaceBottomLeftPosRotated = hitObjRootMatrix.rotation * hitFace.bottomLeftPos;
        Vector3 hitFacePosWithYPos = (WELVEREL_Utils.GetPositionFast(hitObjRootMatrix) + hitFaceBottomLeftPosRotated);
        Vector3 hitXNormDir = hitObjRootMatrix.rotation * hitFace.rightDir;
        Vector3 hitYNormDir = hitObjRootMatrix.rotation * hitFace.upDir;

        // Dot products against the rotated unit axes give distances along the face. Dividing by
        // the size normalises those distances.
        faceCenter.x = WELVEREL_Utils.Dot(snapBoxRaycastHitPos - hitFacePosWithYPos, hitXNormDir) / hitFace.xSize;
        faceCenter.y = WELVEREL_Utils.Dot(snapBoxRaycastHitPos - hitFacePosWithYPos, hitYNormDir) / hitFace.ySize;
        return faceCenter;
    }
    #endregion

    /// <summary>
    /// Scans from currentRuleIndex for the first rule whose object type, rotational offset and size
    /// filters all pass. A found rule is copied out, and the cursor moves to the index after it so
    /// the next call resumes there.
    /// </summary>
    bool TryGetSnapRule(in FaceSnapRuleSet[] ruleSets, out FaceSnapRuleSet targetRule)
    {
        targetRule = default;
        for(int i = currentRuleIndex; i < ruleSets.Length; i++){
            ref FaceSnapRuleSet currentRule = ref ruleSets[i];
            if(IsValidObjectType(in currentRule) && IsValidRotationalOffset(in currentRule) && IsValidSize(in currentRule)){
                targetRule = currentRule;
                currentRuleIndex = i + 1;
                return true;
            }
        }
        // With no rule left, the cursor is set to the array length so FaceSnap's loop stops.
        currentRuleIndex = ruleSets.Length;
        return false;
    }

    bool IsValidObjectType(in FaceSnapRuleSet rule)
    {
        // Enum HasFlag returns true for a zero-valued flag against any mask, so a None object type
        // is rejected explicitly here.
        if(Builder.CurrentBuilderInfo.GetObjectType(Builder.CurrentGridPlacementInfo.variationIndex) == BuilderInfo.SnapObjectType.None)
            return false;
        return rule.buildObjectType.HasFlag(Builder.CurrentBuilderInfo.GetObjectType(Builder.CurrentGridPlacementInfo.variationIndex));
    }

    /// <summary>
    /// Size filter. Ignore always passes. Same_Size needs the placed block's dimensions to equal
    /// the target's on all three axes. The edge modes compare a single edge chosen by
    /// EdgeSizesAreEqual. An unrecognised mode fails.
    /// </summary>
    bool IsValidSize(in FaceSnapRuleSet rule)
    {
	    ref GridInfo hitGridInfo = ref targetSnapAgainstMachineRef.MyGridInfo;
        switch(rule.onSameSize){
            case OnSameSize.Ignore:
                return true;
            case OnSameSize.Same_Size:
                return Builder.CurrentGridPlacementInfo.Dimensions == targetSnapAgainstMachineRef.MyGridInfo.Dimensions;
            case OnSameSize.Same_Edge:
                return EdgeSizesAreEqual(in rule, ref hitGridInfo);
            case OnSameSize.Diff_Edge:
                return !EdgeSizesAreEqual(in rule, ref hitGridInfo);
        }
        return false;
    }

    /// <summary>
    /// Decides which single edge of the two blocks must match. It takes the world axis the block
    /// would snap along and picks the target's edge lying in the hit face and perpendicular to that
    /// axis. When the snap runs along the face normal, it compares the face's longer edge instead.
    /// </summary>
    bool EdgeSizesAreEqual(in FaceSnapRuleSet rule, ref GridInfo hitGridInfo)
    {
        GetHitFace(ref hitGridInfo, out BakedFaceData hitFace);

        Vector3 snapDirection_World;
        //simulating SnapWithRule..
        if(!SnapWithRule(rule, out snapDirection_World, false)){
            // If the trial fails, the yaw-rotated face normal stands in, forced straight up or
            // down when its vertical part is at least 0.5.
            snapDirection_World = Quaternion.Euler(0, hitGridInfo.yawRot, 0) * hitFace.normal;
            if(snapDirection_World.y >= 0.5f)
                snapDirection_World = Vector3.up;
            else if(snapDirection_World.y <= -0.5f)
                snapDirection_World = Vector3.down;
        }
        // Snapped to a world axis so that exactly one component is large.
        snapDirection_World = WELVEREL_Utils.SnapToWorldAxis(snapDirection_World);


        Vector3Int thisSize = Builder.CurrentGridPlacementInfo.Dimensions;
        Vector3Int hitSize = hitGridInfo.Dimensions;
        bool xEdgeIsEquals = thisSize.x == hitSize.x;
        bool yEdgeIsEquals = thisSize.y == hitSize.y;
        bool zEdgeIsEquals = thisSize.z == hitSize.z;
        // Top or bottom face. Snapping along x compares z edges, and snapping along z compares x
        // edges. Snapping along y compares the longer of the target's x and z edges, and either
        // one when they are equal. For example, target size (4,1,2) snapped vertically compares x,
        // because 4 > 2.
        if(hitFace.faceAxis == FaceAxis.Y){
            return (WELVEREL_Utils.Abs(snapDirection_World.x) >= 0.5f && zEdgeIsEquals)
                || (WELVEREL_Utils.Abs(snapDirection_World.z) >= 0.5f && xEdgeIsEquals)
                || (WELVEREL_Utils.Abs(snapDirection_World.y) >= 0.5f && (hitSize.x == hitSize.z ? (xEdgeIsEquals || zEdgeIsEquals) : (hitSize.x > hitSize.z ? xEdgeIsEquals : zEdgeIsEquals)));
        }else if(hitFace.faceAxis == FaceAxis.Z){
            // Same scheme for a Z face, whose edges are x and y.
            return (WELVEREL_Utils.Abs(snapDirection_World.x) >= 0.5f && yEdgeIsEquals)
                || (WELVEREL_Utils.Abs(snapDirection_World.y) >= 0.5f && xEdgeIsEquals)
                || (WELVEREL_Utils.Abs(snapDirection_World.z) >= 0.5f && (hitSize.x == hitSize.y ? (xEdgeIsEquals || yEdgeIsEquals) : (hitSize.x > hitSize.y ? xEdgeIsEquals : yEdgeIsEquals)));
        }else if(hitFace.faceAxis == FaceAxis.X){
            // Same scheme for an X face, whose edges are y and z.
            return (WELVEREL_Utils.Abs(snapDirection_World.y) >= 0.5f && zEdgeIsEquals)
                || (WELVEREL_Utils.Abs(snapDirection_World.z) >= 0.5f && yEdgeIsEquals)
                || (WELVEREL_Utils.Abs(snapDirection_World.x) >= 0.5f && (hitSize.y == hitSize.z ? (yEdgeIsEquals || zEdgeIsEquals) : (hitSize.y > hitSize.z ? yEdgeIsEquals : zEdgeIsEquals)));
        }
        return false;
    }

    /// <summary>
    /// Compares the rule's required offset with GetAngleDifference. The difference is in 0..359, so
    /// yaw sums that are not multiples of 90 pass only Ignore and the Not_ modes. An unrecognised
    /// mode fails.
    /// </summary>
    bool IsValidRotationalOffset(in FaceSnapRuleSet rule)
    {
        int angleDifference = GetAngleDifference(in rule);
        switch(rule.onRotationalOffset){
            case OnRotationalOffset.Ignore:
                return true;
            case OnRotationalOffset.Offset_0:
                return angleDifference == 0;
            case OnRotationalOffset.Offset_90:
                return angleDifference == 90;
            case OnRotationalOffset.Offset_180:
                return angleDifference == 180;
            case OnRotationalOffset.Offset_270:
                return angleDifference == 270;
            case OnRotationalOffset.Offset_0_180:
                return angleDifference == 0 || angleDifference == 180;
            case OnRotationalOffset.Offset_90_270:
                return angleDifference == 90 || angleDifference == 270;
            case OnRotationalOffset.Offset_Not_0:
                return angleDifference != 0;
            case OnRotationalOffset.Offset_Not_90:
                return angleDifference != 90;
            case OnRotationalOffset.Offset_Not_180:
                return angleDifference != 180;
            case OnRotationalOffset.Offset_Not_270:
                return angleDifference != 270;
        }
        return false;
    }

    /// <summary>
    /// Builds a target angle and a placed-block angle according to the rule's offset space. Local
    /// compares the target's yaw against 0, and Local_Face compares both blocks' yaws. World always
    /// gives 0, and World_Face compares 0 against the placed block's yaw. Each yaw includes its
    /// block's snap check offset.
    /// </summary>
    int GetAngleDifference(in FaceSnapRuleSet currentRule){
        int hitRot = 0;
        int targetRot = 0;
        switch(currentRule.offsetSpace){
            case OffsetSpace.Local:
                hitRot = targetSnapAgainstMachineRef.MyGridInfo.yawRot + targetSnapAgainstMachineRef.MyBuilderInfo.snapRotationCheckOffset;
                targetRot = 0;
                break;
            case OffsetSpace.Local_Face:
                hitRot = targetSnapAgainstMachineRef.MyGridInfo.yawRot + targetSnapAgainstMachineRef.MyBuilderInfo.snapRotationCheckOffset;
                targetRot = Builder.CurrentGridPlacementInfo.yawRot + Builder.CurrentBuilderInfo.snapRotationCheckOffset;
                break;
           case OffsetSpace.World:
                hitRot = 0;
                targetRot = 0;
                break;
            case OffsetSpace.World_Face:
                hitRot = 0;
                targetRot = Builder.CurrentGridPlacementInfo.yawRot + Builder.CurrentBuilderInfo.snapRotationCheckOffset;
                break;
        }
        // Adding 720 keeps the result non-negative while the difference is at least -720. For
        // example, hitRot 90 and targetRot 270 give (90 - 270 + 720) % 360 = 180.
        return (hitRot - targetRot + 720) % 360;
    }

    /// <summary>
    /// Builds a voxel position for the placed block starting from the target's min corner. The
    /// steps run in this order: fix the axis of the hit face normal by the alignment mode; step out
    /// along the snap direction; slide on free axes toward the aim and correct by the rotated pivot
    /// offset; set the height. It then applies the position and keeps it only if the build check
    /// passes and applyPositionChange is set. Otherwise the previous position is restored.
    /// </summary>
    bool TrySnapToTarget(ref GridInfo curGridInfo, ref GridInfo hitGridInfo, Direction_6Way snapDirection, SnapYAlignment yAlignment, bool allowSliding, bool forceYSliding, bool applyPositionChange, SnapHitFaceNormalAlignment hitFaceSnapAlignment, Direction_6Way hitFaceDirection, OnSameSize sizeRule){
        // AutoFail rejects this direction before the grid is touched.
        if(yAlignment == SnapYAlignment.AutoFail){
            return false;
        }
        // canCreateX, Y and Z mark axes still free to move. Setting one false locks that
        // coordinate for the later steps.
        Vector3Int snapPosition = hitGridInfo.MinInt;
        bool canCreateX = true;
        bool canCreateY = true;
        bool canCreateZ = true;
        bool hitTopOrBot = hitFaceDirection == Direction_6Way.Up || hitFaceDirection == Direction_6Way.Down;
        bool snapTopOrBot = snapDirection == Direction_6Way.Up || snapDirection == Direction_6Way.Down;
        // Butting places the block just outside the hit face. For example, with target min z 10
        // and depth 3, a Forward face gives z 13. A Back face with a placed depth of 2 gives z 8.
        switch(hitFaceSnapAlignment){
            case SnapHitFaceNormalAlignment.Butting:
                switch(hitFaceDirection){
                    case Direction_6Way.Forward:
                        snapPosition.z = hitGridInfo.MinInt.z + hitGridInfo.Dimensions.z;
                        canCreateZ = false;
                        break;
                    case Direction_6Way.Right:
                        snapPosition.x = hitGridInfo.MinInt.x + hitGridInfo.Dimensions.x;
                        canCreateX = false;
                        break;
                    case Direction_6Way.Back:
                        snapPosition.z = hitGridInfo.MinInt.z - curGridInfo.Dimensions.z;
                        canCreateZ = false;
                        break;
                    case Direction_6Way.Left:
                        snapPosition.x = hitGridInfo.MinInt.x - curGridInfo.Dimensions.x;
                        canCreateX = false;
                        break;
                }
                break;
            // Flushed lines up the placed block's face with the hit face from the inside. For
            // example, target min z 10, depth 3 and placed depth 2 on a Forward face give z 11.
            case SnapHitFaceNormalAlignment.Flushed:
                switch(hitFaceDirection){
                    case Direction_6Way.Forward:
                        snapPosition.z = hitGridInfo.MinInt.z + hitGridInfo.Dimensions.z - curGridInfo.Dimensions.z;
                        canCreateZ = false;
                        break;
                    case Direction_6Way.Right:
                        snapPosition.x = hitGridInfo.MinInt.x + hitGridInfo.Dimensions.x - curGridInfo.Dimensions.x;
                        canCreateX = false;
                        break;
                    case Direction_6Way.Back:
                        snapPosition.z = hitGridInfo.MinInt.z;
                        canCreateZ = false;
                        break;
                    case Direction_6Way.Left:
                        snapPosition.x = hitGridInfo.MinInt.x;
                        canCreateX = false;
                        break;
                }
                break;
            // Like Flushed, but applied only when the snap direction differs from the hit face's
            // direction. Otherwise the normal axis stays free and the snap-direction step moves
            // it.
            case SnapHitFaceNormalAlignment.FlushedOnDiffFace:
                if(hitFaceDirection == Direction_6Way.Forward && snapDirection != Direction_6Way.Forward){
                    snapPosition.z = hitGridInfo.MinInt.z + hitGridInfo.Dimensions.z - curGridInfo.Dimensions.z;
                    canCreateZ = false;
                }else if(hitFaceDirection == Direction_6Way.Right && snapDirection != Direction_6Way.Right){
                    snapPosition.x = hitGridInfo.MinInt.x + hitGridInfo.Dimensions.x - curGridInfo.Dimensions.x;
                    canCreateX = false;
                }else if(hitFaceDirection == Direction_6Way.Back && snapDirection != Direction_6Way.Back){
                    snapPosition.z = hitGridInfo.MinInt.z;
                    canCreateZ = false;
                }else if(hitFaceDirection == Direction_6Way.Left && snapDirection != Direction_6Way.Left){
                    snapPosition.x = hitGridInfo.MinInt.x;
                    canCreateX = false;
                }
                break;
            case SnapHitFaceNormalAlignment.FlushedOnDiffFaceWithOffset:
                //get Offset option..
                Vector3 turretOffset = playerBuilder.CurrentBuilderInfo.GetRotatedOffsetFromBottomCenter(ref curGridInfo);
                Vector3Int turretMinBound = WELVEREL_Utils.GetVoxel(curGridInfo.BottomCenter + turretOffset - curGridInfo.MinInt);
                Vector3Int turretMaxBound = WELVEREL_Utils.GetVoxel(curGridInfo.BottomCenter + turretOffset - curGridInfo.MaxInt);
                Vector3Int offsetAxisFlag = new Vector3Int(WELVEREL_Utils.Abs(turretOffset.x) > 0.001f ? 1 : 0, WELVEREL_Utils.Abs(turretOffset.y) > 0.001f ? 1 : 0, WELVEREL_Utils.Abs(turretOffset.z) > 0.001f ? 1 : 0);
                Vector3Int zOffsetUseMin = turretMinBound * offsetAxisFlag;
                Vector3Int zOffsetUseMax = turretMaxBound * offsetAxisFlag;
                if(hitFaceDirection == Direction_6Way.Forward && snapDirection != Direction_6Way.Forward){
                    snapPosition.z = hitGridInfo.MinInt.z + hitGridInfo.Dimensions.z - curGridInfo.Dimensions.z - zOffsetUseMax.z;
                    canCreateZ = false;
                }else if(hitFaceDirection == Direction_6Way.Right && snapDirection != Direction_6Way.Right){
                    snapPosition.x = hitGridInfo.MinInt.x + hitGridInfo.Dimensions.x - curGridInfo.Dimensions.x - zOffsetUseMax.x;
                    canCreateX = false;
                }else if(hitFaceDirection == Direction_6Way.Back && snapDirection != Direction_6Way.Back){
                    snapPosition.z = hitGridInfo.MinInt.z - zOffsetUseMin.z;
                    canCreateZ = false;
                }else if(hitFaceDirection == Direction_6Way.Left && snapDirection != Direction_6Way.Left){
                    snapPosition.x = hitGridInfo.MinInt.x - zOffsetUseMin.x;
                    canCreateX = false;
                }
                break;
            case SnapHitFaceNormalAlignment.Default:
                break;
        }

        // Steps out along the snap direction unless the alignment above already fixed that axis.
        // Forward and Right step by the target's size, while Back and Left step by the placed
        // block's size so it ends adjacent.
        switch(snapDirection){
            case Direction_6Way.Forward:
                if(canCreateZ)
                    snapPosition.z += hitGridInfo.Dimensions.z;
                break;
            case Direction_6Way.Right:
                if(canCreateX)
                    snapPosition.x += hitGridInfo.Dimensions.x;
                break;
            case Direction_6Way.Back:
                if(canCreateZ)
                    snapPosition.z -= curGridInfo.Dimensions.z;
                break;
            case Direction_6Way.Left:
                if(canCreateX)
                    snapPosition.x -= curGridInfo.Dimensions.x;
                break;
        }

        // Axes along the hit face normal are locked for sliding. Same_Size also locks X and Z, and
        // Same_Edge locks any axis whose sizes are equal.
        canCreateX = canCreateX && hitFaceDirection != Direction_6Way.Right && hitFaceDirection != Direction_6Way.Left;
        canCreateY = canCreateY && hitFaceDirection != Direction_6Way.Up && hitFaceDirection != Direction_6Way.Down;
        canCreateZ = canCreateZ && hitFaceDirection != Direction_6Way.Forward && hitFaceDirection != Direction_6Way.Back;
        if(sizeRule == OnSameSize.Same_Size){
            //can't create X or Z
            canCreateX = false;
            canCreateZ = false;
        }else if(sizeRule == OnSameSize.Same_Edge){
            canCreateX = canCreateX && curGridInfo.Dimensions.x != hitGridInfo.Dimensions.x;
            canCreateY = canCreateY && curGridInfo.Dimensions.y != hitGridInfo.Dimensions.y;
            canCreateZ = canCreateZ && curGridInfo.Dimensions.z != hitGridInfo.Dimensions.z;
        }
        // Slides on the free horizontal axis so the block's center lands on the nearest voxel to
        // the aim. For example, snap x 4, width 2 and aim x 7.3 give a shift of round(7.3 - 5) =
        // 2, so x becomes 6.
        switch(snapDirection){
            case Direction_6Way.Forward:
            case Direction_6Way.Back:
                if(allowSliding && canCreateX)
                    snapPosition.x += WELVEREL_Utils.RoundToInt(raycastHitPos.x - (snapPosition.x + curGridInfo.Dimensions.x * 0.5f));
                // The snap axis itself is locked so the pivot correction below cannot shift it.
                canCreateZ = false;
                break;
            case Direction_6Way.Right:
            case Direction_6Way.Left:
                if(allowSliding && canCreateZ)
                    snapPosition.z += WELVEREL_Utils.RoundToInt(raycastHitPos.z - (snapPosition.z + curGridInfo.Dimensions.z * 0.5f));
                canCreateX = false;
                break;
            case Direction_6Way.Up:
            case Direction_6Way.Down:
                // Vertical snaps slide on both horizontal axes. forceYSliding enables this even
                // when the rule disallows sliding.
                if(allowSliding || forceYSliding){
                    if(canCreateX)
                        snapPosition.x += WELVEREL_Utils.RoundToInt(raycastHitPos.x - (snapPosition.x + curGridInfo.Dimensions.x * 0.5f));
                    if(canCreateZ)
                        snapPosition.z += WELVEREL_Utils.RoundToInt(raycastHitPos.z - (snapPosition.z + curGridInfo.Dimensions.z * 0.5f));
                }
                break;
        }
        // Subtracts the placed block's voxelised pivot offset on free axes, so sliding positions
        // the block itself rather than its pivot.
        if(allowSliding || (forceYSliding && snapTopOrBot && hitTopOrBot)){
            Vector3Int gridOffset = WELVEREL_Utils.GetNearestVoxel(playerBuilder.CurrentBuilderInfo.GetRotatedOffsetFromBottomCenter(ref curGridInfo));
            if(canCreateX)
                snapPosition.x -= gridOffset.x;
            if(canCreateY)
                snapPosition.y -= gridOffset.y;
            if(canCreateZ)
                snapPosition.z -= gridOffset.z;
        }

        //============================================================================
        //  Y ALIGNMENT
        //============================================================================
        if((hitFaceSnapAlignment != SnapHitFaceNormalAlignment.Butting && snapTopOrBot) || (hitFaceSnapAlignment == SnapHitFaceNormalAlignment.Butting && snapTopOrBot && hitTopOrBot))
            snapPosition.y += GetYAlignmentOffsetWithSlide(snapPosition, ref curGridInfo, ref hitGridInfo, yAlignment, raycastHitPos.y, canCreateY, hitFaceDirection == Direction_6Way.Up, hitFaceDirection == Direction_6Way.Down);
        else
            snapPosition.y += GetYAlignmentOffset(ref curGridInfo, ref hitGridInfo, yAlignment, raycastHitPos.y, canCreateY, hitFaceDirection == Direction_6Way.Up, hitFaceDirection == Direction_6Way.Down);

        //============================================================================
        //  APPLY THE TRANSFORM
        //============================================================================
        Vector3Int temp = curGridInfo.minPos;
        // The minPos saved just above is what is restored on failure or on a preview. Changing the
        // save or restore order would leave the grid moved.
        curGridInfo.SetTransformData(in snapPosition);
        //============================================================================
        //  CHECK CAN SNAP & APPLY
        //============================================================================
        bool success = Builder.CurrentBuilder.CheckBuildIsValid(ref curGridInfo);
        // Only a successful, applied snap leaves the grid moved, and it also moves the builder's
        // aim target to the new bottom center.
        if(success && applyPositionChange)
            Builder.CurrentAimTarget = curGridInfo.BottomCenter;
        else
            curGridInfo.SetTransformData(in temp);
        return success;
    }

    /// <summary>
    /// Height offset added to snapPosition.y, which starts at the target's min y. NewBot_to_OldTop
    /// stacks on top, NewTop_to_OldBot hangs below, and NewTop_to_OldTop aligns the tops. For
    /// example, a target of height 3 with a block of height 2 gives offsets 3, -2 and 1. Alignments
    /// not listed give 0.
    /// </summary>
    int GetYAlignmentOffset(ref GridInfo curGridInfo, ref GridInfo hitGridInfo, SnapYAlignment alignment, float aimYPos, bool canSlideOnYAxis, bool hitTop, bool hitBottom){
        int snapVoxelPosYOffset = 0;
        switch(alignment){
            case SnapYAlignment.NewBot_to_OldTop:
                snapVoxelPosYOffset = hitGridInfo.dims.y;
                break;
            case SnapYAlignment.NewTop_to_OldBot:
                snapVoxelPosYOffset = -curGridInfo.dims.y;
                break;
            case SnapYAlignment.NewTop_to_OldTop:
                snapVoxelPosYOffset = hitGridInfo.dims.y - curGridInfo.dims.y;
                break;
			case SnapYAlignment.AllowSliding_NewBot:
                // The bottom goes to the voxel layer under the aim. For example, aim y 5.7 with
                // target min y 3 gives 5 - 3 = 2.
                snapVoxelPosYOffset = WELVEREL_Utils.FloorToInt(aimYPos) - hitGridInfo.MinInt.y;
                // With the Y axis locked, hitting the top face aligns tops, and hitting the bottom
                // face aligns bottoms, instead of following the aim.
                if(canSlideOnYAxis == false && hitTop){
                    snapVoxelPosYOffset = hitGridInfo.dims.y - curGridInfo.dims.y;
                }else if(canSlideOnYAxis == false && hitBottom){
                    snapVoxelPosYOffset = 0;
                }
                break;
			case SnapYAlignment.AllowSliding_NewTop:
                // The top goes to the layer above the aim. For example, aim y 5.2, min y 3 and
                // height 2 give 6 - 3 - 2 = 1, so the top sits at 6.
                snapVoxelPosYOffset = WELVEREL_Utils.CeilToInt(aimYPos) - hitGridInfo.MinInt.y - curGridInfo.dims.y;
                if(canSlideOnYAxis == false && hitTop){
                    snapVoxelPosYOffset = hitGridInfo.dims.y - curGridInfo.dims.y;
                }else if(canSlideOnYAxis == false && hitBottom){
                    snapVoxelPosYOffset = 0;
                }
                break;
        }
        return snapVoxelPosYOffset;
    }

    /// <summary>
    /// Used for vertical snaps, and for Butting only when the hit face is also top or bottom. It
    /// computes the same offset as GetYAlignmentOffset, then probes. A non-negative offset steps
    /// down toward the target's min y while positions stay valid. A negative offset steps up for at
    /// most the target's height plus its magnitude. This lets the block settle onto whatever
    /// supports it.
    /// </summary>
    int GetYAlignmentOffsetWithSlide(Vector3Int snapPosition, ref GridInfo curGridInfo, ref GridInfo hitGridInfo, SnapYAlignment alignment, float aimYPos, bool canSlideOnYAxis, bool hitTop, bool hitBottom){
        int snapVoxelPosYOffset = 0;
        switch(alignment){
            case SnapYAlignment.NewBot_to_OldTop:
                snapVoxelPosYOffset = hitGridInfo.dims.y;
                break;
            case SnapYAlignment.NewTop_to_OldBot:
                snapVoxelPosYOffset = -curGridInfo.dims.y;
                break;
            case SnapYAlignment.NewTop_to_OldTop:
                snapVoxelPosYOffset = hitGridInfo.dims.y - curGridInfo.dims.y;
                break;
			case SnapYAlignment.AllowSliding_NewBot:
                snapVoxelPosYOffset = WELVEREL_Utils.FloorToInt(aimYPos) - hitGridInfo.MinInt.y;
                if(canSlideOnYAxis == false && hitTop){
                    snapVoxelPosYOffset = hitGridInfo.dims.y - curGridInfo.dims.y;
                }else if(canSlideOnYAxis == false && hitBottom){
                    snapVoxelPosYOffset = 0;
                }
                break;
			case SnapYAlignment.AllowSliding_NewTop:
                snapVoxelPosYOffset = WELVEREL_Utils.CeilToInt(aimYPos) - hitGridInfo.MinInt.y - curGridInfo.dims.y;
                if(canSlideOnYAxis == false && hitTop){
                    snapVoxelPosYOffset = hitGridInfo.dims.y - curGridInfo.dims.y;
                }else if(canSlideOnYAxis == false && hitBottom){
                    snapVoxelPosYOffset = 0;
                }
                break;
        }
        //Check if block is able to rest on the y alignment...
        //Check current block at the new position if valid..
        if(snapVoxelPosYOffset >= 0)
            snapVoxelPosYOffset -= FindValidSnapAlongDirection(snapPosition + Vector3Int.up * snapVoxelPosYOffset, Vector3Int.down, snapVoxelPosYOffset, ref curGridInfo, ref hitGridInfo);
        else
            snapVoxelPosYOffset += FindValidSnapAlongDirection(snapPosition + Vector3Int.up * snapVoxelPosYOffset, Vector3Int.up, hitGridInfo.dims.y-snapVoxelPosYOffset, ref curGridInfo, ref hitGridInfo);
        return snapVoxelPosYOffset;
    }

    /// <summary>
    /// Counts consecutive valid positions one voxel at a time from startPos along direction,
    /// stopping at the first invalid one or after maxOffset steps. A maxOffset of zero or less
    /// returns 0.
    /// </summary>
    int FindValidSnapAlongDirection(Vector3Int startPos, Vector3Int direction, int maxOffset, ref GridInfo curGridInfo, ref GridInfo hitGridInfo){
        Vector3Int temp = curGridInfo.MinInt;
        int validSnapCount = 0;
        // Each step moves the real grid info, so the builder's check sees the candidate position.
        for(int i = 0; i < maxOffset; i++){
            Vector3Int snapPosition = startPos + direction * (1+validSnapCount);
            curGridInfo.SetTransformData(in snapPosition);
            if(Player.instance.builder.CurrentBuilder.CheckBuildIsValid(ref curGridInfo) == false)
                break;
            validSnapCount++;
        }
        // The MinInt saved before probing is restored, so the caller's grid is unchanged whatever
        // the result.
        curGridInfo.SetTransformData(in temp);
        return validSnapCount;
    }
}
