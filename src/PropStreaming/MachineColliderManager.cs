/*
 * Creates and recycles the Unity collider GameObjects for streamed machine instances, building
 * them from baked per-definition collider data. AddCollider walks a machine's baked colliders,
 * gets a pooled or new object for each shape through InstantiateObject, and configures it in
 * SetupColliderInstanceFromBakedData. It then records (collider, object, baked index) under the
 * instance's generic ref. CleanupMachineInstance, also reached through RemoveColliders, returns
 * those colliders to per-shape pools and parks their objects far away instead of destroying them.
 * LookUpIndexNumberForCollider maps a collider back to its baked index. All state is static and
 * shared, and Shutdown destroys the objects still tracked for instances and empties the pools and
 * map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Collections;

namespace PropStreaming
{
    public class MachineColliderManager
    {
        /// <summary>
        /// Assigned when the baked data has no tag, so a reused pooled object never keeps the tag
        /// of its previous use.
        /// </summary>
        private const string UNITY_DEFAULT_TAG = "Untagged";

        private static GameObject poolParentGameObject;
        /// <summary>
        /// One free list per collider shape; InstantiateObject takes from the end and
        /// CleanupMachineInstance appends, so the most recently released collider is reused first.
        /// </summary>
        private static List<BoxCollider> boxCollidersPool;
        private static List<SphereCollider> sphereCollidersPool;
        private static List<CapsuleCollider> capsuleCollidersPool;
        private static List<MeshCollider> meshCollidersPool;

        /// <summary>
        /// For each machine instance, its live colliders as (component, GameObject, index into the
        /// baked colliderData array); the index is kept because allow flags can skip entries, so
        /// list position and baked index can differ.
        /// </summary>
        private static Dictionary<GenericMachineInstanceRef, List<(Collider, GameObject, int)>> MachineInstanceToColliders = new Dictionary<GenericMachineInstanceRef, List<(Collider, GameObject, int)>>();
        /// <summary>
        /// Written for every configured collider object and overwritten when a pooled object is
        /// reused; CleanupMachineInstance does not remove entries.
        /// </summary>
        public static Dictionary<GameObject, ColliderInformation> gameObjectToColliderInformation = new Dictionary<GameObject, ColliderInformation>();

        static MachineColliderManager()
        {
            boxCollidersPool = new List<BoxCollider>();
            sphereCollidersPool = new List<SphereCollider>();
            capsuleCollidersPool = new List<CapsuleCollider>();
            meshCollidersPool = new List<MeshCollider>();

            poolParentGameObject = new GameObject("Machine Collider Pool");
            // Parented under ObjectPool.poolsGroup; objects created in AddItem are not parented to
            // it.
            poolParentGameObject.transform.SetParent(ObjectPool.poolsGroup);
            // Make sure the pool transform always has identity matrix
            poolParentGameObject.transform.position = Vector3.zero;
            poolParentGameObject.transform.rotation = Quaternion.identity;
            poolParentGameObject.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Only objects still tracked in MachineInstanceToColliders are destroyed; the pool lists
        /// merely drop their references here.
        /// </summary>
        public static void Shutdown()
        {
            boxCollidersPool.Clear();
            sphereCollidersPool.Clear();
            capsuleCollidersPool.Clear();
            meshCollidersPool.Clear();

            foreach (var kvp in MachineInstanceToColliders)
            {
                foreach (var collider in kvp.Value)
                {
                    var go = collider.Item2;
                    // Unity objects destroyed elsewhere compare equal to null, so this skips ones
                    // already gone.
                    if(go != null)
                    {
                        GameObject.Destroy(go);
                    }
                }
            }
            MachineInstanceToColliders.Clear();
        }

        public enum ColliderType
        {
            Box,
            Sphere,
            Capsule,
            Mesh
        }

        /// <summary>
        /// Removing from the end avoids shifting elements; an empty list throws, so callers check
        /// Count before calling.
        /// </summary>
        internal static T Pop<T>(List<T> collidersPool)
        {
            T item = collidersPool[collidersPool.Count - 1];
            collidersPool.RemoveAt(collidersPool.Count - 1);
            return item;
        }

        /// <summary>
        /// Creates an unparented GameObject carrying exactly one collider of the requested shape;
        /// for a value outside the four shapes the object is returned bare and collider is null.
        /// </summary>
        private static GameObject AddItem(ColliderType colliderType, out Collider collider)
        {
            var currentObject = new GameObject();
            collider = null;
            if (colliderType == ColliderType.Box)
            {
                collider = currentObject.AddComponent<BoxCollider>();
            }
            else if (colliderType == ColliderType.Sphere)
            {
                collider = currentObject.AddComponent<SphereCollider>();
            }
            else if (colliderType == ColliderType.Capsule)
            {
                collider = currentObject.AddComponent<CapsuleCollider>();
            }
            else if (colliderType == ColliderType.Mesh)
            {
                collider = currentObject.AddComponent<MeshCollider>();
            }

            return currentObject;
        }

        /// <summary>
        /// A pooled object keeps every setting from its previous use, so the caller must overwrite
        /// shape, tag, layer and transform, as SetupColliderInstanceFromBakedData does.
        /// </summary>
        public static GameObject InstantiateObject(ColliderType colliderType, out Collider collider)
        {
            if (colliderType == ColliderType.Box)
            {
                if (boxCollidersPool.Count > 0)
                {
                    collider = Pop(boxCollidersPool);
                    return collider.gameObject;
                }
            }

            if (colliderType == ColliderType.Sphere)
            {
                if (sphereCollidersPool.Count > 0)
                {
                    collider = Pop(sphereCollidersPool);
                    return collider.gameObject;
                }
            }

            if (colliderType == ColliderType.Capsule)
            {
                if (capsuleCollidersPool.Count > 0)
                {
                    collider = Pop(capsuleCollidersPool);
                    return collider.gameObject;
                }
            }

            if (colliderType == ColliderType.Mesh)
            {
                if (meshCollidersPool.Count > 0)
                {
                    collider = Pop(meshCollidersPool);
                    return collider.gameObject;
                }
            }

            // Reached only when the requested shape's pool is empty.
            return AddItem(colliderType, out collider);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddCollider<T, V>(int machineIndex, ref T[] machineArray, ref StreamedMachineData<T,V>[] visualsList, ref Dictionary<int, int> visualsIndexMapping, NativeList<bool> colliderAllowFlagsNew, bool useColliderAllowFlags, Span<Matrix4x4> worldMatrices) where T : struct, IMachineInstance<T, V> where V : MachineDefinition<T, V>
        {
            // Preconditions: machineIndex must have an entry in visualsIndexMapping, otherwise the
            // lookup throws, and myDef must be a BuilderInfo, otherwise the cast throws.
            ref var machineInstance = ref machineArray[machineIndex];
            GenericMachineInstanceRef genericMachineInstanceRef = machineInstance.CreateGenericRef();

            // GET baked collider data
            var builderInfo = ((BuilderInfo)(machineInstance.myDef));

            var index = visualsIndexMapping[machineIndex];
            
            ref var data = ref visualsList[index];
            int numColliders = builderInfo.bakedData.colliderData.Length;
            // Sized to the full baked count so FulfillCollider can address slots by baked index
            // even when some colliders are skipped.
            data.commonData.InitColliders(numColliders);
            
            MachineInstanceToColliders[genericMachineInstanceRef] = new List<(Collider, GameObject, int)>();
            for (int i = 0; i < numColliders; i++)
            {
                if (useColliderAllowFlags)
                {
                    // Flags are indexed by baked collider index; for example flags [true, false,
                    // true] create colliders for indices 0 and 2, and the list stores 0 and 2 with
                    // them.
                    if (colliderAllowFlagsNew[i] == false) continue;
                }

                ref var colliderData = ref builderInfo.bakedData.colliderData[i];
                
                var instance = InstantiateObject(colliderData.colliderType, out Collider storedCollider);
                // matrixIndex selects the world matrix, so several colliders can share one matrix.
                ref var matrix = ref worldMatrices[colliderData.matrixIndex];
                
                SetupColliderInstanceFromBakedData(instance, storedCollider, ref colliderData, ref matrix, ref genericMachineInstanceRef);
                MachineInstanceToColliders[genericMachineInstanceRef].Add((storedCollider, instance, i));
                data.commonData.FulfillCollider(i, storedCollider);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RemoveColliders<T, V>(NativeList<int> listDeleted, T[] machineArray) where T : struct, IMachineInstance<T, V> where V : MachineDefinition<T, V>
        {
            // Each entry is an index into machineArray; instances with no tracked colliders are
            // left as they are.
            foreach (int index in listDeleted)
            {
                MachineColliderManager.CleanupMachineInstance(machineArray[index].CreateGenericRef());
            }
        }

        /// <summary>
        /// The `as` casts assume the component matches colliderType, which holds because
        /// InstantiateObject was asked for that same type.
        /// </summary>
        private static void SetupColliderInstanceFromBakedData(GameObject colliderGameObject, Collider collider, ref BakedColliderData bakedColliderData, ref Matrix4x4 matrix, ref GenericMachineInstanceRef instRef)
        {

            if (bakedColliderData.colliderType == ColliderType.Box)
            {
                (collider as BoxCollider).center = bakedColliderData.colliderOffset;
                (collider as BoxCollider).size = bakedColliderData.colliderSize;
                (collider as BoxCollider).isTrigger = bakedColliderData.isTrigger;
            }
            else if (bakedColliderData.colliderType == ColliderType.Sphere)
            {
                (collider as SphereCollider).center = bakedColliderData.colliderOffset;
                (collider as SphereCollider).radius = bakedColliderData.colliderRadius;
                (collider as SphereCollider).isTrigger = bakedColliderData.isTrigger;
            }
            else if (bakedColliderData.colliderType == ColliderType.Capsule)
            {
                (collider as CapsuleCollider).center = bakedColliderData.colliderOffset;
                (collider as CapsuleCollider).direction = bakedColliderData.colliderDirection;
                (collider as CapsuleCollider).height = bakedColliderData.colliderHeight;
                (collider as CapsuleCollider).radius = bakedColliderData.colliderRadius;
                (collider as CapsuleCollider).isTrigger = bakedColliderData.isTrigger;
            }
            else if (bakedColliderData.colliderType == ColliderType.Mesh)
            {
                (collider as MeshCollider).sharedMesh = bakedColliderData.mesh;
                (collider as MeshCollider).isTrigger = bakedColliderData.isTrigger;
            }
            if (string.IsNullOrEmpty(bakedColliderData.colliderTag))
            {
                colliderGameObject.tag = UNITY_DEFAULT_TAG;
            }
            else
            {
                colliderGameObject.tag = bakedColliderData.colliderTag;
            }
            // Tag and layer are always reassigned, since pooled objects carry values from their
            // last owner.
            colliderGameObject.layer = bakedColliderData.colliderLayer;

            InteractableType interactableType;
            // When several flags are set, the first match wins: generic, then menu, then
            // inventory, then explosive.
            if (bakedColliderData.hasGenericInteractable)
            {
                interactableType = InteractableType.GenericInteraction;
            }
            else if (bakedColliderData.hasMenuInteractable)
            {
                interactableType = InteractableType.MachineMenuInteraction;
            }
            else if (bakedColliderData.hasInventoryInteractable)
            {
                interactableType = InteractableType.InventoryInteraction;
            }
            else if (bakedColliderData.hasExplosiveInteractable)
            {
                interactableType = InteractableType.ExplosiveInteraction;
            }
            else
            {
                interactableType = InteractableType.None;
            }

            // Sound falls back to SoundType.Default when hasSound is false, whatever soundType
            // holds.
            gameObjectToColliderInformation[colliderGameObject] = new ColliderInformation()
            {
                SoundType = bakedColliderData.hasSound ? bakedColliderData.soundType : SoundType.Default,
                InteractionType = interactableType,
                MachineInstanceRef = instRef
            };

            var dummyTransform = colliderGameObject.transform;
            // Sets the world pose directly from the matrix; because the objects are unparented,
            // localScale here is also the world scale.
            dummyTransform.SetPositionAndRotation(matrix.GetPositionFast(), matrix.rotation);
            dummyTransform.localScale = WELVEREL_Utils.GetScaleFromMatrix(in matrix);

        }

        /// <summary>
        /// Each stored collider goes back to the pool matching its runtime type, and the map entry
        /// is removed afterwards; an unknown ref does nothing.
        /// </summary>
        public static void CleanupMachineInstance(GenericMachineInstanceRef instRef)
        {
            if (MachineInstanceToColliders.TryGetValue(instRef, out var list))
            {
                foreach (var item in list)
                {
                    var storedCollider = item.Item1;
                    var colliderGameObject = item.Item2;
                    var boxCollider = storedCollider as BoxCollider;
                    if (boxCollider != null)
                    {
                        boxCollidersPool.Add(boxCollider);
                    }

                    var sphereCollider = storedCollider as SphereCollider;
                    if (sphereCollider != null)
                    {
                        sphereCollidersPool.Add(sphereCollider);
                    }

                    var capsuleCollider = storedCollider as CapsuleCollider;
                    if (capsuleCollider != null)
                    {
                        capsuleCollidersPool.Add(capsuleCollider);
                    }

                    var meshCollider = storedCollider as MeshCollider;
                    if (meshCollider != null)
                    {
                        meshCollidersPool.Add(meshCollider);
                    }

                    // The object stays enabled and keeps its component settings; moving it far out
                    // of the world keeps the parked collider away from play until it is reused.
                    colliderGameObject.transform.position = new Vector3(-10000, -10000, -10000);

                }
                MachineInstanceToColliders.Remove(instRef);
            }
        }

        /// <summary>
        /// Linear search over the instance's list; returns the baked collider index rather than the
        /// list position, and -1 when the ref is not tracked or the collider is not among its
        /// colliders.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int LookUpIndexNumberForCollider(in GenericMachineInstanceRef instRef, in Collider collider)
        {
            if (MachineInstanceToColliders.TryGetValue(instRef, out var list))
            {

                foreach (var item in list)
                {
                    var storedCollider = item.Item1;
                    var index = item.Item3;
                    if (collider == storedCollider)
                    {
                        return index;
                    }
                }

            }
            return -1;
        }
    }
}
