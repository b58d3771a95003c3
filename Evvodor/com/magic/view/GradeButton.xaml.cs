/*
 * A WPF user control whose Dispose detaches GradeTglButton's bindings and its own DataContext so
 * it stops referencing the bound data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for GradeButton.xaml
    /// </summary>
    public partial class GradeButton : UserControl, evranex.com.interfaces.IDisposableFilterButton
    {
        public GradeButton()
        {
            InitializeComponent();
        }
 
 
        public void Dispose()
        {
            // Bindings are cleared first, so nulling the DataContext next cannot push null values
            // through them.
            BindingOperations.ClearAllBindings(this.GradeTglButton);
            this.DataContext = null;
        }
    }
}
