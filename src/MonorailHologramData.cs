/*
 * Hologram data for a transit cable preview. The first RefreshWires call takes a
 * StreamableMonorailRail from MonorailRailPool. Later calls reuse that rail, and
 * AbandonHologramPreview hands it back. hasMonorailInstance records whether a rail is held, so the
 * pool is asked once per preview and recycling happens once.
 */
using UnityEngine;

public class MonorailHologramData : StreamedHologramData
{
    public TransitCableDefinition railDef;
    public TransitCableVisuals railPrefab;

    public bool hasMonorailInstance;
    public StreamableMonorailRail currentMonorailInstance;
    public MonorailHologramData(TransitCableDefinition type) : base(type)
    {
        railDef = type;
        // The as-cast leaves railPrefab null when the definition's builder prefab is not a
        // TransitCableVisuals.
        railPrefab = type.builderPrefab as TransitCableVisuals;
    }

    public MonorailHologramData(TransitCableDefinition type, IStreamedMachineInstance streamedInstanceRef, in GenericMachineInstanceRef instRef) : base(type, streamedInstanceRef, in instRef)
    {
        railDef = type;
        railPrefab = type.builderPrefab as TransitCableVisuals;
    }

    public void RefreshWires(UnityEngine.Vector3 startPt, UnityEngine.Vector3 controlA, bool isValid = true)
    {
        // A rail is fetched only when none is held, so repeated refreshes move the same pooled
        // rail instead of taking new ones.
        if (!hasMonorailInstance)
        {
            currentMonorailInstance = MonorailRailPool.instance.GetMonorailRailInstance();
            hasMonorailInstance = true;
        }

        currentMonorailInstance.RefreshWires(startPt, controlA, isValid);
    }

    public void RefreshWires(UnityEngine.Vector3 startPt, UnityEngine.Vector3 controlA, UnityEngine.Vector3 controlB, UnityEngine.Vector3 endPt, bool isValid = true)
    {
        if (!hasMonorailInstance)
        {
            currentMonorailInstance = MonorailRailPool.instance.GetMonorailRailInstance();
            hasMonorailInstance = true;
        }

        // The final true is passed as the hologram flag of the four-point rail refresh.
        currentMonorailInstance.RefreshWires(startPt, controlA, controlB, endPt, isValid, true);
    }

    public override void AbandonHologramPreview(bool immediatelyRecycle = false)
    {
        // The base preview is abandoned first, then any held rail goes back to the pool. The flag
        // is cleared so a later refresh fetches a fresh rail.
        base.AbandonHologramPreview(immediatelyRecycle);

        if (hasMonorailInstance)
        {
            MonorailRailPool.instance.RecycleInstance(currentMonorailInstance);
            hasMonorailInstance = false;
        }
    }

    public void SetAttachPointA(UnityEngine.Vector3 pos) { }
    public void SetAttachPointB(UnityEngine.Vector3 pos) { }
}
