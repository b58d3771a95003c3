/*
 * Header user control whose mouse-button handler logs the current user out through the main view
 * model's LoginManager.
 */
using evranex.com.magic.vm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for AnonymousUserHeaderPanel.xaml
    /// </summary>
    public partial class AnonymousUserHeaderPanel : System.Windows.Controls.UserControl
    {
        public AnonymousUserHeaderPanel()
        {
            InitializeComponent();
        }

        private void Logout(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The DataContext must be a MainViewModel, or the cast throws; a null DataContext
            // fails at the Logout call instead.
            MainViewModel objMainVM = (MainViewModel)this.DataContext;

            objMainVM.LoginManager.Logout();
        }
    }
}
