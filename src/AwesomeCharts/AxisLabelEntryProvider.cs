/*
 * Contract for any source that supplies a list of axis label renderer entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeCharts
{
	public interface AxisLabelEntryProvider
    {
        List<AxisLabelRendererExtry> getLabelRendererEntries();
    }
}
