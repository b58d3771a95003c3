using csecure.com.security;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using evranex.com.magic.enums;
using evranex.com.magic.events;

namespace evranex.com.magic.model
{
    public partial class ServiceManager
    {
        private const int RECONNECTION_FREE_BOOKS_ATTEMPTS = 30;
        private string _strUndownloadedProducts;
        private string _strDownloadedProducts;
        private string[] _arrThumbnailsToDownload;
        private int _iTotalDownloadedThumbnails;
        private int _iTotalThumbnailsToDownload;

        // FOREIGN_LIBRARY_CODE is never defined: the blocks under it are written against another
        // program's classes (UserManager, Globals, KeepLoggedInManager, LibraryWatchManager,
        // NetworkManager, DebugManager, RestService) that this application does not have, and
        // nothing calls them. They stay in the file but out of the build (see the README).
#if FOREIGN_LIBRARY_CODE
        /// <summary>
        /// It retrieves half of the buffered products list.
        /// </summary>
        /// <returns></returns>
        public string GetFreeBundle30Products()
        {
            // The count of 30 is passed through as given; how many IDs come back and what the list
            // holds is decided by UserManager.
            return UserManager.GetInstance().GetBufferedProductsIDs(30);
        }
#endif

        public event EventHandler<ProductAddedEventArgs> ProductAdded;

        /// <summary>
        /// Invokes the handler that will update the images into the PouchContainer's product locator control.
        /// </summary>
        /// <param name="argObjProductAddedEventArgs"></param>
        /// <param name="argBlnUpdatingFromNewDirectory"></param>
        public void DispatchProductAdded(ProductAddedEventArgs argObjProductAddedEventArgs, bool argBlnUpdatingFromNewDirectory)
        {
            // Handlers are only invoked when at least one is attached; with none, the
            // UpdatingFromNewDirectory flag is not written onto the arguments either.
            if (ProductAdded != null)
            {
                // The flag is set on the shared arguments object before raising, so every handler
                // sees the same value and later readers of that object see it too.
                argObjProductAddedEventArgs.UpdatingFromNewDirectory = argBlnUpdatingFromNewDirectory;
                ProductAdded(this, argObjProductAddedEventArgs);
            }
        }

        public event EventHandler<ProductInfoReceivedEventArgs> ProductsInfoReceived;

        public void DispatchProductInfoReceived(ProductInfoReceivedEventArgs argObjProductsInfoReceivedEventArgs)
        {
            if (ProductsInfoReceived != null)
            {
                ProductsInfoReceived(this, argObjProductsInfoReceivedEventArgs);
            }
        }

        /// <summary>
        /// Called when the device token response has been received from the get token request. 
        /// </summary>
        public event EventHandler<RestServiceResponseEventArgs> OnGetTokenResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> NotificationReadStatusUpdatedResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> LearnerProductsResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> NotificationsResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> UpdateProductDataResponseRecieved;
        public event EventHandler<RestServiceResponseEventArgs> SyncProductDataWithServerResponseRecieved;
        public event EventHandler<RestServiceResponseEventArgs> SubmitPollDataResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> PollGetDataResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> FetchProfileImageResponseReceived;
        public event EventHandler<RestServiceResponseEventArgs> OnMasterKeyReceived;
        public event EventHandler<RestServiceResponseEventArgs> AssignmentsDataReveived;
        public event EventHandler<SynchronizeErrorEventArgs> OnSynchronizeError;
        public event EventHandler OnSynchronizeComplete;
        public event EventHandler ProfileImageDownloadComplete;
        public event EventHandler DeleteExpiredProducts;

        public event EventHandler SavePersistentLogInData;

        public event EventHandler<LogOutEventArgs> LogOut;

        public event EventHandler HideLogInScreenEvent;
        public event EventHandler<RestServiceResponseEventArgs> GetAssessmentAssignmentCountResponseReceived;
#if FOREIGN_LIBRARY_CODE
        /// <summary>
        /// This method is responsible for calling all the download web services.
        /// </summary>
        public void DoSynchronize()
        {
            // IsDownloading acts as a guard so only one notification sync runs at a time; a call
            // made while it is true does nothing.
            if (IsDownloading == false)
            {
                // If the books tab is selected and one of the products is downloading return.
                if (Globals.Instance.MainWnd.ProductTabItem.Visibility == Visibility.Visible && UserManager.GetInstance().AnyProductIsDownloading == true)
                {
                    return;
                }
                // The flag is raised before the request is sent so a second call arriving
                // meanwhile is turned away.
                IsDownloading = true;

                // Backslashes are stripped from the serialized product lists; these locals are not
                // used further in this method.
                string strUndownloadedProducts = JsonConvert.SerializeObject(UserManager.GetInstance().GetUserUndownloadedProducts()).Replace("\\", "");
                string strDownloadedProducts = JsonConvert.SerializeObject(UserManager.GetInstance().GetUserDownloadedProducts()).Replace("\\", "");

                if (UserManager.GetInstance().LoggedInUser.GetDevice() != null)
                {
                    RestService objService = new RestService();
                    objService.ResponseReceived += OnNotificationDataResponseReceived;
                    objService.GetNotificationData(UserManager.GetInstance().LoggedInUser.GetID(), UserManager.GetInstance().LoggedInUser.GetDevice().Token);
                }
                else
                {
                    // Without a device there is no token to send, so the guard is lowered again;
                    // otherwise it would stay true and block every later sync.
                    IsDownloading = false;
                }
            }
        }

        public void SavePersistentLogIn(string argStrLogin)
        {
            if (SavePersistentLogInData != null)
            {
                try
                {
                    // CodeBase is a URI, so the "file:\" prefix left by GetDirectoryName is
                    // removed to get a plain directory path.
                    string execPath =
                        Path.GetDirectoryName(
                            System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "");
                    Uri objUri = new Uri(execPath + "\\" + Globals.LOGINDATABIN);
                    // When no saved log-in file exists yet, the handler is raised so the data gets
                    // written.
                    if (File.Exists(objUri.LocalPath) == false)
                    {
                        SavePersistentLogInData(this, EventArgs.Empty);
                    }

                    // If the policy is off and the file is still missing, the handler is raised a
                    // second time; in every other case the policy is stored for the logged-in
                    // user.
                    if (KeepLoggedInManager.GetInstance().GetPolicy(argStrLogin) == false &&
                        File.Exists(objUri.LocalPath) == false)
                        SavePersistentLogInData(this, EventArgs.Empty);
                    else
                    {
                        KeepLoggedInManager.GetInstance().SavePolicy(UserManager.GetInstance().LoggedInUser, argStrLogin);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so callers never see an exception from
                    // saving log-in data.
                    DebugManager.GetInstance().Error(ex);
                }
            }
        }
#endif

        private static ServiceManager _objInstance;
        /// <summary>
        /// The download task starts on a seperate thread.
        /// </summary>
        private Thread _thrdStartDownload;
        private csecure.com.security.SecurityManager _objContentSecurer;
        private UserType _objUserType;

#if FOREIGN_LIBRARY_CODE
        /// <summary>
        /// Logs out the user from the service.
        /// </summary>
        public void LogOutUser()
        {
            try
            {
                // Teardown order: network and file watching stop first, then user data is
                // disposed, before the logged-in user is cleared.
                NetworkManager.GetInstance().Reset();
                LibraryWatchManager.GetInstance().CloseWatcher();
                UserManager.GetInstance().Dispose();

                // The push notification key file is removed so it is not reused after sign-out.
                if (File.Exists(Globals.GetInstance().AppDataPath + "\\" + Globals.PUSH_NOTIFICATIONS_KEY))
                {
                    File.Delete(Globals.GetInstance().AppDataPath + "\\" + Globals.PUSH_NOTIFICATIONS_KEY);
                }

                // Saved keep-logged-in data is also removed, so the next start does not sign this
                // user back in.
                UserManager.GetInstance().LoggedInUser = null;
                KeepLoggedInManager.GetInstance().RemovePolicyData();

                // LogOut is raised last, after all state is cleared; an exception in any earlier
                // step is logged and skips this event.
                if (LogOut != null)
                {
                    LogOut(this, new LogOutEventArgs());
                }
            }
            catch (Exception ex)
            {
                DebugManager.GetInstance().Error(ex);
            }
        }
#endif

        #region profile image related
        public void DispatchProfileImageDownloadComplete()
        {
            if (ProfileImageDownloadComplete != null)
            {
                ProfileImageDownloadComplete(this, EventArgs.Empty);
            }
        }
        #endregion

        #region UI Interaction
        public void HideLogInScreen()
        {
            // The log-in screen is hidden only when no sync is running.
            if (!Syncing && HideLogInScreenEvent != null)
            {
                HideLogInScreenEvent(this, EventArgs.Empty);
            }
        }
        #endregion

#if FOREIGN_LIBRARY_CODE
        #region User Data Sync
        public void DoSynchronizeUserData()
        {
            // SynchronizeUserData is checked outside the lock, so two callers can both pass this
            // test before either takes the lock.
            if (UserManager.GetInstance().LoggedInUser.GetDevice() != null && SynchronizeUserData == false)
            {
                lock (Globals.Instance.SyncUserDataLock)
                {
                    // The flag is set inside the lock before the request starts, marking a user
                    // data sync as in progress.
                    SynchronizeUserData = true;
                    RestService objService = new RestService();
                    objService.AddResponseReceived(OnSyncNotificationDataResponseReceived);
                    objService.GetNotificationData(UserManager.GetInstance().LoggedInUser.GetID(), UserManager.GetInstance().LoggedInUser.GetDevice().Token);
                }
            }
        }
        #endregion
#endif
    }
}
