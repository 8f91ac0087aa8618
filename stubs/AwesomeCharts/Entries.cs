// Stands in for AwesomeCharts' bar entry and axis label entry (AwesomeCharts): plain holders beside the game's src/AwesomeCharts.
namespace AwesomeCharts
{
	public class BarEntry
	{
	}

	public class AxisLabelRendererExtry
	{
	}
}
