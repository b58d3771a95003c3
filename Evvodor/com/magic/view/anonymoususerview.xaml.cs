/*
 * Code-behind for a user control whose only work is loading its XAML-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for AnonymousUserView.xaml
    /// </summary>
    public partial class AnonymousUserView : UserControl
    {
        public AnonymousUserView()
        {
            InitializeComponent();
        }
    }
}
