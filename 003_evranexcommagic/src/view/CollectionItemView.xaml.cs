using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.vm;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for CollectionItemView.xaml
    /// </summary>
    public partial class CollectionItemView : UserControl
    {
        private CollectionViewModel _objItem;

        public CollectionItemView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Read once per Loaded, so later DataContext changes are not picked up. A null context
            // stores null, and another type throws.
            _objItem = (CollectionViewModel)this.DataContext;
        }
    }
}
