/*
 * Window tabs are numbered 0 to 3, with None at -1, so default(ECE_WINDOW_TAB) is Creation, not
 * None.
 */
namespace ECE {

    public enum ECE_WINDOW_TAB {
        None = -1,
        Creation = 0,
        Editing = 1,
        VHACD = 2,
        AutoSkinned = 3,
    }

}
