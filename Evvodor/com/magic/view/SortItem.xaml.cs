/*
 * Turns a mouse press anywhere on the item's grid into its view model's ItemSelect command.
 */
using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.vm;
using evranex.com.magic.enums;


namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for SortItem.xaml
    /// </summary>
    public partial class SortItem : UserControl
    {
        
        public SortItem()
        {
            InitializeComponent();
            
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The DataContext must be a SortItemVM. Any other type throws on the cast, and a null
            // one throws on the next line.
            SortItemVM sortItemVM = (SortItemVM)(this.DataContext);
            sortItemVM.ItemSelect.Execute(null);
    
        }
    }
}
