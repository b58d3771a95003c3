/*
 * View model for teacher and school-admin users, built on the base user view model. It sets up
 * events on construction and again after each sync, and requests the master key after both sync
 * and view preparation. When key sync completes, a persistent login loads the downloaded
 * thumbnails and products locally, while other logins activate teacher products through the
 * service manager. When sync completes, it loads the filter view, clears the header sync flag and
 * downloads reader themes.
 */
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.utils;
using System;
using System.Windows;

namespace evranex.com.magic.vm
{
    public class TeacherAndSchoolAdminVM : BaseUserVM
    {
        #region Constructor
        public TeacherAndSchoolAdminVM()
        {
            Init();
        }

        #endregion Constructor

        #region Public interface
        private void Init()
        {
            SetEvents();
        }

        #region Overrides from base class

        // Synchronise user data from server and sychronise product braodcasting
        public override void Sync()
        {
            base.Sync();
            // Repeats the constructor's Init once the base sync has run.
            Init();
            SecurityVM.Instance.GetMasterKey();
        }

        public override void PrepareView()
        {
            base.PrepareView();
            SecurityVM.Instance.GetMasterKey();
        }

        // Called when license is loaded, i.e., after software launch, or internet becomes available when license is avaiable
        public override void LibraryLoaded()
        {
            base.LibraryLoaded();
            // Null sender and event arguments are passed straight through to the base completion
            // handler.
            if (CommonUtil._bPersistentLogIn)
            {
                // If user logged in, started launching library, e.g., software restart
                OnSynchronizeComplete(null, null);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion Overrides from base class
        #endregion Public interface

        #region Event handlers

        // Keys synchronization is completed
        protected override void OnKeySyncProcessComplete(object sender, EventArgs e)
        {
            try
            {
                base.OnKeySyncProcessComplete(sender, e);
                if (CommonUtil._bPersistentLogIn)
                {
                    // Load thumbnails of downloaded products
                    LoadDownloadedThumbnails();
                    DispatchProductsAddedEvent();
                    // Filters load here only once the reader update has finished.
                    // OnSynchronizeComplete also loads the filter view, without this check.
                    if (ReaderUpdater.Instance.ReaderUpdateProcessCompleted)
                    {
                        FiltersViewModel.Instance.LoadFilterView();
                    }
                }
                else
                {
                    // Activate teacher products
                    _objServiceManager.ActivateTeacherProducts(LoginVM.Instance.UserName, LoginVM.Instance.Token);
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the base handler and the loading steps are logged and not
                // rethrown, so they do not reach the caller that raised the event.
                HandleException.ExceptionLogging(Config.LogFile, "LearnerVM :: OnKeySyncProcessComplete() " + ex.Message,
                    ex.StackTrace, Config.WriteLog);
            }
        }

        // Synchronisation is completed and products are loaded, 
        protected override void OnSynchronizeComplete(object sender, EventArgs e)
        {
            base.OnSynchronizeComplete(sender, e);
            FiltersViewModel.Instance.LoadFilterView();
            // The header sync flag is cleared only after the base completion handling and the
            // filter load have run.
            HeaderPanelVM.Instance.SyncFlag = false;
            ProductsViewModel.Instance.DownloadReaderThemes();
        }

        #endregion Event handlers
    }
}
