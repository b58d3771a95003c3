/*
 * Code-behind for a product's menu popup. It sets the archive label text on load and archives the
 * bound product when the archive element is clicked. It also lets callers open the popup and
 * detach its handlers and bindings.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using evranex.com.magic.vm;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for ProductMenu.xaml
    /// </summary>
    public partial class ProductMenu : UserControl
    {
        #region constructor

        public ProductMenu()
        {
            InitializeComponent();
        }

        #endregion

        #region functions
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            TxtArchive.Text = evranex.Properties.Resources.ARCHIVE_TEXT;
        }

        private void ArchiveProduct(object sender, MouseButtonEventArgs e)
        {
            // DataContext must be a ProductViewModel. The product is archived first, then
            // deselected and the popup closed.
            ProductViewModel objProductVM = (ProductViewModel)this.DataContext;
            ArchiveVM.Instance.ArchiveProduct(objProductVM);
            objProductVM.Selected = false;
            ProductMenuPopup.IsOpen = false;
        }

        public void Dispose()
        {
            // Removes the handlers, bindings and DataContext so the control stops referring to its
            // view model.
            this.Loaded -= UserControl_Loaded;
            ClickForArchive.MouseUp -= ArchiveProduct;
            BindingOperations.ClearAllBindings(this);
            this.DataContext = null;
        }

        public void ShowProductMenuPopup()
        {
            ProductMenuPopup.IsOpen = true;
            // Scrolling in the container shared with ProductViewGrid stays off while the menu is
            // open. That static property must be set before this call.
            ProductViewGrid.ParentScrollContainer.EnableScrolling = false;
        }
        #endregion
    }
}
