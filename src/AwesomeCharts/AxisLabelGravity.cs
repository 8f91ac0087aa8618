/*
 * Label gravity is START or END; START, at 0, is the default.
 */
namespace AwesomeCharts
{
	public enum AxisLabelGravity
    {
        START,
        END
    }
}
