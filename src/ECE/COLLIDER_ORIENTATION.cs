/*
 * Collider orientation is NORMAL, at 0, or ROTATED, at 1; NORMAL is the default.
 */
namespace ECE {

    public enum COLLIDER_ORIENTATION {
        NORMAL,
        ROTATED
    }

}
