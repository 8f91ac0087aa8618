/*
 * Spins xfm about axis once per cycleTime seconds: RunAnim advances the cycle position, and
 * RefreshAnim turns it into a rotation.
 */
using UnityEngine;

[ExecuteAlways]
public class AnimRotationLoop : MonoBehaviour
{
    public Transform xfm;
    public Vector3 axis = Vector3.up;
    public float cycleTime = 1; // cycle time, but units would be seconds/rotation
    public float initialCyclePos;
    float curCyclePos;

    public bool testSimulation;

    public void RunAnim(float dt)
    {
        curCyclePos += dt;
        // Wraps into range: with cycleTime 1, a position of 2.5 becomes 0.5.
        while (curCyclePos > cycleTime)
        {
            curCyclePos -= cycleTime;
        }
    }

    public void RefreshAnim()
    {
        xfm.localRotation = Quaternion.AngleAxis(curCyclePos * 360.0f / cycleTime, axis);
    }
}
