/*
 * Two TMO options, Linear at 0 and ACES at 10, with a gap between the values.
 */
namespace BeautifyEffect
{
    public enum BEAUTIFY_TMO
    {
        Linear = 0,
        ACES = 10
    }
}
