/*
 * Four depenetration orderings: InOrder, Reverse, InsideOut and OutsideIn.
 */
namespace ECE {

    public enum SKINNED_MESH_DEPENETRATE_ORDER {
        InOrder,
        Reverse,
        InsideOut,
        OutsideIn
    }

}
