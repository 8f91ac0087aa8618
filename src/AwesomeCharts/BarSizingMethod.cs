/*
 * Two bar sizing methods, STANDARD and SIZE_TO_FIT; STANDARD is the default.
 */
namespace AwesomeCharts
{
    public enum BarSizingMethod
    {
        STANDARD,
        SIZE_TO_FIT
    }
}
