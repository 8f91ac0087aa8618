/*
 * Component holding an LODGroup reference plus an unserialized LOD array and type.
 */
using UnityEngine;

public class TempLODGroup : MonoBehaviour
{
    public LODGroup lodGroup;

    // IMPORTANT
    [System.NonSerialized]
    public LOD[] lods;
    [System.NonSerialized]
    public int lodType;


}
