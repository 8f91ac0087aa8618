/*
 * StrikeColumn stores one lightning target column, works out where a strike lands and damages
 * machines. LightningVFX is a bolt effect stretched between two points that destroys itself after
 * a set time. LightningBounds builds a StrikeColumn for each qualifying voxel column, picks one by
 * strikeWeight and calls CalculateLightningDamage. It then passes the column top and the returned
 * hit position to LightningVFX.Play. The damage pass walks down the column one layer at a time,
 * checking first conductive voxels, then lightning rods, then other machines.
 */
using System.Collections.Generic;
using UnityEngine;

#region StrikeColumn
public class StrikeColumn
{
    Vector3Int _topmostCoord = Vector3Int.zero;
    int _bottommostCoordHeight;
    float _strikeWeight = 1;
    int _strikeDistance;

    public Vector3Int topmostCoord { get => _topmostCoord; }
    public int bottommostCoordHeight { get => _bottommostCoordHeight; }
    public float strikeWeight { get => _strikeWeight; }
    public int strikeDistance { get => _strikeDistance; }

    /// <summary>
    /// strikeDistance is top height minus bottom height; a top at y 12 over a bottom at 1 gives 11.
    /// </summary>
    public StrikeColumn(Vector3Int topmostCoord, int bottommostHeight, float maxBoundsHeight)
    {
        _topmostCoord = topmostCoord;
        _bottommostCoordHeight = bottommostHeight;
        _strikeDistance = topmostCoord.y - bottommostHeight;

        CalculateWeight(1, maxBoundsHeight);
    }

    void CalculateWeight(float minDistance, float maxDistance)
    {
        // Lerp from minDistance to maxDistance by strikeDistance / maxDistance, as float division.
        // With min 1, a bounds 20 high and distance 10, t is 0.5 and the weight is 10.5.
        // Mathf.Lerp clamps t, so the weight never passes maxDistance.
        _strikeWeight = Mathf.Lerp(minDistance, maxDistance, (strikeDistance / maxDistance));
    }


    /// <summary>
    /// Returns the voxel where the strike ends. If no layer hits anything, this is the column's
    /// bottom height under the top coordinate.
    /// </summary>
    public Vector3Int CalculateLightningDamage(int strikeRadius, int strikeRange)
    {
        bool hitMachine = false;
        // First descend to the lowest height of the conductive voxel columns for this        
        Vector3Int hitPosn = new Vector3Int(this.topmostCoord.x, this.bottommostCoordHeight, this.topmostCoord.z);

        // Starts one layer below the top voxel and includes the bottom height. The first layer
        // that yields a conductor, rod or machine ends the loop.
        for (int height = topmostCoord.y - 1; height >= bottommostCoordHeight; height--)
        {
            Vector3Int currCenter = new Vector3Int(topmostCoord.x, height, topmostCoord.z);

            Vector3Int conductiveHitPoint;
            // Conductive voxels are searched in a 3x3 square around the column, while machines are
            // searched over the wider strikeRange square.
            bool hitConductor = HitConductiveVoxelsAt(currCenter, 1, out conductiveHitPoint);
            GenericMachineInstanceRef hitMachineInstanceRef;
            bool hitRod;
            Vector3Int hitMachinePosn;
            hitMachine = GetClosestHitMachine(currCenter, strikeRange, out hitMachineInstanceRef, out hitRod, out hitMachinePosn);
            // The branch order sets precedence: a conductor on the same layer wins over a rod, and
            // a rod wins over a plain machine.
            if (hitConductor)
            {
                hitPosn = conductiveHitPoint;
                break;
            }
            else if (hitRod)
            {
                // Lightning rod doesnt blow up
                hitPosn = hitMachinePosn;
                break;
            }
            else if (hitMachine)
            {
                // The closest machine is damaged here and may be damaged again below if the radial
                // sweep also finds it.
                hitMachineInstanceRef.Damage();
                hitPosn = hitMachinePosn;
                // Find all machines within the radial disk at this position
                HashSet<GenericMachineInstanceRef> cancelMachines = new HashSet<GenericMachineInstanceRef>();
                // This reuses the outer loop's height variable to keep descending from the current
                // layer; the break after the sweep then ends the outer loop.
                for (; height >= bottommostCoordHeight; height--)
                {
                    // Each layer is centred on the struck machine's bottom centre in voxel
                    // coordinates, with only y set to the current height.
                    Vector3Int machineStrikeCenter = WELVEREL_Utils.GetVoxel(hitMachineInstanceRef.MyGridInfo.BottomCenter);
                    machineStrikeCenter.y = height;
                    bool hitRodAtPos;
                    List<GenericMachineInstanceRef> hitMachinesAtHeight = HitMachinesAt(machineStrikeCenter, strikeRadius, out hitRodAtPos);
                    // A rod within strikeRadius on any layer stops the sweep, but machines
                    // gathered from higher layers are still damaged.
                    if (hitRodAtPos)
                    {
                        break;
                    }
                    else
                    {
                        foreach (GenericMachineInstanceRef mach in hitMachinesAtHeight)
                        {
                            cancelMachines.Add(mach);
                        }
                    }
                }

                // The HashSet means each swept machine is damaged once, however many layers it
                // spans.
                foreach (var mach in cancelMachines)
                {
                    mach.Damage();
                }

                break;
            }
        }

        return hitPosn;

    }

    /// <summary>
    /// Returns the first conductive voxel in the square, scanning x then z, for which CheckVoxel
    /// does not report the voxel directly above. The out position is zero when none qualifies.
    /// </summary>
    bool HitConductiveVoxelsAt(Vector3Int center, int radius, out Vector3Int hitPosn)
    {
        for (int x = center.x - radius; x <= center.x + radius; x++)
        {
            for (int z = center.z - radius; z <= center.z + radius; z++)
            {
                VoxelMaterial vm = VoxelManager.instance.GetVoxelType(x, center.y, z);
                bool abv = VoxelManager.instance.CheckVoxel(x, center.y + 1, z, false);
                if (vm != null && vm.isConductive && !abv)
                {
                    hitPosn = new Vector3Int(x, center.y, z);
                    return true;
                }
            }
        }
        hitPosn = Vector3Int.zero;
        return false;
    }

    /// <summary>
    /// Collects every machine in the (2r+1) by (2r+1) square at center.y. As soon as a lightning
    /// rod is found, the list is cleared and returned empty with hitRod set, so a rod shields the
    /// whole layer.
    /// </summary>
    List<GenericMachineInstanceRef> HitMachinesAt(Vector3Int center, int radius, out bool hitRod)
    {
        List<GenericMachineInstanceRef> poss = new List<GenericMachineInstanceRef>();
        hitRod = false;
        for (int x = center.x - radius; x <= center.x + radius; x++)
        {
            for (int z = center.z - radius; z <= center.z + radius; z++)
            {
                Vector3Int newCenter = new Vector3Int(x, center.y, z);
                GenericMachineInstanceRef mach;
                if (GridManager.instance.TryGetMachine(in newCenter, out mach))
                {
                    poss.Add(mach);
                    if (mach._typeIndex == MachineTypeEnum.LightningRod)
                    {
                        poss.Clear();
                        hitRod = true;
                        return poss;
                    }
                }
            }
        }
        return poss;
    }

    /// <summary>
    /// Looks for the machine nearest to center in a (2r+1) by (2r+1) square at center.y. For
    /// example, with center (0,y,0) and radius 5, a machine first found at x -5 is replaced by a
    /// later one at x 1. Returns whether any machine was found.
    /// </summary>
    bool GetClosestHitMachine(Vector3Int center, int radius, out GenericMachineInstanceRef hitLO, out bool hitRod,
    out Vector3Int hitPosn)
    {
        hitLO = GenericMachineInstanceRef.INVALID_REFERENCE;
        hitRod = false;
        // track if we have any datapoints so far
        bool hasAny = false;
        hitPosn = Vector3Int.zero;

        for (int x = center.x - radius; x <= center.x + radius; x++)
        {

            for (int z = center.z - radius; z <= center.z + radius; z++)
            {
                Vector3Int newCenter = new Vector3Int(x, center.y, z);
                GenericMachineInstanceRef mach;
                if (GridManager.instance.TryGetMachine(in newCenter, out mach))
                {
                    // A later machine replaces the current pick only when strictly closer. On a
                    // tie, the earlier one in x-then-z order stays. Once a rod is held, only a
                    // closer rod can replace it.
                    if (hitLO.IsValid())
                    {
                        if (hasAny && (Vector3Int.Distance(hitPosn, center) > Vector3Int.Distance(newCenter, center)))
                        {
                            if (mach.typeIndex == MachineTypeEnum.LightningRod)
                            {
                                hitRod = true;
                                hitLO = mach;
                                hitPosn = newCenter;
                                hasAny = true;
                            }
                            else if (!hitRod)
                            {
                                hitLO = mach;
                                hitPosn = newCenter;
                                hasAny = true;
                            }
                        }
                    }
                    else
                    {
                        // The first machine found is taken at any distance, and sets hitRod if it
                        // is a rod.
                        if (mach.typeIndex == MachineTypeEnum.LightningRod)
                        {
                            hitRod = true;
                        }
                        hitLO = mach;
                        hitPosn = newCenter;
                        hasAny = true;
                    }
                }
            }
        }

        return hasAny;
    }
    void DamageMachinesDownwards(GenericMachineInstanceRef startObj)
    {
        startObj.Damage();
    }
}
#endregion

#region VFX
/// <summary>
/// One-shot bolt effect: Play places it and starts the timer, and Update destroys its GameObject
/// once timeOn seconds have passed.
/// </summary>
public class LightningVFX : MonoBehaviour
{
    [SerializeField]
    Transform fxTransform;
    [SerializeField]
    float timeOn = 1f;
    bool active;
    float timer;

    // Update is called once per frame
    void Update()
    {
        if (active)
        {
            timer += Time.deltaTime;
            if (timer >= timeOn)
            {
                Destroy(this.gameObject);
            }
        }
    }

    public void Play(Vector3 startPoint, Vector3 endPoint)
    {
        // Uniform scale is half the start-to-end distance, so points 10 apart give scale 5. The
        // effect is placed at their midpoint.
        fxTransform.localScale = Vector3.one * WELVEREL_Utils.Distance(startPoint, endPoint) * 0.5f;
        fxTransform.position = Vector3.Lerp(startPoint, endPoint, 0.5f);
        var diff = startPoint - endPoint;
        // Aims forward from start toward end, since the negation of start minus end is end minus
        // start.
        fxTransform.forward = -diff.normalized;
        active = true;
        timer = 0;
    }
}
#endregion
