/*
 * A WPF shelf screen that wires its buttons and app-wide events when it loads. After login it puts
 * a view and header that depend on the user type into its grids and removes them again on logout.
 * Each component-change event shows or hides the user view, search box and navigation buttons. The
 * two fields below hold the login content so that logout can remove exactly what login added.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.view.externalComponents;
using evranex.com.magic.vm;
using evranex.com.utils;
using evranex.Properties;

namespace evranex.com.magic.view
{
    public partial class ShelfView : UserControl, IComponentConnector
    {
        #region Member variables

        private UserControl _objBaseView;
        private UserControl _objUserHeaderPanel;

        /// <summary>
        /// Last component shown, so that a repeated event for the same component changes nothing.
        /// </summary>
        private Component _objSelectedComponent;

        #endregion

        #region Constructor

        public ShelfView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Subscribes to events and then starts login. The login step must come after the
        /// LoginSuccess subscription, or a persistent or skipped login could finish before
        /// OnLoginSuccess is attached.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Branding.MouseDown += ShowShelfView;
            LibraryButton.Click += ShowShelfView;

            MainViewModel.Instance.LoginManager.LoginSuccess += OnLoginSuccess;
            MainViewModel.Instance.LoginManager.OnLogout += OnLogout;
            ComponentViewManager.ShowComponentEvent += CommonEventHandler_ShowComponentEvent;

            LoginVM.Instance.OnCleverLogInButtonClick += OnCleverLogInButtonClick;

            // Login goes ahead when no upgrade is available, when the upgrade has finished, or
            // when the network is down. It waits only while an upgrade is pending and the network
            // is up.
            if ((Config.AppUpgradeAvailable && AppUpgrade.Instance.AppUpgradeProcessCompleted) || !Config.AppUpgradeAvailable || !Network.IsAvailable)
            {
                // In read-only mode login is skipped; otherwise a saved login is checked.
                if (Config.ReadOnlyMode)
                {
                    LoginVM.Instance.SkipLogin.Execute(null);
                }
                else
                {
                    MainViewModel.Instance.CheckPersistentLogIn();
                }
            }
            txtDashboardTitle.Text = global::evranex.Properties.Resources.DASHBOARD_ICON_TEXT;
            txtLibraryTitle.Text = global::evranex.Properties.Resources.LIBRARY_ICON_TEXT;
            txtBranding.Text = Config.ApplicationName;

        }

        private void OnLoginSuccess(object sender, EventArgs e)
        {
            // Any user type other than LEARNER or ANONYMOUS gets the teacher view and header.
            switch (MainViewModel.Instance.LoginManager.UserInfo.Type)
            {
                case UserType.LEARNER:

                    AddPrimaryView(new StudentView(), MainViewModel.Instance);
                    AddHeaderControl(new LearnerHeaderPanel(), MainViewModel.Instance);
                    break;

                case UserType.ANONYMOUS:

                    AddPrimaryView(new AnonymousUserView(), MainViewModel.Instance);

                    if (ComponentVisibilityManager.Instance.ShowLoginScreen)
                        AddHeaderControl(new AnonymousUserHeaderPanel(), MainViewModel.Instance);
                    break;

                default:

                    AddPrimaryView(new TeacherAndSAView(), MainViewModel.Instance);
                    AddHeaderControl(new TeacherAndSAHeaderPanel(), MainViewModel.Instance);
                    break;
            }
        }

        /// <summary>
        /// The view is kept in _objBaseView so that OnLogout can remove it. The search box shows
        /// only if the visibility manager allows it.
        /// </summary>
        private void AddPrimaryView(UserControl objView, object objDataContext)
        {
            _objBaseView = objView;
            objView.DataContext = objDataContext;
            UserViewGrid.Children.Add(objView);

            UserViewGrid.Visibility = Visibility.Visible;
            SearchGrid.Visibility = ComponentVisibilityManager.Instance.SearchVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AddHeaderControl(UserControl objHeaderControls, object objDataContext)
        {
            _objUserHeaderPanel = objHeaderControls;
            objHeaderControls.DataContext = objDataContext;
            // Puts the header in the last column of Header; with three columns it goes to column
            // index 2.
            Grid.SetColumn(objHeaderControls, Header.ColumnDefinitions.Count - 1);
            Header.Children.Add(objHeaderControls);
        }

        /// <summary>
        /// Undoes AddPrimaryView and AddHeaderControl. The cursor is reset because the non-shelf
        /// branch sets Branding to a hand cursor.
        /// </summary>
        private void OnLogout(object sender, EventArgs e)
        {
            UserViewGrid.Children.Remove(_objBaseView);
            Header.Children.Remove(_objUserHeaderPanel);

            _objBaseView = null;
            _objUserHeaderPanel = null;
            Branding.Cursor = Cursors.Arrow;
        }

        private void OnCleverLogInButtonClick(object sender, EventArgs e)
        {
            LibraryButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Ignores an event for the component already recorded in _objSelectedComponent, so
        /// handlers that fire twice don't reapply the same state.
        /// </summary>
        private void CommonEventHandler_ShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            if (_objSelectedComponent == e.Type) return;

            _objSelectedComponent = e.Type;

            switch (e.Type)
            {

                // On the shelf, the user view is shown and the Library and Home buttons are
                // hidden, because the user is already home. The admin panel is marked closed.
                case (Component.SHELF):
                    Branding.Cursor = Cursors.Arrow;
                    UserViewGrid.Visibility = Visibility.Visible;
                    SearchGrid.Visibility = ComponentVisibilityManager.Instance.SearchVisible ? Visibility.Visible : Visibility.Collapsed;
                    LibraryButton.Visibility = Visibility.Collapsed;
                    HomeButton.Visibility = Visibility.Collapsed;

                    AdminPanelManager.Instance.IsAdminPanelOpen = false;

                    if (Config.ShowSync)
                        ComponentVisibilityManager.Instance.SyncVisibility = true;

                    break;

                // Any other component hides the shelf content and shows the Library button.
                // Branding gets a hand cursor because clicking it returns to the shelf.
                default:
                    SearchGrid.Visibility = Visibility.Collapsed;
                    UserViewGrid.Visibility = Visibility.Collapsed;
                    LibraryButton.Visibility = Visibility.Visible;

                    Branding.Cursor = Cursors.Hand;

                    // Home is shown only while the admin panel is open.
                    if (AdminPanelManager.Instance.IsAdminPanelOpen)
                        HomeButton.Visibility = Visibility.Visible;

                    break;
            }
        }

        /// <summary>
        /// Handles both Branding.MouseDown and LibraryButton.Click, so it takes plain EventArgs.
        /// While a Clever login is in progress, a click only closes that screen. Otherwise it
        /// closes an open assessment viewer and refreshes the count.
        /// </summary>
        private void ShowShelfView(object sender, EventArgs e)
        {
            if (LoginVM.Instance.ProcessingCleverLogIn)
            {
                LoginVM.Instance.HideCleverLogInScreen();
            }
            else
            {
                if (AssessmentManager.Instance.AssessmentViewerVisible)
                {
                    AssessmentManager.Instance.AssessmentViewerVisible = false;

                    AssessmentManager.Instance.GetCount();
                }
            }

            // Anonymous (guest) users never return to the shelf from here, though the steps above still run.
            if (LoginVM.Instance.UserInfo.Type != UserType.ANONYMOUS)
                ComponentViewManager.ShowComponent(Component.SHELF);
        }

        private void ShowAdminPanel(object sender, RoutedEventArgs e)
        {
            AdminPanelManager.Instance.OpenAdminPanel();
        }

        #endregion

        /// <summary>
        /// Every key release in the search box runs the search command, not just Enter.
        /// </summary>
        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            ProductsViewModel.Instance.SearchClick.Execute(null);
        }

        private void txtSearch_TouchUp(object sender, TouchEventArgs e)
        {
            DisplayKeyBoard();
                   
        }

        /// <summary>
        /// Touching the search box starts the Windows touch keyboard. Close only releases this
        /// process handle. Any exception, such as a missing executable, is ignored, so the search
        /// box works without it.
        /// </summary>
        private void DisplayKeyBoard()
        {
            try
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(@"C:\Program Files\Common Files\Microsoft Shared\ink\TabTip.exe");
                process.CloseMainWindow();
                process.Close();
            }
            catch { }
        }

    }
}
