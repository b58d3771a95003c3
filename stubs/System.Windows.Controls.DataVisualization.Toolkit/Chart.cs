// Stand-in for the WPF Toolkit's Chart control (Poll.xaml, MyPie). A plain control that holds
// its series and draws nothing; the poll sets its DataContext to the poll's values.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [ContentProperty("Series")]
    public class Chart : Control
    {
        private readonly Collection<PieSeries> _objSeries = new Collection<PieSeries>();

        public Collection<PieSeries> Series
        {
            get { return _objSeries; }
        }
    }
}
