/*
 * Plays an encrypted local MP4 product through a single VideoManager instance. Open checks that
 * the VLC plugin is registered and finds the product file. It then decrypts the file on a worker
 * thread into Source and, on the UI thread, records the start time, marks the product attempted
 * and shows the video component. When another component is shown while the video is visible,
 * OnShowComponentEvent reports the whole seconds watched, hides the video and deletes the
 * decrypted file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using evranex.Properties;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.model;
using Application = System.Windows.Application;
using Microsoft.Win32;
using evranex.com.magic.config;
using evranex.com.utils;
using System.Text;
using evranex.com.magic.vm.externalComponents;
using System.Threading;
using evranex.com.magic.vm;

namespace evranex.com.magic.vm.externalComponents
{
    public class VideoManager : ExternalComponent
    {       
        #region Fields
            private static VideoManager _objInstance;
            private DateTime _objStartDateTime;
            private Thread _objPlayVideo;
        #endregion

        #region Constructor
            /// <summary>
            /// Throws if an instance already exists, so Instance is the way to get one.
            /// </summary>
            private VideoManager()
                : base(Component.VIDEO)
            {
                if (_objInstance != null)
                {
                    throw new InvalidOperationException("VideoManager can be instantiated only once");
                }

                PType = ProductType.VIDEO;
                _objInstance = this;
            }
        #endregion

        #region Properties

        /// <summary>
        /// Created on first access; later reads return the same object.
        /// </summary>
        public static VideoManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new VideoManager();
                }
                return _objInstance;
            }
        }

        public string Source { get; private set; }

        #endregion

        #region Public functions
        /// <summary>
        /// Returns true as soon as the decrypting thread starts, before the video is shown. Returns
        /// false when VLC is not registered or the file is missing, after a message to the user.
        /// </summary>
        public bool Open(string strProductID, string strProductTitle, string strKey)
        {
            if (IsVLCPlayerInstalled())
            {
                ID = strProductID;
                Title = strProductTitle;
                StringBuilder sbProductPath = new StringBuilder();
                // The file sits in a folder named after the product ID and is itself named after
                // the ID, with the mp4 extension.
                sbProductPath.Append(Config.ProductLocalFilePath);
                sbProductPath.Append(strProductID);
                sbProductPath.Append("\\");
                sbProductPath.Append(strProductID);
                sbProductPath.Append(CommonUtil.ConcatenateString(".", "mp4"));
                if (File.Exists(sbProductPath.ToString()))
                {
                    PopupViewModel.Instance.PopupMessage = Resources.PLEASE_WAIT_MSG;
                    PopupViewModel.Instance.DisplayMessagePopup = true;

                    _objPlayVideo = new Thread(() =>
                    {
                        Thread.Sleep(500);
                        // Source is set on the worker thread before the Invoke below, which waits
                        // for the UI work, so the component is shown only after decryption ends.
                        Source = SecurityVM.Instance.CreateDecryptedFile(sbProductPath.ToString(),strKey,false);

                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            _objStartDateTime = DateTime.Now;

                            SetAttempted("product".ToLower());

                            ComponentViewManager.ShowComponent(Type);

                            Visible = true;
                            PopupViewModel.Instance.DisplayMessagePopup = false;
                        }));
                        _objPlayVideo.Abort();
                    });
                    _objPlayVideo.Start();
                    return true;
                }
                else
                {
                    CommonUtil.ShowMessage(Resources.UNSUPPORTED_VIDEO_FORMAT);
                }
            }
            else
            {
                AskForPlayerDownload();
            }

            return false;
        }
        #endregion

        #region OnShowComponentEvent function

        internal override void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            if (e.Type != Type && Visible)
            {
                // Only whole seconds are reported: 95.7 seconds watched gives "95".
                TimeSpan objTimeSpent = DateTime.Now.Subtract(_objStartDateTime);
                SetTimeSpent(Math.Floor(objTimeSpent.TotalSeconds).ToString(), Analytics.Verbs.Read, "product".ToLower());
                Visible = false;
                // Removes the file that Source names, which Open got from CreateDecryptedFile.
                File.Delete(Source);
            }
        }

        #endregion

        /// <summary>
        /// VLC counts as installed when the VideoLAN.VLCPlugin key exists under HKEY_CLASSES_ROOT;
        /// the key is closed at once.
        /// </summary>
        private bool IsVLCPlayerInstalled()
        {
            string strSubKey = "VideoLAN.VLCPlugin";
            RegistryKey objRegistryKey = Registry.ClassesRoot.OpenSubKey(strSubKey);
            if (objRegistryKey != null)
            {
                objRegistryKey.Close();
                return true;
            }

            return false;
        }

        private void AskForPlayerDownload()
        {            
            // Passed to the Yes/No message as its callback; it opens the VLC download page through
            // the shell.
            Action callBack = () =>
                {
                    Process.Start("http://www.videolan.org/vlc/download-windows.html");
                };

            string strMessage = Resources.SOFTWARE_REQUIRED;
            // Fills the {@missing_software} placeholder with the latest-version text followed by
            // the player's name.
            strMessage = strMessage.Replace("{@missing_software}", Resources.LATEST_VERSION_OF_TXT + "VLC Media Player");
            CommonUtil.ShowMessage(strMessage, MessageBoxButton.YesNo, callBack);
        }
    }
}
