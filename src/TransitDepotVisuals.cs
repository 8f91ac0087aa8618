/*
 * Holds the visual setup for the transit depot: clip data for its left and right animations, fixed
 * times within them at which carts move and the three cars switch on and off, and four audio
 * sources. CopyInventory condenses an inventory into three display slots for batch data. CopyAudio
 * packs the audio sources into the array passed by ref.
 */
using FMODUnity;
using System;
using UnityEngine;
using System.Collections.Generic;
using Steamworks;

public class TransitDepotVisuals : MachineVisuals<TransitDepotInstance, TransitDepotDefinition>
{
    /// <summary>
    /// Clip data for the left-side animation; the Left timing constants fall within
    /// fullAnimLengthLeft.
    /// </summary>
    [SerializeField]
    public MachineAnimations.AnimClipData leftAnimData;

    [SerializeField]
    public MachineAnimations.AnimClipData rightAnimData;

    // Time for adding carts to bottom.
    public const float timeForAddingCartsBottom = 2;

    // Time for raising left.
    public const float timeForRaisingLeft = 4.8333333f - 0f;

    // Time for removing carts to top.
    public const float timeForRemovingCartsTop = 7.4666667f;

    // Full anim length.
    public const float fullAnimLengthLeft = 7.8666667f - 0f;

    // Cars.
    public const float timeActivateCar1Left = 2.0166667f;
    /// <summary>
    /// Left-side cars switch on in order 1, 2, 3, all shortly after carts start being added at the
    /// bottom.
    /// </summary>
    public const float timeActivateCar2Left = 2.7333333f;
    public const float timeActivateCar3Left = 3.4166667f;

    /// <summary>
    /// The three left-side cars switch off 0.0666667 apart, and the last one does so at exactly
    /// fullAnimLengthLeft.
    /// </summary>
    public const float timeDeactivateCar1Left = 7.7333333f;
    public const float timeDeactivateCar2Left = 7.8f;
    public const float timeDeactivateCar3Left = 7.8666667f;



    // Time for lowering right.
    public const float timeForLoweringRight = 1.1833333f;

    // Time for removing carts to bottom.
    public const float timeForRemovingCartsBottom = 3.5166667f;

    // Time for raising right.
    public const float timeForRaisingRight = 4.95f;

    // Full anim length.
    public const float fullAnimLengthRight = 7.4333333f;

    // Cars.
    public const float timeActivateCar1Right = 0.0333333f;
    /// <summary>
    /// Right-side cars all switch on within the first 0.3 of the clip, before timeForLoweringRight.
    /// </summary>
    public const float timeActivateCar2Right = 0.1333333f;
    public const float timeActivateCar3Right = 0.3f;

    /// <summary>
    /// Right-side cars switch off in order 1, 2, 3, all before timeForRaisingRight at 4.95.
    /// </summary>
    public const float timeDeactivateCar1Right = 4.0166666f;
    public const float timeDeactivateCar2Right = 4.4666666f;
    public const float timeDeactivateCar3Right = 4.8166666f;



    [Header("Audio")]

    [SerializeField]
    FMODAudioSource loadingAudio;
    [SerializeField]
    FMODAudioSource sendingAudio;
    [SerializeField]
    FMODAudioSource recievingAudio;
    [SerializeField]
    FMODAudioSource unloadingAudio;


    public static void CopyInventory(in Inventory source, ref List<TransitBatchInstance.BatchInventoryData> list)
    {
        // Exactly three display slots are written on each call.
        const int NUM_TO_SHOW = 3;

        List<ResourceStack> topStacks = source.GetTopResources(NUM_TO_SHOW);
        for (int i = 0; i < NUM_TO_SHOW; ++i)
        {
            TransitBatchInstance.BatchInventoryData slotData;
            if (i < topStacks.Count)
            {
                slotData = new TransitBatchInstance.BatchInventoryData { count = topStacks[i].count, typeId = topStacks[i].id };
            }
            else
            {
                // A slot past the available top stacks is blanked with count 0 and typeId -1. For
                // example, an inventory holding one kind of resource fills slot 0 and blanks slots
                // 1 and 2.
                slotData = new TransitBatchInstance.BatchInventoryData { count = 0, typeId = -1 };
            }

            // Existing entries are overwritten in place and only missing ones are appended. A list
            // that already holds more than three entries keeps its extras untouched.
            if (list.Count > i)
            {
                list[i] = slotData;
            }
            else
            {
                list.Add(slotData);
            }
        }
    }

    public override void CopyAudio(ref MachineFMODSource[] audioSources)
    {
        List<MachineFMODSource> list = new List<MachineFMODSource>();
        // The type-wide isOneShot collection is cleared before the four sources are rebuilt.
        MyType.isOneShot.Clear();

        // Sources are passed in a fixed order: loading, sending, receiving and then unloading.
        HelperAudioBuilder(list, loadingAudio, true);
        HelperAudioBuilder(list, sendingAudio, true);
        HelperAudioBuilder(list, recievingAudio, true);
        HelperAudioBuilder(list, unloadingAudio, true);

        audioSources = list.ToArray();
    }

    public List<TransitBatchInstance.BatchInventoryData> DEBUG_inputInventory = new List<TransitBatchInstance.BatchInventoryData>();
    public List<TransitBatchInstance.BatchInventoryData> DEBUG_outputInventory = new List<TransitBatchInstance.BatchInventoryData>();
}
