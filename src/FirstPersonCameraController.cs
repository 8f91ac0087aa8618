/*
 * Drives the first-person camera. It reads look input, optionally smooths it, and turns it into
 * clamped pitch and wrapped yaw on two pivot transforms. The player side calls FixedUpdateRefresh
 * each physics step, which samples the camera rigs and steps the arms spring. LateUpdateRefresh
 * interpolates the rigs, then updates the cursor lock, input, rotation, arm interpolation and
 * occlusion culling in that order. Init must run first: until it sets hasInit, both refreshes do
 * nothing. The cheat free-camera modes replace rig following with direct flying, or skip
 * everything for scripted animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class FirstPersonCameraController : MonoBehaviour
{
	[System.Serializable]
	public class CameraRotationSettings
    {
		public Vector2 sensitivity { get { return new Vector2(horizontalSensitivity, verticalSensitivity); } }
		[SerializeField] private float horizontalSensitivity = 1f;
		[SerializeField] private float verticalSensitivity = 1f;
		public int numSmoothingFrames = 4;
		public float smoothInputWeight = 0.5f;

		[Space(10)]
		public int inputSamplingFrequency = 120;
		[Space(10)]
		public bool useInputSmoothing;
		[Space(10)]
		public bool useWeightedSmoothing;
		[Space(10)]
		public bool useDeltaTime;
    }

	Queue<Vector2> previousInputs = new Queue<Vector2>();

	[SerializeField] private CameraRotationSettings mouseSettings;
	[SerializeField] private CameraRotationSettings joystickSettings;

	[Space(10)]
	[SerializeField] private float startYawAngle = 0f;

	[SerializeField] private float startPitchAngle = 10f;
	[Space(10)]
	[SerializeField] private float minPitchAngle;
	[SerializeField] private float maxPitchAngle;

	Vector2 mostRecentLookInput = Vector2.zero;
	Vector2 mostRecentRawInput = Vector2.zero;

	/// <summary>
	/// Mouse settings while the mouse is in use, otherwise joystick settings; UpdateInput notices
	/// the switch.
	/// </summary>
	public CameraRotationSettings currentSettings => Player.instance.altPlayerInput.isUsingMouse ? mouseSettings : joystickSettings;

	[Space(10)]
	[SerializeField] private float fovKick = 10f;
	[Space(10)]
	[SerializeField] private Camera cam;
	[SerializeField] private Transform pitchPivot;
	[SerializeField] private Transform yawPivot;
	public Transform camParent;

	Vector3 _camEulerRotation = Vector3.zero;
	Vector3 targetEulerRotation = Vector3.zero;
	Vector3 eulerMinValues = new Vector3(-180, 0, 0);
	Vector3 eulerMaxValues = new Vector3(180, 360, 0);
	Vector3 previousEulerRotation;

	float originalFOV;

	public Vector3 camEulerRotation => _camEulerRotation;

	bool hasInit = false;
	Vector2 lastMousePosition = Vector2.zero;

	private CameraRotationSettings mostRecentSettings;

	[Space(10)]
	[SerializeField] private FirstPersonArmsSpring armsSpring;
	[SerializeField] private CameraRig camRig;
	[SerializeField] private CameraRig mapCamRig;
	public Camera[] fovChildren;
	public Camera[] firstPersonFovChildren;

	[System.NonSerialized]
	public bool lockToSingleAxisMotion = false;

	InputActionReference lookControls;
	Vector2 lookInput;

	public void Init() {
		_camEulerRotation = new Vector3(startPitchAngle, startYawAngle, 0);

		Cursor.visible = false;

		RefreshFov();

		hasInit = true;
	}

	public void RefreshFov() {
		SetFov(SettingsMenu.fov);
		SetFirstPersonFov(SettingsMenu.firstPersonFov);
	}

	public void SetFov(float fov) {
		foreach (Camera child in fovChildren)
		{
			child.fieldOfView = fov;
		}
		// Records the camera's resulting field of view as the baseline that UpdateFOVKick eases
		// from and back to.
		originalFOV = cam.fieldOfView;
	}

	public void SetFirstPersonFov(float fov) {
		foreach (Camera child in firstPersonFovChildren)
		{
			child.fieldOfView = fov;
		}
	}

	public void SnapToAxes() {
		Vector3 oldEuler = _camEulerRotation;

		// Each angle is divided by 90, rounded by WELVEREL_Utils.RoundToInt, and scaled back, so
		// both angles land on multiples of 90.
		_camEulerRotation.x = WELVEREL_Utils.RoundToInt(_camEulerRotation.x / 90f) * 90f;
		_camEulerRotation.y = WELVEREL_Utils.RoundToInt(_camEulerRotation.y / 90f) * 90f;

		Debug.Log(string.Format("Snapped Rotation from {0} to {1}", oldEuler, camEulerRotation));

		// Apply the change
		pitchPivot.localRotation = Quaternion.Euler(_camEulerRotation.x, 0f, 0f);
		yawPivot.localRotation = Quaternion.Euler(0f, _camEulerRotation.y, 0f);
	}

	public void LateUpdateRefresh()
    {
		if (!hasInit || FlowManager.isTransitioning)
			return;

		// ScriptedAnimation returns before input, rotation, arm interpolation and culling run, so
		// the camera stays where the animation puts it.
		switch (Player.instance.cheats.freeCameraMode)
        {
			case PlayerCheats.FreeCameraMode.Free:
				UpdateFreeCameraMovement();
				break;
			case PlayerCheats.FreeCameraMode.Normal:
				camRig.UpdatePos();
				mapCamRig.UpdatePos();
				break;
			case PlayerCheats.FreeCameraMode.ScriptedAnimation:
				return;
        }

		// UpdateInput must come before UpdateRotation because it sets mostRecentSettings and the
		// input that rotation reads. The arms then interpolate toward the new angles, and culling
		// refreshes last, from the final camera pose.
		UpdateLockState();
		UpdateInput();

		UpdateRotation();
		armsSpring.UpdateInterpolation();
		
		VoxelChunkOcclusionManager.instance.RefreshCulling();
	}

	/// <summary>
	/// Skips the smoothing and jumps the rigs to their targets, then refreshes culling for the new
	/// view.
	/// </summary>
	public void ForceUpdate() {
		camRig.SnapToPos();
		mapCamRig.SnapToPos();
		VoxelChunkOcclusionManager.instance.RefreshCulling();
	}

	public void UpdateRotation() {
		float newPitch = camEulerRotation.x + mostRecentRawInput.y * mostRecentSettings.sensitivity.y * (mostRecentSettings.useDeltaTime ? Time.deltaTime : 1f);
		float newYaw = camEulerRotation.y + mostRecentRawInput.x * mostRecentSettings.sensitivity.x * (mostRecentSettings.useDeltaTime ? Time.deltaTime : 1f);

		// Adding 720 keeps the modulo result non-negative for yaw down to -720: -10 becomes 710 %
		// 360 = 350.
		newYaw = (newYaw + 720) % 360;
		newPitch = Mathf.Clamp(newPitch, minPitchAngle, maxPitchAngle);

		pitchPivot.localRotation = Quaternion.Euler(newPitch, 0f, 0f);
		yawPivot.localRotation = Quaternion.Euler(0f, newYaw, 0f);

		_camEulerRotation = new Vector3(newPitch, newYaw, 0);

	}

    public void FixedUpdateRefresh()
    {
		if (!hasInit || FlowManager.isTransitioning)
			return;

		switch (Player.instance.cheats.freeCameraMode)
        {
			case PlayerCheats.FreeCameraMode.Free:
				UpdateFreeCameraMovement();
				break;
			case PlayerCheats.FreeCameraMode.Normal:
				camRig.FixedUpdatePos();
				mapCamRig.FixedUpdatePos();
				break;
			case PlayerCheats.FreeCameraMode.ScriptedAnimation:
				return;
        }

		// Runs after the rigs record their fixed positions, so the spring samples this step's
		// target.
		armsSpring.FixedUpdateSpring();
	}

	/// <summary>
	/// Uses the target set by an earlier call to the overload. The arms spring is reset too, so the
	/// hands don't swing to catch up with the jump.
	/// </summary>
	public void SlamToEulerRotation() {
		_camEulerRotation = targetEulerRotation;
		previousEulerRotation = targetEulerRotation;
		armsSpring.Slam();
	}

	public void SlamToEulerRotation(Vector3 newTargetEulerRotation) {
		targetEulerRotation = newTargetEulerRotation;
		_camEulerRotation = newTargetEulerRotation;
		previousEulerRotation = newTargetEulerRotation;
		armsSpring.Slam();
	}

	public void SetStartingValues(Vector3 newTargetEulerRotation) {
		startPitchAngle = newTargetEulerRotation.x;
		startYawAngle = newTargetEulerRotation.y;
	}

	void UpdateLockState()
    {
		if (UIManager.instance == null)
        {
			return;
        }

		// With a controller the cursor is always locked and hidden. With a mouse it is freed
		// whenever a menu, the hotbar editor or the cheat console is open, and locked again once
		// all are closed.
		if (FlowManager.instance.useController)
        {
			if (Cursor.lockState == CursorLockMode.None || Cursor.visible)
			{
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			}
		}
		else
        {
			if (Cursor.lockState != CursorLockMode.None || !Cursor.visible)
            {
				if (UIManager.instance.anyMenuOpen || Player.instance.toolbar.hotbarEditMode || Player.instance.cheats.IsCheatConsoleOpen)
				{
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
					// Returning here keeps the lock branch below from re-locking in the same
					// frame.
					return;
				}
			}

			if (Cursor.lockState != CursorLockMode.Locked || Cursor.visible)
			{
				if (!UIManager.instance.anyMenuOpen && !Player.instance.toolbar.hotbarEditMode && !Player.instance.cheats.IsCheatConsoleOpen)
				{
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
				}
			}
		}
	}

	void UpdateFOVKick()
    {
		if (Player.instance.fpcontroller.isRunning)
		{
			SetFov(Mathf.Lerp(cam.fieldOfView, originalFOV + fovKick, 1.2f * Time.deltaTime));
		}
		else
		{
			SetFov(Mathf.Lerp(cam.fieldOfView, originalFOV, 2f * Time.deltaTime));
		}
	}

	void UpdateFreeCameraMovement() {
		float camMoveSpeed = 20f;

		if (InputHandler.instance.input.GetButton(38) || InputHandler.instance.input.GetButton(42) || Input.GetKey(KeyCode.LeftShift))
		{
			// With the defaults this gives 20 × 0.084 ≈ 1.68 times flySlowdown units per second.
			camMoveSpeed *= 0.084f * Player.instance.cheats.flySlowdown;
		}

		Vector2 playerInput = InputHandler.instance.MoveAxes;
		Vector3 offset = transform.position;
		Vector3 velocity = cam.transform.forward * playerInput.y + cam.transform.right * playerInput.x;

		if (lockToSingleAxisMotion)
		{
			// Keeps only the larger input axis; a tie goes to forward motion.
			if (WELVEREL_Utils.Abs(playerInput.y) >= WELVEREL_Utils.Abs(playerInput.x))
			{
				velocity = cam.transform.forward * playerInput.y;
			}
			else
			{
				velocity = cam.transform.right * playerInput.x;
			}
		}

		transform.position = offset + velocity * (camMoveSpeed * Time.deltaTime);
	}

	void UpdateInput() {
		if (mostRecentSettings != currentSettings)
        {
			// The input system's polling rate changes only when the active settings switch, for
			// example from mouse to joystick.
			InputSystem.pollingFrequency = currentSettings.inputSamplingFrequency;
        }

		mostRecentSettings = currentSettings;
		mostRecentRawInput = InputHandler.instance.LookAxes;

		if (m_SmoothLookBuffer == null) {
            // Allocated once, sized from the settings active on the first call. A later change to
            // numSmoothingFrames does not resize it.
            m_SmoothLookBuffer = new Vector2[mostRecentSettings.numSmoothingFrames];
        }

		if (SettingsMenu.lookinputSmoothingToggle) {

			if (mostRecentSettings.useInputSmoothing)
			{
				// Non-weighted smoothing needs some history and non-negligible input; weighted
				// smoothing runs every frame, zero input included.
				if ((previousInputs.Count > 0 && mostRecentRawInput.magnitude > 0.01f) || mostRecentSettings.useWeightedSmoothing)
				{
					if (mostRecentSettings.useWeightedSmoothing)
					{
						m_SmoothLookBuffer[m_SmoothLookBufferIndex].x = mostRecentRawInput.x;
						m_SmoothLookBuffer[m_SmoothLookBufferIndex].y = mostRecentRawInput.y;

						if (m_SmoothLookBufferCount < m_SmoothLookBufferIndex + 1)
						{
							m_SmoothLookBufferCount = (m_SmoothLookBufferIndex + 1);
						}

						float m_SmoothingValue = 1;
						Vector2 s = Vector2.zero;
						float weightSum = 0f;

						for (int i = 0; i < m_SmoothLookBufferCount; i++)
						{
							// Start at the current index and walk backwards through the buffer until we've arrived at the index that is the oldest frame in he buffer.
							int offsetIndex = m_SmoothLookBufferIndex - i;
							if (offsetIndex < 0)
							{
								// Wraps a negative index to the end of the filled part of the ring
								// buffer.
								offsetIndex = m_SmoothLookBufferCount + m_SmoothLookBufferIndex - i;
							}

							s += m_SmoothLookBuffer[offsetIndex] * m_SmoothingValue;
							weightSum += m_SmoothingValue;
							// Weights fall off from newest to oldest. Example: smoothInputWeight
							// 0.5 over three frames gives weights 1, 0.5 and 0.25, a sum of 1.75,
							// so the result is that weighted average.
							m_SmoothingValue *= mostRecentSettings.smoothInputWeight;
						}

						m_SmoothLookBufferIndex = (m_SmoothLookBufferIndex + 1) % m_SmoothLookBuffer.Length;

						// Keeps a weight sum below 1 from enlarging the result.
						weightSum = Mathf.Max(1, weightSum);

						mostRecentRawInput = s / weightSum;
					}
					else
					{
						Vector2 lookInput = mostRecentRawInput * previousInputs.Count;

						foreach (Vector2 prevInput in previousInputs)
						{
							// Threshold at which we're considering input as redundant
							// Apply smoothing by averaging input vectors in a similar direction 
							if (Vector2.Dot(prevInput.normalized, mostRecentRawInput.normalized) > 0.85f)
							{
								// The more prevalent the input in a similar direction relative to the previous inputs
								// the higher is magnitude of the total normalized vector
								lookInput += prevInput;
							}

							// Lessens the input if we're sharply changing direction.
							else
							{
								lookInput += mostRecentRawInput;
							}
						}

						// Example: raw (1,0) with two aligned previous inputs of (3,0) gives (2,0)
						// + (3,0) + (3,0) = (8,0), divided by 4 = (2,0).
						mostRecentRawInput = lookInput / (previousInputs.Count * 2);
					}
				}
			}


		}

		if (!InputHandler.instance.blockCameraMovement && mostRecentRawInput.magnitude > 0.01f)
		{
			mostRecentLookInput = Vector3.Scale(mostRecentRawInput, mostRecentSettings.sensitivity);
		}
		else {
			mostRecentRawInput = Vector2.zero;
			mostRecentLookInput = Vector2.zero;
			// Blocked or near-zero input clears the history, so smoothing restarts fresh on the
			// next movement.
			previousInputs.Clear();
		}
		

		// Trims only one entry and does so before the enqueue, so the queue can hold up to
		// numSmoothingFrames + 1 inputs.
		if (previousInputs.Count > mostRecentSettings.numSmoothingFrames)
		{
			previousInputs.Dequeue();
		}

        if (mostRecentRawInput.magnitude > 0.01f)
        {
			previousInputs.Enqueue(mostRecentRawInput);
		}
	}

	/// <summary>
	/// Ring buffer for weighted smoothing. The index is the next slot to write, and the count is
	/// how many slots have been filled so far.
	/// </summary>
	private Vector2[] m_SmoothLookBuffer;
	private int m_SmoothLookBufferIndex;
	private int m_SmoothLookBufferCount;
}
