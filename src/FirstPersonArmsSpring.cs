/*
 * Makes the first-person arms lag and sway behind the camera. Each physics step simulates a damped
 * spring: a vertical one pulled by gravity toward the camera rig's fixed target height, and a
 * rotational one toward the camera's euler angles. Each step stores clamped, scaled offsets. Every
 * rendered frame, UpdateInterpolation blends the last two vertical offsets by render time, eases
 * the arms toward the result with SmoothDamp, and separately smooths the yaw and pitch pivots
 * toward the camera angles. Slam resets the simulated state so a teleport or snapped rotation
 * starts with no swing.
 */
using UnityEngine;

public class FirstPersonArmsSpring : MonoBehaviour
{
	[SerializeField] private float springConstant = 0.5f;
	[SerializeField] private float dampingConstant = 0.4f;
	[SerializeField] private float translationSpringScaling = 0.1f;
	[SerializeField] private float maxOffset = 10f;
	[SerializeField] private float gravity = 9.81f;
	[SerializeField] private float smoothTime = 0.01f;

	[SerializeField] private float rotationalSmoothTime = 0.01f;
	[SerializeField] private float rotationalSpringConstant = 8f;
	[SerializeField] private float rotationalDampingConstant = 5f;
	[SerializeField] private float rotationalSpringScaling = 0.2f;
	/// <summary>
	/// x limits the pitch offset and y the yaw offset, in degrees.
	/// </summary>
	[SerializeField] private Vector2 maxRotOffset = new Vector2(30, 10);

	[Space(10)]
	[SerializeField] private Transform yawPivot;
    [SerializeField] private Transform pitchPivot;

	private float lastFixedDisplacement, nextFixedDisplacement;
	private float lastSimHeight;
	private Vector2 nextFixedEulerRot;
	private Vector2 lastFixedEulerRot;
	private Vector3 lastSimRotation;

	private float currentFixedTime, previousFixedTime;
	private float lastVelocity;
	private Vector3 lastRotSpeed;

	private bool hasCalledUpdate;
	private float camHeightOffset;

	private float targetDisplacement, smoothVelocity;
	private float lastYaw, lastPitch;
	private float yawVelocity, pitchVelocity;

	void OnEnable()
    {
		Slam();

		// Vertical distance from the player rigidbody to the camera follow point, measured when
		// the arms are enabled.
		camHeightOffset = Player.instance.fpcontroller.camRig.followXfm.transform.position.y - Player.instance.fpcontroller.m_Rigidbody.transform.position.y;

		transform.parent = null;

		if (Player.instance != null)
		{
			Player.instance.toCleanupOnExit.Add(gameObject);
		}
	}

	public void Slam() {
		lastFixedEulerRot = Vector2.zero;
		nextFixedEulerRot = Vector2.zero;
		// Captures the current height and rotation as the spring's rest state, with zero velocity,
		// and syncs the smoothed yaw and pitch to the camera so nothing springs after a reset.
		lastSimRotation = transform.rotation.eulerAngles;

		lastFixedDisplacement = transform.position.y;
		nextFixedDisplacement = transform.position.y;
		lastSimHeight = transform.position.y;

		lastVelocity = 0;
		lastRotSpeed = Vector3.zero;

		lastYaw = Player.instance.camController.camEulerRotation.y;
		lastPitch = Player.instance.camController.camEulerRotation.x;
	}

	/// <summary>
	/// Call once per physics step, before UpdateInterpolation reads the timestamps and offsets it
	/// stores.
	/// </summary>
	public void FixedUpdateSpring()
    {
		previousFixedTime = currentFixedTime;
		currentFixedTime = Time.fixedTime;

		FixedUpdateTranslationalSpring();
		FixedUpdateRotationalSpring();

		hasCalledUpdate = false;
	}

	void FixedUpdateTranslationalSpring()
    {
		float targetHeight = Player.instance.fpcontroller.camRig.targetFixedUpdatePosition.y;
		// Offset from the target height, not an absolute height, so the spring acts on the
		// difference.
		float currentHeight = lastSimHeight - targetHeight;

		// calculate the force on the spring
		float force = -springConstant * currentHeight - dampingConstant * lastVelocity - gravity;

		// calculate the velocity
		float currentVelocity = lastVelocity + force * Time.fixedDeltaTime;

		// calculate the position
		float sampledHeight = currentHeight + currentVelocity * Time.fixedDeltaTime;
		// Semi-implicit Euler step. Example with the defaults, offset 0, velocity 0 and dt 0.02:
		// force = -9.81, velocity = -0.1962, new offset ≈ -0.0039. Gravity alone settles the rest
		// offset at -gravity/springConstant = -19.62, which the clamp limits to -maxOffset.
		lastSimHeight = targetHeight + Mathf.Clamp(sampledHeight, -maxOffset, maxOffset);

		// update the displacement values for the current frame
		lastFixedDisplacement = nextFixedDisplacement;
		nextFixedDisplacement = translationSpringScaling * Mathf.Clamp(sampledHeight, -maxOffset, maxOffset);

		// update the velocity
		if (Time.fixedDeltaTime == 0)
		{
			lastVelocity = 0;
		}
		else
		{
			// Velocity comes from the change in the clamped offset, with the scaling divided back
			// out. Hitting the clamp therefore removes velocity, and dt 0 gives zero rather than a
			// division by zero.
			lastVelocity = ((nextFixedDisplacement - lastFixedDisplacement) / translationSpringScaling) / Time.fixedDeltaTime;
		}
	}

	void FixedUpdateRotationalSpring() {
		Vector3 attractorEulerRot = Player.instance.camController.camEulerRotation;

		Vector3 currentEuler = lastSimRotation - attractorEulerRot;
		Vector3 force = -rotationalSpringConstant * currentEuler - rotationalDampingConstant * lastRotSpeed;
		Vector3 currentRotSpeed = lastRotSpeed + force * Time.fixedDeltaTime;

		// Pitch and yaw each get their own limit from maxRotOffset.
		float clampedPitch = Mathf.Clamp(currentEuler.x + currentRotSpeed.x * Time.fixedDeltaTime, -maxRotOffset.x, maxRotOffset.x);
		float clampedYaw = Mathf.Clamp(currentEuler.y + currentRotSpeed.y * Time.fixedDeltaTime, -maxRotOffset.y, maxRotOffset.y);

		lastSimRotation = attractorEulerRot + new Vector3(clampedPitch, clampedYaw, 0);
		lastFixedEulerRot = nextFixedEulerRot;
		nextFixedEulerRot = rotationalSpringScaling * new Vector2(clampedPitch, clampedYaw);

		// An exactly zero offset resets speed on that axis. Otherwise the speed is the per-step
		// change of the scaled offsets.
		if (currentEuler.x == 0 || currentEuler.x == -0) // just writing this for readability
		{
			lastRotSpeed.x = 0;
		}
		else {
			lastRotSpeed.x = (nextFixedEulerRot.x - lastFixedEulerRot.x) / Time.fixedDeltaTime;
		}
			

		if (currentEuler.y == 0 || currentEuler.y == -0)
		{
			lastRotSpeed.y = 0;
		}
		else
		{
			lastRotSpeed.y = (nextFixedEulerRot.y - lastFixedEulerRot.y) / Time.fixedDeltaTime;
		} 
	}

	public void UpdateInterpolation() {
		float interpolationFactor = 1;
		if (currentFixedTime != previousFixedTime)
		{
			// Same timing scheme as CameraRig: the fraction of a fixed step that render time has
			// moved past the latest fixed sample.
			interpolationFactor = (Time.time - currentFixedTime) / (currentFixedTime - previousFixedTime);
		}

		InterpolateTranslation(interpolationFactor);
		InterpolateRotation(interpolationFactor);
	}

	void InterpolateTranslation(float interpolationFactor) {
		targetDisplacement = Mathf.Lerp(lastFixedDisplacement, nextFixedDisplacement, interpolationFactor);
		float targetAttractor = Player.instance.camController.camParent.transform.position.y;

		// Only the height lags. x and z are copied from camParent, so the arms never drift
		// sideways from the camera.
		float currentDisplacement = Mathf.SmoothDamp(transform.position.y - targetAttractor, targetDisplacement, ref smoothVelocity, smoothTime);

		Vector3 newHandPosition = Player.instance.camController.camParent.transform.position;
		newHandPosition.y = targetAttractor + currentDisplacement;
		transform.position = newHandPosition;
	}

	void InterpolateRotation(float interpolationFactor) {
		// While time is paused, the stored yaw, pitch and their SmoothDamp velocities are left
		// unchanged.
		if (Mathf.Approximately(Time.deltaTime, 0f))
			return;

		Vector3 attractorEulerRot = Player.instance.camController.camEulerRotation;

		// smooth yaw
		if (attractorEulerRot.y - lastYaw > 180)
		{
			// Unwraps across 0/360 so SmoothDamp takes the short way. Example: lastYaw 355 and
			// camera yaw 5 give a difference of -350, so lastYaw becomes -5 and eases up to 5
			// instead of sweeping back through 180.
			lastYaw += 360;
		}
		else if (attractorEulerRot.y - lastYaw < -180)
		{
			lastYaw -= 360;
		}
		float currentYaw = Mathf.SmoothDamp(lastYaw, attractorEulerRot.y, ref yawVelocity, rotationalSmoothTime);
		float currentPitch = Mathf.SmoothDamp(lastPitch, attractorEulerRot.x, ref pitchVelocity, rotationalSmoothTime);

		yawPivot.transform.localRotation = Quaternion.Euler(0, currentYaw, 0);
		pitchPivot.transform.localRotation = Quaternion.Euler(currentPitch, 0, 0);

		lastYaw = currentYaw;
		lastPitch = currentPitch;
	}


}
