/*
 * Vertex snap action is Add, Remove or Both, numbered 0 to 2.
 */
namespace ECE {

    public enum VERTEX_SNAP_METHOD {
        Add,
        Remove,
        Both
    }

}
