/*
 * Seven collider shapes that can be created, from BOX at 0 to CYLINDER at 6.
 */
namespace ECE {

    public enum CREATE_COLLIDER_TYPE {
        BOX,
        ROTATED_BOX,
        SPHERE,
        CAPSULE,
        ROTATED_CAPSULE,
        CONVEX_MESH,
        CYLINDER
    }

}
