/*
 * Shows the user's first name and profile picture, and lets the user replace the picture from a
 * webcam capture or an image file. Clicking the picture opens a Yes/No/Cancel message box with
 * relabelled buttons that picks the source. The file route copies the chosen image into the
 * profile folder and then opens the cropper. LoadProfileImage runs on Loaded, on the WebCamManager
 * LoadProfileImage event and when ProfileImageFlag changes. _bProfileImageLoaded stops a picture
 * already shown from being replaced by the default avatar.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using evranex.com.utils;
using Properties = evranex.Properties;

#endregion

namespace evranex.com.magic.view
{
    /// <summary>
    ///     Interaction logic for UserProfile.xaml
    /// </summary>
    public partial class UserProfile : UserControl
    {
        #region Properties

        /// <summary>
        /// Set once a picture has been read from disk. While it is true, a later call that finds no
        /// ready file keeps the current picture instead of showing the default avatar. Unload
        /// resets it.
        /// </summary>
        private bool _bProfileImageLoaded; 

        #endregion

        #region Constructor

        public UserProfile()
        {
            InitializeComponent();
            // This is made once per instance in the constructor, unlike the PropertyChanged
            // subscription, which is made on load and removed on unload.
            WebCamManager.Instance.LoadProfileImage += Instance_LoadProfileImage;
        }

        #endregion

        #region Action Method(s)

        /// <summary>
        ///     Handles Profile image click event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnItemClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // Without internet connection, user can't change the image
            if (!Network.IsAvailable)
            {
                CommonUtil.ShowMessage(Properties.Resources.INTERNET_UNAVAILABLE);
                return;
            }

            bool bShowFileDialog = false;

            OpenFileDialog dlg = new OpenFileDialog();

            // The Yes and No buttons of the next message box are relabelled as webcam and browse.
            // Register must come before ShowMessage and Unregister after it, so later message
            // boxes keep their normal labels.
            System.Windows.Forms.MessageBoxManager.Yes = Properties.Resources.WEB_CAM_BUTTON_TEXT;
            System.Windows.Forms.MessageBoxManager.No = Properties.Resources.BROWSE_BUTTON_TEXT;
            System.Windows.Forms.MessageBoxManager.Register();
            // Yes opens the webcam window modally over the main window, but only if it lists at
            // least one video device. Otherwise it shows the not-detected message.
            Action yesAction = delegate()
            {
                WebcamWindow objWebcamWindow = new WebcamWindow();
                if (objWebcamWindow.VideoDevicesComboBox.Items.Count > 0)
                {

                    objWebcamWindow.Owner = Application.Current.MainWindow;
                    objWebcamWindow.ShowDialog();
                }
                else
                {
                    CommonUtil.ShowMessage(Properties.Resources.WEB_CAM_NOT_DETECTED);
                    return;
                }
            };

            // No only sets up the filter and raises the flag. The file dialog opens later, after
            // the message box has closed and the labels are unregistered. Cancel runs neither
            // action, so the flag stays false and the click does nothing more.
            Action noAction = delegate()
            {
                dlg.DefaultExt = CommonUtil.ConcatenateString(".","jpg");
                dlg.Filter = "JPG Files (*.jpg)|*.jpg|JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|Bitmap Files (*.bmp)|*.bmp";
                bShowFileDialog = true;
                return;
            };

            CommonUtil.ShowMessage(Properties.Resources.WEB_CAM_OR_BROWSE, MessageBoxButton.YesNoCancel, yesAction, noAction);
            System.Windows.Forms.MessageBoxManager.Unregister();

            if (bShowFileDialog)
            {
                try
                {
                    bool? result = dlg.ShowDialog();
                    if (result == true)
                    {
                        string dirPath = Config.UserProfileImage;
                        // The copy is always named UserProfileImage.png, whatever the source
                        // extension. The overwrite flag on File.Copy replaces any earlier copy.
                        string strFileName = "UserProfileImage" + CommonUtil.ConcatenateString(".","png");

                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }

                        File.Copy(dlg.FileName, dirPath + @"\" + strFileName, true);

                        // The cropper opens only after the directory and copy steps succeed. An
                        // exception in either one skips straight to the catch.
                        ImageCropper imageCropperWindow = new ImageCropper();
                        imageCropperWindow.Owner = Application.Current.MainWindow;
                        imageCropperWindow.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the dialog, the copy or the cropper is logged with the method
                    // name. The user then sees the generic error text with the support address put
                    // in place of its placeholder.
                    HandleException.ExceptionLogging(Config.LogFile, "OnItemClick() " + ex.Message, ex.StackTrace, Config.WriteLog);
                    CommonUtil.ShowMessage(Properties.Resources.UNEXPECTED_ERROR_OTHERS.Replace("{{supportmail}}",Config.SupportEmail));
                }
            }
        }

        #endregion

        #region Event Handler Method(s)

        /// <summary>
        ///     Handles user control load event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            WebCamManager.Instance.PropertyChanged += Instance_PropertyChanged;
            UserName.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("FirstName", LoginVM.Instance.UserInfo, PropertyType.STRING));
            LoadProfileImage();
        }

        /// <summary>
        ///     Handles web cam manager property changed event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProfileImageFlag")
            {
                LoadProfileImage();
            }
        }

        private void Instance_LoadProfileImage(object sender, EventArgs e)
        {
            LoadProfileImage();
        }

        /// <summary>
        ///     Handles user control unload event
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _bProfileImageLoaded = false;
            ProfileClickable.MouseUp -= OnItemClick;
            WebCamManager.Instance.PropertyChanged -= Instance_PropertyChanged;

            Loaded -= UserControl_Loaded;
            Unloaded -= UserControl_Unloaded;
            // Together with the detached Loaded handler, this means a reload of the same instance
            // will not rebind the name or reload the image.
            System.Windows.Data.BindingOperations.ClearAllBindings(UserName);
        }

        #endregion

        #region Private Method(s)
        private void LoadProfileImage()
        {
            // The file is read only if it exists and a download has just completed or a persistent
            // login is active. Example: the file exists, no download is pending and the login is
            // not persistent, so the else branch shows the default avatar only if no picture has
            // been loaded yet.
            if (File.Exists(Config.ProfileImagePath) && (WebCamManager.Instance.ProfileImageDownloadComplete || CommonUtil._bPersistentLogIn))
            {
                try
                {
                    
                    // The bytes are read into memory first, so the bitmap decodes from the stream
                    // rather than from the file path.
                    MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(Config.ProfileImagePath));
                    BitmapImage imageBitmap = new BitmapImage();
                    imageBitmap.BeginInit();
                    imageBitmap.StreamSource = memoryStream;
                    imageBitmap.EndInit();
                    ProfileImage.Source = imageBitmap;
                    // Clearing the flag means a later call rereads the file only after another
                    // completed download or under a persistent login.
                    WebCamManager.Instance.ProfileImageDownloadComplete = false;
                    _bProfileImageLoaded = true;
                    
                }
                catch
                {
                    // An unreadable or undecodable file falls back to the default avatar and
                    // leaves _bProfileImageLoaded unchanged.
                    ProfileImage.Source = CommonUtil.GetImage("/resources/images/defaultavatar.png");
                } 
            }
            else if(!_bProfileImageLoaded)
            {
                ProfileImage.Source = CommonUtil.GetImage("/resources/images/defaultavatar.png");
            }
        }
        #endregion
    }
}
