/*
 * Shows an About window with the application's name, its version and a powered-by line. The title
 * is set when the window is built, and the labels are filled when it loads. Clicking the
 * powered-by text opens a web page, but only when a network is available.
 */
using System.Windows;
using System.Diagnostics;
using evranex.Properties;
using evranex.com.magic.config;
using evranex.com.utils;
using System.Windows.Input;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
            this.Title = evranex.Properties.Resources.ABOUT_BOX + " " + Config.ApplicationName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppName.Content = Config.ApplicationName;
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            Version.Content = evranex.Properties.Resources.TEXT_VERSION + " " + thisExe.GetName().Version;
            // Spaces are removed from the literal before it replaces the {{EvraNex}} placeholder
            // in the localized text.
            string strEvraNexText = "Vendor Suite".Replace(" ", string.Empty);
            PoweredBy.Text = evranex.Properties.Resources.POWERED_BY.Replace("{{EvraNex}}", strEvraNexText);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= Window_Loaded;
            this.Unloaded -= Window_Unloaded;
        }

        private void PoweredBy_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!Network.IsAvailable)
            {
                CommonUtil.ShowMessage(evranex.Properties.Resources.INTERNET_UNAVAILABLE);
                return;
            }

            // Process.Start with a URL passes it to the shell, which opens the system's default
            // browser.
            Process.Start("http://www.vendor-suite.example");
        }
    }
}
