/*
 * Code-behind for a user control whose constructor only builds it from its markup through
 * InitializeComponent, adding no behavior of its own.
 */
namespace evranex.com.magic.view.externalComponents
{
    using evranex.com.magic.config;
    using evranex.com.magic.vm;
    using evranex.com.utils;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LockScreen.xaml
    /// </summary>
    public partial class LockScreen : UserControl
    {
        public LockScreen()
        {
            this.InitializeComponent();
        }

    }
}
