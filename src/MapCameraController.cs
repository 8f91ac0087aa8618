/*
 * Drives an orbiting map camera: a yaw pivot and a pitch pivot hold the rotation, and the camera
 * sits along the pivots' local back axis at the zoom distance. Each frame, unless a flow
 * transition is running, either a mouse drag or the controller stick updates a shared Euler
 * rotation and zoom speed. The transform step applies these only while the map menu is open and
 * otherwise snaps to a fixed default view. OnPointerDown and OnPointerUp bracket a mouse drag, and
 * LateUpdate publishes values to global shader properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapCameraController : MonoBehaviour
{
    [Space(10)]
    [SerializeField] private float mouseSensitivity = 0.5f;
    [SerializeField] private float controllerSensitivity = 2.0f;
    [Space(10)]
    [SerializeField] private float startYawAngle = 0.0f;
    [SerializeField] private float startPitchAngle = 90.0f;
    [Space(10)]
    [SerializeField] private float minPitchAngle = 0.0f;
    [SerializeField] private float maxPitchAngle = 0.0f;
    [SerializeField] private float defaultPitchAngle = 90.0f;
    [Space(10)]
    [SerializeField] private float minZoom = 40.0f;
    [SerializeField] private float maxZoom = 80.0f;
    [SerializeField] private float zoomSpeed = 0.0f;
    [SerializeField] private float zoomScrollWheelSpeed = 15.0f;
    [Space(10)]
    public Camera cam = null;

    [SerializeField] private FirstPersonCameraController mainController;
    [SerializeField] private Transform pitchPivot = null;
    [SerializeField] private Transform yawPivot = null;
    private Vector2 currentRotationSpeed = Vector2.zero;
    private Vector3 currentEulerRotation = Vector3.zero;
    [Space(10)]
    [SerializeField] private bool smooth = false;
    [SerializeField] private float smoothTime = 0.0f;
    [SerializeField] private float zoomSmoothTime = 0.0f;

    private float currentZoom;

    private Vector3 previousEulerRotation;
    private float previousZoom;
    private float currentFixedTime;
    private float previousFixedTime;
    private float currentZoomSpeed;
    private float nextZoomScroll;

    private Queue<Vector2> previousInputs = new Queue<Vector2>();
    private Vector2 mostRecentLookInput = Vector2.zero;
    private Vector2 mostRecentRawInput = Vector2.zero;
    private FirstPersonCameraController.CameraRotationSettings mostRecentSettings;
    /// <summary>
    /// Ring buffer for weighted smoothing; the index is the next write slot and the count grows
    /// until the buffer is full.
    /// </summary>
    private Vector2[] m_SmoothLookBuffer;
    private int m_SmoothLookBufferIndex, m_SmoothLookBufferCount;

    private Vector2 lastMousePosition = Vector2.zero;

    /// <summary>
    /// Reads the player's first-person camera settings on every access, so smoothing and
    /// sensitivity follow whatever that controller currently holds.
    /// </summary>
    public FirstPersonCameraController.CameraRotationSettings currentSettings
    {
        get
        {
            return Player.instance.fpcontroller.camController.currentSettings;
        }
    }

    private bool mouseHeldDown;
    private Vector2 mouseDownPosition = Vector2.zero;
    private Vector2 mouseDownCamEulerAngles = Vector2.zero;

    /// <summary>
    /// Zoom normalized to the min–max range; the starting zoom Lerp(40, 80, 0.75) = 70 gives (70 -
    /// 40) / (80 - 40) = 0.75 with the default limits.
    /// </summary>
    public float currentZoomAmount
    {
        get
        {
            return (currentZoom - minZoom) / (maxZoom - minZoom);
        }
    }

    void Start() 
    {
        currentEulerRotation = new Vector3(startPitchAngle, startYawAngle, 0.0f);
        currentZoom = Mathf.Lerp(minZoom, maxZoom, 0.75f);

        yawPivot.localRotation = Quaternion.Euler(0.0f, currentEulerRotation.y, 0.0f);
        pitchPivot.localRotation = Quaternion.Euler(currentEulerRotation.x, 0.0f, 0.0f);

        // Zoom is a distance behind the pitch pivot, so larger values place the camera further
        // out.
        cam.transform.localPosition = (Vector3.back * currentZoom);

        StartCoroutine(DelayedCameraSet());
	}

    /// <summary>
    /// Waits one frame, then polls every frame until the game logic and its map prefab manager
    /// exist before handing them this camera; the root rotation is reset afterwards.
    /// </summary>
    IEnumerator DelayedCameraSet()
    {
        yield return null;

        while(GameLogic.instance == null || GameLogic.instance.gpuiMapPrefabManager == null)
        {
            yield return null;
        }

        GameLogic.instance.gpuiMapPrefabManager.SetCamera(cam);
        transform.rotation = Quaternion.identity;
    }

    void Update()
    {
        if(FlowManager.isTransitioning)
        {
            return;
        }
        UpdateInput();

        UpdateTransform();
    }

    private void LateUpdate()
    {
        // Publishes this object's world position and the integer of upgrade state 15, passed as a
        // float, as global shader values every frame.
        Shader.SetGlobalVector(ShaderIDManager.MAP_PlayerPosition, transform.position);
        Shader.SetGlobalFloat(ShaderIDManager.MAP_Range, GameState.instance.upgradeStates[15].intVal);
    }


    [ContextMenu("Refresh Shader Values")]
    void UpdateShaderValues()
    {

    }

    void UpdateTransform()
    {
        // With the map closed the pivots snap to zero yaw and the default pitch, and the zoom step
        // is skipped, so currentZoom is kept for the next opening.
        if(!UIManager.instance.mapMenu.isOpen)
        {
            yawPivot.localRotation = Quaternion.identity;
            pitchPivot.localRotation = Quaternion.Euler(defaultPitchAngle, 0.0f, 0.0f);
            return;
        }
        pitchPivot.localRotation = Quaternion.Euler(currentEulerRotation.x, 0.0f, 0.0f);
        yawPivot.localRotation = Quaternion.Euler(0.0f, currentEulerRotation.y, 0.0f);

        // Button zoom is a speed integrated over frame time; the clamp also bounds the
        // scroll-wheel change made in UpdateInput this frame.
        currentZoom += currentZoomSpeed * Time.deltaTime;
        currentZoom = Mathf.Clamp(currentZoom, minZoom, maxZoom);
        cam.transform.localPosition = (Vector3.back * currentZoom);
    }

    void UpdateInput()
    {
        if(Player.instance.altPlayerInput.isUsingMouse)
        {
            ProcessMouseInput();
        }
        else
        {
            ProcessControllerInput();
        }
        // Reset every frame so zoom moves only while a button is held; SonarZoomIn wins if both
        // are pressed.
        currentZoomSpeed = 0.0f;

        if(UIManager.instance.mapMenu.isOpen)
        {
            if(InputHandler.instance.SonarZoomIn)
            {
                currentZoomSpeed = -zoomSpeed;
            }
            else if(InputHandler.instance.SonarZoomOut)
            {
                currentZoomSpeed = zoomSpeed;
            }
            // Scroll changes the distance directly rather than the speed; a positive delta brings
            // the camera closer.
            currentZoom -= Input.mouseScrollDelta.y * zoomScrollWheelSpeed;
        }
    }

    void ProcessControllerInput()
    {
        mostRecentSettings = currentSettings;

        mostRecentRawInput = InputHandler.instance.SonarRotate * controllerSensitivity;
        // Negated so that pushing the stick up lowers the pitch, matching the mouse path, where
        // dragging up also subtracts from pitch.
        mostRecentRawInput.y = -mostRecentRawInput.y;

        if (m_SmoothLookBuffer == null)
        {
            // Sized once from numSmoothingFrames; a later change to that setting does not resize
            // it.
            m_SmoothLookBuffer = new Vector2[mostRecentSettings.numSmoothingFrames];
        }

        // Weighted smoothing runs every frame, even with no input, whereas averaging runs only
        // with existing history and a non-negligible current input.
        if (mostRecentSettings.useInputSmoothing && (previousInputs.Count > 0 && mostRecentRawInput.magnitude > 0.01f || mostRecentSettings.useWeightedSmoothing))
        {
            if (mostRecentSettings.useWeightedSmoothing)
            {
                m_SmoothLookBuffer[m_SmoothLookBufferIndex].x = mostRecentRawInput.x;
                m_SmoothLookBuffer[m_SmoothLookBufferIndex].y = mostRecentRawInput.y;

                if (m_SmoothLookBufferCount < (m_SmoothLookBufferIndex + 1))
                {
                    m_SmoothLookBufferCount = m_SmoothLookBufferIndex + 1;
                }

                float fModifier = 1.0f;
                Vector2 smoothed = Vector2.zero;
                float divisor = 0f;

                for (int i = 0; i < m_SmoothLookBufferCount; i++)
                {
                    // Walks back from the newest sample; a negative index wraps, e.g. count 3,
                    // write index 0 and i 1 give 3 + 0 - 1 = 2.
                    int index = m_SmoothLookBufferIndex - i;
                    if (index < 0)
                    {
                        index = m_SmoothLookBufferCount + m_SmoothLookBufferIndex - i;
                    }

                    smoothed += m_SmoothLookBuffer[index] * fModifier;
                    divisor += fModifier;
                    // Each older sample's weight is multiplied again, so weight 0.5 over samples
                    // a, b, c (newest first) gives (a + 0.5b + 0.25c) / 1.75.
                    fModifier *= mostRecentSettings.smoothInputWeight;
                }
                m_SmoothLookBufferIndex = (m_SmoothLookBufferIndex + 1) % m_SmoothLookBuffer.Length;
                divisor = Mathf.Max(1, divisor);
                mostRecentRawInput = smoothed / divisor;
            }
            else
            {
                // The current input counts N times, plus one term per history entry: that entry if
                // its direction is within about 32 degrees (dot above 0.85), else the current
                // input again. E.g. current (1,0), history (0.8,0) and (0,1): (2 + 0.8 + 1, 0) / 4
                // = (0.95, 0).
                Vector2 smoothAverage = mostRecentRawInput * (float)previousInputs.Count;
                foreach (Vector2 prev in previousInputs)
                {
                    if (Vector2.Dot(prev.normalized, mostRecentRawInput.normalized) > 0.85f)
                    {
                        smoothAverage += prev;
                    }
                    else
                    {
                        smoothAverage += mostRecentRawInput;
                    }
                }

                mostRecentRawInput = smoothAverage / (previousInputs.Count * 2f);
            }
        }

        // Tests the unscaled stick, so a smoothed value lingering after release is dropped and the
        // history cleared, stopping rotation at once.
        if(UIManager.instance.mapMenu.isOpen && InputHandler.instance.SonarRotate.magnitude > 0.01f)
        {
            mostRecentLookInput = Vector3.Scale(mostRecentRawInput, mostRecentSettings.sensitivity);
        }
        else
        {
            mostRecentRawInput = Vector2.zero;
            mostRecentLookInput = Vector2.zero;
            previousInputs.Clear();
        }

        // One entry is removed per frame, before the enqueue, so the queue can hold
        // numSmoothingFrames + 1 entries.
        if (previousInputs.Count > mostRecentSettings.numSmoothingFrames)
        {
            previousInputs.Dequeue();
        }

        if (mostRecentRawInput.magnitude > 0.01f)
        {
            // The smoothed value is stored, so earlier results feed back into later averages.
            previousInputs.Enqueue(mostRecentRawInput);
        }

        float angleX = currentEulerRotation.x + mostRecentRawInput.y * mostRecentSettings.sensitivity.y * (mostRecentSettings.useDeltaTime ? Time.deltaTime : 1.0f);
        float angleY = currentEulerRotation.y + mostRecentRawInput.x * mostRecentSettings.sensitivity.x * (mostRecentSettings.useDeltaTime ? Time.deltaTime : 1.0f);

        // Adding 720 before the modulo keeps yaw in [0, 360) for any result above -720, e.g. -10
        // becomes 710 % 360 = 350.
        angleY = (angleY + 720.0f) % 360.0f;

        angleX = Mathf.Clamp(angleX, minPitchAngle, maxPitchAngle);

        currentEulerRotation = new Vector3(angleX, angleY, 0.0f);
    }

    void ProcessMouseInput()
    {
        if(mouseHeldDown)
        {
            Vector2 currentMousePosition = Input.mousePosition;
            // Both axes are divided by the monitor height, so equal pixel drags give equal offsets
            // horizontally and vertically.
            currentMousePosition.x /= Screen.currentResolution.height;
            currentMousePosition.y /= Screen.currentResolution.height;
            Vector2 mouseOffset = currentMousePosition - mouseDownPosition;

            // Angles come from the pose captured at press plus the total drag, not per-frame
            // deltas; a drag of half the height to the right at sensitivity 0.5 adds 0.25 degrees
            // of yaw.
            float angleX = mouseDownCamEulerAngles.x - mouseOffset.y * mouseSensitivity;
            float angleY = mouseDownCamEulerAngles.y + mouseOffset.x * mouseSensitivity;

            angleY = (angleY + 720.0f) % 360.0f;

            angleX = Mathf.Clamp(angleX, minPitchAngle, maxPitchAngle);

            currentEulerRotation = new Vector3(angleX, angleY, 0.0f);
        }
    }

    /// <summary>
    /// Stores the press point in the same height-normalized units and snapshots pitch and yaw,
    /// which anchor the drag until OnPointerUp.
    /// </summary>
    public void OnPointerDown()
    {
        mouseHeldDown = true;
        mouseDownPosition = Input.mousePosition;
        mouseDownPosition.x /= Screen.currentResolution.height;
        mouseDownPosition.y /= Screen.currentResolution.height;
        mouseDownCamEulerAngles = currentEulerRotation;
    }

    public void OnPointerUp()
    {
        mouseHeldDown = false;
    }
}
