/// <summary>
/// Steps a cheat override mode in place through the caller's variable. Increment cycles None,
/// ForceOn, ForceOff and back to None, and Decrement runs the other way: None, ForceOff, ForceOn.
/// Any value outside the named cases resets to None.
/// </summary>
public static class PlayerCheatExtensions
{
    public static void Increment(this ref PlayerCheats.OverrideMode me) {
        switch (me) {
            case PlayerCheats.OverrideMode.None:
                me = PlayerCheats.OverrideMode.ForceOn;
                break;
            case PlayerCheats.OverrideMode.ForceOn:
                me = PlayerCheats.OverrideMode.ForceOff;
                break;
            default:
                me = PlayerCheats.OverrideMode.None;
                break;
        }
    }

    public static void Decrement(this ref PlayerCheats.OverrideMode me) {
        switch (me) {
            case PlayerCheats.OverrideMode.None:
                me = PlayerCheats.OverrideMode.ForceOff;
                break;
            case PlayerCheats.OverrideMode.ForceOff:
                me = PlayerCheats.OverrideMode.ForceOn;
                break;
            default:
                me = PlayerCheats.OverrideMode.None;
                break;
        }
    }
}
