/*
 * Hosts an embedded Gecko browser in WPF through a Windows Forms host and sends the application's
 * navigation requests to it. The constructor subscribes to logout, history and navigate events on
 * shared singletons, but the browser only exists after the Loaded handler has run. Pages call back
 * through named message listeners. The view model's loader flag is raised while a page is
 * navigating and cleared when the document completes. Requests to open new windows are loaded
 * here, passed to the shell, or shown in a PDF dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Gecko;
using Gecko.Events;
using Gecko.IO;
using evranex.Properties;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.vm;
using evranex.com.magic.vm.externalComponents;
using evranex.com.magic.WindowFormAndBrowser;
using evranex.com.utils;
using System.Windows.Forms;
using System.Drawing;

namespace evranex.com.magic.view.externalComponents
{
    /// <summary>
    /// Interaction logic for WebBrowserControl.xaml
    /// </summary>
    public partial class WebBrowserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created in UserControl_Loaded and null until then; OnLogout checks for null, but the
        /// other handlers that use it do not.
        /// </summary>
        private ExtendedGeckoWebBrowser _objBrowser;
        /// <summary>
        /// Holds the last navigation request, so the session-expired listener can repeat it, POST
        /// data included.
        /// </summary>
        private NavigationInfoEventArgs _objNavInfo;

        public WebBrowserControl()
        {
            InitializeComponent();

            LoginVM.Instance.OnLogout += new EventHandler(OnLogout);
            LoginVM.Instance.OnClearHistory += new EventHandler(OnClearHistory);
            MainViewModel.Instance.InternalBrowserManager.NavigateToURLEvent += new EventHandler<NavigationInfoEventArgs>(Navigate);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // No browser is created in the designer, so the Gecko engine is not started there.
            if (CommonUtil.DesignMode)
            {
                return;
            }

            WindowsFormsHost objWFH = new WindowsFormsHost();
            _objBrowser = new ExtendedGeckoWebBrowser();
            _objBrowser.Dock = DockStyle.Fill;

            _objBrowser.NoDefaultContextMenu = true;

            // The WinForms Gecko control can only be placed in WPF through a WindowsFormsHost,
            // which is added to the WFHContainer panel from the XAML.
            objWFH.Child = _objBrowser;
            WFHContainer.Children.Add(objWFH);

            SetGeckoEventListeners();
        }

        private void OnLogout(object sender, EventArgs e)
        {
            if (_objBrowser != null)
            {
                // GeckoBrowserDomClick activates focus again on the next click in the page.
                _objBrowser.WebBrowserFocus.Deactivate();
            }
        }

        private void OnClearHistory(object sender, EventArgs e)
        {
            //ClearHistory
            _objBrowser.History.Clear();

            // The XPCOM cookie manager service is used, and RemoveAll clears every cookie the
            // engine holds, not just those of the current site.
            nsICookieManager cookieManager = Xpcom.GetService<nsICookieManager>("@mozilla.org/cookiemanager;1");
            cookieManager = Xpcom.QueryInterface<nsICookieManager>(cookieManager);

            cookieManager.RemoveAll();
        }

        private void SetGeckoEventListeners()
        {
            _objBrowser.CreateWindow2 += new EventHandler<GeckoCreateWindow2EventArgs>(_objBrowser_CreateWindow2);
            _objBrowser.DomClick += new EventHandler<DomMouseEventArgs>(GeckoBrowserDomClick);
            _objBrowser.Navigated += new EventHandler<GeckoNavigatedEventArgs>(_objBrowser_Navigated);
            _objBrowser.Navigating += new EventHandler<GeckoNavigatingEventArgs>(_objBrowser_Navigating);
            _objBrowser.DocumentCompleted += new EventHandler<GeckoDocumentCompletedEventArgs>(_objBrowser_DocumentCompleted);

            // The three listeners below are keyed by message name, and each receives the string
            // payload that page script sends with its message.
            Action<string> sessionExpired = (strData) =>
            {
                // Expires the local session, then replays the stored request so the page reloads
                // from the same source.
                LoginVM.Instance.ExpireSession();
                NavigateToProvidedURL();
            };

            Action<string> getAudioPath = (strData) =>
            {
                string strAudioPath = AudioManager.Instance.AudioPath;
                if (strAudioPath != null)
                {
                    // Backslashes and single quotes are escaped so the path survives inside a
                    // JavaScript single-quoted literal: C:\a's becomes C:\\a\'s. A null path joins
                    // as empty and gives ''.
                    strAudioPath = strAudioPath.Replace("\\", "\\\\").Replace("'", "\\'");
                }
                // The payload is the name of a page function to call back, so a payload of onPath
                // with path C:\a runs onPath('C:\\a').
                _objBrowser.ExecuteScript(strData + "('" + strAudioPath + "')");
            };

            Action<string> showMessage = (strData) =>
            {
                CommonUtil.ShowMessage(strData);
            };

            _objBrowser.AddMessageEventListener("SessionExpired", sessionExpired);
            _objBrowser.AddMessageEventListener("getAudioPath", getAudioPath);
            _objBrowser.AddMessageEventListener("alert", showMessage);
        }

        private void _objBrowser_Navigating(object sender, GeckoNavigatingEventArgs e)
        {
            MainViewModel.Instance.ShowBrowerNavigatingLoader = true;
        }

        private void _objBrowser_DocumentCompleted(object sender, EventArgs e)
        {
            MainViewModel.Instance.ShowBrowerNavigatingLoader = false;
            // Runs after every completed document, so each newly loaded page gets the external
            // interface and the alert override.
            OverrideAlert();
        }

        private void _objBrowser_JavascriptError(object sender, JavascriptErrorEventArgs e)
        {
            Console.WriteLine(e.Line + "\t" + e.Message);
        }

        private void OverrideAlert()
        {
            _objBrowser.AddExternalInterface();
            _objBrowser.OverrideAlert();
        }

        private void Navigate(object sender, NavigationInfoEventArgs e)
        {
            // Stored before navigating, so this call and a later session-expired replay use the
            // same request.
            _objNavInfo = e;
            NavigateToProvidedURL();

            _objBrowser.Show();
            MainViewModel.Instance.ShowBrowerNavigatingLoader = true;
        }

        private void NavigateToProvidedURL()
        {
            if (_objNavInfo.Data == null)
            {
                _objBrowser.Navigate(_objNavInfo.Source);
            }
            else
            {
                MimeInputStream headers = MimeInputStream.Create();
                headers.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                MimeInputStream myPostData = MimeInputStream.Create();
                // AddContentLength makes the stream carry a Content-Length header computed from
                // the data set on the next line.
                myPostData.AddContentLength = true;
                myPostData.SetData(_objNavInfo.Data);
                _objBrowser.Navigate(_objNavInfo.Source, GeckoLoadFlags.None, null, myPostData, headers);
            }
        }

        void _objBrowser_CreateWindow2(object sender, GeckoCreateWindow2EventArgs e)
        {
            //Enables to open external URL in browser other than Internal
            if (e.Uri.IndexOf("http://") > -1 || e.Uri.IndexOf("https://") > -1)
            {
                e.Cancel = true;

                string[] tokens = e.Uri.Split('.');
                string strDocFormat = tokens[tokens.Length - 1];

                if (strDocFormat != "pdf")
                {
                    HttpWebRequest objRequest = WebRequest.Create(e.Uri) as HttpWebRequest;
                    if (objRequest != null)
                    {
                        MainViewModel.Instance.ShowBrowerNavigatingLoader = true;

                        // The blocking GetResponse runs on a new thread, so the UI stays
                        // responsive while the content type is fetched.
                        ThreadStart delegateGetWebPage = delegate
                        {
                            HttpWebResponse objResponse = null;
                            try
                            {
                                objResponse = objRequest.GetResponse() as HttpWebResponse;
                            }
                            catch
                            {
                                SendKeys.SendWait("{Enter}");
                                MainViewModel.Instance.ShowBrowerNavigatingLoader = false;
                                CommonUtil.ShowMessage(evranex.Properties.Resources.INTERNET_UNAVAILABLE);
                                return;
                            }

                            // Results are applied through the dispatcher because the Gecko control
                            // and the loader flag are used on the UI thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                if (objResponse != null)
                                {
                                    // HTML responses open in this embedded browser, and any other
                                    // content type goes to the shell so that an associated
                                    // application can open it.
                                    if (objResponse.ContentType.IndexOf("text/html") > -1)
                                    {
                                        _objBrowser.Navigate(e.Uri);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Process.Start(e.Uri);
                                        }
                                        catch (Win32Exception win32Exception)
                                        {
                                            if (win32Exception.NativeErrorCode == 1155)//1155 Means no application is associated to open the URL
                                            {
                                                CommonUtil.ShowMessage(win32Exception.Message);
                                            }
                                        }
                                        catch
                                        {
                                            //Do Nothing!
                                        }
                                        MainViewModel.Instance.ShowBrowerNavigatingLoader = false;
                                    }

                                    objResponse.Close();

                                }
                                else
                                {
                                    MainViewModel.Instance.ShowBrowerNavigatingLoader = false;
                                }
                            }));

                            Thread.CurrentThread.Abort();
                        };

                        new Thread(delegateGetWebPage).Start();
                    }
                }
                else
                {  //Here redirect to PDFViewer
                    // The PDF opens in a modal WinForms dialog only when a reader is installed;
                    // otherwise the user is asked to download one.
                    if (PDFManager.Instance.IsAdobeReaderInstalled())
                    {
                        PDFDialog objPDFDocument = new PDFDialog();
                        objPDFDocument.Icon = new Icon(CommonUtil.GetImageStreamFromAppResources(Config.FavIcon));
                        objPDFDocument.Open(e.Uri);
                        objPDFDocument.StartPosition = FormStartPosition.CenterScreen;
                        objPDFDocument.Text = Config.ApplicationName;
                        objPDFDocument.ShowInTaskbar = false;
                        objPDFDocument.WindowState = FormWindowState.Maximized;
                        objPDFDocument.ShowDialog();
                    }
                    else
                    {
                        PDFManager.Instance.AskForReaderDownload();
                    }
                }

            }
        }

        void GeckoBrowserDomClick(object sender, DomEventArgs e)
        {
            _objBrowser.WebBrowserFocus.Activate();
        }

        private void _objBrowser_Navigated(object sender, GeckoNavigatedEventArgs e)
        {
            // Matches only the configured redirect URI, with %3A and %2F decoded to : and /. The
            // state parameter must be tenant plus device type plus "Clever", and the URL must not
            // be the login URL itself, taken as the part of CleverURL before its '?'.
            if (e.Uri.ToString().Contains(Config.CleverRedirectURI.Replace("%3A", ":").Replace("%2F", "/"))
            && e.Uri.ToString().Contains("state=" + Config.Tenant + Config.DeviceType + "Clever")
            && !e.Uri.ToString().Contains(Config.CleverURL.Remove(Config.CleverURL.IndexOf('?'))))
            {
                // The part after the first '#' is the URL fragment, which is passed on as the
                // login response.
                LoginVM.Instance.OnCleverResponseReceived(e.Uri.ToString().Split('#')[1]);
            }
        }
    }
}
