/*
 * Holds a snap box's eight corner offsets and ramp settings and casts a ray against it. The box is
 * treated either as a plain box or as a ramp with one edge cut away. FaceCheckCast picks the path
 * from the ramp edge of the requested variation. The ramp path intersects the ray with the slope
 * plane and with each face the cut leaves, keeps hits inside that face's bounds, and returns the
 * nearest one with its face normal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct BakedSnapBoxData
{
    /// <summary>
    /// Offsets from the box's bottom center. Index 0 is treated as the minimum corner and index 7
    /// as the maximum, both for the box cast and for the range checks in the ramp cast.
    /// </summary>
    public Vector3[] vertices;

    public SnapBoxEdge rampRemovedEdge;
    /// <summary>
    /// Per-variation ramp edges. A variation index outside this list, including a negative one,
    /// falls back to rampRemovedEdge.
    /// </summary>
    public List<SnapBoxEdge> rampRemovedEdges;

    public bool IsRamp(int variationIndex)
    {
        // A box counts as a ramp when its edge for this variation is anything other than None.
        return GetRampRemovedEdge(variationIndex) != SnapBoxEdge.None;
    }

    public SnapBoxEdge GetRampRemovedEdge(int variationIndex)
    {
        if (variationIndex < 0 || variationIndex >= rampRemovedEdges.Count)
        {
            return rampRemovedEdge;
        }

        return rampRemovedEdges[variationIndex];
    }

    public Vector3 GetRampNormal(int variationIndex)
    {
        // The returned vectors are diagonals and are not normalized; BackBottom gives (0, -1, -1).
        // None and any other edge give straight up.
        Vector3 dir = Vector3.up;
        switch (GetRampRemovedEdge(variationIndex))
        {
            case SnapBoxEdge.BackBottom:
                dir = Vector3.down + Vector3.back;
                break;
            case SnapBoxEdge.FrontBottom:
                dir = Vector3.down + Vector3.forward;
                break;
            case SnapBoxEdge.BackTop:
                dir = Vector3.up + Vector3.back;
                break;
            case SnapBoxEdge.FrontTop:
                dir = Vector3.up + Vector3.forward;
                break;
        }
        return dir;
    }

    public bool FaceCheckCast(Vector3 boxBottomCenter, Vector3 rayOrigin, Vector3 ray, out Vector3 hitPos, out Vector3 normalDir, int variationIndex)
    {
        if (IsRamp(variationIndex))
        {
            return FaceCheckCastRamp(boxBottomCenter, rayOrigin, ray, out hitPos, out normalDir, variationIndex);
        }
        else
        {
            // Without a cutout, the hit test is an axis-aligned box from corner 0 to corner 7,
            // both offset by the bottom center.
            return WELVEREL_Utils.FaceCheckCastBox(boxBottomCenter + vertices[0], boxBottomCenter + vertices[7], rayOrigin, ray, out hitPos, out normalDir);
        }
    }

    public bool FaceCheckCastRamp(Vector3 boxBottomCenter, Vector3 rayOrigin, Vector3 ray, out Vector3 hitPos, out Vector3 normalDir, int variationIndex)
    {
        Vector3 endPos = rayOrigin + ray;
        Vector3 rayDirNorm = ray.normalized;

        //calculate points
        var pointA = vertices[0] + boxBottomCenter;
        var pointB = vertices[1] + boxBottomCenter;
        var pointC = vertices[2] + boxBottomCenter;
        var pointD = vertices[3] + boxBottomCenter;
        var pointE = vertices[4] + boxBottomCenter;
        var pointF = vertices[5] + boxBottomCenter;
        var pointG = vertices[6] + boxBottomCenter;
        var pointH = vertices[7] + boxBottomCenter;

        var cutoutEdge = GetRampRemovedEdge(variationIndex);

        //if we only check casts against rays that are long enough, we can avoid issues with snapping to parts on the grid
        bool isLongEnough = WELVEREL_Utils.Distance(endPos, rayOrigin) > 0;
        if (isLongEnough)
        {
            //calculate normal and planes
            Vector3 rampSurfacePoint = boxBottomCenter;
            rampSurfacePoint.y += vertices[7].y * 0.5f;
            var previewSurfaceSlopeNormal = vertices[0] + boxBottomCenter;
            var previewSurfaceSlopeNormalEdgeSwap = vertices[7] + boxBottomCenter;
            var previewSurfaceSlopeNormalDirEstimate = Vector3.up;
            // The slope normal is estimated from the diagonal between two corners on opposite
            // sides of the removed edge. BackBottom uses the direction from G toward A, and
            // FrontTop the reverse.
            switch (cutoutEdge)
            {
                case SnapBoxEdge.BackBottom:
                    previewSurfaceSlopeNormalDirEstimate = (pointA - pointG).normalized;
                    break;
                case SnapBoxEdge.FrontBottom:
                    previewSurfaceSlopeNormalDirEstimate = (pointC - pointE).normalized;
                    break;
                case SnapBoxEdge.BackTop:
                    previewSurfaceSlopeNormalDirEstimate = (pointE - pointC).normalized;
                    break;
                case SnapBoxEdge.FrontTop:
                    previewSurfaceSlopeNormalDirEstimate = (pointG - pointA).normalized;
                    break;
            }

            var slopePlane = WELVEREL_Utils.GetPlaneFromNormal(rampSurfacePoint, previewSurfaceSlopeNormalDirEstimate);
            var plane_up = WELVEREL_Utils.GetPlaneFromNormal(previewSurfaceSlopeNormalEdgeSwap, Vector3.up);
            var plane_down = WELVEREL_Utils.GetPlaneFromNormal(previewSurfaceSlopeNormal, Vector3.down);
            var plane_right = WELVEREL_Utils.GetPlaneFromNormal(previewSurfaceSlopeNormalEdgeSwap, Vector3.right);
            var plane_left = WELVEREL_Utils.GetPlaneFromNormal(previewSurfaceSlopeNormal, Vector3.left);
            var plane_forward = WELVEREL_Utils.GetPlaneFromNormal(previewSurfaceSlopeNormalEdgeSwap, Vector3.forward);
            var plane_back = WELVEREL_Utils.GetPlaneFromNormal(previewSurfaceSlopeNormal, Vector3.back);

            //some clever maths to figure out where this ray interests all the relevant surfaces
            var checks = new List<Vector3>();
            var checkNormals = new List<Vector3>();

            // Top cutouts skip the top-face test and bottom cutouts skip the bottom-face test; the
            // other horizontal face is still tested.
            bool notBackEdge = cutoutEdge == SnapBoxEdge.FrontTop || cutoutEdge == SnapBoxEdge.BackTop;
            bool backEdgeFound = cutoutEdge == SnapBoxEdge.FrontBottom || cutoutEdge == SnapBoxEdge.BackBottom;


            //slope
            Vector3 slopeCheck;
            // A slope hit must lie within the box's bounds on all three axes. Its normal is
            // reported as plain up or down by the sign of the estimate's y, not as the slanted
            // normal.
            if (WELVEREL_Utils.GetPlaneIntersect(slopePlane, rayOrigin, rayDirNorm, out slopeCheck) &&
                slopeCheck.x >= previewSurfaceSlopeNormal.x && slopeCheck.x <= previewSurfaceSlopeNormalEdgeSwap.x &&
                slopeCheck.y >= previewSurfaceSlopeNormal.y && slopeCheck.y <= previewSurfaceSlopeNormalEdgeSwap.y &&
                slopeCheck.z >= previewSurfaceSlopeNormal.z && slopeCheck.z <= previewSurfaceSlopeNormalEdgeSwap.z)
            {
                checks.Add(slopeCheck);
                checkNormals.Add(previewSurfaceSlopeNormalDirEstimate.y > 0 ? Vector3.up : Vector3.down);
            }

            if (!notBackEdge)
            {
                if (WELVEREL_Utils.GetPlaneIntersect(plane_up, rayOrigin, rayDirNorm, out var result) &&
                    result.x >= previewSurfaceSlopeNormal.x && result.x <= previewSurfaceSlopeNormalEdgeSwap.x &&
                    result.z >= previewSurfaceSlopeNormal.z && result.z <= previewSurfaceSlopeNormalEdgeSwap.z)
                {
                    checks.Add(result);
                    checkNormals.Add(Vector3.up);
                }
            }

            if (!backEdgeFound)
            {
                if (WELVEREL_Utils.GetPlaneIntersect(plane_down, rayOrigin, rayDirNorm, out var result) &&
                    result.x >= previewSurfaceSlopeNormal.x && result.x <= previewSurfaceSlopeNormalEdgeSwap.x &&
                    result.z >= previewSurfaceSlopeNormal.z && result.z <= previewSurfaceSlopeNormalEdgeSwap.z)
                {
                    checks.Add(result);
                    checkNormals.Add(Vector3.down);
                }
            }

            // Side hits first pass a rectangle check in Y and Z. They then need a triangle check
            // in the YZ plane, using the three corners that remain on that side for this cutout.
            if (WELVEREL_Utils.GetPlaneIntersect(plane_right, rayOrigin, rayDirNorm, out var rightResult) &&
                rightResult.y >= previewSurfaceSlopeNormal.y && rightResult.y <= previewSurfaceSlopeNormalEdgeSwap.y &&
                rightResult.z >= previewSurfaceSlopeNormal.z && rightResult.z <= previewSurfaceSlopeNormalEdgeSwap.z)
            {
                bool IsWithinBounds = false;
                switch (cutoutEdge)
                {
                    case SnapBoxEdge.BackBottom:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(rightResult), WELVEREL_Utils.YZ(pointF), WELVEREL_Utils.YZ(pointH), WELVEREL_Utils.YZ(pointD));
                        break;
                    case SnapBoxEdge.FrontBottom:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(rightResult), WELVEREL_Utils.YZ(pointF), WELVEREL_Utils.YZ(pointH), WELVEREL_Utils.YZ(pointB));
                        break;
                    case SnapBoxEdge.BackTop:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(rightResult), WELVEREL_Utils.YZ(pointD), WELVEREL_Utils.YZ(pointH), WELVEREL_Utils.YZ(pointB));
                        break;
                    case SnapBoxEdge.FrontTop:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(rightResult), WELVEREL_Utils.YZ(pointF), WELVEREL_Utils.YZ(pointD), WELVEREL_Utils.YZ(pointB));
                        break;
                }
                if (IsWithinBounds)
                {
                    checks.Add(rightResult);
                    checkNormals.Add(Vector3.right);
                }
            }

            if (WELVEREL_Utils.GetPlaneIntersect(plane_left, rayOrigin, rayDirNorm, out var leftResult) &&
                leftResult.y >= previewSurfaceSlopeNormal.y && leftResult.y <= previewSurfaceSlopeNormalEdgeSwap.y &&
                leftResult.z >= previewSurfaceSlopeNormal.z && leftResult.z <= previewSurfaceSlopeNormalEdgeSwap.z)
            {
                bool IsWithinBounds = false;
                switch (cutoutEdge)
                {
                    case SnapBoxEdge.BackBottom:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(leftResult), WELVEREL_Utils.YZ(pointE), WELVEREL_Utils.YZ(pointG), WELVEREL_Utils.YZ(pointC));
                        break;
                    case SnapBoxEdge.FrontBottom:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(leftResult), WELVEREL_Utils.YZ(pointE), WELVEREL_Utils.YZ(pointG), WELVEREL_Utils.YZ(pointA));
                        break;
                    case SnapBoxEdge.BackTop:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(leftResult), WELVEREL_Utils.YZ(pointC), WELVEREL_Utils.YZ(pointG), WELVEREL_Utils.YZ(pointA));
                        break;
                    case SnapBoxEdge.FrontTop:
                        IsWithinBounds = WELVEREL_Utils.IsPointInsideTriangle(WELVEREL_Utils.YZ(leftResult), WELVEREL_Utils.YZ(pointE), WELVEREL_Utils.YZ(pointC), WELVEREL_Utils.YZ(pointA));
                        break;
                }
                if (IsWithinBounds)
                {
                    checks.Add(leftResult);
                    checkNormals.Add(Vector3.left);
                }
            }

            // The front face is skipped for front cutouts and the back face for back cutouts, so
            // only the full opposite face is tested.
            if (cutoutEdge != SnapBoxEdge.FrontBottom && cutoutEdge != SnapBoxEdge.FrontTop)
            {
                if (WELVEREL_Utils.GetPlaneIntersect(plane_forward, rayOrigin, rayDirNorm, out var forwardResult) &&
                    forwardResult.x >= previewSurfaceSlopeNormal.x && forwardResult.x <= previewSurfaceSlopeNormalEdgeSwap.x &&
                    forwardResult.y >= previewSurfaceSlopeNormal.y && forwardResult.y <= previewSurfaceSlopeNormalEdgeSwap.y)
                {
                    checks.Add(forwardResult);
                    checkNormals.Add(Vector3.forward);
                }
            }

            if (cutoutEdge != SnapBoxEdge.BackBottom && cutoutEdge != SnapBoxEdge.BackTop)
            {
                if (WELVEREL_Utils.GetPlaneIntersect(plane_back, rayOrigin, rayDirNorm, out var backResult) &&
                    backResult.x >= previewSurfaceSlopeNormal.x && backResult.x <= previewSurfaceSlopeNormalEdgeSwap.x &&
                    backResult.y >= previewSurfaceSlopeNormal.y && backResult.y <= previewSurfaceSlopeNormalEdgeSwap.y)
                {
                    checks.Add(backResult);
                    checkNormals.Add(Vector3.back);
                }
            }

            if (checks.Count > 0)
            {
                //if multiple were found, then figure out which one is closest
                var closest = checks[0];
                var dist = WELVEREL_Utils.Distance(checks[0], rayOrigin);
                var normal = checkNormals[0];
                for (int i = 1; i < checks.Count; i++)
                {
                    var newDist = WELVEREL_Utils.Distance(checks[i], rayOrigin);
                    if (newDist < dist)
                    {
                        closest = checks[i];
                        dist = newDist;
                        normal = checkNormals[i];
                    }
                }

                normalDir = normal;
                hitPos = closest;
                return true;
            }
        }
        else
        {
            Debug.Log(string.Format("Couldn't run check {0}", WELVEREL_Utils.Distance(endPos, rayOrigin)));
        }

        //none were found, use the end of the ray as fallback
        normalDir = -rayDirNorm;
        hitPos = rayOrigin + ray;
        return false;
    }
}
