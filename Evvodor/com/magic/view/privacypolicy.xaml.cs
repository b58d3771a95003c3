/*
 * When the window loads, reads a rich text privacy policy from the application folder into the rtb
 * box, and opens clicked hyperlinks with the system's default handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using evranex.com.magic.config;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for privacypolicy.xaml
    /// </summary>
    public partial class PrivacyPolicy
    {
        public PrivacyPolicy()
        {
            InitializeComponent();
            this.Title = Properties.Resources.PRIVACY_POLICY;
        }

        /// <summary>
        /// Handle Window_Loaded event for privacy policy Rtf file load when window is load.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Strips "\bin\Debug" from the application path, so "C:\App\bin\Debug" gives
                // "C:\App\Privacy Policy.rtf"; other paths just get the file name appended.
                string strFilePath = Config.ApplicationPath.Replace("\\bin\\Debug", "") + "\\Privacy Policy.rtf";
                // A missing file leaves the box empty and logs nothing.
                if (File.Exists(strFilePath) == true)
                {
                    TextRange objContentRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                    FileStream objFileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read);
                    objContentRange.Load(objFileStream, DataFormats.Rtf);
                    objFileStream.Close();
                }
            }
            catch (Exception objException)
            {
                // Load failures are only logged; the window still opens.
                HandleException.ExceptionLogging(Config.LogFile, "PrivacyPolicy Window_Loaded() " + objException.Message, objException.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Handle Hyperlink's MouseLeftButtonDown event and navigate to its NavigateUri.
        /// </summary>
        private void Hyperlink_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            Hyperlink objHyperlink = (Hyperlink)sender;
            // Process.Start with the URI text lets the shell open it with its default handler.
            Process.Start(objHyperlink.NavigateUri.ToString());
        }
    }
}
