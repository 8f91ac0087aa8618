/*
 * Three collider holder modes, Default, Once and Always, numbered 0 to 2.
 */
namespace ECE {

    public enum COLLIDER_HOLDER {
        Default,
        Once,
        Always
    }

}
