/*
 * Shows a popup user menu whose items close the popup first and then act. An item logs out through
 * the login manager, opens About or Privacy policy as a modal dialog owned by the main window, or
 * raises the static language event. The constructor subscribes to LibrarySection's static close
 * event so the popup can be closed from elsewhere, and Unloaded removes that subscription. On
 * Loaded the greeting is bound to the user's first name, and menu items are shown or collapsed
 * from configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    /// <summary>
    /// The learner's user menu: language, About, Privacy policy and log out. The learner
    /// counterpart of TeacherAndSAUserInfo.
    /// </summary>
    public partial class LearnerLogoutPopup : UserControl
    {
        /// <summary>
        /// Static, like TeacherAndSAUserInfo.ShowMultiLanguagePopUpEvent; MultiLanguagePopUp listens.
        /// </summary>
        public static event EventHandler ShowMultiLanguagePopUpEvent;

        public LearnerLogoutPopup()
        {
            InitializeComponent();
            // The event is static, so this handler keeps the control reachable from LibrarySection
            // until UserControl_Unloaded removes it.
            LibrarySection.CloseUserLogOutPopUp += new EventHandler(LibrarySection_CloseUserLogOutPopUp);
        }

        private void ShowPopup(object sender, MouseButtonEventArgs e)
        {
            LogoutPopup.IsOpen = true;
        }

        private void Logout(object sender, MouseButtonEventArgs e)
        {
            LogoutPopup.IsOpen = false;
            MainViewModel.Instance.LoginManager.Logout();
        }

        private void ShowAboutBox(object sender, MouseButtonEventArgs e)
        {
            LogoutPopup.IsOpen = false;
            AboutBox objAboutBox = new AboutBox();
            objAboutBox.Owner = Application.Current.MainWindow;
            // With the main window as Owner the dialog stays in front of it; ShowDialog blocks
            // until the dialog is closed.
            objAboutBox.ShowDialog();
        }

        private void ShowPrivacyPolicy(object sender, MouseButtonEventArgs e)
        {
            LogoutPopup.IsOpen = false;
            PrivacyPolicy objPPBox = new PrivacyPolicy();
            objPPBox.Owner = Application.Current.MainWindow;
            objPPBox.ShowDialog();
        }

        private void ShowMultiLanguagePopUp(object sender, MouseButtonEventArgs e)
        {
            LogoutPopup.IsOpen = false;
            // The null check skips raising the event when no listener is attached.
            if (ShowMultiLanguagePopUpEvent != null)
                ShowMultiLanguagePopUpEvent(this, new EventArgs());
        }

        private void LibrarySection_CloseUserLogOutPopUp(object sender, EventArgs e)
        {
            LogoutPopup.IsOpen = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindingBase oBinding = CommonUtil.GetBinding("FirstName", LoginVM.Instance.UserInfo, PropertyType.STRING);
            // The greeting resource is placed before the {0} placeholder, which the binding fills
            // with FirstName.
            oBinding.StringFormat = Properties.Resources.HELLO_TEXT + " {0}";
            HelloUser.SetBinding(TextBlock.TextProperty, oBinding);

            MultiLanguageMenuOption.Visibility = ComponentVisibilityManager.Instance.MultiLanguageVisibility ? Visibility.Visible : Visibility.Collapsed;
            AboutBoxOption.Visibility = Config.ShowAboutBox ? Visibility.Visible : Visibility.Collapsed;
            PrivacyPolicyOption.Visibility = Config.ShowPrivacyPolicy ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method and instance compares equal, so this removes the
            // one added in the constructor.
            LibrarySection.CloseUserLogOutPopUp -= new EventHandler(LibrarySection_CloseUserLogOutPopUp);
        }
    }
}
