/*
 * Payload for a terrain-manipulator operation: mode, shape, center, size and dig limits, plus the
 * integer bounds that cube tunnels use. ManipulateTerrain maps each mode and shape onto a
 * PlayerDigger call and fills a DigResultInfo that the host uses for rewards. ValidateMOLEShape is
 * the host's check that the combination is allowed. Clients run the same edit through
 * ProcessOnClient and discard the results.
 */
using PropStreaming;
using System;
using Unity.Mathematics;
using UnityEngine;

[System.Serializable]
public class MOLEActionInfo : NetworkActionInfo
{
    public enum Shape { Invalid, Sphere, Cube, Cylinder }

    public int digPower = 3;
    public int miningTier = -1;//-1 to match up with DestructibleAnimationData

    public TerrainManipulator.Mode type;

    public Vector3 centerPt;
    public Shape shape;

    public int currentSize;
    public bool canMineOre;

    /// <summary>
    /// intMin and intMax are read only for the Cube shape in Tunnel and SlopedTunnel modes.
    /// </summary>
    public Vector3Int intMin;
    public Vector3Int intMax;

    public override void ProcessOnClient()
    {
        PlayerDigger.DigResultInfo digResultInfo = new PlayerDigger.DigResultInfo();
        digResultInfo.Init();
        ManipulateTerrain(out bool madeChanges, ref digResultInfo);//We don't need to send to client - the ura of the explosion does
    }

    public void ManipulateTerrain(out bool madeChanges, ref PlayerDigger.DigResultInfo digResultInfo)
    {
        madeChanges = false;

        switch (type)
        {
            case TerrainManipulator.Mode.Fill:
                // Fill, Subtract and Add only tell sphere apart from non-sphere, so Cube and
                // Cylinder give the same result in these modes.
                madeChanges = PlayerDigger.instance.SmoothArea(centerPt, currentSize, shape == Shape.Sphere, ref digResultInfo);
                break;
            case TerrainManipulator.Mode.Flatten:
                // Flatten passes whether the shape is a cylinder; validation already rejects
                // Sphere for this mode.
                madeChanges = PlayerDigger.instance.FlattenAction(centerPt, currentSize, 10, shape == Shape.Cylinder, ref digResultInfo, digPower, miningTier);
                break;
            case TerrainManipulator.Mode.Subtract:
                madeChanges = PlayerDigger.instance.DigArea(centerPt, currentSize, shape == Shape.Sphere, digPower, miningTier, true, ref digResultInfo);
                break;
            case TerrainManipulator.Mode.Add:
                madeChanges = PlayerDigger.instance.FillArea(centerPt, currentSize, shape == Shape.Sphere, ref digResultInfo, PlayerDigger.instance.playerFillMaterial);
                break;
            case TerrainManipulator.Mode.Tunnel:
                // The tunnel modes handle only Sphere and Cube; any other shape leaves madeChanges
                // false.
                switch (shape)
                {
                    case Shape.Sphere:
                        madeChanges = PlayerDigger.instance.DigArea(centerPt, currentSize, true, digPower, miningTier, true, ref digResultInfo);
                        break;
                    case Shape.Cube:
                        madeChanges = PlayerDigger.instance.DigRange(intMin, intMax, digPower, miningTier, canMineOre, true, ref digResultInfo);
                        break;
                }
                break;
            case TerrainManipulator.Mode.SlopedTunnel:
                switch (shape)
                {
                    case Shape.Sphere:
                        madeChanges = PlayerDigger.instance.DigArea(centerPt, currentSize, true, digPower, miningTier, true, ref digResultInfo);
                        break;
                    case Shape.Cube:
                        // Unlike Tunnel, which passes canMineOre, SlopedTunnel always passes false
                        // for that argument.
                        madeChanges = PlayerDigger.instance.DigRange(intMin, intMax, digPower, miningTier, false, true, ref digResultInfo);
                        break;
                }
                break;
        }
    }

    public bool ValidateMOLEShape()
    {
        // An Invalid shape always fails. The switch below can only turn success off, never back
        // on.
        bool success = shape != Shape.Invalid;

        // Flatten rejects Sphere but allows Cube and Cylinder; every other mode rejects Cylinder.
        // For example, Subtract with Cube passes, while Subtract with Cylinder fails.
        switch (type)
        {
            case TerrainManipulator.Mode.Flatten:
                if (shape == Shape.Sphere)
                {
                    success = false;
                }
                break;
            case TerrainManipulator.Mode.Tunnel:
            case TerrainManipulator.Mode.SlopedTunnel:
                if (shape == Shape.Cylinder)
                {
                    success = false;
                }
                break;
            default:
                if (shape == Shape.Cylinder)
                {
                    success = false;
                }
                break;
        }

        return success;
    }

    public override string ToString()
    {
        return base.ToString() + "MOLEActionInfo: tick: " + tick + ", type: " + type + ", shape: " + shape + ", miningTier: " + miningTier + ", digPower: " + digPower + ", centerPt: " + centerPt + ", currentSize: " + currentSize;
    }
}
