/*
 * Two hull methods for mesh colliders: QuickHull at 0 and MessyHull at 1.
 */
namespace ECE {

    public enum MESH_COLLIDER_METHOD {
        QuickHull,
        MessyHull
    }

}
