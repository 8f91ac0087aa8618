/*
 * Four collider shapes for skinned meshes, from Box at 0 to Convex_Mesh at 3.
 */
namespace ECE {

    public enum SKINNED_MESH_COLLIDER_TYPE {
        Box,
        Capsule,
        Sphere,
        Convex_Mesh
    }

}
