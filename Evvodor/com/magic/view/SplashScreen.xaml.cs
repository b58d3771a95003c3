/*
 * Splash window that refuses to close until AllowClosing(true) is called, binds a message popup, a
 * progress bar and message text to MainViewModel.Instance.PopupManager, and handles the
 * app-upgrade prompt. The constructor wires events first and bindings second, then starts an
 * upgrade check only when the config reports an upgrade and the network is available. The upgrade
 * view model's confirmation event shows a Yes/Not now message: Yes starts the download, while No
 * or an installer download error raises the static ShowViewEvent so listeners can show the main
 * view. App's ReleaseEventsOnAppExit event undoes every subscription made here.
 */
using evranex.com.magic.converter;
using evranex.com.magic.vm;
using evranex.com.utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace evranex.com.magic.view
{

    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Read by the Closing handler; while it is false, every close attempt is cancelled,
        /// including the user's.
        /// </summary>
        bool _bAllowClosing = false;

        public SplashScreen()
        {
            InitializeComponent();
            SetEvents();
            SetBindings();

            // SetEvents has already run, so the handlers are in place before the check can raise
            // upgrade events.
            if (config.Config.AppUpgradeAvailable && Network.IsAvailable)
            {
                AppUpgrade.Instance.CheckForAppUpgrade();   
            }            
        }

        public void ShowWindow()
        {
            // Setting Topmost briefly brings the window to the front when shown, and clearing it
            // lets other windows cover it afterwards.
            Topmost = true;
            Show();
            Topmost = false;
        }

        public void AllowClosing(bool bAllow)
        {
            _bAllowClosing = bAllow;
        }

        /// <summary>
        /// Implementing events
        /// </summary>
        private void SetEvents()
        {
            this.Closing += SplashScreen_Closing;

            MainViewModel.Instance.AppUpgradeVM.AppUpgradeConfirmationFromUser += AppUpgradeConfirmationFromUser;
            MainViewModel.Instance.AppUpgradeVM.ExitApplicationEvent += ExitApplication;
            AppUpgrade.Instance.OnInstallerDownloadError += OnInstallerDownloadError;            
            App.ReleaseEventsOnAppExit += App_ReleaseEventsOnAppExit;
        }

        /// <summary>
        /// Binding UI to properties
        /// </summary>
        private void SetBindings()
        {
            MessagePopUp.SetBinding(Grid.VisibilityProperty, CommonUtil.GetBinding("DisplaySplashScreenMessagePopup", new BoolToVisibilityConverter(), MainViewModel.Instance.PopupManager, enums.PropertyType.VISIBILITY));
            pbReaderDownloadSatus.SetBinding(System.Windows.Controls.ProgressBar.ValueProperty, CommonUtil.GetBinding("SplashScreenProgressBarValue", MainViewModel.Instance.PopupManager, enums.PropertyType.DOUBLE));
            TxtMessage.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("SplashScreenPopupMessage", MainViewModel.Instance.PopupManager, enums.PropertyType.STRING));
        }

        private void SplashScreen_Closing(object sender, CancelEventArgs e)
        {
            if (!_bAllowClosing)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Method to show confirmation message when user confirmed to start the process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppUpgradeConfirmationFromUser(object sender, EventArgs e)
        {
            // Custom button labels are set and registered before ShowMessage, and Unregister runs
            // only after ShowMessage returns.
            MessageBoxManager.Yes = Properties.Resources.YES_TEXT;
            MessageBoxManager.No = Properties.Resources.NOT_NOW_CONTENT_TEXT;
            MessageBoxManager.Register();

            // Yes button clicked, start app upgrade
            Action trueDelegate = () =>
            {
                // Ends the WinForms message loop before the installer download begins.
                System.Windows.Forms.Application.Exit();
                AppUpgrade.Instance.Download();
            };

            // No button clicked, discard the upgrade and show the view
            Action falseDelegate = () =>
            {
                // Declining records the discard and then continues to the main view.
                AppUpgrade.Instance.AppUpgradeDiscarded();
                this.ShowView();
            };

            CommonUtil.ShowMessage(Properties.Resources.APP_UPGRADE_USER_CONFIRMATION_MSG_TEXT, MessageBoxButton.YesNo, trueDelegate, falseDelegate);

            MessageBoxManager.Unregister();
        }

        public static event EventHandler ShowViewEvent;

        private void ShowView()
        {
            // Copying the static event to a local means an unsubscribe between the null check and
            // the call cannot lead to invoking null.
            EventHandler showViewEvent = ShowViewEvent;
            if (showViewEvent != null) showViewEvent(this, new EventArgs());
        }

        #region Methods
        private void OnInstallerDownloadError(object sender, EventArgs e)
        {
            // Flags the upgrade process as finished, so startup proceeds to the main view as if no
            // upgrade had been offered.
            AppUpgrade.Instance.AppUpgradeProcessCompleted = true;            
            this.ShowView();
        }

        private void ExitApplication(object sender, EventArgs e)
        {
            // Ends the process at once with exit code 0, skipping the normal window shutdown.
            Environment.Exit(0);
        }

        private void App_ReleaseEventsOnAppExit(object sender, EventArgs e)
        {
            // Once Closing is detached, nothing cancels closing, so the window can close during
            // app exit.
            this.Closing -= SplashScreen_Closing;            
            MainViewModel.Instance.AppUpgradeVM.AppUpgradeConfirmationFromUser -= AppUpgradeConfirmationFromUser;
            MainViewModel.Instance.AppUpgradeVM.ExitApplicationEvent -= ExitApplication;
            AppUpgrade.Instance.OnInstallerDownloadError -= OnInstallerDownloadError;            
            App.ReleaseEventsOnAppExit -= App_ReleaseEventsOnAppExit;
        }
        #endregion
    }
}
