/*
 * Network build message for one machine with a grid position, rotation, machine id, variation and
 * recipe, sent to the default single-machine builder. Clone copies these placement fields into a
 * new message, and ToString lists them for logging.
 */
using Mirror;
using UnityEngine;

[System.Serializable]
public class SimpleBuildInfo : NetworkBuildInfo
{
    public override BuilderInfo.BuilderType builderType
    {
        get
        {
            return BuilderInfo.BuilderType.MachineInstanceDefaultBuilder;
        }
    }

    public override NetworkBuildInfo Clone()
    {
        return new SimpleBuildInfo
        {
            machineType = this.machineType,
            minGridPos = new Vector3Int(minGridPos.x, minGridPos.y, minGridPos.z),
            rotation = this.rotation,
            machineId = this.machineId,
            variationIndex = variationIndex,
            recipeId = this.recipeId
        };
    }

    public override string ToString()
    {
        return base.ToString() + "SimpleBuildInfo: tick:" + this.tick + ", minGridPos: " + this.minGridPos.ToString() + ", rotation: " + this.rotation.ToString() + 
            ", machineID: " + this.machineId.ToString() + ", machineType: " + this.machineType.ToString() +
            ", variationIndex: " + this.variationIndex.ToString() + ", recipeId: " + this.recipeId.ToString();
    }

    public Vector3Int minGridPos;

    public int rotation;

    public uint machineId;

    public int variationIndex;

    /// <summary>
    /// -1 is the default when no recipe is given.
    /// </summary>
    public int recipeId = -1;
}
