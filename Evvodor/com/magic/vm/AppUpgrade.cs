/*
 * Checks a server for a newer application version, downloads the installer into a shared documents
 * folder and launches it, or reports failure. CheckForAppUpgrade starts the flow: the server reply
 * goes through ProcessResponse and OnValidateAppUpgradeResponseSuccess, and then a one-second
 * DispatcherTimer raises AppUpgradeConfirmationFromUser or OnInstallerDownloadError. After
 * confirmation the caller calls Download or AppUpgradeDiscarded. Download progress feeds the
 * splash screen bar through PopupViewModel. A finished download launches Setup.msi and raises
 * ExitApplicationEvent, and any failure raises OnInstallerDownloadError through OnUpdateError.
 */
using System;
using evranex.com.magic.model;
using evranex.com.magic.config;
using evranex.com.utils;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using evranex.com.magic.vo;
using System.Net.NetworkInformation;
using System.Reflection;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Single shared instance holding the upgrade state between the version check, the user's
    /// confirmation and the download callbacks.
    /// </summary>
    public class AppUpgrade
    {
        private static AppUpgrade _objInstance;
        /// <summary>
        /// Raised once a newer version with a download URL is reported; the subscriber decides
        /// between Download and AppUpgradeDiscarded.
        /// </summary>
        public EventHandler AppUpgradeConfirmationFromUser;
        public EventHandler ExitApplicationEvent;
        /// <summary>
        /// Raised on every failure, on discard, and also when no update is needed, so subscribers
        /// treat it as "upgrade flow ended without installing".
        /// </summary>
        public EventHandler OnInstallerDownloadError;
        /// <summary>
        /// Set back to false by CheckForAppUpgrade and to true by OnUpdateComplete or
        /// OnUpdateError, so it marks that the flow has finished either way.
        /// </summary>
        public bool AppUpgradeProcessCompleted = false;
        /// <summary>
        /// Reused for every download; StartDownload attaches its handlers and DownloadCompleted
        /// detaches them, so each attach must be matched by a completion.
        /// </summary>
        DownloadFileAsyncExtended _objDownloadClient = new DownloadFileAsyncExtended();
        private DispatcherTimer _objTimer;

        /// <summary>
        /// Created lazily on first access.
        /// </summary>
        public static AppUpgrade Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new AppUpgrade();
                }
                return _objInstance;
            }
        }

        /// <summary>
        /// Installer URL taken from the server reply; StartDownload turns it into a Uri, so it must
        /// be set before Download is called.
        /// </summary>
        public string ServerPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by CheckForAppUpgrade, which must therefore run before Download, AppUpgradeDiscarded
        /// or the no-update timer use it.
        /// </summary>
        public string LocalRootPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Stored directly in the splash screen progress bar value rather than in a field, so the
        /// UI and this property always agree.
        /// </summary>
        public int SetupDownloadPercentage
        {
            get { return PopupViewModel.Instance.SplashScreenProgressBarValue; }
            set
            {
                PopupViewModel.Instance.SplashScreenProgressBarValue = value;
            }
        }

        /// <summary>
        /// Entry point for the server reply. A status code that does not parse leaves iStatus at 0
        /// and falls into the default error branch, just as 500 does.
        /// </summary>
        void ProcessResponse(dynamic dynObj)
        {
            try
            {
                // Hides the checking popup before either branch runs, so an error message is not
                // shown on top of it.
                PopupViewModel.Instance.DisplaySplashScreenMessagePopup = false;
                PopupViewModel.Instance.SplashScreenPopupMessage = string.Empty;
                int iStatus;
                int.TryParse(dynObj["status"].code.ToString(), out iStatus);
                switch (iStatus)
                {
                    case 200:
                        OnValidateAppUpgradeResponseSuccess(dynObj);
                        break;
                    case 500:
                    default:
                        OnUpdateError("COD500: " + Properties.Resources.ERROR_500_OTHERS);
                        break;
                }
            }
            catch (Exception ex)
            {
                OnUpdateError("COD500: " + Properties.Resources.ERROR_500_OTHERS);
                HandleException.ExceptionLogging(Config.LogFile, "ProcessResponse() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Reads updaterequire and downloadurl. The case-insensitive compare accepts "true", "True"
        /// or "TRUE", and an empty URL counts as no update.
        /// </summary>
        void OnValidateAppUpgradeResponseSuccess(dynamic dynObj)
        {
            try
            {
                string strIsNewUpdatesAvailable = dynObj["data"].updaterequire.ToString();
                ServerPath = dynObj["data"].downloadurl.ToString();
                if (strIsNewUpdatesAvailable.ToUpper() == "true".ToUpper() && !string.IsNullOrEmpty(ServerPath))
                {
                    // The one-second timer delays raising the event and lets the tick run on the
                    // UI dispatcher.
                    _objTimer = new DispatcherTimer();
                    _objTimer.Interval = new TimeSpan(0, 0, 1);
                    _objTimer.Tick += objTimer_Tick;
                    _objTimer.Start();
                }
                else
                {
                    _objTimer = new DispatcherTimer();
                    _objTimer.Interval = new TimeSpan(0, 0, 1);
                    _objTimer.Tick += objTimerShowView_Tick;
                    _objTimer.Start();
                }
            }
            catch (Exception ex)
            {
                OnUpdateError("COD500: " + Properties.Resources.ERROR_500_OTHERS);
                HandleException.ExceptionLogging(Config.LogFile, "OnValidateAppUpgradeResponseSuccess() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Fires once per check: the timer is stopped and detached first. If nobody has subscribed
        /// yet, it re-arms and retries each second until a subscriber appears.
        /// </summary>
        void objTimer_Tick(object sender, EventArgs e)
        {
            _objTimer = (DispatcherTimer)sender;
            _objTimer.Tick -= objTimer_Tick;
            _objTimer.Stop();

            EventHandler eventhandler = AppUpgradeConfirmationFromUser;
            if (eventhandler == null)
            {
                _objTimer.Tick += objTimer_Tick;
                _objTimer.Start();
                return;
            }
            eventhandler(this, new EventArgs());
        }

        /// <summary>
        /// Same retry pattern as objTimer_Tick for the no-update case. It removes any leftover
        /// installer folder before raising OnInstallerDownloadError.
        /// </summary>
        void objTimerShowView_Tick(object sender, EventArgs e)
        {
            _objTimer = (DispatcherTimer)sender;
            _objTimer.Tick -= objTimerShowView_Tick;
            _objTimer.Stop();

            EventHandler eventhandler = OnInstallerDownloadError;
            if (eventhandler == null)
            {
                _objTimer.Tick += objTimerShowView_Tick;
                _objTimer.Start();
                return;
            }

            if (Directory.Exists(LocalRootPath))
            {
                Directory.Delete(LocalRootPath, true);
            }

            eventhandler(this, new EventArgs());
        }

        /// <summary>
        /// Marshals onto the UI thread with a synchronous Invoke. It starts the installer from the
        /// same path StartDownload wrote to, then waits one second before raising the exit event.
        /// </summary>
        void OnUpdateComplete()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate
                {
                    AppUpgradeProcessCompleted = true;
                    PopupViewModel.Instance.DisplaySplashScreenMessagePopup = false;
                    // Must match LocalRootPath plus "\\Setup.msi" from CheckForAppUpgrade and
                    // StartDownload, or the launched file is not the one downloaded.
                    string strSetupPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\CalvivikInstaller\\Installer\\Setup.msi";
                    Process.Start(strSetupPath);
                    System.Threading.Thread.Sleep(1000);
                    ExitApplication();
                }));
        }

        /// <summary>
        /// An empty message skips the message box, which is how AppUpgradeDiscarded ends the flow
        /// silently.
        /// </summary>
        void OnUpdateError(string strMessage = "")
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate
                {
                    AppUpgradeProcessCompleted = true;
                    PopupViewModel.Instance.DisplaySplashScreenMessagePopup = false;
                    if (!string.IsNullOrEmpty(strMessage))
                    {
                        CommonUtil.ShowMessage(strMessage);
                    }
                    EventHandler eventhandler = OnInstallerDownloadError;
                    if (eventhandler != null)
                    {
                        eventhandler(this, new EventArgs());
                    }
                }));
        }

        /// <summary>
        /// Called when the user declines; deletes any partial download recursively and ends the
        /// flow without a message.
        /// </summary>
        public void AppUpgradeDiscarded()
        {
            if (Directory.Exists(LocalRootPath))
            {
                Directory.Delete(LocalRootPath, true);
            }

            OnUpdateError();
        }

        /// <summary>
        /// Checks connectivity up front so an offline start reports the specific internet message
        /// instead of a generic download error.
        /// </summary>
        public void Download()
        {
            if (!Network.IsAvailable)
            {
                OnUpdateError(Properties.Resources.INTERNET_UNAVAILABLE);
                return;
            }

            StartDownload(false);
        }
        #region Start Download
        /// <summary>
        /// bResume is passed through to the download client; Download always starts fresh with
        /// false.
        /// </summary>
        private void StartDownload(bool bResume)
        {
            //show the downloading popup
            PopupViewModel.Instance.DisplaySplashScreenMessagePopup = true;
            MainViewModel.Instance.PopupManager.SplashScreenPopupMessage = Properties.Resources.APP_UPGRADE_MSG_TEXT;
            PopupViewModel.Instance.SplashScreenProgressBarVisibility = true;
            try
            {
                // Subscribed on every start and unsubscribed in DownloadCompleted, so a second
                // start before completion would attach the handlers twice.
                _objDownloadClient.DownloadProgressChanged += DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted += DownloadCompleted;

                _objDownloadClient.ProgressUpdateFrequency = DownloadFileAsyncExtended.UpdateFrequency.EVERY_1MB;


                string strSetupFilePath = LocalRootPath + "\\Setup.msi";
                DownloadParams objDownloadParams = new DownloadParams();
                objDownloadParams.Uri = new Uri(ServerPath);
                objDownloadParams.Path = strSetupFilePath;
                // The same DownloadParams object comes back as userToken in both handlers. Its
                // byte counts are written by the progress handler and read by the completion
                // handler.
                objDownloadParams.ExtraInfo = "Setup";

                _objDownloadClient.DowloadFileAsync(ServerPath, strSetupFilePath, objDownloadParams, bResume);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "StartDownload() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Converts byte counts to a whole percentage rounded down: 5,000,000 of 20,000,000 bytes
        /// gives 25.
        /// </summary>
        void DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e)
        {
            try
            {
                DownloadParams objDownloadParams = (DownloadParams)e.userToken;
                objDownloadParams.TotalByte = e.TotalBytesToReceive;
                objDownloadParams.ReceivedByte = e.BytesReceived;
                double dPercentage = (((double)objDownloadParams.ReceivedByte / (double)objDownloadParams.TotalByte) * 100);
                SetupDownloadPercentage = Convert.ToInt32(Math.Floor(dPercentage));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadProgressChanged() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Success needs the last recorded received count to equal a nonzero total. A download with
        /// no progress report keeps both at zero and counts as failure.
        /// </summary>
        void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            DownloadParams objDownloadParams = (DownloadParams)e.userToken;
            try
            {
                // Short pause before the handlers are detached and the result is judged.
                System.Threading.Thread.Sleep(100);

                _objDownloadClient.DownloadProgressChanged -= DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted -= DownloadCompleted;

                if (objDownloadParams.ReceivedByte == objDownloadParams.TotalByte && objDownloadParams.TotalByte != 0)
                {
                    OnUpdateComplete();
                }
                else
                {
                    // On failure, a lost connection gets the internet message, and any other cause
                    // gets the generic server error.
                    if (!Network.IsAvailable)
                        OnUpdateError(Properties.Resources.INTERNET_UNAVAILABLE);
                    else
                        OnUpdateError("COD500: " + Properties.Resources.ERROR_500_OTHERS);
                }
            }
            catch (Exception ex)
            {
                OnUpdateError("COD500: " + Properties.Resources.ERROR_500_OTHERS);
                HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// The application shutdown itself is left to whoever subscribes to ExitApplicationEvent.
        /// </summary>
        void ExitApplication()
        {
            EventHandler eventhandler = ExitApplicationEvent;
            if (eventhandler != null)
            {
                eventhandler(this, new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Starts a new check: resets the completion flag and ensures the installer folder exists.
        /// It then sends the current version to the server with ProcessResponse as the reply
        /// callback.
        /// </summary>
        public void CheckForAppUpgrade()
        {
            MainViewModel.Instance.PopupManager.DisplaySplashScreenMessagePopup = false;
            AppUpgradeProcessCompleted = false;
            LocalRootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\CalvivikInstaller\\Installer";
            if (!Directory.Exists(LocalRootPath))
            {
                Directory.CreateDirectory(LocalRootPath);
            }
            Action<object> processData = delegate(dynamic dynObj)
            {
                ProcessResponse(dynObj);
            };
            Assembly objAssembly = Assembly.GetExecutingAssembly();
            string strVersion = objAssembly.GetName().Version.Major + "." + objAssembly.GetName().Version.Minor + "." + objAssembly.GetName().Version.Build;

            ServiceManager.Instance.ValidateLatestAppVersionFromServer(strVersion, processData);
        }
    }
}
