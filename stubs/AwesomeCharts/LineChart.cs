// Stands in for AwesomeCharts' line chart (AwesomeCharts): the chart component, its axis bounds and data sets; holds what is set and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeCharts
{
	public class AxisBounds
	{
		public float Min;
		public float Max;
	}

	public class AxisConfig
	{
		public AxisBounds Bounds = new AxisBounds();
	}

	public class LineChartAxisConfig
	{
		public AxisConfig HorizontalAxisConfig = new AxisConfig();
		public AxisConfig VerticalAxisConfig = new AxisConfig();
	}

	public class LineEntry
	{
		public float Position;
		public float Value;

		public LineEntry(float position, float value)
		{
			Position = position;
			Value = value;
		}
	}

	public class LineDataSet
	{
		public List<LineEntry> Entries = new List<LineEntry>();

		public void AddEntry(LineEntry entry)
		{
			Entries.Add(entry);
		}
	}

	public class LineData
	{
		public List<LineDataSet> DataSets = new List<LineDataSet>();

		public void Clear()
		{
			DataSets.Clear();
		}
	}

	public class LineChart : MonoBehaviour
	{
		public LineChartAxisConfig AxisConfig = new LineChartAxisConfig();

		LineData data = new LineData();
		bool dirty;

		public LineData GetChartData() => data;

		/// <summary>Marks the chart for a redraw (nothing is drawn here).</summary>
		public void SetDirty()
		{
			dirty = true;
		}
	}
}
