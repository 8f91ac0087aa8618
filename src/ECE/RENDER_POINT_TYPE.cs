/*
 * Chooses SHADER or GIZMOS for rendering points; SHADER is 0 and the default.
 */
namespace ECE {

    public enum RENDER_POINT_TYPE {
        SHADER,
        GIZMOS
    }

}
