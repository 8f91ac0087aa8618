/*
 * Stores precomputed corners, size and direction vectors for one face. It classifies an aim point
 * on that face as an edge band, a corner or the center. GetHitSliceDirection works in face
 * coordinates from 0 to 1 and returns a main and a fallback direction. GetDirectionVector turns a
 * direction into the stored vector, optionally rotated.
 */
using System;
using UnityEngine;

[Serializable]
public struct BakedFaceData
{
    public Vector3 bottomLeftPos;
    public Vector3 bottomRightPos;
    public Vector3 topLeftPos;
    public Vector3 topRightPos;
    public float xSize;
    public float ySize;

    public Vector3 normal;
    public Vector3 leftDir;
    public Vector3 rightDir;
    public Vector3 upDir;
    public Vector3 downDir;

    public FaceAxis faceAxis;

    /// <summary>
    /// faceAimPos is read as 0..1 across the face. xSlice and ySlice are the total widths of the
    /// edge bands, split evenly between opposite sides. With xSlice 0.4, the left band is x &lt;
    /// 0.2 and the right band is x &gt;= 0.8.
    /// </summary>
    public void GetHitSliceDirection(Vector2 faceAimPos, float xSlice, float ySlice, out FacePlaneSliceDirection direction, out FacePlaneSliceDirection fallbackDirection)
    {
        direction = FacePlaneSliceDirection.None;
        fallbackDirection = FacePlaneSliceDirection.None;

        float xSliceFactor = xSlice * 0.5f;
        float ySliceFactor = ySlice * 0.5f;

        float minX = xSliceFactor;
        float maxX = 1.0f - xSliceFactor;
        float minY = ySliceFactor;
        float maxY = 1.0f - ySliceFactor;

        //detect edge of part
        bool isLeft = faceAimPos.x < minX;
        bool isRight = faceAimPos.x >= maxX;
        bool isDown = faceAimPos.y < minY;
        bool isUp = faceAimPos.y >= maxY;
        // Center holds only when the point lies in no band. In a corner both bands hold, and the
        // checks below pick between them.
        var isCenter = !isLeft && !isRight && !isDown && !isUp;

        if (isLeft && isDown)
        {
            // In a corner the nearer edge wins and the other becomes the fallback. The point
            // (0.05, 0.1) is closer to the left edge, giving Left then Down. Equal distances pick
            // Down.
            if (faceAimPos.x < faceAimPos.y)
            {
                direction = FacePlaneSliceDirection.Left;
                fallbackDirection = FacePlaneSliceDirection.Down;
            }
            else
            {
                direction = FacePlaneSliceDirection.Down;
                fallbackDirection = FacePlaneSliceDirection.Left;
            }
        }
        else if (isRight && isDown)
        {
            // Distance to the right edge is 1 - x. For (0.9, 0.05) that is 0.1 against 0.05, so
            // Down wins with Right as the fallback.
            if ((1.0f - faceAimPos.x) < faceAimPos.y)
            {
                direction = FacePlaneSliceDirection.Right;
                fallbackDirection = FacePlaneSliceDirection.Down;
            }
            else
            {
                direction = FacePlaneSliceDirection.Down;
                fallbackDirection = FacePlaneSliceDirection.Right;
            }
        }
        else if (isLeft && isUp)
        {
            // Distance to the top edge is 1 - y, compared against x. Equal distances pick Up.
            if (faceAimPos.x < (1.0f - faceAimPos.y))
            {
                direction = FacePlaneSliceDirection.Left;
                fallbackDirection = FacePlaneSliceDirection.Up;
            }
            else
            {
                direction = FacePlaneSliceDirection.Up;
                fallbackDirection = FacePlaneSliceDirection.Left;
            }
        }
        else if (isRight && isUp)
        {
            if ((1.0f - faceAimPos.x) < (1.0f - faceAimPos.y))
            {
                direction = FacePlaneSliceDirection.Right;
                fallbackDirection = FacePlaneSliceDirection.Up;
            }
            else
            {
                direction = FacePlaneSliceDirection.Up;
                fallbackDirection = FacePlaneSliceDirection.Right;
            }
        }
        else if (isLeft)
        {
            direction = FacePlaneSliceDirection.Left;
        }
        else if (isRight)
        {
            direction = FacePlaneSliceDirection.Right;
        }
        else if (isDown)
        {
            direction = FacePlaneSliceDirection.Down;
        }
        else if (isUp)
        {
            direction = FacePlaneSliceDirection.Up;
        }
        else if (isCenter)
        {
            direction = FacePlaneSliceDirection.Center;
        }
    }

    public Vector3 GetDirectionVector(FacePlaneSliceDirection direction)
    {
        return GetDirectionVector(direction, Quaternion.identity);
    }

    /// <summary>
    /// None leaves the zero vector, so any rotation still yields zero. Center maps to the face
    /// normal, and the four edges map to their stored in-plane directions.
    /// </summary>
    public Vector3 GetDirectionVector(FacePlaneSliceDirection direction, Quaternion rotation)
    {
        Vector3 result = Vector3.zero;
        switch (direction)
        {
            case FacePlaneSliceDirection.Up:
                result = upDir;
                break;
            case FacePlaneSliceDirection.Right:
                result = rightDir;
                break;
            case FacePlaneSliceDirection.Down:
                result = downDir;
                break;
            case FacePlaneSliceDirection.Left:
                result = leftDir;
                break;
            case FacePlaneSliceDirection.Center:
                result = normal;
                break;
            case FacePlaneSliceDirection.None:
                break;
        }

        return rotation * result;
    }
}
