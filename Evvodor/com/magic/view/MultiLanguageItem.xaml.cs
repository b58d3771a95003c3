/*
 * Code-behind for a list item control: releasing the mouse over its grid runs the selection
 * command of the item's view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evranex.com.magic.vm;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for MultiLanguageItem.xaml
    /// </summary>
    public partial class MultiLanguageItem : UserControl
    {
        public MultiLanguageItem()
        {
            InitializeComponent();
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The DataContext must be a MultiLanguageItemViewModel, or this cast throws.
            MultiLanguageItemViewModel itemViewModel = (MultiLanguageItemViewModel)DataContext;
            itemViewModel.ItemSelect.Execute(null);
        }
    }
}
