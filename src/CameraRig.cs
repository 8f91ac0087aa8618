/*
 * Follows a target transform smoothly. FixedUpdatePos records the target position at each physics
 * step. UpdatePos interpolates between the last two recorded positions by how far render time has
 * moved past the latest step, then eases toward that point with SmoothDamp. Slam and SnapToPos
 * jump straight to the target.
 */
using UnityEngine;

public class CameraRig : MonoBehaviour
{
	Vector3 targetPosition = Vector3.zero;
	Vector3 velocity = Vector3.zero;
	public Transform followXfm;
	public float smoothTime;
	Vector3 lastFixedUpdatePosition;
	Vector3 nextFixedUpdatePosition;
	float previousFixedTime;
	float currentFixedTime;
	float lastFixedFrameTimeStamp;
	int numFixedFramesSinceRender;

	void Start()
    {

        // Detached so the rig moves in world space, apart from its old parent's motion; resetting
        // scale then drops any scale inherited from that parent.
        transform.parent = null;

        if(Player.instance != null)
        {
			Player.instance.toCleanupOnExit.Add(gameObject);
		}

		transform.localScale = Vector3.one;

		Slam();
	}

    public Vector3 targetFixedUpdatePosition {
        get { return nextFixedUpdatePosition; }
    }

    public void FixedUpdatePos()
    {
        lastFixedUpdatePosition = nextFixedUpdatePosition;
        nextFixedUpdatePosition = followXfm.transform.position;
        previousFixedTime = currentFixedTime;
        currentFixedTime = Time.fixedTime;

        // Counts consecutive calls that share the same Time.time value, and restarts at 1 once
        // Time.time changes.
        if (Time.time == lastFixedFrameTimeStamp)
        {
            numFixedFramesSinceRender++;
        }
        else
        {
            numFixedFramesSinceRender = 1;
        }
        lastFixedFrameTimeStamp = Time.time;
    }

    /// <summary>
    /// Unlike Slam, this also zeroes the SmoothDamp velocity and targetPosition, so no leftover
    /// momentum carries past the snap.
    /// </summary>
    public void SnapToPos() {
        lastFixedUpdatePosition = followXfm.transform.position;
        nextFixedUpdatePosition = followXfm.transform.position;
        targetPosition = followXfm.transform.position;
        transform.position = targetPosition;
        velocity = Vector3.zero;
    }

    public void UpdatePos()
    {
        float fraction = 1f;
        // Example: with fixed times 0.02 and 0.04 and Time.time 0.05, fraction = 0.01 / 0.02 =
        // 0.5, halfway between the two samples. Vector3.Lerp clamps fractions outside 0..1.
        if (currentFixedTime != previousFixedTime)
        {
            fraction = (Time.time - currentFixedTime) / (currentFixedTime - previousFixedTime);
        }
        Vector3 originalPosition = transform.position;
        targetPosition = Vector3.Lerp(lastFixedUpdatePosition, nextFixedUpdatePosition, fraction);
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothTime);
    }

    public void Slam() {
		transform.position = followXfm.transform.position;
        lastFixedUpdatePosition = followXfm.transform.position;
        nextFixedUpdatePosition = followXfm.transform.position;
    }
}
