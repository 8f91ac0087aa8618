/*
 * Serializable rule for face snapping: conditions for when it applies (object type, same size,
 * rotational offset, offset space), sliding flags, slice fractions for each face, Y alignment for
 * each of six face directions, face-normal alignment and a fallback. GetAlignment maps a direction
 * to its alignment field, and ToString summarises the conditions.
 */
using System;
using UnityEngine;

[Serializable]
public struct FaceSnapRuleSet
{
    [HideInInspector] public string name;

    #region Rule Conditions

    [Header("Use Rule Conditions")]
    public BuilderInfo.SnapObjectType buildObjectType;

    public OnSameSize onSameSize;
    public OnRotationalOffset onRotationalOffset;
    public OffsetSpace offsetSpace;

    #endregion

    #region Sliding

    [Header("Sliding")]
    public bool allowSliding;

    public bool forceSlidingOnYCenterSlices;

    #endregion

    #region Slicing

    /// <summary>
    /// The first letter names the face and the second the axis being sliced; Range limits only the
    /// Inspector, not values set in code.
    /// </summary>
    [Header("Slice Values Per Face Axis")]
    // Face X
    [Range(0, 1)]
    public float xFaceXSlice;

    [Range(0, 1)]
    public float xFaceYSlice;

    // Face Z
    [Range(0, 1)]
    public float zFaceXSlice;

    [Range(0, 1)]
    public float zFaceYSlice;

    // Face Y
    [Range(0, 1)]
    public float yFaceXSlice;

    [Range(0, 1)]
    public float yFaceYSlice;

    #endregion

    #region Alignment

    [Header("Snap Alignment along Y Axis")]
    public SnapYAlignment frontSnapAlignment;

    public SnapYAlignment backSnapAlignment;
    public SnapYAlignment rightSnapAlignment;
    public SnapYAlignment leftSnapAlignment;
    public SnapYAlignment upSnapAlignment;
    public SnapYAlignment downSnapAlignment;

    [Header("Snap Alignment along Face Normal")]
    public SnapHitFaceNormalAlignment hitFaceNormalAlignment;

    [Header("Fallback Approach")]
    public FallbackApproach fallbackApproach;

    #endregion

    #region Public Methods

    /// <summary>
    /// None returns the front alignment without a warning; any other unlisted value logs a warning
    /// and also returns the front alignment.
    /// </summary>
    public SnapYAlignment GetAlignment(Direction_6Way direction)
    {
        switch (direction)
        {
            case Direction_6Way.Forward: return frontSnapAlignment;
            case Direction_6Way.Right: return rightSnapAlignment;
            case Direction_6Way.Back: return backSnapAlignment;
            case Direction_6Way.Left: return leftSnapAlignment;
            case Direction_6Way.Up: return upSnapAlignment;
            case Direction_6Way.Down: return downSnapAlignment;
            case Direction_6Way.None: return frontSnapAlignment;
            default:
                Debug.LogWarning(
                    $"SnapRuleSet::GetAlignment Could not find alignment match for {direction}");
                return frontSnapAlignment;
        }
    }

    /// <summary>
    /// Shows the object type and two of the conditions, but not the offset space.
    /// </summary>
    public override string ToString()
    {
        return $"Rule for {buildObjectType} with {onSameSize} and {onRotationalOffset}";
    }

    #endregion
}
