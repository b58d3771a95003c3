// Stand-in for the WPF Toolkit's PieDataPoint: one slice of a PieSeries, the target type of the
// series' DataPointStyle (the poll sets its Background). It draws nothing.
using System.Windows.Controls;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class PieDataPoint : Control
    {
    }
}
