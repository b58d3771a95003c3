/*
 * Loads the saved profile picture, scales it to fit a 480-unit box, and lets the user drag a
 * rectangle over it with the mouse. Mouse down starts a selection and captures the mouse, mouse
 * move stretches the rectangle, and mouse up ends it, with every point clamped to the shown image.
 * OK maps the rectangle back to image pixels by dividing by the display scale and rejects areas
 * under 200 pixels on a side. It then writes the crop as PNG and runs the upload command. The
 * _dScale set in Window_Loaded ties screen coordinates to pixels.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using evranex.com.magic.config;
using evranex.com.magic.vm;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for ImageCropper.xaml: shows the chosen profile picture
    /// (UserProfileImage.png), lets the user drag a crop area over it, saves the area as
    /// UserProfileImageToUpload.png and uploads it through WebCamManager.
    /// </summary>
    public partial class ImageCropper : Window
    {
        #region Properties

        /// <summary>
        /// Largest side, in screen units, the picture is shown with.
        /// </summary>
        private const double MAX_DISPLAY_SIZE = 480;

        /// <summary>
        /// Smallest crop area, in image pixels (see CROP_IMAGE_AREA_ERROR).
        /// </summary>
        private const int MIN_CROP_SIZE = 200;

        /// <summary>
        /// Null until Window_Loaded succeeds; BtnOk_Click does nothing while it is null.
        /// </summary>
        private BitmapImage _objBitmap;
        /// <summary>
        /// Display size divided by pixel size, at most 1; screen units are divided by it to get
        /// image pixels.
        /// </summary>
        private double _dScale = 1;
        /// <summary>
        /// Where the drag started, in display units on the image; the rectangle always spans from
        /// here to the current point.
        /// </summary>
        private Point _objStartPoint;
        /// <summary>
        /// True only between a left-button press and its release, so moving the mouse without a
        /// press does not resize the rectangle.
        /// </summary>
        private bool _bSelecting;

        #endregion

        #region Constructor

        public ImageCropper()
        {
            InitializeComponent();
            BtnCancel.Content = evranex.Properties.Resources.CANCEL_BUTTON_TEXT;
        }

        #endregion

        #region Event Handler Method(s)

        /// <summary>
        /// Loads the picture into memory (so the file is not kept locked) and sizes it to fit.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string strPath = Config.UserProfileImage + @"\UserProfileImage" + CommonUtil.ConcatenateString(".", "png");
                _objBitmap = new BitmapImage();
                using (FileStream objStream = new FileStream(strPath, FileMode.Open, FileAccess.Read))
                {
                    _objBitmap.BeginInit();
                    // Set before EndInit reads StreamSource; with OnLoad the pixels are copied
                    // during EndInit, which is why the stream may be disposed right after.
                    _objBitmap.CacheOption = BitmapCacheOption.OnLoad;
                    _objBitmap.StreamSource = objStream;
                    _objBitmap.EndInit();
                }

                // Example: a 1200x800 picture gives 480/1200 = 0.4 and is shown at 480x320. A
                // 300x200 picture gives 1.6, which is capped at 1, so small pictures are not
                // enlarged.
                _dScale = Math.Min(1, MAX_DISPLAY_SIZE / Math.Max(_objBitmap.PixelWidth, _objBitmap.PixelHeight));
                ImgProfile.Width = _objBitmap.PixelWidth * _dScale;
                ImgProfile.Height = _objBitmap.PixelHeight * _dScale;
                ImgProfile.Source = _objBitmap;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ImageCropper.Window_Loaded() " + ex.Message, ex.StackTrace, Config.WriteLog);
                // A failure to read or decode the file closes the window after logging, rather
                // than leaving an empty cropper open.
                this.Close();
            }
        }

        private void CropArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _objStartPoint = GetPointOnImage(e);
            _bSelecting = true;
            // Capture keeps MouseMove and MouseLeftButtonUp coming to CropArea when the pointer
            // leaves it, so the drag can end outside.
            CropArea.CaptureMouse();
            // Starts as a zero-size rectangle at the click point, so an earlier selection is not
            // shown while the new one begins.
            SetCropRectangle(_objStartPoint, _objStartPoint);
            RectCrop.Visibility = Visibility.Visible;
        }

        private void CropArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (_bSelecting)
            {
                SetCropRectangle(_objStartPoint, GetPointOnImage(e));
            }
        }

        private void CropArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_bSelecting)
            {
                _bSelecting = false;
                CropArea.ReleaseMouseCapture();
                // A click without moving leaves a visible 0x0 rectangle, which OK then rejects as
                // too small.
                SetCropRectangle(_objStartPoint, GetPointOnImage(e));
            }
        }

        /// <summary>
        /// Crops the selected area (the whole picture when nothing is selected), saves it as PNG
        /// and starts the upload.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_objBitmap == null)
            {
                return;
            }

            // Defaults to the whole picture. A picture under 200 pixels on either side cannot pass
            // the size check below.
            Int32Rect objCropRect = new Int32Rect(0, 0, _objBitmap.PixelWidth, _objBitmap.PixelHeight);
            if (RectCrop.Visibility == Visibility.Visible)
            {
                // Example at scale 0.4: a rectangle at left 100 with width 240 maps to x 250 and
                // width 600 pixels. The Min against PixelWidth - iX keeps rounding from running
                // past the right edge.
                int iX = (int)(Canvas.GetLeft(RectCrop) / _dScale);
                int iY = (int)(Canvas.GetTop(RectCrop) / _dScale);
                objCropRect = new Int32Rect(iX, iY,
                    Math.Min((int)(RectCrop.Width / _dScale), _objBitmap.PixelWidth - iX),
                    Math.Min((int)(RectCrop.Height / _dScale), _objBitmap.PixelHeight - iY));
            }

            if (objCropRect.Width < MIN_CROP_SIZE || objCropRect.Height < MIN_CROP_SIZE)
            {
                CommonUtil.ShowMessage(evranex.Properties.Resources.CROP_IMAGE_AREA_ERROR);
                return;
            }

            try
            {
                PngBitmapEncoder objEncoder = new PngBitmapEncoder();
                objEncoder.Frames.Add(BitmapFrame.Create(new CroppedBitmap(_objBitmap, objCropRect)));
                using (FileStream objStream = new FileStream(Config.UserProfileImage + @"\UserProfileImageToUpload" + CommonUtil.ConcatenateString(".", "png"), FileMode.Create))
                {
                    objEncoder.Save(objStream);
                }

                // Runs only after the PNG is written and its stream closed. The window closes
                // whether or not saving succeeded.
                WebCamManager.Instance.UploadProfileImage.Execute(null);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ImageCropper.BtnOk_Click() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Mouse position on the shown picture, kept inside it.
        /// </summary>
        private Point GetPointOnImage(MouseEventArgs e)
        {
            Point objPoint = e.GetPosition(ImgProfile);
            // Clamping to 0..Width and 0..Height keeps the rectangle on the picture, so the mapped
            // pixel rectangle starts inside the image.
            return new Point(Math.Max(0, Math.Min(objPoint.X, ImgProfile.Width)), Math.Max(0, Math.Min(objPoint.Y, ImgProfile.Height)));
        }

        private void SetCropRectangle(Point objFrom, Point objTo)
        {
            // Using the smaller corner and absolute sizes lets the drag go in any direction. For
            // example, dragging from (300,200) to (100,50) gives left 100, top 50 and a size of
            // 200x150.
            Canvas.SetLeft(RectCrop, Math.Min(objFrom.X, objTo.X));
            Canvas.SetTop(RectCrop, Math.Min(objFrom.Y, objTo.Y));
            RectCrop.Width = Math.Abs(objTo.X - objFrom.X);
            RectCrop.Height = Math.Abs(objTo.Y - objFrom.Y);
        }

        #endregion
    }
}
