using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using evranex.com.magic.config;
using evranex.com.magic.vm;
using evranex.instancemanager;

namespace evranex.com.magic.view
{
    /// <summary>
    /// The main window. App creates it and sets its DataContext to MainViewModel.
    /// </summary>
    public partial class MainView : Window
    {
        #region Member variables

        private AppCloseProgress _objAppCloseProgress;
        private bool _bAllowClosing = false;
        private int _iDownloadsAtClosing;

        #endregion

        #region Constructor

        public MainView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A second instance broadcasts SingleInstance.WM_SHOWFIRSTINSTANCE; the hook brings this
        /// window forward.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // Config.xml has been read by now (MainViewModel, the DataContext).
            Title = Config.ApplicationName;

            HwndSource objSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            objSource.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int iMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            if (iMsg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Maximized;
                }
                // Topmost is set only for a moment, to bring the window to the front.
                Topmost = true;
                Activate();
                Topmost = false;
                bHandled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// With downloads running, closing waits: AppCloseProgress shows while they are cancelled,
        /// and the window closes once ProductsDownloadCancelled reports that none is left.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_bAllowClosing || !ProductsViewModel.Instance.IsAnyDownloadInProgress)
            {
                return;
            }

            e.Cancel = true;
            if (_objAppCloseProgress != null)
            {
                return;
            }

            _iDownloadsAtClosing = ProductViewModel.TotalProductsDownloading;
            _objAppCloseProgress = new AppCloseProgress();
            _objAppCloseProgress.Owner = this;
            _objAppCloseProgress.ShowWindow();

            ProductViewModel.TotalProductsDownloadingCountChanged += OnDownloadingCountChanged;
            ProductsViewModel.Instance.ProductsDownloadCancelled += OnProductsDownloadCancelled;
            ProductsViewModel.Instance.CancelAllDownloads(true);
        }

        private void OnDownloadingCountChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_objAppCloseProgress != null && _iDownloadsAtClosing > 0)
                {
                    _objAppCloseProgress.UpdateProgressbar((_iDownloadsAtClosing - ProductViewModel.TotalProductsDownloading) * 100 / _iDownloadsAtClosing);
                }
            }));
        }

        private void OnProductsDownloadCancelled(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ProductViewModel.TotalProductsDownloadingCountChanged -= OnDownloadingCountChanged;
                ProductsViewModel.Instance.ProductsDownloadCancelled -= OnProductsDownloadCancelled;

                _objAppCloseProgress.UpdateProgressbar(100);
                _objAppCloseProgress.AllowClosing(true);
                _objAppCloseProgress.Close();
                _objAppCloseProgress = null;

                _bAllowClosing = true;
                Close();
            }));
        }

        #endregion
    }
}
