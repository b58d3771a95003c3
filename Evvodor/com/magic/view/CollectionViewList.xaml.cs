/*
 * Code-behind for a collection list control that only loads its XAML and sets no DataContext of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for CollectionViewList.xaml
    /// </summary>
    public partial class CollectionViewList : UserControl
    {
        public CollectionViewList()
        {
            InitializeComponent();
        }
    }
}
