using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vm.externalComponents;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using evranex.com.utils;

namespace evranex.com.magic.view.externalComponents
{
    /// <summary>
    /// Interaction logic for MReadBrowserControl.xaml
    /// </summary>
    public partial class MReadBrowserControl : UserControl
    {
        private WindowsFormsHost _objWindowsFormsHost;
        private LockScreenControler _objLockScreenControler;
        private evranex.com.magic.WindowFormAndBrowser.MReadBrowser _objBrowser;

        /// <summary>
        /// Constructor
        /// </summary>
        public MReadBrowserControl()
        {
            InitializeComponent();
            // These three handlers use _objBrowser, which is only created in UserControl_Loaded,
            // so they rely on Loaded having run.
            MReadManager.Instance.LaunchBookEvent += OnLaunchBookEvent;
            MReadManager.Instance.SaveDataEvent += SaveDataForcefully;
            MReadManager.Instance.CheckForProblematicProcessesEvent += OnCheckForProblematicProcessesEvent;
        }

        #region Event Handlers

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //event should not be wired when MReadBrowserControl is put in visue studio for design
            if (CommonUtil.DesignMode)
                return;

            // The reader is a WinForms control hosted in WPF, docked to fill its host.
            var objHost = new WindowsFormsHost();
            _objBrowser = new evranex.com.magic.WindowFormAndBrowser.MReadBrowser();
            _objBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            objHost.Child = _objBrowser;
            WFHContainer.Children.Add(objHost);

            _objBrowser.OnClose += OnClose;
            _objBrowser.AllowDataSavingChanged += OnAllowDataSavingChanged;
            _objBrowser.CheckForProblematicProcessesPropertyChanged += OnCheckForProblematicProcessesPropertyChanged;

            // The lock and unlock handlers are wired here, after the browser host is in
            // WFHContainer, so the lock overlay is added above it.
            MReadManager.Instance.DisplayBorderToLockSapphireScreen += LockSapphireScreen;
            MReadManager.Instance.HideBorderToLockSapphireScreen += UnlockSapphireScreen;
        }

        /// <summary>
        /// This method will be called when user click on Allow Data Saving check box on footer mBrowser
        /// </summary>
        private void OnAllowDataSavingChanged(object sender, EventArgs e)
        {
            MReadManager.Instance.AllowDataSavingForcefully = _objBrowser.AllowDataSavingForcefully;
        }

        /// <summary>
        /// This method will be called when user click on Check For Problematic Processes check box on footer mBrowser
        /// </summary>
        private void OnCheckForProblematicProcessesPropertyChanged(object sender, EventArgs e)
        {
            MReadManager.Instance.CheckForProblematicProcesses = _objBrowser.CheckForProblematicProcesses;
        }

        #endregion Event Handlers

        private void OnClose(object sender, EventArgs e)
        {
            ComponentViewManager.ShowComponent(Component.SHELF);
        }

        private void OnLaunchBookEvent(object sender, LaunchBookEventArgs e)
        {
            _objBrowser.Open(e.ID, e.Title, e.Type, e.Key, e.ReadSessionData,e.strReaderThemeID);
        }

        private void SaveDataForcefully(object sender, EventArgs e)
        {
            // Removing the handler before adding it keeps exactly one subscription. Without this,
            // every earlier request would raise the saved event again.
            _objBrowser.OnDataSavedForcefully -= OnDataSavedForcefully;
            _objBrowser.OnDataSavedForcefully += OnDataSavedForcefully;
            _objBrowser.ForcefullySaveData();
        }

        //This event occur when the data has been saved by the ForcefullySaveData call
        private void OnDataSavedForcefully(object sender, DataSavedForceFullyEventArgs e)
        {
            MReadManager.Instance.SendDataForcefullySavedEvent(e);
        }

        //This event occur when the we have to send the list of problematic processes list
        private void OnCheckForProblematicProcessesEvent(object sender, EventArgs ea)
        {
            ProblematicProcessesEventArgs problematicProcessesEventArgs = new ProblematicProcessesEventArgs();
            // The list is passed back through the manager rather than returned to the caller.
            problematicProcessesEventArgs.ProblematicProcessNames = _objBrowser.FindProblematicProcesses();
            MReadManager.Instance.SendGetProblematicProcessesList(problematicProcessesEventArgs);
        }

        private void LockSapphireScreen(object sender, EventArgs e)
        {
            // Invoke runs the body synchronously on the UI thread, so the manager can raise this
            // event from any thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
            {
                // When a lock is already shown, keep that overlay rather than adding another.
                if (_objWindowsFormsHost != null)
                    return;
                _objWindowsFormsHost = new WindowsFormsHost();
                _objLockScreenControler = new LockScreenControler();
                _objLockScreenControler.Dock = System.Windows.Forms.DockStyle.Fill;
                _objWindowsFormsHost.Child = _objLockScreenControler; 
                // This is added after the browser host, so it sits over the browser in the same
                // Grid cell.
                WFHContainer.Children.Add(_objWindowsFormsHost);
            }));
        }

        private void UnlockSapphireScreen(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
            {
                // When no lock is shown, or after an earlier unlock, this does nothing.
                if (_objWindowsFormsHost != null)
                {
                    _objLockScreenControler.Dispose();
                    _objWindowsFormsHost.Child = null;
                    WFHContainer.Children.Remove(_objWindowsFormsHost);
                    // Clearing the field makes a repeated unlock a no-op.
                    _objWindowsFormsHost = null;
                }
            }));
        }
    }
}
