/*
 * Draws one transit batch as three car transforms along a cable, with a resource icon billboard
 * and travel audio. Init binds it to a batch and to that batch's source depot. Each frame, Update
 * finds the batch again by index: in the parent cable's stalledBatches when isStalledOnCable is
 * set, and otherwise in the parent depot's batches. From that batch it places the cars and shows
 * or hides them, submits the icon of the first load entry, and starts or stops the audio. The
 * batch's SetAsStalled and TransferBackToDepot switch which lookup applies.
 */
using System;
using FMODUnity;
using UnityEngine;

public class TransitBatchVisuals : MonoBehaviour
{
    public MachineInstanceRef<TransitDepotInstance> parentDepot = MachineInstanceRef<TransitDepotInstance>.INVALID_REFERENCE;
    public MachineInstanceRef<TransitCableInstance> parentCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
    public int index;
    public bool isOnLeft;
    public bool isStalledOnCable;

    /// <summary>
    /// Copies of the last batch, cable and depot read in Update, kept so they can be inspected;
    /// nothing here reads them back.
    /// </summary>
    public TransitBatchInstance debugBatch;
    public TransitCableInstance debugCable;
    public TransitDepotInstance debugDepot;
    public Transform car1;
    public Transform car2;
    public Transform car3;

    [SerializeField] private float overlayBillboardScale = .7f;
    [SerializeField] private float overlayBillboardHeight = .2f;

    private bool car1IsVisible = true;
    private bool car2IsVisible = true;
    private bool car3IsVisible = true;

    private MaterialPropertyBlock propBlock;
    private Vector4 variationProps;
    private int lastDisplayedResourceID = -1;
    private Matrix4x4 billboardTRSMatrix;
    private bool showIsOn;

    /// <summary>
    /// Stores itself in the batch's visuals field, so the caller must pass the stored struct, not a
    /// temporary copy. It starts in depot mode on the batch's source depot; an existing different
    /// visuals object only logs an error and is replaced.
    /// </summary>
    public void Init(ref TransitBatchInstance batchInstance)
    {
        if (batchInstance.visuals != null && batchInstance.visuals != this)
        {
            Debug.LogError("Assigning multiple visuals to the same batch!");
        }

        batchInstance.visuals = this;
        index = batchInstance.index;
        parentDepot = batchInstance.sourceDepot;
        parentCable = MachineInstanceRef<TransitCableInstance>.INVALID_REFERENCE;
        isOnLeft = batchInstance.isMovingUpstream;
        isStalledOnCable = false;
        propBlock = new MaterialPropertyBlock();
    }

    private void Update()
    {
        if (isStalledOnCable)
        {
            // The bounds check only logs; the read below still runs.
            ref var cableInst = ref parentCable.Get();
            debugCable = cableInst;
            if (index > cableInst.stalledBatches.Count)
            {
                Debug.LogError("Error!");
            }

            var batch = cableInst.stalledBatches[index];
            debugBatch = batch;
            SetTransformFromBatch(ref batch, ref cableInst);
            car1.gameObject.ToggleActive(batch.isVisible);
            car2.gameObject.ToggleActive(batch.isVisible);
            car3.gameObject.ToggleActive(batch.isVisible);
            car1IsVisible = batch.isVisible;
            car2IsVisible = batch.isVisible;
            car3IsVisible = batch.isVisible;
            if (batch.currentLoad.Length > 0)
            {
                ResourceInfo resInfo = SaveState.GetResInfoFromId(batch.currentLoad[0].typeId);
                // An entry whose type has no resource info shows no icon.
                RefreshOverlayMode(resInfo != null, resInfo);
            }
            else
            {
                RefreshOverlayMode(false);
            }
        }
        else if (parentDepot.IsValid())
        {
            ref var depotInst = ref parentDepot.Get();
            debugDepot = depotInst;
            if (index > depotInst.myBatches.Length)
            {
                Debug.LogError("Error!");
            }

            // Taken by ref, so this reads the live batch rather than a copy.
            ref var batch = ref TransitDepotInstance.GetBatchInfo(ref depotInst, index);
            car1.gameObject.SetActive(batch.isVisible);
            car2.gameObject.SetActive(batch.isVisible);
            car3.gameObject.SetActive(batch.isVisible);
            car1IsVisible = batch.isVisible;
            car2IsVisible = batch.isVisible;
            car3IsVisible = batch.isVisible;
            debugBatch = batch;
            if (batch.cableIndex >= depotInst.cables.Length || batch.cableIndex < 0)
            {
                Debug.LogError($"Can't find cable #{batch.cableIndex} for depot {parentDepot}");
            }
            else
            {
                // parentCable follows whichever of the depot's cables the batch is on now.
                parentCable = depotInst.cables[batch.cableIndex].cableRef;
                ref var cableInstance = ref parentCable.Get();
                debugCable = cableInstance;
                SetTransformFromBatch(ref batch, ref cableInstance);
            }

            if (batch.currentLoad.Length > 0)
            {
                var resInfo = SaveState.GetResInfoFromId(batch.currentLoad[0].typeId);
                // The depot path hides the icon when the resource has no info or no sprite. The
                // stalled path checks only for missing info.
                if (resInfo != null && resInfo.sprite != null)
                {
                    RefreshOverlayMode(true, resInfo);
                }
                else
                {
                    RefreshOverlayMode(false);
                }
            }
            else
            {
                RefreshOverlayMode(false);
            }
        }

        UpdateAudio();
    }

    /// <summary>
    /// car1 sits one gap ahead of curDistance, car2 at it and car3 one gap behind. The gap shrinks
    /// from 1.0 toward defaultGapSpacing within half a car length of a cable end, bunching the cars
    /// there.
    /// </summary>
    private void SetTransformFromBatch(ref TransitBatchInstance batch, ref TransitCableInstance cableInst)
    {
        // The length of the car and the cab on the machien are both 3.2
        const float CAR_LENGTH = 3.2f;
        float defaultGapSpacing = .874f;
        float gapSpacing = 1.0f;
        Quaternion outOrientation;
        Vector3 outUp = Vector3.zero;
        float uRange = 0.27f;

        // Example: curDistance -1.6 gives lerpUpTo 0 and a gap of .874, 0 gives 0.5 and .937, and
        // 1.6 gives 1 and 1.0.
        if (batch.index < 0)
        {
            float lerpUpTo = (batch.curDistance + CAR_LENGTH / 2.0f) / CAR_LENGTH;
            gapSpacing = lerpUpTo * gapSpacing + (1.0f - lerpUpTo) * defaultGapSpacing;
        }
        else if (batch.cableIndex == 0 && batch.sourceDepot.IsValid())
        {
            // If there's a depot, lerp the spacing based on how close I am to the close end of the cable
            float distRemaining = batch.sourceDepot.Get().cables[0].distance - batch.curDistance;
            // Example: on the source depot's first cable, 20 long, at curDistance 20,
            // distRemaining is 0, lerpUpTo is 0.5 and the gap is .937.
            if (distRemaining < CAR_LENGTH / 2.0f)
            {
                float lerpUpTo = (distRemaining + CAR_LENGTH / 2.0f) / CAR_LENGTH;
                gapSpacing = lerpUpTo * gapSpacing + (1.0f - lerpUpTo) * defaultGapSpacing;
            }
        }

        float tValue = batch.curDistance + gapSpacing;
        // Note: there's room for optimization here if batches are in lockstep the whole time, should be able to calc the
        // tangents and up vectors for the next four cars by calcing for car1, then letting ascending and descending
        // passes calculate up vectors as interpolation between another calculation
        car1.position = cableInst.GetPosForCar(ref tValue, uRange, batch.isMovingUpstream, out outOrientation, ref outUp, 0.0f);
        car1.rotation = outOrientation;

        tValue -= gapSpacing;
        car2.position = cableInst.GetPosForCar(ref tValue, uRange, batch.isMovingUpstream, out outOrientation, ref outUp, 0.2025f);
        car2.rotation = outOrientation;

        tValue -= gapSpacing;
        car3.position = cableInst.GetPosForCar(ref tValue, uRange, batch.isMovingUpstream, out outOrientation, ref outUp, 0.2025f);
        car3.rotation = outOrientation;
    }

    /// <summary>
    /// resourceInfo must be non-null when shouldShow is true. When the icon is hidden, nothing is
    /// submitted this frame. The props are rebuilt, and the manager told to refresh its buffers,
    /// only when the shown resource changes.
    /// </summary>
    private void RefreshOverlayMode(bool shouldShow, ResourceInfo resourceInfo = null)
    {
        if (!shouldShow)
        {
            return;
        }

        if (lastDisplayedResourceID != resourceInfo.uniqueId)
        {
            GPUIOverlayBillboardManager.instance.needToUpdateBuffers = true;
            variationProps.x = 0.0f;
            variationProps.y = resourceInfo.definesIndex;
            variationProps.z = 0.0f;
            variationProps.w = 1.0f;
            lastDisplayedResourceID = resourceInfo.uniqueId;
        }

        var position = transform.position + Vector3.up * overlayBillboardHeight;
        var scale = Vector3.one * overlayBillboardScale;
        billboardTRSMatrix = WELVEREL_Utils.GetTRSMatrixOptimized(position, Quaternion.identity, scale);

        GPUIOverlayBillboardManager.instance.SetNextBuffers(billboardTRSMatrix, variationProps);
    }

    #region Audio

    /// <summary>
    /// Audio is released on disable as well as on destroy.
    /// </summary>
    private void OnDestroy()
    {
        ReleaseAudio();
    }

    private void OnDisable()
    {
        ReleaseAudio();
    }

    [Header("Audio")]
    [SerializeField] private FMODAudioSource travelingAudio;
    private float prevSpeed = 0.0f;
    private bool prevAccelerating = false;

    /// <summary>
    /// Only depot-held batches make sound. It starts on an acceleration and stops on a
    /// deceleration, and prevAccelerating prevents a repeat of either. Since prevSpeed updates
    /// every frame, the 0.1 threshold compares consecutive frames: going from 0 to 0.5 in one frame
    /// plays, while rising 0.05 per frame never does.
    /// </summary>
    private void UpdateAudio()
    {
        if (!isStalledOnCable && parentDepot.IsValid())
        {
            TransitBatchInstance batch = TransitDepotInstance.GetBatchInfo(ref parentDepot.Get(), index);

            if (WELVEREL_Utils.Abs(batch.curSpeed - prevSpeed) > 0.1f)
            {
                if (!prevAccelerating && batch.curSpeed > prevSpeed)
                {
                    travelingAudio.Play();
                    prevAccelerating = true;
                }
                else if (prevAccelerating && batch.curSpeed < prevSpeed)
                {
                    travelingAudio.Stop();
                    prevAccelerating = false;
                }
            }

            if (travelingAudio.IsPlaying)
            {
                travelingAudio.Update3DParameters();
            }

            prevSpeed = batch.curSpeed;
        }
    }

    private void ReleaseAudio()
    {
        travelingAudio.Destroy();
    }

    #endregion
}
