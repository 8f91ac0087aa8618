/*
 * Offset direction along normals is Out, In or Both; Out is the default.
 */
namespace ECE {

    public enum NORMAL_OFFSET {
        Out,
        In,
        Both
    }

}
