/*
 * Streams chunk collision by reusing pooled objects: StreamedPropCollider instances for a chunk's
 * own colliders and Frobbable instances for each live prop's collision shapes, each split into
 * box, sphere and capsule pools. Init builds the parent transforms and fills the pools, and must
 * run before LoadChunk, which pops free slots off per-pool index stacks, places and enables them
 * and records each under its chunk. UnloadChunk disables and frees everything recorded for a
 * chunk; RemoveProp disables only the frob slots tied to one InstanceLookup. Frob slots are also
 * grouped per prop in shared reusable index lists, and each pool grows by its current length when
 * its free stack empties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PropStreaming
{
    // this in charge of all placement shite
    [Serializable]
    public class FrobManager
    {
        /// <summary>
        /// Prefab templates set from outside; the class is Serializable, so a Unity inspector can
        /// fill them. The Expand methods clone them and reach straight into their boxCollider,
        /// sphereCollider or capsuleCollider, so each prefab needs the matching collider reference
        /// set.
        /// </summary>
        public Frobbable boxFrobPrefab;
        /// <summary>
        /// Parent transforms created in Init; every clone of the matching pool is parented under
        /// one of these.
        /// </summary>
        private Transform boxFrobPoolXfm;
        public StreamedPropCollider boxColliderPrefab;
        private Transform boxColliderPoolXfm;

        public Frobbable sphereFrobPrefab;
        private Transform sphereFrobPoolXfm;
        public StreamedPropCollider sphereColliderPrefab;
        private Transform sphereColliderPoolXfm;

        public Frobbable capsuleFrobPrefab;
        private Transform capsuleFrobPoolXfm;
        public StreamedPropCollider capsuleColliderPrefab;
        private Transform capsuleColliderPoolXfm;
        
        /// <summary>
        /// Reusable lists, each holding the frob pool slots of one prop for one shape kind while in
        /// use; Init pre-makes 50 and growth doubles the count, e.g. 50 to 100.
        /// </summary>
        private List<int>[] instanceLookupListsPool = new List<int>[0];
        /// <summary>
        /// Indices into instanceLookupListsPool that are free to hand out.
        /// </summary>
        private Stack<int> unusedInstanceLookupLists = new Stack<int>();
        
        /// <summary>
        /// Frob pool bookkeeping, repeated for sphere and capsule below: the array owns the
        /// instances, the chunk lookup lists the slots placed per chunk, the instance lookup maps a
        /// prop to its list in instanceLookupListsPool, the reverse lookup maps a slot back to its
        /// prop, and the stack holds free slots. A slot off the stack stays listed under its chunk
        /// until that chunk unloads.
        /// </summary>
        private Frobbable[] boxFrobPool = new Frobbable[0];
        private Dictionary<int, List<int>> boxFrobPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Dictionary<InstanceLookup, int> boxFrobPoolInstanceLookup = new Dictionary<InstanceLookup, int>();
        private Dictionary<int, InstanceLookup> boxFrobPoolReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        private Stack<int> boxFrobUnusedPoolInstances = new Stack<int>();
        
        /// <summary>
        /// Static collider pools have no per-prop maps: they are only ever freed a whole chunk at a
        /// time.
        /// </summary>
        private StreamedPropCollider[] boxColliderPool = new StreamedPropCollider[0];
        private Dictionary<int, List<int>> boxColliderPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Stack<int> boxColliderUnusedPoolInstances = new Stack<int>();
        
        private Frobbable[] sphereFrobPool = new Frobbable[0];
        private Dictionary<int, List<int>> sphereFrobPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Dictionary<InstanceLookup, int> sphereFrobPoolInstanceLookup = new Dictionary<InstanceLookup, int>();
        private Dictionary<int, InstanceLookup> sphereFrobPoolReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        private Stack<int> sphereFrobUnusedPoolInstances = new Stack<int>();
        
        private StreamedPropCollider[] sphereColliderPool = new StreamedPropCollider[0];
        private Dictionary<int, List<int>> sphereColliderPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Stack<int> sphereColliderUnusedPoolInstances = new Stack<int>();
        
        private Frobbable[] capsuleFrobPool = new Frobbable[0];
        private Dictionary<int, List<int>> capsuleFrobPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Dictionary<InstanceLookup, int> capsuleFrobPoolInstanceLookup = new Dictionary<InstanceLookup, int>();
        private Dictionary<int, InstanceLookup> capsuleFrobPoolReverseInstanceLookup = new Dictionary<int, InstanceLookup>();
        private Stack<int> capsuleFrobUnusedPoolInstances = new Stack<int>();
        
        private StreamedPropCollider[] capsuleColliderPool = new StreamedPropCollider[0];
        private Dictionary<int, List<int>> capsuleColliderPoolChunkIndexLookup = new Dictionary<int, List<int>>();
        private Stack<int> capsuleColliderUnusedPoolInstances = new Stack<int>();
        
        /// <summary>
        /// Chunk indices currently loaded; a repeat LoadChunk for one of them returns at once, and
        /// UnloadChunk takes the index out again.
        /// </summary>
        private HashSet<int> loadedChunks = new HashSet<int>();
        
        /// <summary>
        /// Scratch references overwritten on every placement; after a call they still point at the
        /// last object placed.
        /// </summary>
        private Frobbable currentFrob;
        private StreamedPropCollider currentStreamedPropCollider;
        private Transform xfm;

        /// <summary>
        /// Sets up the hierarchy and pre-fills every pool, using the same start size for a shape's
        /// frob pool and its collider pool. Start sizes need to be above zero: growth adds the
        /// current length, so a pool started at 0 never grows and the first Pop on its empty stack
        /// throws.
        /// </summary>
        public void Init(int boxStartSize, int sphereStartSize, int capsuleStartSize)
        {
            // Root object that groups the six pool parents.
            Transform parentXfm = new GameObject("Collider Pools").transform;
            
            ExpandInstanceLookupListPool(50);
            
            // frobs
            boxFrobPoolXfm = new GameObject("Box Frobs").transform;
            boxFrobPoolXfm.SetParent(parentXfm);
            ExpandBoxFrobPool(boxStartSize);
            
            sphereFrobPoolXfm = new GameObject("Sphere Frobs").transform;
            sphereFrobPoolXfm.SetParent(parentXfm);
            ExpandSphereFrobPool(sphereStartSize);
            
            capsuleFrobPoolXfm = new GameObject("Capsule Frobs").transform;
            capsuleFrobPoolXfm.SetParent(parentXfm);;
            ExpandCapsuleFrobPool(capsuleStartSize);
            
            // box collider
            boxColliderPoolXfm = new GameObject("Box Colliders").transform;
            boxColliderPoolXfm.SetParent(parentXfm);
            ExpandBoxColliderPool(boxStartSize);
            
            sphereColliderPoolXfm = new GameObject("Sphere Colliders ").transform;
            sphereColliderPoolXfm.SetParent(parentXfm);
            ExpandSphereColliderPool(sphereStartSize);
            
            capsuleColliderPoolXfm = new GameObject("Capsule Colliders").transform;
            capsuleColliderPoolXfm.SetParent(parentXfm);
            ExpandCapsuleColliderPool(capsuleStartSize);
        }
        
        /// <summary>
        /// Builds all collision for one chunk; loading a chunk that is already loaded does nothing.
        /// The per-chunk slot lists are created only the first time a chunk is seen and are
        /// cleared, not removed, on unload, so a reload reuses them. The Place methods index these
        /// dictionaries directly and would throw KeyNotFoundException for a chunk not prepared
        /// here.
        /// </summary>
        public void LoadChunk(in ChunkData chunkData)
        {
            if (loadedChunks.Contains(chunkData.chunkIndex))
                return;
            
            loadedChunks.Add(chunkData.chunkIndex);
            
            if (!boxFrobPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
                boxFrobPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            
            if (!sphereFrobPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
                sphereFrobPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            
            if (!capsuleFrobPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
                capsuleFrobPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            
            if (!boxColliderPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
                boxColliderPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            
            if (!sphereColliderPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
                sphereColliderPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());
            
            if (!capsuleColliderPoolChunkIndexLookup.ContainsKey(chunkData.chunkIndex))
                capsuleColliderPoolChunkIndexLookup.Add(chunkData.chunkIndex, new List<int>());

            // Chunk-level colliders: type 0 is a box, 1 a sphere, and any other value falls
            // through to a capsule.
            for (int i = 0; i < chunkData.colliderData.Length; i++)
            {
                if (chunkData.colliderData[i].colliderType == 0) 
                    PlaceBox(chunkData.chunkIndex, chunkData.colliderData[i]);
                else if (chunkData.colliderData[i].colliderType == 1)
                    PlaceSphere(chunkData.chunkIndex, chunkData.colliderData[i]);
                else
                    PlaceCapsule(chunkData.chunkIndex, chunkData.colliderData[i]);
            }
            
            StreamableData frobData;
            PrefabData prefabData;
            // Prop collision: each alive instance of each frobbable prop type gets one Frobbable
            // per collision shape of that type. For example, a type with two box shapes and one
            // capsule, with 3 alive instances, takes 6 box slots and 3 capsule slots.
            for (int i = 0; i < chunkData.prefabData.Count; i++)
            {
                prefabData = chunkData.prefabData[i];
                // Skipped entries, and types that PropManager reports no frobbable data for, get
                // no colliders at all.
                if (prefabData.shouldSkip)
                    continue;

                if (!PropManager.instance.GetFrobbableData(prefabData.typeID, out frobData))
                {
                    continue;
                }

                // Indexes lookups, spawnData and propStates in parallel up to totalCount, so each
                // of those needs at least totalCount entries; dead instances are passed over.
                for (int j = 0; j < prefabData.totalCount; j++)
                {
                    if (!prefabData.propStates[j].isAlive)
                        continue;

                    for (int k = 0; k < frobData.collisionData.Length; k++)
                    {
                        // Shape types use the same coding as the chunk colliders: 0 box, 1 sphere,
                        // anything else capsule.
                        if (frobData.collisionData[k].colliderType == 0) 
                            PlaceBoxFrob(chunkData.chunkIndex, prefabData.lookups[j], prefabData.spawnData[j], frobData.collisionData[k], frobData);
                        else if (frobData.collisionData[k].colliderType == 1)
                            PlaceSphereFrob(chunkData.chunkIndex, prefabData.lookups[j], prefabData.spawnData[j], frobData.collisionData[k], frobData);
                        else
                            PlaceCapsuleFrob(chunkData.chunkIndex, prefabData.lookups[j], prefabData.spawnData[j], frobData.collisionData[k], frobData);
                    }
                }
            }
        }
        
        /// <summary>
        /// Frees everything LoadChunk placed for a chunk: each slot has its collider disabled and
        /// its index pushed back on the free stack, then the chunk's list is cleared but kept. An
        /// unknown chunk has no effect, since every block first checks its dictionary.
        /// </summary>
        public void UnloadChunk(in int chunkIndex)
        {
            loadedChunks.Remove(chunkIndex);
            
            if (boxFrobPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexList = boxFrobPoolChunkIndexLookup[chunkIndex];
                
                int frobIndex;
                InstanceLookup instanceLookup;
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    frobIndex = indexList[i];
                    
                    // Only the collider component is disabled; the object itself stays under its
                    // pool parent, ready to be popped again.
                    boxFrobPool[frobIndex].boxCollider.enabled = false;
                    boxFrobUnusedPoolInstances.Push(frobIndex);
                    
                    // The owning prop's whole shared list is cleared and returned the first time
                    // one of its slots comes up, and its lookup entry is then dropped. The prop's
                    // other slots in this chunk then find no lookup entry, so they are only
                    // disabled and pushed. Slots already detached by RemoveProp have no reverse
                    // entry and are likewise just disabled and pushed.
                    if (boxFrobPoolReverseInstanceLookup.TryGetValue(frobIndex, out instanceLookup))
                    {
                        int listIndex;
                        if (boxFrobPoolInstanceLookup.TryGetValue(instanceLookup, out listIndex))
                        {
                            instanceLookupListsPool[listIndex].Clear();
                            boxFrobPoolReverseInstanceLookup.Remove(frobIndex);
                            unusedInstanceLookupLists.Push(listIndex);
                        }

                        boxFrobPoolInstanceLookup.Remove(instanceLookup);
                    }
                }
                
                // Cleared rather than removed, so the same list object serves the chunk if it
                // loads again.
                indexList.Clear();
            }
            
            if (sphereFrobPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexList = sphereFrobPoolChunkIndexLookup[chunkIndex];

                int frobIndex;
                InstanceLookup instanceLookup;
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    frobIndex = indexList[i];
                    
                    sphereFrobPool[frobIndex].sphereCollider.enabled = false;
                    sphereFrobUnusedPoolInstances.Push(frobIndex);
                    
                    if (sphereFrobPoolReverseInstanceLookup.TryGetValue(frobIndex, out instanceLookup))
                    {
                        int listIndex;
                        if (sphereFrobPoolInstanceLookup.TryGetValue(instanceLookup, out listIndex))
                        {
                            instanceLookupListsPool[listIndex].Clear();
                            sphereFrobPoolReverseInstanceLookup.Remove(frobIndex);
                            unusedInstanceLookupLists.Push(listIndex);
                        }

                        sphereFrobPoolInstanceLookup.Remove(instanceLookup);
                    }
                }
                
                indexList.Clear();
            }
            
            if (capsuleFrobPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexList = capsuleFrobPoolChunkIndexLookup[chunkIndex];
                
                int frobIndex;
                InstanceLookup instanceLookup;
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    frobIndex = indexList[i];
                    
                    capsuleFrobPool[frobIndex].capsuleCollider.enabled = false;
                    capsuleFrobUnusedPoolInstances.Push(frobIndex);
                    
                    if (capsuleFrobPoolReverseInstanceLookup.TryGetValue(frobIndex, out instanceLookup))
                    {
                        int listIndex;
                        if (capsuleFrobPoolInstanceLookup.TryGetValue(instanceLookup, out listIndex))
                        {
                            instanceLookupListsPool[listIndex].Clear();
                            capsuleFrobPoolReverseInstanceLookup.Remove(frobIndex);
                            unusedInstanceLookupLists.Push(listIndex);
                        }

                        capsuleFrobPoolInstanceLookup.Remove(instanceLookup);
                    }
                }
                
                indexList.Clear();
            }
            
            // Static colliders have no per-prop maps, so freeing them is just disable and push.
            if (boxColliderPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexList = boxColliderPoolChunkIndexLookup[chunkIndex];
                
                int colliderIndex;
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    colliderIndex = indexList[i];
                    
                    boxColliderPool[colliderIndex].boxCollider.enabled = false;
                    boxColliderUnusedPoolInstances.Push(colliderIndex);
                }
                
                indexList.Clear();
            }
            
            if (sphereColliderPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexList = sphereColliderPoolChunkIndexLookup[chunkIndex];
                
                int colliderIndex;
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    colliderIndex = indexList[i];

                    sphereColliderPool[colliderIndex].sphereCollider.enabled = false;
                    sphereColliderUnusedPoolInstances.Push(colliderIndex);
                }
                
                indexList.Clear();
            }
            
            if (capsuleColliderPoolChunkIndexLookup.ContainsKey(chunkIndex))
            {
                List<int> indexList = capsuleColliderPoolChunkIndexLookup[chunkIndex];
                
                int colliderIndex;
                for (int i = indexList.Count - 1; i >= 0; i--)
                {
                    colliderIndex = indexList[i];
                    
                    capsuleColliderPool[colliderIndex].capsuleCollider.enabled = false;
                    capsuleColliderUnusedPoolInstances.Push(colliderIndex);
                }
                
                indexList.Clear();
            }
        }
        
        /// <summary>
        /// Detaches one prop's frob colliders from every shape pool it uses. Each matching list is
        /// walked: every listed slot is disabled and its reverse entry dropped. The list then goes
        /// back on the free list stack and the prop's lookup is removed. The slots are not pushed
        /// on the free stacks here; they stay recorded under their chunk and return to the pool
        /// when UnloadChunk runs for it. A lookup missing from a shape map leaves that pool
        /// untouched.
        /// </summary>
        public void RemoveProp(in InstanceLookup lookup)
        {
            int listIndex;
            // The bounds check keeps a bad list index from throwing; failing it leaves that map
            // entry in place.
            if (boxFrobPoolInstanceLookup.TryGetValue(lookup, out listIndex) && instanceLookupListsPool.Length > listIndex && listIndex >= 0)
            {
                // returns to pools
                List<int> indexList = instanceLookupListsPool[listIndex];
                for (int i = indexList.Count-1; i >= 0; i--)
                {
                    int index = indexList[i];
                    // An out-of-range slot is logged with the current MachineManager tick instead
                    // of throwing. Its reverse entry is still removed, so the loop carries on.
                    if (index < boxFrobPool.Length && index >= 0)
                    {
                        boxFrobPool[indexList[i]].boxCollider.enabled = false;
                    }
                    else
                    {
                        Debug.Log($"Failed removing box at {index}({i}) for {lookup} using list index {listIndex} at {MachineManager.instance.curTick}");
                        Debug.LogError($"Error trying to read box frob #{index}/{boxFrobPool.Length} for {lookup}");
                    }
                    
                    boxFrobPoolReverseInstanceLookup.Remove(index);
                }
                
                indexList.Clear();
                // The list is emptied before going back on the stack, because the Place methods
                // append to whatever list they pop.
                unusedInstanceLookupLists.Push(listIndex);
                boxFrobPoolInstanceLookup.Remove(lookup);
            }
            
            if (sphereFrobPoolInstanceLookup.TryGetValue(lookup, out listIndex) && instanceLookupListsPool.Length > listIndex && listIndex >= 0)
            {
                // returns to pool
                List<int> indexList = instanceLookupListsPool[listIndex];
                for (int i = indexList.Count-1; i >= 0; i--)
                {
                    int index = indexList[i]; 
                    if (index < sphereFrobPool.Length && index >= 0)
                    {
                        sphereFrobPool[indexList[i]].sphereCollider.enabled = false;
                    }
                    else
                    {
                        Debug.Log($"Failed removing sphere at {index}({i}) for {lookup} using list index {listIndex} at {MachineManager.instance.curTick}");
                        Debug.LogError($"Error trying to read sphere frob #{index}/{sphereFrobPool.Length} for {lookup}");
                    }
                    
                    sphereFrobPoolReverseInstanceLookup.Remove(index);
                }
                
                indexList.Clear();
                unusedInstanceLookupLists.Push(listIndex);
                sphereFrobPoolInstanceLookup.Remove(lookup);
            }
            
            if (capsuleFrobPoolInstanceLookup.TryGetValue(lookup, out listIndex) && instanceLookupListsPool.Length > listIndex && listIndex >= 0)
            {
                // returns to pool
                List<int> indexList = instanceLookupListsPool[listIndex];
                for (int i = indexList.Count-1; i >= 0; i--)
                {
                    int index = indexList[i]; 
                    if (index < capsuleFrobPool.Length && index >= 0)
                    {
                        capsuleFrobPool[indexList[i]].capsuleCollider.enabled = false;
                    }
                    else
                    {
                        Debug.Log($"Failed removing capsule at {index}({i}) for {lookup} using list index {listIndex} at {MachineManager.instance.curTick}");
                        Debug.LogError($"Error trying to read capsule frob #{index}/{capsuleFrobPool.Length} for {lookup}");
                    }
                    
                    capsuleFrobPoolReverseInstanceLookup.Remove(index);
                }
                
                indexList.Clear();
                unusedInstanceLookupLists.Push(listIndex);
                capsuleFrobPoolInstanceLookup.Remove(lookup);
            }
        }
        
        /// <summary>
        /// Places one chunk-level box. It pops a free slot, doubling the pool if none is left, and
        /// records it under the chunk. It then applies offset and size, enables the collider, and
        /// sets position, rotation and scale. The chunk's list must already exist from LoadChunk.
        /// </summary>
        private void PlaceBox(int chunk, in StreamableData.ColliderData collisionData)
        {
            if (boxColliderUnusedPoolInstances.Count == 0)
                ExpandBoxColliderPool(boxColliderPool.Length);
            
            int curPoolInstance = boxColliderUnusedPoolInstances.Pop();
            boxColliderPoolChunkIndexLookup[chunk].Add(curPoolInstance);

            currentStreamedPropCollider = boxColliderPool[curPoolInstance];
            currentStreamedPropCollider.SetSettings(collisionData.colliderOffset, collisionData.colliderSize);
            currentStreamedPropCollider.boxCollider.enabled = true;
            xfm = currentStreamedPropCollider.transform;
                
            // Column 3 of a transform matrix is its translation, so the position comes from the
            // matrix while rotation and scale come from the separate fields.
            xfm.SetPositionAndRotation(collisionData.matrix.GetColumn(3), collisionData.rot);
            xfm.localScale = collisionData.scale;
        }

        /// <summary>
        /// Places one box-shaped collision shape of one prop instance and records the slot in the
        /// chunk's list. The slot is also appended to the prop's box list, so several box shapes of
        /// the same prop share one list. The prop's stream data and lookup are stored on the frob.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlaceBoxFrob(in int chunkIndex, in InstanceLookup lookup, in SpawnData spawnData, in StreamableData.ColliderData collisionData, in StreamableData streamData)
        {
            if (boxFrobUnusedPoolInstances.Count == 0)
                ExpandBoxFrobPool(boxFrobPool.Length);
            
            int curPoolInstance = boxFrobUnusedPoolInstances.Pop();
            
            boxFrobPoolChunkIndexLookup[chunkIndex].Add(curPoolInstance);

            int listLookupIndex;
            // A prop already seen in this shape pool keeps appending to its existing list. Only a
            // first-seen prop takes a new list, growing the list pool by its own length if none is
            // free.
            if (!boxFrobPoolInstanceLookup.TryGetValue(lookup, out listLookupIndex))
            {
                if (unusedInstanceLookupLists.Count == 0)
                    ExpandInstanceLookupListPool(instanceLookupListsPool.Length);

                listLookupIndex = unusedInstanceLookupLists.Pop();
            }
            
            instanceLookupListsPool[listLookupIndex].Add(curPoolInstance);
            
            // Written every time; this is harmless for a known prop and records the mapping for a
            // new one. The reverse map lets UnloadChunk find the prop from a slot.
            boxFrobPoolInstanceLookup[lookup] = listLookupIndex;
            boxFrobPoolReverseInstanceLookup[curPoolInstance] = lookup;

            boxFrobPool[curPoolInstance].streamData = streamData;
            boxFrobPool[curPoolInstance].lookup = lookup;
            
            currentFrob = boxFrobPool[curPoolInstance];
            currentFrob.SetSettings(collisionData.colliderOffset, collisionData.colliderSize);
            currentFrob.boxCollider.enabled = true;
            xfm = currentFrob.transform;
                
            // The shape's local translation is carried into world space through the spawn matrix,
            // and the spawn rotation is applied after the shape's own. For example, a spawn at
            // (10,0,5) with no rotation or scaling and a shape offset of (0,1,0) lands at
            // (10,1,5). Scale is the spawn scale times the shape scale.
            xfm.SetPositionAndRotation(spawnData.matrix.MultiplyPoint3x4(collisionData.matrix.GetColumn(3)), spawnData.rot * collisionData.rot);
            xfm.localScale = spawnData.scale * collisionData.scale;

            // Destructible props go to one of two destructible layers, depending on whether the
            // player collides with them; everything else goes to layer 0, Unity's Default layer.
            if (streamData.isDestructible)
            {
                currentFrob.SetLayer(streamData.collideWithPlayer ? UsedLayers.Destructible : UsedLayers.PlayerIgnoredDestructible);
            }
            else
            {
                currentFrob.SetLayer(0);
            }
        }

        /// <summary>
        /// Same steps as PlaceBox for a sphere, with a radius in place of a size.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlaceSphere(int chunk, in StreamableData.ColliderData collisionData)
        {
            if (sphereColliderUnusedPoolInstances.Count == 0)
                ExpandSphereColliderPool(sphereColliderPool.Length);
            
            int curPoolInstance = sphereColliderUnusedPoolInstances.Pop();
            sphereColliderPoolChunkIndexLookup[chunk].Add(curPoolInstance);

            currentStreamedPropCollider = sphereColliderPool[curPoolInstance];
            currentStreamedPropCollider.SetSettings(collisionData.colliderOffset, collisionData.colliderRadius);
            currentStreamedPropCollider.sphereCollider.enabled = true;
            
            xfm = currentStreamedPropCollider.transform;
            xfm.SetPositionAndRotation(collisionData.matrix.GetColumn(3), collisionData.rot);
            xfm.localScale = collisionData.scale;
        }

        /// <summary>
        /// Sphere version of PlaceBoxFrob. It shares instanceLookupListsPool with the other shapes
        /// but keeps its own prop map, so a prop with box and sphere shapes holds two separate
        /// lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PlaceSphereFrob(in int chunkIndex, in InstanceLookup lookup, in SpawnData spawnData, in StreamableData.ColliderData collisionData, in StreamableData frobData)
        {
            if (sphereFrobUnusedPoolInstances.Count == 0)
                ExpandSphereFrobPool(sphereFrobPool.Length);
            
            int curPoolInstance = sphereFrobUnusedPoolInstances.Pop();
            sphereFrobPoolChunkIndexLookup[chunkIndex].Add(curPoolInstance);
            
            int listLookupIndex;
            if (!sphereFrobPoolInstanceLookup.TryGetValue(lookup, out listLookupIndex))
            {
                if (unusedInstanceLookupLists.Count == 0)
                    ExpandInstanceLookupListPool(instanceLookupListsPool.Length);

                listLookupIndex = unusedInstanceLookupLists.Pop();
            }
            
            instanceLookupListsPool[listLookupIndex].Add(curPoolInstance);
            
            sphereFrobPoolInstanceLookup[lookup] = listLookupIndex;
            sphereFrobPoolReverseInstanceLookup[curPoolInstance] = lookup;
            
            sphereFrobPool[curPoolInstance].streamData = frobData;
            sphereFrobPool[curPoolInstance].lookup = lookup;
            
            currentFrob = sphereFrobPool[curPoolInstance];
            currentFrob.SetSettings(collisionData.colliderOffset, collisionData.colliderRadius);
            currentFrob.sphereCollider.enabled = true;
            xfm = currentFrob.transform;
                
            xfm.SetPositionAndRotation(spawnData.matrix.MultiplyPoint3x4(collisionData.matrix.GetColumn(3)), spawnData.rot * collisionData.rot);
            xfm.localScale = spawnData.scale * collisionData.scale;

            if (frobData.isDestructible)
            {
                currentFrob.SetLayer(frobData.collideWithPlayer ? UsedLayers.Destructible : UsedLayers.PlayerIgnoredDestructible);
            }
            else
            {
                currentFrob.SetLayer(0);
            }
        }

        /// <summary>
        /// Capsule version of PlaceBox; the capsule takes radius, height and direction from the
        /// collider data.
        /// </summary>
        private void PlaceCapsule(int chunk, in StreamableData.ColliderData collisionData)
        {
            if (capsuleColliderUnusedPoolInstances.Count == 0)
                ExpandCapsuleColliderPool(capsuleColliderPool.Length);
            
            int curPoolInstance = capsuleColliderUnusedPoolInstances.Pop();
            capsuleColliderPoolChunkIndexLookup[chunk].Add(curPoolInstance);

            currentStreamedPropCollider = capsuleColliderPool[curPoolInstance];
            currentStreamedPropCollider.SetSettings(collisionData.colliderOffset, collisionData.colliderRadius, collisionData.colliderHeight,
                collisionData.colliderDirection);
            currentStreamedPropCollider.capsuleCollider.enabled = true;
            xfm = currentStreamedPropCollider.transform;
                
            xfm.SetPositionAndRotation(collisionData.matrix.GetColumn(3), collisionData.rot);
            xfm.localScale = collisionData.scale;
        }
        
        /// <summary>
        /// Capsule version of PlaceBoxFrob, with the same list reuse, transform math and layer
        /// choice.
        /// </summary>
        private void PlaceCapsuleFrob(in int chunkIndex, in InstanceLookup lookup, in SpawnData spawnData, in StreamableData.ColliderData collisionData, in StreamableData frobData)
        {
            if (capsuleFrobUnusedPoolInstances.Count == 0)
                ExpandCapsuleFrobPool(capsuleFrobPool.Length);
            
            int curPoolInstance = capsuleFrobUnusedPoolInstances.Pop();
            capsuleFrobPoolChunkIndexLookup[chunkIndex].Add(curPoolInstance);
            
            int listLookupIndex;
            if (!capsuleFrobPoolInstanceLookup.TryGetValue(lookup, out listLookupIndex))
            {
                if (unusedInstanceLookupLists.Count == 0)
                    ExpandInstanceLookupListPool(instanceLookupListsPool.Length);

                listLookupIndex = unusedInstanceLookupLists.Pop();
            }
            
            instanceLookupListsPool[listLookupIndex].Add(curPoolInstance);
            
            capsuleFrobPoolInstanceLookup[lookup] = listLookupIndex;
            capsuleFrobPoolReverseInstanceLookup[curPoolInstance] = lookup;
            
            capsuleFrobPool[curPoolInstance].streamData = frobData;
            capsuleFrobPool[curPoolInstance].lookup = lookup;
            
            currentFrob = capsuleFrobPool[curPoolInstance];
            currentFrob.SetSettings(collisionData.colliderOffset, collisionData.colliderRadius, collisionData.colliderHeight,
                collisionData.colliderDirection);
            currentFrob.capsuleCollider.enabled = true;
            xfm = currentFrob.transform;
                
            xfm.SetPositionAndRotation(spawnData.matrix.MultiplyPoint3x4(collisionData.matrix.GetColumn(3)), spawnData.rot * collisionData.rot);
            xfm.localScale = spawnData.scale * collisionData.scale;

            if (frobData.isDestructible)
            {
                currentFrob.SetLayer(frobData.collideWithPlayer ? UsedLayers.Destructible : UsedLayers.PlayerIgnoredDestructible);
            }
            else
            {
                currentFrob.SetLayer(0);
            }
        }
        
        /// <summary>
        /// Grows the shared list pool by amountToAdd fresh lists and pushes their indices as free.
        /// Callers pass the current length, so the pool doubles: 50 becomes 100 and indices 50 to
        /// 99 are pushed. Passing 0 adds nothing.
        /// </summary>
        private void ExpandInstanceLookupListPool(int amountToAdd)
        {
            int curCount = instanceLookupListsPool.Length;
            int newCount = curCount + amountToAdd;
            
            // Array.Resize keeps the existing entries, so lists already handed out keep their
            // indices.
            Array.Resize(ref instanceLookupListsPool, newCount);

            // Indices are pushed in ascending order, so the highest new index is popped first.
            for (int i = curCount; i < newCount; i++)
            {
                instanceLookupListsPool[i] = new List<int>();
                unusedInstanceLookupLists.Push(i);
            }
        }
        
        /// <summary>
        /// Grows the static box pool by cloning the prefab under its parent. Each clone's collider
        /// is disabled so it stays inert until placed, and each new slot is pushed as free. The
        /// Expand methods below repeat these steps, differing only in array, prefab, parent and
        /// collider.
        /// </summary>
        private void ExpandBoxColliderPool(int amountToAdd)
        {
            int curCount = boxColliderPool.Length;
            int newCount = curCount + amountToAdd;
            
            Array.Resize(ref boxColliderPool, newCount);

            StreamedPropCollider box;
            for (int i = curCount; i < newCount; i++)
            {
                box = GameObject.Instantiate(boxColliderPrefab, boxColliderPoolXfm);
                box.boxCollider.enabled = false;
                boxColliderPool[i] = box;
                boxColliderUnusedPoolInstances.Push(i);
            }
        }
        
        /// <summary>
        /// Box frob version. Existing frobs stay at their indices, so slot numbers already held in
        /// the chunk, list and reverse maps remain valid after growth.
        /// </summary>
        private void ExpandBoxFrobPool(int amountToAdd)
        {
            int curCount = boxFrobPool.Length;
            int newCount = curCount + amountToAdd;
            
            Array.Resize(ref boxFrobPool, newCount);

            Frobbable box;
            for (int i = curCount; i < newCount; i++)
            {
                box = GameObject.Instantiate(boxFrobPrefab, boxFrobPoolXfm);
                box.boxCollider.enabled = false;
                boxFrobPool[i] = box;
                boxFrobUnusedPoolInstances.Push(i);
            }
        }
        
        /// <summary>
        /// Sphere collider version; new slots are pushed on top of any that are still free, so the
        /// newest clone is handed out first.
        /// </summary>
        private void ExpandSphereColliderPool(int amountToAdd)
        {
            int curCount = sphereColliderPool.Length;
            int newCount = curCount + amountToAdd;
            
            Array.Resize(ref sphereColliderPool, newCount);

            StreamedPropCollider sphere;
            for (int i = curCount; i < newCount; i++)
            {
                sphere = GameObject.Instantiate(sphereColliderPrefab, sphereColliderPoolXfm);
                sphere.sphereCollider.enabled = false;
                sphereColliderPool[i] = sphere;
                sphereColliderUnusedPoolInstances.Push(i);
            }
        }
        
        /// <summary>
        /// Sphere frob version; like every pool it is grown only when its free stack is empty, by
        /// its own length.
        /// </summary>
        private void ExpandSphereFrobPool(int amountToAdd)
        {
            int curCount = sphereFrobPool.Length;
            int newCount = curCount + amountToAdd;
            
            Array.Resize(ref sphereFrobPool, newCount);

            Frobbable sphere;
            for (int i = curCount; i < newCount; i++)
            {
                sphere = GameObject.Instantiate(sphereFrobPrefab, sphereFrobPoolXfm);
                sphere.sphereCollider.enabled = false;
                sphereFrobPool[i] = sphere;
                sphereFrobUnusedPoolInstances.Push(i);
            }
        }
        
        /// <summary>
        /// Capsule collider version; clones start disabled, so a pooled capsule only collides after
        /// PlaceCapsule enables it.
        /// </summary>
        private void ExpandCapsuleColliderPool(int amountToAdd)
        {
            int curCount = capsuleColliderPool.Length;
            int newCount = curCount + amountToAdd;
            
            Array.Resize(ref capsuleColliderPool, newCount);

            StreamedPropCollider capsule;
            for (int i = curCount; i < newCount; i++)
            {
                capsule = GameObject.Instantiate(capsuleColliderPrefab, capsuleColliderPoolXfm);
                capsule.capsuleCollider.enabled = false;
                capsuleColliderPool[i] = capsule;
                capsuleColliderUnusedPoolInstances.Push(i);
            }
        }
        
        /// <summary>
        /// Capsule frob version. Growth passes the current length, so from an Init start size of 20
        /// the pool goes 20, 40, 80 as demand rises.
        /// </summary>
        private void ExpandCapsuleFrobPool(int amountToAdd)
        {
            int curCount = capsuleFrobPool.Length;
            int newCount = curCount + amountToAdd;
            
            Array.Resize(ref capsuleFrobPool, newCount);

            Frobbable capsule;
            for (int i = curCount; i < newCount; i++)
            {
                capsule = GameObject.Instantiate(capsuleFrobPrefab, capsuleFrobPoolXfm);
                capsule.capsuleCollider.enabled = false;
                capsuleFrobPool[i] = capsule;
                capsuleFrobUnusedPoolInstances.Push(i);
            }
        }
    }
}
