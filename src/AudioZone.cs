/*
 * Drives an AudioCollection's volume from where the player's camera sits relative to a box zone.
 * The box is the transform's unit cube: inside it the volume is full, and it fades linearly to
 * silence across a margin set per axis in world units. Start sets the collection to zero volume
 * and unmutes it. Update then recomputes the volume every frame, or holds it at zero while no
 * player exists. When the object is selected in the editor, it draws the inner box, the outer fade
 * box and lines joining their matching corners.
 */
using UnityEngine;
using FMODUnity;


public class AudioZone : MonoBehaviour
{
    [SerializeField]
    private AudioCollection audioCollection; 

    [SerializeField]
    private Vector3 fadeInDistances;

    #region Debug Gizmo stuff
    #region Inner
    // These are the locations of the inner box, from which the gizmo boxes will be drawn.
    private Vector3 InnerBackBottomLeft {
        get {
            // Local corners at plus or minus 0.5 are the transform's unit cube, so TransformPoint
            // makes the inner box follow the object's position, rotation and scale.
            return transform.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f));
        }
    }
    private Vector3 InnerBackBottomRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f, -0.5f, -0.5f));
        }
    }
    private Vector3 InnerBackTopLeft {
        get {
            return transform.TransformPoint(new Vector3(-0.5f, 0.5f, -0.5f));
        }
    }
    private Vector3 InnerBackTopRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f, 0.5f, -0.5f));
        }
    }
    private Vector3 InnerFrontBottomLeft {
        get {
            return transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0.5f));
        }
    }
    private Vector3 InnerFrontBottomRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f, -0.5f, 0.5f));
        }
    }
    private Vector3 InnerFrontTopLeft {
        get {
            return transform.TransformPoint(new Vector3(-0.5f, 0.5f, 0.5f));
        }
    }
    private Vector3 InnerFrontTopRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f, 0.5f, 0.5f));
        }
    }
    #endregion
    #region Outer
    // These are the locations of the outer box, from which the gizmo boxes will be drawn.
    private Vector3 OuterBackBottomLeft {
        get {
            // Dividing the margin by the scale cancels the scale that TransformPoint applies,
            // keeping the margin in world units; e.g. x scale 4 and fade 2 give local 0.5 + 0.5 =
            // 1.0, a world half-width of 2 + 2.
            return transform.TransformPoint(new Vector3(-0.5f - fadeInDistances.x/transform.lossyScale.x, -0.5f - fadeInDistances.y/transform.lossyScale.y, -0.5f - fadeInDistances.z/transform.lossyScale.z));
        }
    }
    private Vector3 OuterBackBottomRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f + fadeInDistances.x / transform.lossyScale.x, -0.5f - fadeInDistances.y / transform.lossyScale.y, -0.5f - fadeInDistances.z / transform.lossyScale.z));
        }
    }
    private Vector3 OuterBackTopLeft {
        get {
            return transform.TransformPoint(new Vector3(-0.5f - fadeInDistances.x/ transform.lossyScale.x, 0.5f + fadeInDistances.y / transform.lossyScale.y, -0.5f - fadeInDistances.z / transform.lossyScale.z));
        }
    }
    private Vector3 OuterBackTopRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f + fadeInDistances.x / transform.lossyScale.x, 0.5f + fadeInDistances.y / transform.lossyScale.y, -0.5f - fadeInDistances.z / transform.lossyScale.z));
        }
    }
    private Vector3 OuterFrontBottomLeft {
        get {
            return transform.TransformPoint(new Vector3(-0.5f - fadeInDistances.x / transform.lossyScale.x, -0.5f - fadeInDistances.y / transform.lossyScale.y, 0.5f + fadeInDistances.z / transform.lossyScale.z));
        }
    }
    private Vector3 OuterFrontBottomRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f + fadeInDistances.x / transform.lossyScale.x, -0.5f - fadeInDistances.y / transform.lossyScale.y, 0.5f + fadeInDistances.z / transform.lossyScale.z));
        }
    }
    private Vector3 OuterFrontTopLeft {
        get {
            return transform.TransformPoint(new Vector3(-0.5f - fadeInDistances.x / transform.lossyScale.x, 0.5f + fadeInDistances.y / transform.lossyScale.y, 0.5f + fadeInDistances.z / transform.lossyScale.z));
        }
    }
    private Vector3 OuterFrontTopRight {
        get {
            return transform.TransformPoint(new Vector3(0.5f + fadeInDistances.x / transform.lossyScale.x, 0.5f + fadeInDistances.y / transform.lossyScale.y, 0.5f + fadeInDistances.z / transform.lossyScale.z));
        }
    }
    #endregion
    #endregion

    private void Start()
    {
        if (audioCollection != null)
        {
            // The volume is zeroed before unmuting, so the collection becomes audible only through
            // the volumes Update sets afterwards.
            audioCollection.SetVolume(0);
            audioCollection.Unmute();
        }
    }

    private void Update()
    {
        if (Player.instance != null)
        {
            // In local space the inner box spans -0.5..0.5 on every axis, so a per-axis distance
            // past a face is simply abs(coord) - 0.5.
            Vector3 coords = transform.InverseTransformPoint(Player.instance.cam.transform.position);

            // Per axis the factor is (m - (abs(c) - 0.5)) / m, with m the local margin: inside the
            // box it exceeds 1 and clamps to 1, and at abs(c) = 0.5 + m or beyond it clamps to 0;
            // e.g. m = 0.5 and c = 0.75 give (0.5 - 0.25) / 0.5 = 0.5.
            float xValue = Mathf.Clamp01(((fadeInDistances.x / transform.lossyScale.x) - (Mathf.Abs(coords.x) - 0.5f)) / (fadeInDistances.x / transform.lossyScale.x));
            float yValue = Mathf.Clamp01(((fadeInDistances.y / transform.lossyScale.y) - (Mathf.Abs(coords.y) - 0.5f)) / (fadeInDistances.y / transform.lossyScale.y));
            float zValue = Mathf.Clamp01(((fadeInDistances.z / transform.lossyScale.z) - (Mathf.Abs(coords.z) - 0.5f)) / (fadeInDistances.z / transform.lossyScale.z));

            if (audioCollection != null)
            {
                // Multiplying the factors silences the zone once any axis is past its margin, and
                // makes corners fade faster; e.g. 0.5 * 0.5 * 1 = 0.25.
                audioCollection.SetVolume(xValue * yValue * zValue);
            }
        }
        else
        {
            if (audioCollection != null)
            {
                // With no player there is no listener position to measure, so the zone stays
                // silent.
                audioCollection.SetVolume(0);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        #region first points logic
        #region Inner
        // Each corner property recomputes TransformPoint, so every corner is read once into a
        // local and reused for both the boxes and the joining lines.
        Vector3 i_backBottomLeft = InnerBackBottomLeft;
        Vector3 i_backBottomRight = InnerBackBottomRight;
        Vector3 i_backTopLeft = InnerBackTopLeft;
        Vector3 i_backTopRight = InnerBackTopRight;

        Vector3 i_frontBottomLeft = InnerFrontBottomLeft;
        Vector3 i_frontBottomRight = InnerFrontBottomRight;
        Vector3 i_frontTopLeft = InnerFrontTopLeft;
        Vector3 i_frontTopRight = InnerFrontTopRight;
        #endregion

        #region Outer
        Vector3 o_backBottomLeft = OuterBackBottomLeft;
        Vector3 o_backBottomRight = OuterBackBottomRight;
        Vector3 o_backTopLeft = OuterBackTopLeft;
        Vector3 o_backTopRight = OuterBackTopRight;

        Vector3 o_frontBottomLeft = OuterFrontBottomLeft;
        Vector3 o_frontBottomRight = OuterFrontBottomRight;
        Vector3 o_frontTopLeft = OuterFrontTopLeft;
        Vector3 o_frontTopRight = OuterFrontTopRight;
        #endregion
        #endregion

        #region Draw boxes
        DrawWireCube(Color.blue, i_backBottomLeft, i_backBottomRight, i_backTopLeft, i_backTopRight, i_frontBottomLeft, i_frontBottomRight, i_frontTopLeft, i_frontTopRight);
        DrawWireCube(Color.magenta, o_backBottomLeft, o_backBottomRight, o_backTopLeft, o_backTopRight, o_frontBottomLeft, o_frontBottomRight, o_frontTopLeft, o_frontTopRight);

        // DrawWireCube restores the colour it found, so magenta has to be set again for the
        // joining lines.
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(i_backBottomLeft, o_backBottomLeft);
        Gizmos.DrawLine(i_backBottomRight, o_backBottomRight);
        Gizmos.DrawLine(i_backTopLeft, o_backTopLeft);
        Gizmos.DrawLine(i_backTopRight, o_backTopRight);
        Gizmos.DrawLine(i_frontBottomLeft, o_frontBottomLeft);
        Gizmos.DrawLine(i_frontBottomRight, o_frontBottomRight);
        Gizmos.DrawLine(i_frontTopLeft, o_frontTopLeft);
        Gizmos.DrawLine(i_frontTopRight, o_frontTopRight);
        #endregion
    }

    /// <summary>
    /// Draws the 12 edges between eight given corners, so rotated or non-uniformly scaled boxes
    /// come out correctly, and restores Gizmos.color afterwards.
    /// </summary>
    private void DrawWireCube(Color color,
                            Vector3 backBottomLeft, Vector3 backBottomRight, Vector3 backTopLeft, Vector3 backTopRight,
                            Vector3 frontBottomLeft, Vector3 frontBottomRight, Vector3 frontTopLeft, Vector3 frontTopRight)
    {
        Color old = Gizmos.color;
        Gizmos.color = color;
        Gizmos.DrawLine(backBottomLeft, backBottomRight);
        Gizmos.DrawLine(backBottomLeft, backTopLeft);
        Gizmos.DrawLine(backBottomLeft, frontBottomLeft);

        Gizmos.DrawLine(backBottomRight, backTopRight);
        Gizmos.DrawLine(backBottomRight, frontBottomRight);

        Gizmos.DrawLine(backTopLeft, backTopRight);
        Gizmos.DrawLine(backTopLeft, frontTopLeft);

        Gizmos.DrawLine(backTopRight, frontTopRight);

        Gizmos.DrawLine(frontBottomLeft, frontBottomRight);
        Gizmos.DrawLine(frontBottomLeft, frontTopLeft);

        Gizmos.DrawLine(frontBottomRight, frontTopRight);

        Gizmos.DrawLine(frontTopLeft, frontTopRight);
        Gizmos.color = old;

    }
}
