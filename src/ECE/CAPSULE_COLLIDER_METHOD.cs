/*
 * Four ways to fit a capsule collider; BestFit, at 0, is the default.
 */
namespace ECE {

    public enum CAPSULE_COLLIDER_METHOD {
        BestFit,
        MinMax,
        MinMaxPlusRadius,
        MinMaxPlusDiameter
    }

}
