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
            if (_objItem != null)
            {
                _objItem.MoveFocus += CollectionItem_MoveFocus;
            }
        }

        /// <summary>
        /// A new item asks for the focus on its name.
        /// </summary>
        private void CollectionItem_MoveFocus(object sender, FocusVMLib.MoveFocusEventArgs e)
        {
            CollectionName.Focus();
        }

        /// <summary>
        /// A click on a name that is not being edited chooses the collection.
        /// </summary>
        private void CollectionName_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_objItem != null && CollectionName.IsReadOnly)
            {
                _objItem.Select.Execute(null);
            }
        }
    }
}
