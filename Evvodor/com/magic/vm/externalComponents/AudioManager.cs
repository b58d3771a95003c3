/*
 * Opens an audio product in the internal browser's player page. Open builds the encrypted file
 * path, using .ogg on Windows XP and .mp3 elsewhere; the .ogg is the copy AudioProductViewModel
 * creates after unzipping. It shows a wait popup, then on a background thread decrypts the file
 * through SecurityVM and stores its file URL in AudioPath. Back on the UI dispatcher, it opens the
 * player page with analytics and hides the popup.
 */
#region Namespaces

using System.Text;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

using evranex.com.magic.vm.externalComponents;
using evranex.com.utils;
using evranex.com.magic.enums;
using evranex.com.magic.config;
using evranex.com.magic.vm.Analytics;

#endregion

namespace evranex.com.magic.vm.externalComponents
{

    public class AudioManager
    {

        #region Private Members Declarations

        private static AudioManager _objInstance;
        /// <summary>
        /// Each Open call replaces this with a new worker thread.
        /// </summary>
        private Thread _objPlayAudio;

        #endregion

        #region Constructors Definitions

        /// <summary>
        /// Only the Instance getter calls this, and it throws if an instance already exists.
        /// </summary>
        private AudioManager()
        {
            if (_objInstance != null)
            {
                throw new System.InvalidOperationException("AudioManager can only be instantiated once. Please use Instance property for reference.");
            }
        }

        #endregion

        #region Public Properties Definitions

        public static AudioManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new AudioManager();
                }
                return AudioManager._objInstance;
            }
        }

        #endregion

        #region Public Function Definitions

        public void Open(string strProductID, string strProductName, string strKey, bool bRedownloaded)
        {
            StringBuilder sbProductPath = new StringBuilder();
            sbProductPath.Append(Config.ProductLocalFilePath);
            sbProductPath.Append(strProductID);
            sbProductPath.Append("/");
            sbProductPath.Append(strProductID);

            // The Windows name is compared case-insensitively against "xp" to choose the
            // extension.
            if (CommonUtil.GetWindowsName().ToLower() == "xp")
            {
                sbProductPath.Append( (CommonUtil.ConcatenateString(".","ogg")));
            }
            else
            {
                sbProductPath.Append((CommonUtil.ConcatenateString(".","mp3")));
            } 

            PopupViewModel.Instance.PopupMessage = Properties.Resources.PLEASE_WAIT_MSG;
            PopupViewModel.Instance.DisplayMessagePopup = true;
            _objPlayAudio = new Thread(delegate ()
            {
                Thread.Sleep(500);
                string strPath = SecurityVM.Instance.CreateDecryptedFile(sbProductPath.ToString(), strKey, bRedownloaded);
                AudioPath = @"file:///" + strPath.Replace(@"\", @"/");

                StringBuilder sbAudioPageURL = new StringBuilder();
                sbAudioPageURL.Append(@"file:///");
                sbAudioPageURL.Append(Config.AudioPlayerPath);

                // Browser and popup updates must run on the dispatcher thread. Invoke blocks this
                // worker until they finish.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                          new System.Action(delegate()
                                                          {
                                                              AnalyticsEnabledInternalBrowserManager.Instance.Open(sbAudioPageURL.ToString(), strProductID, strProductName, ProductType.AUDIO, Verbs.Heard);
                                                              PopupViewModel.Instance.DisplayMessagePopup = false;
                                                          }));
                _objPlayAudio.Abort();
            });
            _objPlayAudio.Start();
        }
        /// <summary>
        /// Written by the worker thread before the player page opens, and holds the path from the
        /// most recent Open call.
        /// </summary>
        public string AudioPath;

        #endregion
    }

}
