/*
 * VHACD conversion target is None, Boxes, Spheres or Capsules; None is the default.
 */
namespace ECE {
    public enum VHACD_CONVERSION {
        None,
        Boxes,
        Spheres,
        Capsules
    }
}
