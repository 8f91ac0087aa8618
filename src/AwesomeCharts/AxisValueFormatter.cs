/*
 * Contract that turns an axis value, its index and the axis range into label text.
 */
namespace AwesomeCharts
{
	public interface AxisValueFormatter
    {
        string FormatAxisValue(int index, float value, float minValue, float maxValue);

    }
}
