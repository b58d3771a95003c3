/*
 * Opens a locally stored, encrypted PDF product as the PDF component. If the reader's registry
 * entry exists, Open builds the product path, shows a wait popup and decrypts on a worker thread
 * into a file whose path lands in Source. Back on the UI thread it records an attempt, broadcasts
 * ShowComponent for its own type so other components hide, shows itself and closes the popup.
 * Without the reader it offers a download and returns false. When another component is shown while
 * this one is visible, it reports time spent with the Read verb, hides and deletes the decrypted
 * file.
 */
using evranex.com.magic.enums;
using evranex.com.magic.events;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using evranex.com.utils;
using evranex.com.magic.config;
using evranex.com.magic.vm.Analytics;

namespace evranex.com.magic.vm.externalComponents
{
    public class PDFManager : ExternalComponent
    {
        private static PDFManager _objInstance;
        private DateTime _objStartDateTime;
        private Thread _objOpenPDF;

        public static PDFManager Instance  
        {  
            get  
            {
                if (_objInstance == null)
                {
                    _objInstance = new PDFManager();
                }
 
                return _objInstance;
            }
        }

        private PDFManager() : base(Component.PDF)
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("PDFManager can be instantiated only once");
            }

            // The product type is fixed here, whereas the browser component takes it per Open
            // call.
            this.PType = ProductType.PDF;
            _objInstance = this;
        }

        public string Source { get; private set; }

        public bool Open(string strProductID, string strProductTitle, String strKey)
        {
            if (IsAdobeReaderInstalled())
            {
                this.ID = strProductID;
                this.Title = strProductTitle;
                // The path is base + ID + "\" + ID + ".pdf", so ID "123" gives base followed by
                // 123\123.pdf; nothing is inserted after the base, so it must end with a
                // separator.
                StringBuilder sbProductPath = new StringBuilder();

                sbProductPath.Append(Config.ProductLocalFilePath);
                sbProductPath.Append(strProductID);
                sbProductPath.Append("\\");
                sbProductPath.Append(strProductID);
                sbProductPath.Append(CommonUtil.ConcatenateString(".", "pdf"));

                // The popup is raised before the worker starts so the message shows for the whole
                // decryption.
                PopupViewModel.Instance.PopupMessage = Properties.Resources.PLEASE_WAIT_MSG;
                PopupViewModel.Instance.DisplayMessagePopup = true;

                _objOpenPDF = new Thread(() =>
                {
                    Thread.Sleep(500);
                    // Decryption runs off the UI thread, and Source is set before the dispatcher
                    // call, so the path exists when the component is shown and later deleted.
                    this.Source = SecurityVM.Instance.CreateDecryptedFile(sbProductPath.ToString(), strKey, false);

                    // Invoke is synchronous: the worker waits while the analytics, show and popup
                    // steps run on the UI thread, which owns these bound objects.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        this._objStartDateTime = DateTime.Now;
                        this.SetAttempted("product");

                        // The PDF handler ignores its own type, so this broadcast hides only other
                        // visible components.
                        ComponentViewManager.ShowComponent(this.Type);
                        this.Visible = true;

                        PopupViewModel.Instance.DisplayMessagePopup = false;
                    }));

                    this._objOpenPDF.Abort();
                });

                _objOpenPDF.Start();
                // True means decryption has started, not that the file is ready.
                return true;
            }
            else
            {
                AskForReaderDownload();
                return false;
            }
        }

        public void AskForReaderDownload()
        {
            Action objYes = new Action(() =>
            {
                Process.Start("http://get.adobe.com/reader/");
            });

            String strSoftwareRequiredMsg = Properties.Resources.SOFTWARE_REQUIRED;
            // The resource text carries a placeholder that is filled with the reader name.
            strSoftwareRequiredMsg = strSoftwareRequiredMsg.Replace("{@missing_software}", "Adobe Reader");

            // Only the Yes button has an action; choosing No does nothing.
            CommonUtil.ShowMessage(strSoftwareRequiredMsg, MessageBoxButton.YesNo, objYes, null, null);
        }

        public bool IsAdobeReaderInstalled()
        {
            string strAdobeReaderPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AcroRd32.exe";

            // Only the key's presence matters: OpenSubKey returns null when it is absent, and an
            // opened key is closed without reading any values.
            RegistryKey objRegistryKey = Registry.LocalMachine.OpenSubKey(strAdobeReaderPath);

            if (objRegistryKey != null)
            {
                objRegistryKey.Close();

                return true;
            }
            else
            {
                return false;
            }
        }

        internal override void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            //When a component loads we set the set visibility to false in components which are visible
            //To hide the inactive ones. Activation of components is now handled using "focus change" via
            //the ShowComponent event.

            //Close the file if the app is close but opened file is still open
            if (e.Type != this.Type && this.Visible)
            {                
                // Elapsed time is floored to whole seconds, so 12.9 seconds is reported as "12".
                TimeSpan objViewingTime = DateTime.Now.Subtract(this._objStartDateTime);
                this.SetTimeSpent(Math.Floor(objViewingTime.TotalSeconds).ToString(), Verbs.Read, "product");
                this.Visible = false;
                // Removes the decrypted copy made by the last Open once another component takes
                // over.
                File.Delete(Source);
            }
        }
    }
}
