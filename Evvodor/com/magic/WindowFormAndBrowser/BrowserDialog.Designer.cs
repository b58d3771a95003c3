using Gecko;
using evranex.com.magic.config;
using evranex.com.utils;
using evranex.com.magic.vm.externalComponents;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Gecko.Events;
using evranex.Properties;

namespace evranex.com.magic.WindowFormAndBrowser
{
    /// <summary>
    /// Panel to hold the geckofx browser
    /// </summary>   
    public class BrowserDialog : BaseDialog
    {
        #region members
        private bool bErrorScreenDisplayed = false;
        private string _strLaunchURL = null;
        private IContainer components = null;
        protected ExtendedGeckoWebBrowser browser;
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserDialog"/> class.
        /// </summary>
        public BrowserDialog()
        {
            InitializeComponent();
            browser.ProgressChanged += browser_ProgressChanged;
            browser.NavigationError += browser_NavigationError;
            
        }
        #endregion

        #region GeckoBrowser Functions

        private void browser_NavigationError(object sender, GeckoNavigationErrorEventArgs e)
        {
            if (e.Uri == "about:blank") return; // this is an odd event that we'll just ignore for now. Why would Geckofx send a Navigate to about:blank?
            LaunchErrorPage();
        }

        /// <summary>
        /// Geckofx browser progress bar handler. Launches error page if geckofx thinks it doesn't have network connectivity.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void browser_ProgressChanged(object sender, GeckoProgressEventArgs e)
        {
            if (browser.DomDocument.ReadyState=="uninitialized" && !bErrorScreenDisplayed)
            {
                LaunchErrorPage();
            }
        }
        private void LaunchErrorPage()
        {
            if (!bErrorScreenDisplayed)
            {
                bErrorScreenDisplayed = true;
                loadURL(@"file:///" + Config.URLErrorHTML + "?header=" + Resources.UNABLE_TO_LOAD_URL + "&url=" +Uri.EscapeDataString(_strLaunchURL));
            }
        }

        /// <summary>
        /// Opens the specified URL. Navigates the geckofx browser
        /// to the URL provided.
        /// </summary>
        /// <param name="strURL">The URL to open.</param>
        public override void Open(String strURL)
        {
            _strLaunchURL = strURL;
            browser.Navigate(strURL);
        }

        /// <summary>
        /// Load a local URL in the dialog box
        /// </summary>
        /// <param name="strFilePath">Local URL to open</param>
        private void loadURL(string strFilePath)
        {
            StringBuilder sbLauncherHtml = new StringBuilder();

            sbLauncherHtml.Append("<html>");
            sbLauncherHtml.Append("<head>");
            sbLauncherHtml.Append("<script>");
            sbLauncherHtml.Append("window.location='");
            sbLauncherHtml.Append(strFilePath.Replace('\\', '/'));
            sbLauncherHtml.Append("';");
            sbLauncherHtml.Append("</script>");
            sbLauncherHtml.Append("</head>");
            sbLauncherHtml.Append("</html>");

            string strLauncherFilePath = GetLauncherPath();

            if (File.Exists(strLauncherFilePath))
            {
                File.Delete(strLauncherFilePath);
            }
            StreamWriter objStreamWriter = null;

            try
            {
                if (File.Exists(strLauncherFilePath))
                {
                    File.Delete(strLauncherFilePath);
                }

                objStreamWriter = new StreamWriter(strLauncherFilePath);
                objStreamWriter.WriteLine(sbLauncherHtml.ToString());
                objStreamWriter.Close();
            }
            catch (Exception objException)
            {
                HandleException.ExceptionLogging(Config.LogFile, "BaseLauncher OpenLauncherWithQueryString() " + objException.Message, objException.StackTrace, Config.WriteLog);
            }
            finally
            {
                if (objStreamWriter != null)
                {
                    objStreamWriter.Dispose();
                }
            }


            Open("file:///" + strLauncherFilePath);
        }
        /// <summary>
        /// path to the html launcher
        /// </summary>        
        private String GetLauncherPath()
        {
            CommonUtil.createDirectory(Path.GetTempPath()); 

            return Path.GetTempPath() + "launcher.html";
        }
        /// <summary>
        /// Event handler for the dialog box load event.  Sets the location hosting and properties of the geckofx browser.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">Parameters sent by the event.</param>
        private void OnDialogWindowLoad(object sender, EventArgs e)
        {
            Action<string> alertHandler = (strMessge) =>
            {
                CommonUtil.ShowMessage(strMessge);
            };
            browser.AddMessageEventListener("alert", alertHandler);

            browser.Load += browser_Load;
            browser.DocumentCompleted += browser_DocumentCompleted;
            browser.DomClick += GeckoBrowserDomClick;
            browser.CreateWindow2 += browser_CreateWindow2;
        }

        private void browser_DocumentCompleted(object sender, EventArgs e)
        {
            try
            {
                string strLauncherFilePath = GetLauncherPath();
                if (browser.Url.AbsolutePath != strLauncherFilePath && browser.Url.AbsolutePath != "blank" && File.Exists(strLauncherFilePath))
                {
                    File.Delete(strLauncherFilePath);
                }
            }
            catch { }

            OverrideAlert();
        }

        private void browser_Load(object sender, DomEventArgs e)
        {
            browser.NoDefaultContextMenu = true;
        }

        private void browser_CreateWindow2(object sender, GeckoCreateWindow2EventArgs e)
        {
            if (e.Uri == "chrome://global/content/commonDialog.xul" || e.Uri == "chrome://global/content/printProgress.xul")
                return;
            e.Cancel = true;

            if (e.Uri.IndexOf("http://") > -1 || e.Uri.IndexOf("https://") > -1)
            {
                e.Cancel = true;
                String[] splitURL = e.Uri.Split('.');
                if (splitURL[(splitURL.Length - 1)] != "pdf")
                {
                    HttpWebRequest myReq = WebRequest.Create(e.Uri) as HttpWebRequest;
                    if (myReq != null)
                    {
                        HttpWebResponse myRes = null;
                        try
                        {
                            myRes = myReq.GetResponse() as HttpWebResponse;
                        }
                        catch (WebException ex)
                        {
                            if (ex.Response != null)
                            {
                                ex.Response.Close();
                            }
                        }
                        if (myRes != null)
                        {
                            if (myRes.ContentType.IndexOf("text/html") > -1)
                            {
                                browser.Navigate(e.Uri);
                            }
                            else
                            {
                                try
                                {
                                    Uri objRequestUri = myReq.RequestUri;
                                    if (objRequestUri.IsAbsoluteUri && (objRequestUri.Scheme == Uri.UriSchemeHttp || objRequestUri.Scheme == Uri.UriSchemeHttps))
                                    {
                                        System.Diagnostics.Process.Start(objRequestUri.AbsoluteUri);
                                    }
                                }
                                catch (Win32Exception ex)
                                {
                                    if (ex.NativeErrorCode == 1155)
                                    {
                                        CommonUtil.ShowMessage(ex.Message);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            myRes.Close();
                        }
                    }
                }
                else
                {
                    if (PDFManager.Instance.IsAdobeReaderInstalled())
                    {
                        PDFDialog pdfDialog = new PDFDialog();
                        pdfDialog.Icon = new Icon(CommonUtil.GetImageStreamFromAppResources(Config.FavIcon));
                        pdfDialog.Open(e.Uri);
                        pdfDialog.StartPosition = FormStartPosition.CenterScreen;
                        pdfDialog.Text = Config.ApplicationName;
                        pdfDialog.ShowInTaskbar = false;
                        pdfDialog.WindowState = FormWindowState.Maximized;

                        pdfDialog.ShowDialog();
                    }
                    else
                    {
                        PDFManager.Instance.AskForReaderDownload();
                    }
                }
            }
        }
        /// <summary>
        /// Event handler for the dialog box closed event.  Unsubscribes from the geckofx browser event
        /// handlers.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">Parameters sent by the event.</param>
        private void OnWindowClose(object sender, FormClosedEventArgs e)
        {           
            browser.DomClick -= GeckoBrowserDomClick;
            browser.DocumentCompleted -= browser_DocumentCompleted;
            browser.CreateWindow2 -= browser_CreateWindow2;
            browser.ProgressChanged -= browser_ProgressChanged;
            browser.NavigationError -= browser_NavigationError;
            browser.Dispose();
        }


        /// <summary>
        /// When user clicks on geckoWebBrowser control we want to make sure it actually has focus, and that it stays that way
        /// because some things rely on the browser having focus.
        /// </summary>
        private void GeckoBrowserDomClick(object sender, DomEventArgs e)
        {
            browser.WebBrowserFocus.Activate();
        }

        private void OverrideAlert()
        {
            browser.AddExternalInterface();
            browser.OverrideAlert();
        }
        #endregion

        #region Designer
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.browser = new ExtendedGeckoWebBrowser();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.Dock = DockStyle.Fill;
            this.browser.Location = new Point(0, 0);
            this.browser.Margin = new Padding(0);
            this.browser.Name = "browser";
            this.browser.Size = new Size(884, 637);
            this.browser.TabIndex = 1;
            this.browser.UseHttpActivityObserver = false;
            // 
            // BrowserDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(884, 637);
            this.Controls.Add(this.browser);
            this.Name = "BrowserDialog";
            this.Text = "Dialog";
            this.FormClosed += new FormClosedEventHandler(this.OnWindowClose);
            this.Load += new EventHandler(this.OnDialogWindowLoad);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
