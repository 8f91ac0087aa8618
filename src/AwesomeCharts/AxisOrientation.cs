/*
 * Axis orientation is VERTICAL or HORIZONTAL; VERTICAL, at 0, is the default.
 */
namespace AwesomeCharts
{
	public enum AxisOrientation
    {
        VERTICAL,
        HORIZONTAL
    }
}
