/*
 * Maps a port's position on a machine footprint into coordinates for a rotated placement, and
 * works out which side the port faces. The checks treat x or z of 0, and x beyond dims.x, as the
 * footprint's edges.
 */
using UnityEngine;

[System.Serializable]
public class PortInfo
{
    public Vector3Int pos;
    public PortType type;

    /// <summary>
    /// Unrotated, the result is pos minus one on x and z, so pos (3,0,2) gives (2,0,1); at 90 with
    /// dims.x 4 the same port gives (1,0,1). Any rotation but 90, 180 or 270 takes the default
    /// case.
    /// </summary>
    public Vector3Int GetOffset(int rotation, in Vector3Int dims)
    {
        switch (rotation)
        {
            case 90: return new Vector3Int(pos.z - 1, pos.y, dims[0] - pos.x);
            case 180: return new Vector3Int(dims[0] - pos.x, pos.y, dims[2] - pos.z);
            case 270: return new Vector3Int(dims[2] - pos.z, pos.y, pos.x-1);
            default: return new Vector3Int(pos.x - 1, pos.y, pos.z - 1);
        }
    }

    public Vector3Int GetHVCAttachPos(int rotation, in Vector3Int dims)
    {
        var hvcCoord = pos + new Vector3Int(0, 1, 0);
        if (pos.x > 0 && pos.z > 0)
            hvcCoord -= new Vector3Int(1, 0, 0);
        if (pos.x <= dims.x && pos.z > 0)
            hvcCoord -= new Vector3Int(0, 0, 1);

        switch (rotation)
        {
            case 90: return new Vector3Int(hvcCoord.z, hvcCoord.y, dims.x - hvcCoord.x);
            case 180: return new Vector3Int(dims.x - hvcCoord.x, hvcCoord.y, dims.z - hvcCoord.z);
            case 270: return new Vector3Int(dims.z - hvcCoord.z, hvcCoord.y, hvcCoord.x);
            default: return hvcCoord;
        }
    }
    
    /// <summary>
    /// The checks run in order, so a port with both x and z at 0 gets 270. The result is cached on
    /// the first call, and later calls return it whatever dims they pass.
    /// </summary>
    public int GetRotation(in Vector3Int dims)
    {
        if (_cachedRotation >= 0)
            return _cachedRotation;
        
        if (pos.x == 0)
            _cachedRotation = 270;
        else if (pos.z == 0)
            _cachedRotation = 180;
        else if (pos.x >= dims.x + 1)
            _cachedRotation = 90;
        else
            _cachedRotation = 0;
        return _cachedRotation;
    }

    private int _cachedRotation = -1;
}
