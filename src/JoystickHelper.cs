/*
 * Reads the UI stick axes from InputHandler and reports whether each stick passes a dead zone and
 * which of four directions the primary stick points. It also holds timing and acceleration
 * constants.
 */
using UnityEngine;
using Rewired;

public static class JoystickHelper
{
    public const float longWait = 0.24f;
    public const float shortWait = 0.1f;

    /// <summary>
    /// Dead zone per axis: a reading must exceed 0.1 in absolute value, so exactly 0.1 does not
    /// count.
    /// </summary>
    public const float threshold = 0.1f;
    public const float repeatDelay = 0.3f;
    public const float repeatSpeed = 0.15f;
    public const float accelerationRate = 40.0f;

    public static bool stick1OverThreshold
    {
        get
        {
            // True when either axis alone passes the threshold; the combined stick length is not
            // used.
            return stick1OverThreshold_x || stick1OverThreshold_y;
        }
    }
    public static bool stick1OverThreshold_x
    {
        get
        {
            return Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) > threshold;
        }
    }
    public static bool stick1OverThreshold_y
    {
        get
        {
            return Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > threshold;
        }
    }

    public static bool stick2OVerThreshold
    {
        get
        {
            // Same rule as for the primary stick, applied to the secondary axes.
            return stick2OverThreshold_x || stick2OverThreshold_y;
        }
    }
    public static bool stick2OverThreshold_x
    {
        get
        {
            return Mathf.Abs(InputHandler.instance.UISecondaryAxes.x) > threshold;
        }
    }
    public static bool stick2OverThreshold_y
    {
        get
        {
            return Mathf.Abs(InputHandler.instance.UISecondaryAxes.y) > threshold;
        }
    }

    public static Direction_4Way curDirection
    {
        get
        {
            Direction_4Way dir;
            // The larger axis decides, and no threshold is applied here. A tie goes to the
            // horizontal branch, so (0.5, 0.5) reads as Right and (-0.5, 0.5) as Left.
            if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x))
            {
                // up or down
                dir = (InputHandler.instance.UIPrimaryAxes.y > 0) ? Direction_4Way.Up : Direction_4Way.Down;
            }
            else if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) >= Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y))
            {
                // left or right
                dir = (InputHandler.instance.UIPrimaryAxes.x > 0) ? Direction_4Way.Right : Direction_4Way.Left;
            }
            else
            {
                // none
                dir = Direction_4Way.None;
            }

            return dir;
        }
    }
}
