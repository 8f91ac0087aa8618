/*
 * Component holding references to a MeshFilter and a MeshRenderer, both null initially.
 */
using UnityEngine;

public class TempRenderer : MonoBehaviour
{
    public MeshFilter mf=null;
    public MeshRenderer mr=null;

}
