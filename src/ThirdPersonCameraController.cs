/*
 * Drives an overhead orbit camera rig that works only while the player's builder perspective is
 * OverheadDrone; in any other perspective, each frame turns off the camera and cursor objects.
 * Each active LateUpdate calls input, position, rotation, cursor and zoom in that order. Position
 * moves the rig by stick input and pulls it back toward a grid-snapped target, rotation turns look
 * input into pitch and yaw on two pivots, and zoom pulls the camera in along the pivot axis so it
 * stays clear of colliders. Every move goes through VoxelSafeTranslate, which stops a step that
 * ends in a voxel reported by VoxelManager.CheckVoxel just outside that voxel's nearest face. Zoom
 * clearances come from fans of raycasts combined by GetWeightedAverageHitDistance and
 * GetMinHitDistance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThirdPersonCameraController : MonoBehaviour
{
    
    #region Private Fields

    // Settings
    [SerializeField]
    private float maxRotateSpeed;
    [SerializeField]
    private float smoothSpeed = 5f;
    [SerializeField]
    private float angularAcceleration;

    // Camera Componenets
    [Space(10)]
    [SerializeField]
    private Transform heightAnchor;
    [SerializeField]
    private Transform pitchPivot;
    [SerializeField]
    private Transform yawPivot;
    [SerializeField]
    private Transform zoomAnchor;

    // Camera Settings
    [Space(10)]
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private float minCamDistance;
    [SerializeField]
    private float maxCamDistance;
    [Space(10)]
    [SerializeField]
    private float zoomOffset = 0.25f;
    [SerializeField]
    private AnimationCurve cameraZoomCurve;

    // Angle Settings
    [Space(10)]
    [SerializeField]
    private float minPitchAngle;
    [SerializeField]
    private float maxPitchAngle;
    [SerializeField]
    private float startPitchAngle = 10;
    [Space(10)]
    [SerializeField]
    private float startYawAngle;
    
    // Settings
    [Space(10)]
    [SerializeField]
    private LayerMask collisionDetection;
    
    // Overhead camera movement
    [Space(10)]
    [SerializeField]
    private float moveSpeed;
    [SerializeField]
    private float recenterAcceleration;
    [Space(10)]
    [SerializeField]
    private float pointerHeightOffset = 0.5f;
    
    // Cursor Visuals
    [Header("Cursor Visuals")]
    [SerializeField]
    private GameObject currentSelectedTileCursor;
    [SerializeField]
    private GameObject currentSelectedTilePointer;
    [SerializeField]
    private GameObject currentSelectedTileOutline;
    /// <summary>
    /// Eased movement speed, scaled each frame by stick magnitude.
    /// </summary>
    private float currentMoveSpeed;
    /// <summary>
    /// Recenter speed that builds up over time and drops to zero when the tracking target jumps by
    /// more than 0.1.
    /// </summary>
    private float currentRecenterSpeed;
    /// <summary>
    /// Tracking target from the previous frame, used to spot target jumps.
    /// </summary>
    private Vector3 currentTargetPosition = Vector3.zero;
    
    /// <summary>
    /// Angular speed in degrees per second; x feeds yaw and y feeds pitch.
    /// </summary>
    private Vector2 currentRotationSpeed;
    /// <summary>
    /// Accumulated angles with pitch in x and yaw in y; z is always 0.
    /// </summary>
    private Vector3 currentEulerRotation;

    /// <summary>
    /// Current local Z of the zoom anchor; Start replaces this default before the first active
    /// frame.
    /// </summary>
    private float currentZoom = 20;
    private float originalFOV;

    /// <summary>
    /// Copied from input each frame; when set, the stick's y axis moves the rig up and down instead
    /// of across the ground.
    /// </summary>
    private bool moveVertically;
    /// <summary>
    /// Lets LateUpdate see the first frame after switching into the overhead perspective.
    /// </summary>
    private bool enabledLastFrame;

    #endregion
    #region MonoBehaviour Methods

    private void Start(){
        // Detaching makes the rig's world-space translations and its scale reset independent of
        // any former parent.
        transform.parent = null;

        // Skipped when no Player exists yet, so the rig is then not added to the cleanup list.
        if(Player.instance != null)
            Player.instance.toCleanupOnExit.Add(gameObject);
        transform.localScale = Vector3.one;
        currentEulerRotation = new Vector3(startPitchAngle, startYawAngle, 0);

        {
            // Builds the first zoom the same way UpdateZoom does but without easing, so the camera
            // does not start at the default 20 and slide in.
            float currentCameraLength = Mathf.Lerp(minCamDistance - zoomOffset, maxCamDistance - zoomOffset, cameraZoomCurve.Evaluate((currentEulerRotation.x - minPitchAngle) / (maxPitchAngle - minPitchAngle)));
            Vector3 pitchPositiveForward = -pitchPivot.forward;
            Vector3 pitchPositiveRight = pitchPivot.right;
            Vector3 pitchPositiveUp = pitchPivot.up;
            float maxDist = WELVEREL_Utils.Distance(pitchPivot.position + pitchPivot.forward * currentCameraLength, pitchPivot.position);
            // Four fans sweep from straight back toward left, right, up and down, and each gives a
            // weighted clearance distance.
            float clippedLateral0Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, -pitchPositiveRight);
            float clippedLateral1Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, pitchPositiveRight);
            float clippedLateral2Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, pitchPositiveUp);
            float clippedLateral3Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, -pitchPositiveUp);
            float pitchForwardClippedDist = maxDist; 
            // Direct ray straight back from the pivot; a hit shortens that candidate to the hit
            // distance.
            if(Physics.Raycast(pitchPivot.position, pitchPositiveForward, out RaycastHit pitchHit, maxDist, (int)collisionDetection, queryTriggerInteraction: QueryTriggerInteraction.Ignore)) {
                pitchForwardClippedDist = pitchHit.distance;
            }
            // The smallest clearance wins, e.g. zoomOffset 0.25 and a clearance of 6 give
            // currentZoom -5.75.
            currentZoom = zoomOffset - Mathf.Min(new float[] { clippedLateral0Dist, clippedLateral1Dist, clippedLateral2Dist, clippedLateral3Dist, pitchForwardClippedDist });
        }
        
        // Unparented so the world position and scale that UpdateCursor gives it do not follow the
        // rig.
        currentSelectedTileOutline.transform.parent = null;
    }

    /// <summary>
    /// Runs after all Update calls in the frame; the rig works only in the OverheadDrone
    /// perspective, which needs Player.instance to be set.
    /// </summary>
    private void LateUpdate(){
        if(Player.instance.builder.CurrentPerspective == PlayerBuilder.Perspective.OverheadDrone){
            cam.gameObject.SetActive(true);
            currentSelectedTileCursor.SetActive(true);
            currentSelectedTilePointer.SetActive(true);
            currentSelectedTileOutline.SetActive(true);
            // On the first active frame the rig snaps to the builder grid's bottom centre, or to
            // the player when there is no builder, instead of sliding in from where it was left.
            if(!enabledLastFrame){
                if(Player.instance.builder.HasBuilder){
                    currentTargetPosition = Player.instance.builder.CurrentGridPlacementInfo.BottomCenter;
                    transform.position = currentTargetPosition;
                }
                else{
                    currentTargetPosition = Player.instance.transform.position;
                    transform.position = currentTargetPosition;
                }
            }
            // Order matters: position uses the camera axes from the previous rotation, the cursor
            // reads the new position, and zoom casts along the pitch set just before it.
            ProcessInput();
            UpdatePosition();
            UpdateRotation();
            UpdateCursor();
            UpdateZoom();
        }
        else{
            cam.gameObject.SetActive(false);
            currentSelectedTileCursor.SetActive(false);
            currentSelectedTilePointer.SetActive(false);
            currentSelectedTileOutline.SetActive(false);
        }
        // Recorded after the branch so the next frame can detect re-entry.
        enabledLastFrame = Player.instance.builder.CurrentPerspective == PlayerBuilder.Perspective.OverheadDrone;
    }

    #endregion
    #region MonoBehaviour Utility Methods

    private void ProcessInput() {
        // UpdatePosition switches between planar and vertical movement on this flag.
        moveVertically = InputHandler.instance.Overhead_ToggleVerticalMovement;
    }

    private void UpdateRotation() {
        float x;

        // Blocked input or a near-idle stick stops rotation at once, with no deceleration.
        if(InputHandler.instance.blockCameraMovement || InputHandler.instance.LookAxes.magnitude <= 0.01f) {
            currentRotationSpeed = Vector2.zero;
        }else{
            Vector2 lookAxes = InputHandler.instance.LookAxes;
            // Acceleration grows with stick deflection, e.g. angularAcceleration 2 at full right
            // deflection adds 200 degrees per second each second to yaw speed.
            Vector2 componentAcceleration = angularAcceleration * lookAxes * 100;
            currentRotationSpeed += componentAcceleration * Time.deltaTime;
            
            // Caps the speed magnitude at maxRotateSpeed × stick magnitude × 10 × slow-down
            // multiplier, then points it along the current stick direction, so turning the stick
            // redirects the speed instead of blending it; e.g. 5 × 0.5 × 10 × 1 caps it at 25.
            currentRotationSpeed = Mathf.Clamp(currentRotationSpeed.magnitude, -maxRotateSpeed * lookAxes.magnitude * 10 * Player.instance.fpcontroller.terrainManipulatorSlowDownMultiplier, maxRotateSpeed * lookAxes.magnitude * 10 * Player.instance.fpcontroller.terrainManipulatorSlowDownMultiplier) * lookAxes.normalized;
        }

        // Components cross over here: the stick's vertical axis pitches and its horizontal axis
        // yaws.
        x = currentEulerRotation.x + currentRotationSpeed.y * Time.deltaTime;
        float y = currentEulerRotation.y + currentRotationSpeed.x * Time.deltaTime;

        // Turns wrapped angles negative, e.g. 350 becomes -10, so the clamp works on a continuous
        // range; yaw is left unbounded.
        if(x > 180) {
            x -= 360;
        }
        x = Mathf.Clamp(x, minPitchAngle, maxPitchAngle);
        
        currentEulerRotation = new Vector3(x, y, 0);
        
        // Pitch and yaw sit on separate pivots so each rotation keeps to its own axis.
        pitchPivot.localRotation = Quaternion.Euler(currentEulerRotation.x, 0, 0);
        yawPivot.localRotation = Quaternion.Euler(0, currentEulerRotation.y, 0);

    }

    private void UpdateZoom() {
        // Target length from pitch, e.g. min 2, max 10, offset 0.25 and curve output 0.5 lerp
        // between 1.75 and 9.75 to give 5.75.
        float currentCameraLength = Mathf.Lerp(minCamDistance - zoomOffset, maxCamDistance - zoomOffset, cameraZoomCurve.Evaluate((currentEulerRotation.x - minPitchAngle) / (maxPitchAngle - minPitchAngle)));
        float targetZoom = currentCameraLength;

        // Rays go along the pivot's negative forward, toward where the camera sits.
        Vector3 pitchPositiveForward = -pitchPivot.forward;
        Vector3 pitchPositiveRight = pitchPivot.right;
        Vector3 pitchPositiveUp = pitchPivot.up;
        float maxDist = WELVEREL_Utils.Distance(pitchPivot.position + pitchPivot.forward * currentCameraLength, pitchPivot.position);
        float clippedLateral0Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, -pitchPositiveRight);
        float clippedLateral1Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, pitchPositiveRight);
        float clippedLateral2Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, pitchPositiveUp);
        float clippedLateral3Dist = GetWeightedAverageHitDistance(maxDist, pitchPivot.position, pitchPositiveForward, -pitchPositiveUp);
        float pitchForwardClippedDist = maxDist;

        bool didHit = false;
        // The direct ray's hit is remembered so the zoom can snap in instead of easing.
        if(Physics.Raycast(pitchPivot.position, pitchPositiveForward, out RaycastHit pitchHit, maxDist, (int)collisionDetection, queryTriggerInteraction: QueryTriggerInteraction.Ignore)) {
            pitchForwardClippedDist = pitchHit.distance;
            didHit = true;
        }

        // Smallest clearance minus zoomOffset, negated, as in Start.
        targetZoom = zoomOffset - Mathf.Min(new float[] { clippedLateral0Dist, clippedLateral1Dist, clippedLateral2Dist, clippedLateral3Dist, pitchForwardClippedDist });

        // If the direct ray hits and the camera lies beyond that hit, e.g. hit at 3 with offset
        // 0.25 gives a limit of -2.75 and currentZoom -5 is beyond it, the zoom jumps to the
        // target so the camera does not linger inside geometry; otherwise it eases at smoothSpeed.
        if(didHit && currentZoom < (zoomOffset - pitchForwardClippedDist)) {
            currentZoom = targetZoom;
        }else {
            currentZoom = Mathf.Lerp(currentZoom, targetZoom, smoothSpeed * Time.deltaTime);
        }

        zoomAnchor.localPosition = Vector3.forward * currentZoom;

    }

    /// <summary>
    /// Casts rayCount + 1 rays sweeping from startDirection to endDirection and returns their
    /// weighted mean clearance, with weights falling linearly from maxWeight at the first ray to
    /// minWeight at the last. Each ray reaches as far as the last known depth, which starts at
    /// camDistance, and is stretched up to 2.5x for low weights until something is hit. When a hit
    /// follows a miss, a nested sweep between the two rays sets the value; when a miss follows a
    /// hit, GetMinHitDistance between them sets the depth.
    /// </summary>
    private float GetWeightedAverageHitDistance(float camDistance, Vector3 origin, Vector3 startDirection, Vector3 endDirection, float minWeight = 0, float maxWeight = 1, float contributingWeight = 1, float startingLengthMultiplier = 1, bool debug = false, bool canRecurse = true) {
        float total = 0;
        float totalWeight = 0;
        float currentlyCalculatingDepth = camDistance;
        float lengthMultiplier = 2.5f;
        int rayCount = 10;
        bool currentlyHit = false;
        // Angle between the two directions in degrees; it is turned into radians per step below.
        float radDiff = Mathf.Abs(Quaternion.Angle(Quaternion.LookRotation(startDirection), Quaternion.LookRotation(endDirection)));

        bool alteredLastValue = false;
        Vector3 lastDirection = Vector3.zero;
        float lastWeight = 0;
        float lastLengthModifier = 0;

        for(int i = 0; i <= rayCount; i++) {
            // With the default weights and 10 rays, the weight is 1 at the first ray, 0.5 at the
            // middle and 0 at the last, and zero-weight rays are skipped.
            float weight = Mathf.Lerp(minWeight, maxWeight, 1 - (Mathf.Abs(i) / ((float)rayCount)));
            if(weight == 0)
                continue;
            totalWeight += weight;
            // Before any hit, lower-weight rays reach farther, e.g. weight 0.5 gives 1.75x; after
            // a hit, rays use the current depth unchanged.
            float startLengthMultiplier = currentlyHit ? 1 : Mathf.Lerp(1, lengthMultiplier, 1 - weight);
            // Ray i is turned i/rayCount of the way from start to end.
            Vector3 currentDirection = Vector3.RotateTowards(startDirection, endDirection, i * radDiff / rayCount * Mathf.Deg2Rad, 0);
            if(Physics.Raycast(origin, currentDirection, out RaycastHit hit, currentlyCalculatingDepth * startLengthMultiplier, (int)collisionDetection, queryTriggerInteraction: QueryTriggerInteraction.Ignore)){
                // Miss-to-hit: a nested sweep between the previous and current ray, weighted from
                // lastWeight down to the current weight, gives this ray's value; canRecurse false
                // stops further nesting.
                if(!alteredLastValue && i > 0 && canRecurse) {
                    float lastWeightAmount = GetWeightedAverageHitDistance(camDistance, origin, lastDirection, currentDirection, weight, lastWeight, weight * contributingWeight, lastLengthModifier, debug, false);
                    float weightedAmount = weight * lastWeightAmount;
                    total += weightedAmount;
                    currentlyCalculatingDepth = hit.distance;
                    lastWeight = weight;
                }else {
                    // Consecutive hits count halfway between the new hit and the previous depth,
                    // e.g. previous 4 and hit 2 add 3 × weight.
                    float interpolatedHitDistance = Mathf.Lerp(hit.distance, currentlyCalculatingDepth, 0.5f);
                    currentlyCalculatingDepth = hit.distance;
                    total += interpolatedHitDistance * weight;
                    lastWeight = weight;
                    Debug.DrawLine(origin, origin + Vector3.RotateTowards(startDirection, endDirection, i * radDiff / rayCount * Mathf.Deg2Rad, 0) * interpolatedHitDistance, Color.Lerp(Color.blue, Color.red, weight));
                }
                
                currentlyHit = true;
                alteredLastValue = true;
            }else {
                // Hit-to-miss: the depth becomes the nearest hit found sweeping between the
                // previous and current ray, so a geometry edge still shortens later rays.
                if(alteredLastValue && i > 0) {
                    currentlyCalculatingDepth = GetMinHitDistance(camDistance, origin, lastDirection, currentDirection, weight, lastWeight, weight * contributingWeight, lastLengthModifier);
                }
                // A miss counts the current depth at full weight, without the stretch.
                float weightedHitDistance = currentlyCalculatingDepth;
                total += weightedHitDistance * weight;
                lastWeight = weight;
                Debug.DrawLine(origin, origin + Vector3.RotateTowards(startDirection, endDirection, i * radDiff / rayCount * Mathf.Deg2Rad, 0) * weightedHitDistance * startLengthMultiplier, Color.Lerp(Color.blue, Color.red, weight));
                alteredLastValue = false;
            }

            lastDirection = currentDirection;
            lastLengthModifier = startLengthMultiplier;
        }

        // With the default weights the first ray always counts, so totalWeight is at least 1; if
        // both weights are zero, every ray is skipped and this gives 0/0.
        return total / totalWeight;
    }

    /// <summary>
    /// Casts the same ray fan as GetWeightedAverageHitDistance but keeps only depth. Each hit caps
    /// the reach of later rays, so the result is the last hit found, which is no farther than any
    /// hit after the first, or camDistance if nothing hits. The result can exceed camDistance when
    /// a stretched early ray hits beyond it.
    /// </summary>
    private float GetMinHitDistance(float camDistance, Vector3 origin, Vector3 startDirection, Vector3 endDirection, float minWeight = 0, float maxWeight = 1, float contributingWeight = 1, float startingLengthMultiplier = 1) {
        float currentlyCalculatingDepth = camDistance;
        float lengthMultiplier = 2.5f;
        int rayCount = 10;
        bool currentlyHit = false;
        float radDiff = Mathf.Abs(Quaternion.Angle(Quaternion.LookRotation(startDirection), Quaternion.LookRotation(endDirection)));
        
        for(int i = 0; i <= rayCount; i++) {
            float weight = Mathf.Lerp(minWeight, maxWeight, 1 - (Mathf.Abs(i) / ((float)rayCount)));
            if(weight == 0)
                continue;
            float startLengthMultiplier = currentlyHit ? 1 : Mathf.Lerp(1, lengthMultiplier, 1 - weight);
            Vector3 currentDirection = Vector3.RotateTowards(startDirection, endDirection, i * radDiff / rayCount * Mathf.Deg2Rad, 0);
            if(Physics.Raycast(origin, currentDirection, out RaycastHit hit, currentlyCalculatingDepth * startLengthMultiplier, (int)collisionDetection, queryTriggerInteraction: QueryTriggerInteraction.Ignore)) {
                currentlyCalculatingDepth = hit.distance;
                currentlyHit = true;
            }
        }

        return currentlyCalculatingDepth;
    }

    private float[] GetSpherecastRadii(float distance) {
        float camToPoleAngle = Quaternion.Angle(Quaternion.LookRotation(cam.ViewportPointToRay(Vector3.up).direction, cam.transform.right), Quaternion.LookRotation(cam.transform.forward, cam.transform.right));
        float sinRad = Mathf.Sin(camToPoleAngle * Mathf.Deg2Rad);
        float cosRad = Mathf.Cos(camToPoleAngle * Mathf.Deg2Rad);
        float targetDepth = distance;
        float currentNearDistance = cam.nearClipPlane;
        List<float> radii = new List<float>();
        while(currentNearDistance < Mathf.Abs(targetDepth)) {
            float currentRadius = currentNearDistance * sinRad / cosRad * cosRad / (1 - sinRad);
            radii.Add(currentRadius);
            currentNearDistance += 2 * currentRadius;
        }
        return radii.ToArray();
    }

    private Vector3 GetTargetPosition() {
        // With a builder, snaps to the nearest grid bottom centre from the rig's position with y
        // floored; the 0.0001 makes a value just under an integer, e.g. 2.99995, floor to 3 rather
        // than 2.
        if(Player.instance.builder.HasBuilder){
            Vector3 lastValue = transform.position;
            lastValue.y = Mathf.Floor(lastValue.y + 0.0001f);
            
            return WELVEREL_Utils.GetNearestBottomCenter(in Player.instance.builder.CurrentGridPlacementInfo, lastValue, true);
        }
        // Without a builder, x and z stay and y rounds to the nearest integer plus 0.02, e.g. 3.6
        // gives 4.02.
        return new Vector3(transform.position.x, Mathf.Round(transform.position.y) + 0.02f, transform.position.z);
    }

    private void UpdateCursor() {
        Vector3 currentSelectedTilePosition = GetTargetPosition();

        if(Player.instance.builder.HasBuilder) {
            GridInfo currentSelectedGrid = Player.instance.builder.CurrentGridPlacementInfo;

            currentSelectedTileOutline.SetActive(true);

            currentSelectedTileOutline.transform.position = currentSelectedTilePosition;
            // The outline box takes the size of the selected grid's Dimensions.
            currentSelectedTileOutline.transform.localScale = (Vector3)currentSelectedGrid.Dimensions;
            // The pointer sits pointerHeightOffset above the top of the grid.
            currentSelectedTilePointer.transform.localPosition = Vector3.up * (currentSelectedGrid.Dimensions.y + pointerHeightOffset);

            // Eases the camera focus toward half the grid height so taller grids are framed around
            // their middle.
            float smoothSpeedHeightAnchor = Mathf.Lerp(heightAnchor.transform.localPosition.y, currentSelectedGrid.Dimensions.y * 0.5f, smoothSpeed * Time.deltaTime);
            heightAnchor.transform.localPosition = Vector3.up * smoothSpeedHeightAnchor;
        }
        else {
            currentSelectedTileOutline.SetActive(false);

            // No grid: the focus eases toward (1 + pointerHeightOffset) / 2, e.g. 0.75 for an
            // offset of 0.5.
            float smoothSpeedHeightAnchor = Mathf.Lerp(heightAnchor.transform.localPosition.y, (1 + pointerHeightOffset) * 0.5f, smoothSpeed * Time.deltaTime);
            heightAnchor.transform.localPosition = Vector3.up * smoothSpeedHeightAnchor;
        }
    }

    private void UpdatePosition() {
        // Camera axes are flattened so pitch does not change planar speed; if the camera faces
        // straight down, flattened forward has no length and the stick's y axis moves nothing.
        Vector3 flatCamForward = cam.transform.forward;
        flatCamForward.y = 0;
        flatCamForward = flatCamForward.normalized;

        Vector3 flatCamRight = cam.transform.right;
        flatCamRight.y = 0;
        flatCamRight = flatCamRight.normalized;

        float fullMoveSpeed = Mathf.Clamp01(InputHandler.instance.MoveAxes.magnitude);
        // Speed eases toward moveSpeed but is multiplied by stick magnitude every frame, so
        // releasing the stick zeroes it at once, and partial deflection also slows the easing.
        currentMoveSpeed = fullMoveSpeed * Mathf.Lerp(currentMoveSpeed, moveSpeed, 8 * Time.deltaTime);

        Vector3 currentPositionClipreset = transform.position;

        Vector3 moveAmount;
        // Planar mode moves relative to the camera heading; vertical mode uses only the stick's y
        // axis.
        if(!moveVertically)
            moveAmount = currentMoveSpeed * Time.deltaTime * (flatCamRight * InputHandler.instance.MoveAxes.x + flatCamForward * InputHandler.instance.MoveAxes.y);
        else
            moveAmount = currentMoveSpeed * Time.deltaTime * Vector3.up * InputHandler.instance.MoveAxes.y;

        
        // The move is cut short at the face of any voxel it would end in.
        Vector3 finalMove = VoxelSafeTranslate(currentPositionClipreset, moveAmount, out var tangentDir);
        transform.Translate(finalMove, Space.World);


        // Slide: the blocked part of the move is projected on the face's tangent axis and tried
        // again, so in planar mode the rig glides along a wall instead of stopping dead.
        if(!moveVertically) {
            Vector3 secondaryMove = tangentDir * Vector3.Dot(tangentDir, moveAmount - finalMove);
            Vector3 finalSecondaryMove = VoxelSafeTranslate(transform.position, secondaryMove, out tangentDir);
            transform.Translate(finalSecondaryMove, Space.World);
        }

        Vector3 targetTrackingPos = GetTargetPosition();

        Vector3 trackingAmount = targetTrackingPos - transform.position;

        float trackingDistance = WELVEREL_Utils.Distance(targetTrackingPos, transform.position);

        // Recenter strength: 0 while the stick is fully pressed and the rig is on target; e.g.
        // distance 0.3 at full stick gives 0.3, and any distance of 1 or more gives 1.
        float trackingSpeedFactor = Mathf.Clamp01(trackingDistance + 1 - fullMoveSpeed);

        // A target jump of more than 0.1 restarts the recenter speed from zero.
        if((targetTrackingPos - currentTargetPosition).magnitude > 0.1f) {
            currentRecenterSpeed = 0;
        }
        

        // Speed builds by recenterAcceleration per second, scaled by tracking strength.
        currentRecenterSpeed = (currentRecenterSpeed + recenterAcceleration * Time.deltaTime) * trackingSpeedFactor;

        currentTargetPosition = targetTrackingPos;

        if(trackingAmount.magnitude > 0){
            // The step is capped at the remaining distance so it never overshoots the target.
            Vector3 trackingMove = Mathf.Clamp(currentRecenterSpeed * Time.deltaTime, 0, trackingDistance) * trackingAmount.normalized;
            Vector3 finalTrackingMove = VoxelSafeTranslate(transform.position, trackingMove, out tangentDir);
            
            transform.Translate(finalTrackingMove, Space.World);
        }
    }

    /// <summary>
    /// Returns the translation to apply: the full request when the end point's voxel fails
    /// CheckVoxel; otherwise the move up to the nearest face of that voxel crossed by the ray from
    /// originalPos, pushed 0.011 outward along the face normal. tangentDir gets a slide axis for
    /// that face: forward for X and Y faces, right for Z faces, and forward on every other path.
    /// </summary>
    private Vector3 VoxelSafeTranslate(Vector3 originalPos, Vector3 targetTranslation, out Vector3 tangentDir) {
        Vector3 potentialPosition = originalPos + targetTranslation;

        // A zero-length request returns at once without a voxel lookup.
        if(WELVEREL_Utils.Distance(potentialPosition, originalPos) > 0) {
            VoxelManager mgr = VoxelManager.instance;
            Vector3Int potentialVoxel = WELVEREL_Utils.GetVoxel(potentialPosition);
            
            if(mgr.CheckVoxel(potentialVoxel)){
                Vector3 selfVoxelWorldspace = WELVEREL_Utils.FromVoxel(WELVEREL_Utils.GetVoxel(potentialPosition));

                Vector3 voxelStart = WELVEREL_Utils.GetVoxel(potentialPosition);
                Vector3 voxelEnd = voxelStart + Vector3.one; 

                Vector3 moveDirection = targetTranslation.normalized;

                // Face planes sit half a unit either side of the point FromVoxel returns, one per
                // axis direction.
                var yTopPlane = WELVEREL_Utils.GetPlaneFromNormal(selfVoxelWorldspace + Vector3.up * 0.5f, Vector3.up);
                var yBottomPlane = WELVEREL_Utils.GetPlaneFromNormal(selfVoxelWorldspace + Vector3.down * 0.5f, Vector3.down);
                var xBackPlane = WELVEREL_Utils.GetPlaneFromNormal(selfVoxelWorldspace + Vector3.right * 0.5f, Vector3.right);
                var xForwardPlane = WELVEREL_Utils.GetPlaneFromNormal(selfVoxelWorldspace + Vector3.left * 0.5f, Vector3.left);
                var zLeftPlane = WELVEREL_Utils.GetPlaneFromNormal(selfVoxelWorldspace + Vector3.forward * 0.5f, Vector3.forward);
                var zRightPlane = WELVEREL_Utils.GetPlaneFromNormal(selfVoxelWorldspace + Vector3.back * 0.5f, Vector3.back);

                List<Vector3> finalIntersectionPositions = new List<Vector3>();
                List<Vector3> finalIntersectionNormals = new List<Vector3>();
                List<Vector3> finalIntersectionTangents = new List<Vector3>();

                // A face hit counts only if it lies within the unit box from voxelStart to
                // voxelEnd on the face's two other axes.
                if(WELVEREL_Utils.GetPlaneIntersect(yTopPlane, originalPos, moveDirection, out Vector3 yTopIntersectionPos) && (yTopIntersectionPos.x >= voxelStart.x && yTopIntersectionPos.x <= voxelEnd.x && yTopIntersectionPos.z >= voxelStart.z && yTopIntersectionPos.z <= voxelEnd.z)) {
                    finalIntersectionPositions.Add(yTopIntersectionPos);
                    finalIntersectionNormals.Add(Vector3.up);
                    finalIntersectionTangents.Add(Vector3.forward);
                }
                if(WELVEREL_Utils.GetPlaneIntersect(yBottomPlane, originalPos, moveDirection, out Vector3 yBottomIntersectionPos) && (yBottomIntersectionPos.x >= voxelStart.x && yBottomIntersectionPos.x <= voxelEnd.x && yBottomIntersectionPos.z >= voxelStart.z && yBottomIntersectionPos.z <= voxelEnd.z)) {
                    finalIntersectionPositions.Add(yBottomIntersectionPos);
                    finalIntersectionNormals.Add(Vector3.down);
                    finalIntersectionTangents.Add(Vector3.forward);
                }
                if(WELVEREL_Utils.GetPlaneIntersect(xBackPlane, originalPos, moveDirection, out Vector3 xBackIntersectionPos) && (xBackIntersectionPos.y >= voxelStart.y && xBackIntersectionPos.y <= voxelEnd.y && xBackIntersectionPos.z >= voxelStart.z && xBackIntersectionPos.z <= voxelEnd.z)) {
                    finalIntersectionPositions.Add(xBackIntersectionPos);
                    finalIntersectionNormals.Add(Vector3.right);
                    finalIntersectionTangents.Add(Vector3.forward);
                }
                if(WELVEREL_Utils.GetPlaneIntersect(xForwardPlane, originalPos, moveDirection, out Vector3 xForwardIntersectionPos) && (xForwardIntersectionPos.y >= voxelStart.y && xForwardIntersectionPos.y <= voxelEnd.y && xForwardIntersectionPos.z >= voxelStart.z && xForwardIntersectionPos.z <= voxelEnd.z)) {
                    finalIntersectionPositions.Add(xForwardIntersectionPos);
                    finalIntersectionNormals.Add(Vector3.left);
                    finalIntersectionTangents.Add(Vector3.forward);
                }
                if(WELVEREL_Utils.GetPlaneIntersect(zLeftPlane, originalPos, moveDirection, out Vector3 zLeftIntersectionPos) && (zLeftIntersectionPos.x >= voxelStart.x && zLeftIntersectionPos.x <= voxelEnd.x && zLeftIntersectionPos.y >= voxelStart.y && zLeftIntersectionPos.y <= voxelEnd.y)) {
                    finalIntersectionPositions.Add(zLeftIntersectionPos);
                    finalIntersectionNormals.Add(Vector3.forward);
                    finalIntersectionTangents.Add(Vector3.right);
                }
                if(WELVEREL_Utils.GetPlaneIntersect(zRightPlane, originalPos, moveDirection, out Vector3 zRightIntersectionPos) && (zRightIntersectionPos.x >= voxelStart.x && zRightIntersectionPos.x <= voxelEnd.x && zRightIntersectionPos.y >= voxelStart.y && zRightIntersectionPos.y <= voxelEnd.y)) {
                    finalIntersectionPositions.Add(zRightIntersectionPos);
                    finalIntersectionNormals.Add(Vector3.back);
                    finalIntersectionTangents.Add(Vector3.right);
                }

                // The face nearest to the start point is the one the move enters through.
                if(finalIntersectionPositions.Count > 0) {
                    Vector3 minPosition = finalIntersectionPositions[0];
                    float minDistance = WELVEREL_Utils.Distance(finalIntersectionPositions[0], originalPos);
                    Vector3 minNormal = finalIntersectionNormals[0];
                    Vector3 minTangent = finalIntersectionTangents[0];
                    
                    for(int i = 1; i < finalIntersectionPositions.Count; i++) {
                        float intersectDistance = WELVEREL_Utils.Distance(finalIntersectionPositions[i], originalPos);
                        if(intersectDistance < minDistance){
                            minPosition = finalIntersectionPositions[i];
                            minDistance = intersectDistance;
                            minNormal = finalIntersectionNormals[i];
                            minTangent = finalIntersectionTangents[i];
                        }
                    }
                    
                    tangentDir = minTangent;
                    // The 0.011 push keeps the new position just outside the voxel.
                    return minPosition + minNormal * 0.011f - originalPos;
                }
                else {
                    // No face matched, so the move is cancelled.
                    tangentDir = Vector3.forward;
                    return Vector3.zero;
                }
                
            }
        }
        
        tangentDir = Vector3.forward;
        return targetTranslation;
    }
    
    #endregion

}
