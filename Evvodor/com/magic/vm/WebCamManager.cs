using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows;
using MvvmFoundation.Wpf;
using evranex.com.magic.config;
using evranex.com.magic.commands;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// WebCamManager class responsible for webcam images upload and fetch them
    /// </summary>
    public class WebCamManager : ObservableObject
    {
        #region Member variables

        private bool _bDisplayWebCam;
        private static WebCamManager _objInstance;
        private ServiceManager _objServiceManager;
        private bool _bProfileImageFlag;
        private List<FileUploader> _objUploaders;
        private ICommand _objUploadProfileImage;
        private bool _bProfileImageDownloadComplete;

        #endregion

        #region Events

        /// <summary>
        /// Description : An event that indicates to load the image in cs class
        /// </summary>
        public event EventHandler LoadProfileImage;

        #endregion

        #region Constructor

        /// <summary>
        /// Description : COnstructor for WebCamManager
        /// </summary>
        public WebCamManager()
        {
            // The service manager is a shared singleton, so these subscriptions live as long as it
            // does; creating a second WebCamManager adds a second set of handlers.
            _objServiceManager = ServiceManager.Instance;
            _objServiceManager.FetchProfileImageResponseReceived += new EventHandler<RestServiceResponseEventArgs>(OnFetchProfileImageResponseReceived);
            _objServiceManager.ProfileImageDownloadComplete += new EventHandler(OnProfileImageDownloadComplete);
            _objUploaders = new List<FileUploader>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Description : Property that returns a ICommand object for the user to upload the profile image
        /// </summary>
        public ICommand UploadProfileImage
        {
            get
            {
                if (_objUploadProfileImage == null)
                {
                    //Return new command                    
                    _objUploadProfileImage = new DelegateCommand(() =>
                    {
                        OnUploadProfileImageButtonClick();
                    },
                    () =>
                    {
                        return true;
                    });
                }

                return _objUploadProfileImage;
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Description : property that indicates the current WebCamManager instance
        /// </summary>
        public static WebCamManager Instance
        {
            get
            {
                // The instance is created on first use without locking, so the first access should
                // come from the UI thread.
                if (_objInstance == null)
                {
                    _objInstance = new WebCamManager();
                }

                return _objInstance;
            }
        }

        /// <summary>
        /// Description : Sets and returns flag to show the webcam icon or profile image
        /// </summary>
        public bool DisplayWebCam
        {
            get
            {
                return _bDisplayWebCam;
            }
            set
            {
                _bDisplayWebCam = value;
                RaisePropertyChanged("DisplayWebCam");
            }
        }

        /// <summary>
        /// Description : Sets and returns the flag to show default webcam icon or user profile image
        /// </summary>
        public bool ProfileImageFlag
        {
            get
            {
                return _bProfileImageFlag;
            }
            set
            {
                _bProfileImageFlag = value;
                RaisePropertyChanged("ProfileImageFlag");
            }
        }

        /// <summary>
        /// Description : Sets and returns the flag to indicate the completion of the profile image download
        /// </summary>
        public bool ProfileImageDownloadComplete
        {
            get
            {
                return _bProfileImageDownloadComplete;
            }
            set
            {
                _bProfileImageDownloadComplete = value;
                RaisePropertyChanged("ProfileImageDownloadComplete");
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Description : Method to upload the profile image to database
        /// </summary>
        public void OnUploadProfileImageButtonClick()
        {
            // The file name is fixed, so each upload sends whatever picture was last saved under
            // this name in the profile image folder.
            UploadFile(LoginVM.Instance.UserName, Config.Tenant, (Config.UserProfileImage + "\\UserProfileImageToUpload" + CommonUtil.ConcatenateString(".", "png")));
        }

        /// <summary>
        /// Description : Method to fetch the profile image to the location
        /// </summary>
        public void FetchProfileImage()
        {
            try
            {
                // The width and height are both requested as 150, the same size ConvertToImage
                // puts into its URL.
                _objServiceManager.FetchProfileImage(Config.Tenant, "150", "150", LoginVM.Instance.UserName);
            }
            catch (Exception objEx)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchProfileImage() " + objEx.Message, objEx.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Description : Method to remove the profile image from the location
        /// </summary>
        public void RemoveProfileImages()
        {
            if (!Directory.Exists(Config.UserProfileImage))
            {
                return;
            }

            DirectoryInfo objDirInfo = new DirectoryInfo(Config.UserProfileImage);

            // One file that cannot be deleted is logged and skipped, so the rest are still
            // removed.
            foreach (FileInfo objFInfo in objDirInfo.GetFiles())
            {
                try
                {
                    objFInfo.Delete();
                }
                catch (Exception objEx)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "RemoveProfileImages() " + objEx.Message, objEx.StackTrace, Config.WriteLog);
                }
            }
        }

        /// <summary>
        /// Description : Method to load the downloaded profile image
        /// </summary>
        public void LoadDownloadedProfileImage()
        {
            if (LoadProfileImage != null)
            {
                LoadProfileImage(this, new EventArgs());
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Description : Event fired when the profile image download is complete
        /// </summary>
        private void OnProfileImageDownloadComplete(object sender, EventArgs e)
        {
            // Both flags are set so the view switches from the webcam icon to the downloaded
            // picture.
            ProfileImageDownloadComplete = true;
            ProfileImageFlag = true;
        }

        /// <summary>
        /// Description : Method to upload the files to database
        /// </summary>
        private void UploadFile(string strUserName, string strTenant, string strFilePath)
        {
            StringBuilder sbUploadURL = new StringBuilder(Config.UploadProfileImageURL);
            sbUploadURL.Replace("[USERNAME]", strUserName);
            sbUploadURL.Replace("[TENANT]", strTenant);

            // The upload always sends the file as image/png, matching the fixed .png name built in
            // OnUploadProfileImageButtonClick.
            FileUploader objUploader = new FileUploader(sbUploadURL.ToString(), strFilePath, "image/png", (Hashtable)null, string.Empty);
            objUploader.UploadComplete += new EventHandler(OnUploadComplete);
            objUploader.UploadError += new EventHandler(OnUploadError);
            objUploader.Upload();
            // The uploader is kept in the list so it stays referenced until its completion or
            // error handler removes it.
            _objUploaders.Add(objUploader);
        }

        /// <summary>
        /// Description : Event fired when the profile image upload is complete
        /// </summary>
        private void OnUploadComplete(object sender, EventArgs e)
        {
            FileUploader objUploader = (FileUploader)sender;
            // Handlers are detached before the uploader is removed so the list and the events let
            // go of it together.
            objUploader.UploadComplete -= OnUploadComplete;
            objUploader.UploadError -= OnUploadError;
            _objUploaders.Remove(objUploader);
            // The new picture is fetched before the local files are cleared, and the view is told
            // to reload it right away.
            FetchProfileImage();
            if (LoadProfileImage != null)
            {
                LoadProfileImage(this, new EventArgs());
            }

            if (Directory.Exists(Config.UserProfileImage))
            {
                // Local copies are deleted after every upload, whether it succeeds or fails, so
                // the next capture starts with an empty folder.
                RemoveProfileImages();
            }
        }

        /// <summary>
        /// Description : Event fired when the profile image upload fails
        /// </summary>
        private void OnUploadError(object sender, EventArgs e)
        {
            FileUploader objUploader = (FileUploader)sender;
            objUploader.UploadComplete -= OnUploadComplete;
            objUploader.UploadError -= OnUploadError;
            _objUploaders.Remove(objUploader);

            if (Directory.Exists(Config.UserProfileImage))
            {
                RemoveProfileImages();
            }
        }

        /// <summary>
        /// Description : Event fired when the fetch profile image response is received
        /// </summary>
        private void OnFetchProfileImageResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            try
            {
                dynamic objResponse = e.Response;
                int nStatusCode = 0;
                // A non-empty response is taken to mean the server returned an error body instead
                // of an image, so the default icon is shown; an empty response shows the profile
                // image.
                if (objResponse.ToString() != string.Empty)
                {
                    // The parsed code is not used after this; if the code cannot be parsed it
                    // stays 0.
                    int.TryParse(objResponse.code.ToString(), out nStatusCode);
                    ProfileImageFlag = false;
                }
                else
                {
                    ProfileImageFlag = true;
                }
            }
            catch (Exception objEx)
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnFetchProfileImageResponseReceived() " + objEx.Message, objEx.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Description : Method to convert the profile image from binary to image
        /// </summary>
        private BitmapImage ConvertToImage(Binary binary)
        {
            StringBuilder objBuilder = new StringBuilder();
            objBuilder.Append(Config.ProfileURL);
            objBuilder.Append("?tenant=");
            objBuilder.Append(Config.Tenant);
            objBuilder.Append("&wd=150" + "&ht=150" + "&userName=");
            objBuilder.Append(LoginVM.Instance.UserName);
            return new BitmapImage(new Uri(objBuilder.ToString()));
        }

        /// <summary>
        /// Description : Method to convert image to binary
        /// </summary>
        private static byte[] ImageToBinary(string imagePath)
        {
            // The whole file is read into one array, so its length must fit in an int.
            FileStream objFileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
            byte[] bImageData = new byte[objFileStream.Length];
            objFileStream.Read(bImageData, 0, (int)objFileStream.Length);
            objFileStream.Close();
            return bImageData;
        }

        #endregion
    }
}
