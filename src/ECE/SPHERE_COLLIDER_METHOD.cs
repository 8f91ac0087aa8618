/*
 * Three sphere collider fitting methods; BestFit, at 0, is the default.
 */
namespace ECE {

    public enum SPHERE_COLLIDER_METHOD {
        BestFit,
        Distance,
        MinMax
    }

}
