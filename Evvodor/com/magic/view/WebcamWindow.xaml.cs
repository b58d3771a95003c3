/*
 * Lets the user pick a video and audio device, shows a live webcam preview and saves one profile
 * photo. The constructor binds each combo box's selection to the webcam control's device property,
 * prepares the Config.UserProfileImage folder and selects the first device in each list.
 * Activating the window starts capture, and deactivating it stops capture and disposes the
 * control. The snapshot button copies the on-screen pixels over the preview to a PNG, closes this
 * window and opens ImageCropper as a dialog owned by the main window.
 */
using evranex.com.magic.config;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Expression.Encoder.Devices;
using WebcamControl;
using Convert = System.Convert;
using Point = System.Windows.Point;
using evranex.com.utils;
using evranex.com.magic.vm;
using System.Drawing;

namespace evranex.com.magic.view
{
    public partial class WebcamWindow
    {
        public WebcamWindow()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = Config.ApplicationName;
    
            #region --- BINDINGS -----
            // With SelectedValue as the binding source, changing a combo box selection switches
            // the control's device without any event handler.
            var videoBinding = new Binding("SelectedValue");
            videoBinding.Source = this.VideoDevicesComboBox;
            this.WebcamCtrl.SetBinding(Webcam.VideoDeviceProperty, videoBinding);

            var audioBinding = new Binding("SelectedValue");
            audioBinding.Source = this.AudioDevicesComboBox;
            this.WebcamCtrl.SetBinding(Webcam.AudioDeviceProperty, audioBinding);
            #endregion

            //Make sure the video directories exist, and create them if they don't
            string videoDirectory = Config.UserProfileImage;
            if (!Directory.Exists(videoDirectory))
            {
                Directory.CreateDirectory(videoDirectory);
            }
            // Both paths come from Config.UserProfileImage, and the block above has just created
            // the folder if it was missing, so the else branch runs on every construction and
            // earlier profile images are removed.
            string imageDirectory = Config.UserProfileImage;
            if (!Directory.Exists(imageDirectory))
            {
                Directory.CreateDirectory(imageDirectory);
            }
            else
            {
                WebCamManager.Instance.RemoveProfileImages();//Delete the previous profile photo
            }
            this.WebcamCtrl.VideoDirectory = videoDirectory;
            this.WebcamCtrl.ImageDirectory = imageDirectory;

            this.WebcamCtrl.FrameRate = 30;
            this.WebcamCtrl.FrameSize = new System.Drawing.Size(640, 480);

            var videoDevices = EncoderDevices.FindDevices(EncoderDeviceType.Video);
            var audioDevices = EncoderDevices.FindDevices(EncoderDeviceType.Audio);
            this.VideoDevicesComboBox.ItemsSource = videoDevices;
            this.AudioDevicesComboBox.ItemsSource = audioDevices;

            this.VideoDevicesComboBox.SelectedIndex = 0;
            this.AudioDevicesComboBox.SelectedIndex = 0;
        }

        private void StartCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            try{
                this.WebcamCtrl.StartCapture();
            }
            catch(Microsoft.Expression.Encoder.SystemErrorException ex)
            {
                // Only the encoder's SystemErrorException is caught here; it is logged and
                // reported to the user as the camera being in use, and any other exception leaves
                // the handler.
                HandleException.ExceptionLogging(Config.LogFile, "StartCaptureButton_Click:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
                CommonUtil.ShowMessage(Properties.Resources.WEB_CAM_IN_USE);
            }
        }

        private void StopCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WebcamCtrl.StopCapture();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "StopCaptureButton_Click:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            }            
        }

        private void StartRecordingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WebcamCtrl.StartRecording();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "StartRecordingButton_Click:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            } 
        }

        private void StopRecordingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WebcamCtrl.StopRecording();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "StopRecordingButton_Click:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            }
        }

        private void TakeSnapshotButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order matters: the photo is copied from the screen, so it must be taken
                // while the preview is still drawn, before capture stops and the window closes.
                TakeSnapshot();
                WebcamCtrl.StopCapture();
                this.Close(); // Close the webcam window

                ImageCropper objImageCroper = new ImageCropper();
                objImageCroper.Owner = Application.Current.MainWindow;
                objImageCroper.ShowDialog();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "TakeSnapshotButton_Click:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                // The snapshot button takes the window's own Visibility each time the window is
                // activated.
                TakeSnapshotButton.Visibility = this.Visibility;
                this.WebcamCtrl.StartCapture();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "Window_Activated:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            }          
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                this.WebcamCtrl.StopCapture();
                this.WebcamCtrl.Dispose();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "Window_Deactivated:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            }
        }

        /// <summary>
        /// Take photo from user
        /// </summary>
        private void TakeSnapshot() 
        {
            try
            {
                string imagesDirectory = Config.UserProfileImage;
                if (!Directory.Exists(imagesDirectory))
                {
                    Directory.CreateDirectory(imagesDirectory);
                }
                // Together with the X offset of 5 on the next lines, this skips a 5-unit strip on
                // the left of the control; for example, a Width of 320 gives a 315-wide bitmap
                // starting 5 units right of the control's left edge.
                int iWidth = (int)this.WebcamCtrl.Width - 5;
                int iHeight = (int)this.WebcamCtrl.Height;

                System.Drawing.Imaging.ImageFormat imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                // The file name is fixed, so each snapshot saves to the same path and replaces the
                // previous photo.
                string path = Config.UserProfileImage + @"\UserProfileImage" + CommonUtil.ConcatenateString(".", "png");
                Point coordenates = WebcamCtrl.PointToScreen(new Point(5, 0));
                var bitmapPosition = new System.Drawing.Point(Convert.ToInt32(coordenates.X), Convert.ToInt32(coordenates.Y));

                using (var bitmap = new Bitmap(iWidth, iHeight))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        //Copy the screen, to capture the image from the WebCam
                        g.CopyFromScreen(bitmapPosition, System.Drawing.Point.Empty, new System.Drawing.Size(iWidth, iHeight));
                    }
                    bitmap.Save(path, imageFormat);
                    bitmap.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the click handler still stops capture and
                // opens the cropper when saving fails.
                HandleException.ExceptionLogging(Config.LogFile, "TakeSnapshot:" + Environment.NewLine + ":\t" + ex.Message, "", Config.WriteLog);
            }
        }
    }
}
