/*
 * Gizmo shape is CUBE or SPHERE; CUBE is 0 and the default.
 */
namespace ECE {

    public enum GIZMO_TYPE {
        CUBE,
        SPHERE
    }

}
