/*
 * Binds PollView visibility to PollVisibility on the ComponentVisibilityManager instance through
 * BoolToVisibilityConverter, so false hides the poll while it keeps its space. On unload the
 * layout grid is emptied.
 */
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using System.Windows;
using System.Windows.Controls;
using evranex.com.utils;
using evranex.com.magic.converter;
using evranex.com.magic.WindowFormAndBrowser;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for StudentView.xaml
    /// </summary>
    public partial class StudentView : UserControl
    {
        public StudentView()
        {
            InitializeComponent();
            PollView.SetBinding(VisibilityProperty, CommonUtil.GetBinding("PollVisibility", new BoolToVisibilityConverter(), ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the cleanup run once. The cast expects Content to be a
            // Grid, and once the children are cleared the view stays empty if it is shown again.
            this.Unloaded -= UserControl_Unloaded;
            Grid grdLayout = (Grid)this.Content;
            grdLayout.Children.Clear();
        }
    }
}
