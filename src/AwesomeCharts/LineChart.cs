/*
 * Callback type that receives a line entry and the index of its data set.
 */
using UnityEngine;

namespace AwesomeCharts
{
    public delegate void LineChartAction(LineEntry entry, int dataSetIndex);
}
