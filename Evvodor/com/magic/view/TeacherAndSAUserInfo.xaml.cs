/*
 * Runs the signed-in user's menu. The menu shows a greeting bound to the user's first name and a
 * popup with entries for logout, the account panel, the about box and the privacy policy. Each
 * entry that opens other UI closes the popup first. The popup can also be closed from outside
 * through LibrarySection's event, and the language popup request is passed on through a static
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using evranex.com.magic.config;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for TeacherAndSAUserInfo.xaml
    /// </summary>
    public partial class TeacherAndSAUserInfo : UserControl
    {

        /// <summary>
        /// Static, so one subscription hears clicks from every instance. The clicked control is the
        /// sender.
        /// </summary>
        public static event EventHandler ShowMultiLanguagePopUpEvent;
       

        public TeacherAndSAUserInfo()
        {
            InitializeComponent();
            // Lets LibrarySection close this popup. The handler is removed again in
            // UserControl_Unloaded.
            LibrarySection.CloseUserLogOutPopUp += new EventHandler(LibrarySection_CloseTeacherAndSAUserLogOutPopUp);
        }

        private void ShowPopup(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LogoutPopup.IsOpen = true;
        }

        private void Logout(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainViewModel.Instance.LoginManager.Logout();
        }

        private void OpenAccountPanel(object sender, RoutedEventArgs e)
        {
            // The popup is closed before the panel opens, so it does not stay open over the panel.
            LogoutPopup.IsOpen = false;
            AccountPanelManager.Instance.OpenAccountPanel();    
        }

		private void ShowAboutBox(object sender, RoutedEventArgs e)
		{
			LogoutPopup.IsOpen = false;
			// Shown modally and owned by the main window. The popup was closed first, because
			// ShowDialog blocks until the box closes.
			AboutBox objAboutBox = new AboutBox();
			objAboutBox.Owner = Application.Current.MainWindow;
			objAboutBox.ShowActivated = true;
			objAboutBox.ShowDialog();
		}

        private void ShowPrivacyPolicy(object sender, RoutedEventArgs e)
        {
            LogoutPopup.IsOpen = false;
            PrivacyPolicy objPPBox = new PrivacyPolicy();
            objPPBox.Owner = Application.Current.MainWindow;
            objPPBox.ShowDialog();
        }

        private void LibrarySection_CloseTeacherAndSAUserLogOutPopUp(object sender, EventArgs e)
        {
            LogoutPopup.IsOpen = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindingBase oBinding = CommonUtil.GetBinding("FirstName", LoginVM.Instance.UserInfo, PropertyType.STRING);
            // The greeting is the HELLO_TEXT resource, a space, then the bound first name. It
            // follows changes to UserInfo's FirstName.
            oBinding.StringFormat = Properties.Resources.HELLO_TEXT + " {0}";
            HelloUser.SetBinding(TextBlock.TextProperty, oBinding);

            Point topLeft = new Point();
            // The rectangle is built from the corners (-width, 0) and (0, -6), which gives a box
            // of the panel's width and 6 high. It sits just above and to the left of the placement
            // target. A panel 200 wide gives Rect(-200, -6, 200, 6).
            topLeft.X = -1 * wPanel.Width;

            Point bottomRight = new Point{Y=-6};
            Rect placementPanel = new Rect(topLeft, bottomRight);
            LogoutPopup.PlacementRectangle = placementPanel; 



            // The privacy-policy and about entries are shown only when their config flags are
            // true.
            if (Config.ShowPrivacyPolicy == true)
                PrivacyPolicy.Visibility = Visibility.Visible;
            else
                PrivacyPolicy.Visibility = Visibility.Collapsed;

			if (Config.ShowAboutBox == true)
				AboutBox.Visibility = Visibility.Visible;
			else
				AboutBox.Visibility = Visibility.Collapsed;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // If the control is loaded again, UserControl_Loaded does not rerun and the
            // popup-closing subscription is not restored, because the constructor added it only
            // once.
            this.Loaded -= new RoutedEventHandler(UserControl_Loaded);
            this.Unloaded -= new RoutedEventHandler(UserControl_Unloaded);
            LibrarySection.CloseUserLogOutPopUp -= new EventHandler(LibrarySection_CloseTeacherAndSAUserLogOutPopUp);
        }

        private void ShowMultiLanguagePopUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Raised only when there is at least one subscriber.
            if (ShowMultiLanguagePopUpEvent != null)
                ShowMultiLanguagePopUpEvent(this, new EventArgs());
        }
    }
}
