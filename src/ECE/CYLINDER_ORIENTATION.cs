/*
 * Cylinder axis choice: Automatic, or a fixed local X, Y or Z axis.
 */
namespace ECE {

    public enum CYLINDER_ORIENTATION {
        Automatic,
        LocalX,
        LocalY,
        LocalZ,
    }

}
