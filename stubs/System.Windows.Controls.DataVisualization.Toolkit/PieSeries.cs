// Stand-in for the WPF Toolkit's PieSeries: holds the items of a pie chart and the paths of
// each slice's label and value (for the poll: Name and Percent). It draws nothing.
using System.Collections;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class PieSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(PieSeries));

        public static readonly DependencyProperty IndependentValuePathProperty =
            DependencyProperty.Register("IndependentValuePath", typeof(string), typeof(PieSeries));

        public static readonly DependencyProperty DependentValuePathProperty =
            DependencyProperty.Register("DependentValuePath", typeof(string), typeof(PieSeries));

        public static readonly DependencyProperty DataPointStyleProperty =
            DependencyProperty.Register("DataPointStyle", typeof(Style), typeof(PieSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath
        {
            get { return (string)GetValue(IndependentValuePathProperty); }
            set { SetValue(IndependentValuePathProperty, value); }
        }

        public string DependentValuePath
        {
            get { return (string)GetValue(DependentValuePathProperty); }
            set { SetValue(DependentValuePathProperty, value); }
        }

        /// <summary>
        /// Style of each slice (a PieDataPoint); the poll sets the slice colour from its item.
        /// </summary>
        public Style DataPointStyle
        {
            get { return (Style)GetValue(DataPointStyleProperty); }
            set { SetValue(DataPointStyleProperty, value); }
        }
    }
}
