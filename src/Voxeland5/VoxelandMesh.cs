/*
 * Keeps a low-poly mesh that is always built and an optional high-poly mesh for a chunk, reusing
 * existing Mesh objects across rebuilds. Apply fills both from wrappers and sets the flag that
 * mainMesh reads to choose between them.
 */
using System;
using UnityEngine;

namespace Voxeland5
{
    [Serializable]
    public struct VoxelandMesh
    {
        [SerializeField] Mesh loMesh_;
        [SerializeField] Mesh hiMesh_;
        /// <summary>
        /// Not serialized, so after loading it is false and mainMesh returns the low mesh until
        /// Apply runs.
        /// </summary>
        bool hasHiMesh;

        public Mesh mainMesh 
        { 
            get 
            {
                if (!hasHiMesh)
                    return loMesh_;
                return hiMesh_;
            } 
        }

        public Mesh loMesh { get { return loMesh_; } }

        public bool hasMesh { get { return hiMesh_ != null || loMesh_ != null; } }

        public void Apply(MeshWrapper loMeshWrapper, MeshWrapper hiMeshWrapper, Chunk chunk)
        {
            // Reset first, so a call without a high wrapper falls back to the low mesh.
            hasHiMesh = false;

            if (Chunk.HiPolyAllowed && hiMeshWrapper != null)
            {
                if (hiMesh_ == null)
                    hiMesh_ = new Mesh();

                hasHiMesh = true;

                hiMeshWrapper.ApplyTo(hiMesh_);
            }
            
            if (loMesh_ == null)
                loMesh_ = new Mesh();

            loMeshWrapper.ApplyTo(loMesh_);
        }

        /// <summary>
        /// Clear empties the data but keeps the Mesh objects, so hasMesh stays true.
        /// </summary>
        public void ClearMeshes()
        {
            if (hiMesh_ != null)
                hiMesh_.Clear();

            if (loMesh_ != null)
                loMesh_.Clear();
        }
    }
}
