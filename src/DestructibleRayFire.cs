/*
 * Destructible subtype that holds a serialized reference to a RayfireRigid component.
 */
using RayFire;
using UnityEngine;

public class DestructibleRayFire : Destructible
{
    #region Variables

    [SerializeField] private RayfireRigid rfRigid;

    #endregion
}
