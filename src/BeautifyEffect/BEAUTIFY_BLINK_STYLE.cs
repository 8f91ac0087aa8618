/*
 * Two blink styles, Cutscene 0 and Human 1; Cutscene is the default.
 */
namespace BeautifyEffect
{
    public enum BEAUTIFY_BLINK_STYLE
    {
        Cutscene = 0,
        Human
    }
}
