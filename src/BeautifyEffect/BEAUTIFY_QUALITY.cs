/*
 * Three quality levels: BestQuality 0, BestPerformance 1 and Basic 2.
 */
namespace BeautifyEffect
{
    public enum BEAUTIFY_QUALITY
    {
        BestQuality,
        BestPerformance,
        Basic
    }
}
