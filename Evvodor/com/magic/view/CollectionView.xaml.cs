/*
 * Code-behind for a collection view that binds to the shared CollectionsViewModel instance.
 */
using evranex.com.magic.vm;
using System.Windows;
using System.Windows.Controls;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for CollectionView.xaml
    /// </summary>
    public partial class CollectionView : UserControl
    {
        public CollectionView()
        {
            // The DataContext is set before InitializeComponent, so bindings created while the
            // XAML loads already find the view model.
            this.DataContext = CollectionsViewModel.Instance;
            InitializeComponent();
        }
    }
}
