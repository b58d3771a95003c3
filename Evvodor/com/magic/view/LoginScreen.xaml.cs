/*
 * Code-behind for the login view. Once loaded, it binds the register, forgot-password and Clever
 * login controls' visibility to ComponentVisibilityManager.Instance, picks a 4:3 or 16:9
 * background from the main window's size and hooks the view model's events. The PasswordBox and
 * the view model's Password property are kept in step by two handlers. Touching the username or
 * password box starts TabTip and places the login grid at the top in landscape or the center in
 * portrait, and display changes reapply that placement while TabTip runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using evranex.com.magic.config;
using evranex.com.utils;
using evranex.com.magic.vm;
using MvvmFoundation.Wpf;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using evranex.com.magic.converter;
using evranex.com.magic.enums;
using FocusVMLib;
using System.Windows.Input;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for LoginScreen.xaml
    /// </summary>
	public partial class LoginScreen : UserControl
    {
        /// <summary>
        /// Taken from DataContext in OnUserControlLoaded; the password and focus handlers use it,
        /// so they depend on that load having run first.
        /// </summary>
        private LoginVM _objLoginVM = null;
        public LoginScreen()
        {
            InitializeComponent();
        }
        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // One converter serves all three bindings; false maps to Collapsed, so hidden
                // items take no layout space.
                BoolToVisibilityConverter boolConverter = new BoolToVisibilityConverter();
                boolConverter.Value_False = Visibility.Collapsed;

                WPRegisterNewUser.SetBinding(WrapPanel.VisibilityProperty, CommonUtil.GetBinding("ShowRegisterNewUser", boolConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
                WPForgotPassword.SetBinding(WrapPanel.VisibilityProperty, CommonUtil.GetBinding("ShowForgotPassword", boolConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
                CleverLogin.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("CleverLogInVisibility", boolConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));

                BitmapImage objBackgroundImage = new BitmapImage();

                objBackgroundImage.BeginInit();
                objBackgroundImage.CreateOptions = BitmapCreateOptions.DelayCreation;
                // The image decodes at the main window's current size, with Convert.ToInt32
                // rounding the double sizes to whole pixels.
                objBackgroundImage.DecodePixelWidth = Convert.ToInt32(Application.Current.MainWindow.ActualWidth);
                objBackgroundImage.DecodePixelHeight = Convert.ToInt32(Application.Current.MainWindow.ActualHeight);

                // Example: a 1024x768 window gives 1024/768, which equals 4/3 exactly as doubles,
                // so the 4:3 image loads; 1366x768 gives about 1.78 and takes the 16:9 branch, as
                // does every other ratio.
                double widthToheightRatio = Convert.ToDouble(objBackgroundImage.DecodePixelWidth) / Convert.ToDouble(objBackgroundImage.DecodePixelHeight);
                double widthToheightBenchmark = (double)4 / 3;

                if (widthToheightRatio == widthToheightBenchmark)
                {
                    objBackgroundImage.StreamSource = CommonUtil.GetImageStreamFromAppResources(Config.LoginScreenPath4By3);
                }
                else //16:9 can be anything else
                {
                    objBackgroundImage.StreamSource = CommonUtil.GetImageStreamFromAppResources(Config.LoginScreenPath16By9);
                }

                // BitmapImage accepts its source and decode settings only between BeginInit and
                // EndInit.
                objBackgroundImage.EndInit();

                MainGrid.Background = new ImageBrush(objBackgroundImage);
                // If DataContext is null or not a LoginVM, these lines throw, the catch logs it,
                // and the handlers stay unhooked.
                _objLoginVM = (LoginVM)this.DataContext;
                _objLoginVM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
                _objLoginVM.MoveFocus += new EventHandler<MoveFocusEventArgs>(OnMoveFocus);
                // Initial focus goes to the username box only when both flags are true.
                if (Config.ReadOnlyMode && ComponentVisibilityManager.Instance.ShowLoginScreen)
                {
                    txtUsername.Focus();
                }   

                // The heading reuses the forgot-password resource text with every question mark
                // removed.
                TxtForgotPasswordHeading.Text = Properties.Resources.FORGOT_PASSWORK_TEXT.Replace("?", "");
				// Lets the grid placement follow rotation or resolution changes while TabTip is
				// running.
				Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            }
            catch (Exception exc)
            {
                // A failure in any setup step is only logged, and the steps after it are skipped.
                HandleException.ExceptionLogging(Config.LogFile,
                "LoginScreen, OnUserControlLoaded() " + exc.Message, string.Empty, Config.WriteLog);
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Copies a Password value raised by the view model into the PasswordBox, whose
            // Password is not a bindable property.
            if (e.PropertyName == "Password")
            {
                txtPwd.Password = _objLoginVM.Password;
            }
        }
        private void OnMoveFocus(object sender, MoveFocusEventArgs e)
        {
            // Any other property name leaves focus unchanged.
            if(e.FocusedProperty=="Password")
            {
                txtPwd.Focus();
            }
            else if (e.FocusedProperty == "UserName")
            {
                txtUsername.Focus();
            }
            else if (e.FocusedProperty == "UserNameEmailId")
            {
                TxtUsernameEmailId.Focus();
            }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // The view model receives the typed text with a leading '*'; for example, 'abc'
            // becomes '*abc'.
            _objLoginVM.Password = "*" + txtPwd.Password;
        }

        private void txtPwd_TouchUp(object sender, TouchEventArgs e)
        {
            DisplayKeyBoard();
        }

        private void txtUsername_TouchUp(object sender, TouchEventArgs e)
        {
            DisplayKeyBoard();
        }

		private void DisplayKeyBoard()
		{
			try
			{
				// A primary screen taller than wide (portrait) centers the login grid; otherwise
				// the grid moves to the top.
				if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
				{
					this.GrdLogIn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				}
				else
				{
					this.GrdLogIn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
				}

				// The empty catch swallows any failure here, such as the executable being absent;
				// Close only releases this Process object, not the started program.
				System.Diagnostics.Process objProcess = System.Diagnostics.Process.Start("C:\\Program Files\\Common Files\\Microsoft Shared\\ink\\TabTip.exe");
				objProcess.CloseMainWindow();
				objProcess.Close();
			}
			catch
			{
			}
		}
        /// <summary>
        /// Kills every running TabTip process; an exception ends the loop silently.
        /// </summary>
        private void HideKeyBoard()
        {
            try
            {
                Process[] objTabTipProcesses = Process.GetProcessesByName("TabTip");
                foreach (Process objProcess in objTabTipProcesses)
                {
                    objProcess.Kill();
                    objProcess.Dispose();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// A stylus lift anywhere on the main grid recenters the login grid.
        /// </summary>
        private void MainGrid_StylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            GrdLogIn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        /// <summary>
        /// Clears every login and forgot-password message and error flag on LoginVM.Instance before
        /// showing the panel, so no state from earlier attempts appears.
        /// </summary>
        private void TxtForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            LoginVM.Instance.LogInErrorMsg = string.Empty;
            LoginVM.Instance.LogInErrorVisibililty = false;
            LoginVM.Instance.UserErrorVisibililty = false;
            LoginVM.Instance.PasswordErrorVisibililty = false;
            LoginVM.Instance.UserNameEmailId = string.Empty;
            LoginVM.Instance.ForgotPasswordErrorMsg = string.Empty;
            LoginVM.Instance.ForgotPasswordErrorVisibility = false;
            LoginVM.Instance.ForgotPasswordSuccessMsg = string.Empty;
            LoginVM.Instance.ForgotPasswordSuccessVisibility = false;

            LoginVM.Instance.ForgotPasswordVisibility = true;
            TxtUsernameEmailId.Focus();
        }

        /// <summary>
        /// Closes the forgot-password panel and returns focus to the username box; Button_TouchUp
        /// does the same for touch.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            LoginVM.Instance.ForgotPasswordVisibility = false;
            txtUsername.Focus();
        }

        private void Button_TouchUp(object sender, TouchEventArgs e)
        {
            LoginVM.Instance.ForgotPasswordVisibility = false;
            txtUsername.Focus();
        }
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			try
			{
				Process[] objTabTipProcesses = Process.GetProcessesByName("TabTip");
				// Placement is recomputed only while a TabTip process exists, using the same
				// portrait/landscape rule as DisplayKeyBoard.
				if (objTabTipProcesses.Length > 0)
				{
					if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
					{
						this.GrdLogIn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
					}
					else
					{
						this.GrdLogIn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					}
				}
			}
			catch
			{
			}
		}
    }
}
