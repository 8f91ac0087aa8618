/*
 * Describes a rectangular placement of many machines between two grid corners and counts how many
 * of them could really be placed. GetQuantityToBuild tiles the machine's rotated footprint over
 * the span between the corners. It builds a GridInfo for each slot and asks
 * MultiPlaceBuilder.CheckCanBuild whether that slot is buildable. Clone makes a separate copy of
 * the message.
 */
using UnityEngine;

public class MultiPlaceBuildInfo : MultiBuildInfo
{
    public override BuilderInfo.BuilderType builderType
    {
        get
        {
            return BuilderInfo.BuilderType.MultiPlaceBuilder;
        }
    }

    public override NetworkBuildInfo Clone()
    {
        return new MultiPlaceBuildInfo
        {
            machineType = this.machineType,
            startCorner = new Vector3Int(startCorner.x, startCorner.y, startCorner.z),
            endCorner = new Vector3Int(endCorner.x, endCorner.y, endCorner.z),
            rotation = this.rotation,
            buildMode = this.buildMode,
            variationIndex = variationIndex,
            machineIds = new System.Collections.Generic.List<uint>(this.machineIds)
        };
    }

    public override int GetQuantityToBuild()
    {
        BuilderInfo type = SaveState.GetResInfoFromId(this.machineType) as BuilderInfo;

        // Types that are not a BuilderInfo, or that cannot be multi-placed, yield zero.
        if (type == null || !type.buildModes.CanBeMultiPlaced())
        {
            return 0;
        }

        Vector3Int cornerDistance = this.endCorner - this.startCorner;
        Vector3Int start = this.startCorner;
        // Rotations that are multiples of 180 keep the footprint and others swap x and z. Example:
        // a 2x1x3 machine at 90 gives (90 + 720) % 180 = 90, so it spans 3 in x and 2 in z.
        Vector3Int dimensions = (this.rotation + 720) % 180 == 0 ? type.dimensions : new Vector3Int(type.dimensions.z, type.dimensions.y, type.dimensions.x);
        int x = dimensions.x;
        int y = dimensions.y;
        int z = dimensions.z;
        // The slot count on each axis is the span plus one footprint, divided by the footprint.
        // Example: corners 4 apart with x = 2 give (4 + 2) / 2 = 3 slots.
        int num = (WELVEREL_Utils.Abs(cornerDistance.x) + x) / x;
        int num2 = (WELVEREL_Utils.Abs(cornerDistance.y) + y) / y;
        int num3 = (WELVEREL_Utils.Abs(cornerDistance.z) + z) / z;
        // Diagonal build modes ignore the vertical count, so every slot stays at the start height.
        int num4 = num * num3 * (type.buildModes.IsDiagonal() ? 1 : num2);
        int posY = start.y;
        int result = 0;

        GridManager instance = GridManager.instance;
        VoxelManager instance2 = VoxelManager.instance;

        // The x and z counts are walked per layer. z advances once per full row of num, and the
        // height advances once per full layer of num * num3.
        for (int i = 0; i < num4; i++)
        {
            int posX = start.x + i % num * x;
            int posZ = start.z + i / num % num3 * z;
            posY = start.y + i / (num * num3) * y;
            // The GridInfo gets the unrotated dimensions plus the yaw, and the swapped sizes above
            // only set the spacing. Offsets are added to startCorner, so the sign of the span
            // matters only through Abs.
            GridInfo myGridInfo = new GridInfo
            {
                dims = type.dimensions,
                myGridClearance = type.gridClearance,
                yawRot = this.rotation,
                minPos = new Vector3Int(posX, posY, posZ)
            };

            myGridInfo.SetTransformData();

            if (MultiPlaceBuilder.CheckCanBuild(ref myGridInfo, instance, instance2, type, this.variationIndex)) 
            {
                result++;
            }
        }
        return result;
    }

    public override string ToString()
    {
        return base.ToString() + "MultiPlaceBuildInfo: tick:" + tick + ", startCorner: " + startCorner.ToString() + ", endCorner: " + endCorner.ToString();
    }

    public Vector3Int startCorner;

    public Vector3Int endCorner;

    public int rotation;

    public int buildMode;

    public int variationIndex;
}
