using System;
using System.Collections.Generic;
using MvvmFoundation.Wpf;
using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.magic.events;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Updates each reader listed in UpdatableReaders at startup. ReadersUpdated is raised once all
    /// updates complete or the service reports a sync error.
    /// </summary>
    public class ReaderUpdater
    {
        //For querying reader
        private enum UpdatableReaders
        {
            /// <summary>
            /// A member needs a matching branch below that creates its Reader; a member without one
            /// is skipped.
            /// </summary>
            SAPPHIRE
        };

        //Event indicating that reader was updates
        public event EventHandler ReadersUpdated;

        public bool ReaderUpdateProcessCompleted;

        private static ReaderUpdater _objInstance;

        private int _iNumReadersUpdates;

        private List<Reader> _lstAllReaders = new List<Reader>();

        public static ReaderUpdater Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new ReaderUpdater();
                }

                return _objInstance;
            }
        }

        /// <summary>
        /// The constructor is public, so instances other than Instance can exist, each with its own
        /// counter and list.
        /// </summary>
        public ReaderUpdater()
        {
        }

        /// <summary>
        /// Downloads latest reader - runs on start up
        /// </summary>
        public void DownloadLatestReader()
        {
            this.ReaderUpdateProcessCompleted = false;
            if (Config.ReadOnlyMode || Config.ReadOnlyModeDebug)
            {
                // A null sender skips handler removal. The counter goes from 0 to -1, which still
                // counts as complete.
                this.OnUpdateComplete(null, null);

                return;
            }

            //Get a reference to the Reader object
            //from here and query to see if its current version
            //is same as the one on server.

            try
            {
                // Subscribed before any Update call so errors raised during updating reach this
                // class.
                ServiceManager.Instance.OnSynchronizeError += OnSynchronizeError;

                foreach (UpdatableReaders objReaderType in Enum.GetValues(typeof(UpdatableReaders)))
                {
                    Reader objCurrentReader = null;

                    //Direct it to Sapphire Reader
                    if (objReaderType == UpdatableReaders.SAPPHIRE)
                    {
                        objCurrentReader = new Reader("Sapphire", Config.MreadReaderPath);
                    }

                    if (objCurrentReader != null)
                    {
                        //Attach Event to know when reader is updated
                        objCurrentReader.ReaderUpdateProcessComplete += OnUpdateComplete;

                        //Increment no of reader updates
                        this._iNumReadersUpdates++;

                        //Update
                        objCurrentReader.Update();

                        // Kept so OnSynchronizeError can detach the completion handler from every
                        // reader.
                        _lstAllReaders.Add(objCurrentReader);
                    }
                }
            }
            catch (Exception objExcep)
            {
                // The popup is closed with persistent login only when the filter view is loaded,
                // and always otherwise. On this path ReadersUpdated is not raised and
                // ReaderUpdateProcessCompleted stays false.
                if (CommonUtil._bPersistentLogIn)
                {
                    //We can simply close it if loaded
                    if (FiltersViewModel.Instance.FilterViewLoaded)
                    {
                        MainViewModel.Instance.PopupManager.DisplayMessagePopup = false;
                    }
                }
                else
                {
                    MainViewModel.Instance.PopupManager.DisplayMessagePopup = false;   
                }

                HandleException.ExceptionLogging(Config.LogFile, "DownloadLatestReader() " + objExcep.Message, objExcep.StackTrace, Config.WriteLog);
            }
        }

        private void OnSynchronizeError(object sender, SynchronizeErrorEventArgs e)
        {
            // A sync error ends the process. Completion handlers are detached and ReadersUpdated
            // is raised, but ReaderUpdateProcessCompleted stays false.
            ServiceManager.Instance.OnSynchronizeError -= OnSynchronizeError;

            if (CommonUtil._bPersistentLogIn)
            {
                //We can simply close it
                if (FiltersViewModel.Instance.FilterViewLoaded)
                {
                    MainViewModel.Instance.PopupManager.DisplayMessagePopup = false;
                }
            }
            else
            {
                MainViewModel.Instance.PopupManager.DisplayMessagePopup = false;
            }

            foreach (var objReader in _lstAllReaders)
            {
                objReader.ReaderUpdateProcessComplete -= OnUpdateComplete;
            }            

            EventHandler readersUpdatedHandler = this.ReadersUpdated;

            if (readersUpdatedHandler != null)
            {
                readersUpdatedHandler(this, new EventArgs());
            }
            HandleException.ExceptionLogging(Config.LogFile, "ReaderUpdater OnSynchronizeError() " + e.Message, string.Empty, Config.WriteLog);
        }

        /// <summary>
        /// Called after each reader has been successfully updated
        /// Fire the event when all readers have been updated
        /// </summary>
        private void OnUpdateComplete(object sender, EventArgs e)
        {
            // Any single completion detaches the sync-error handler.
            ServiceManager.Instance.OnSynchronizeError -= OnSynchronizeError;

            if (sender != null)
            {
                Reader objReader = (Reader)sender;
                objReader.ReaderUpdateProcessComplete -= OnUpdateComplete;
            }

            //Decrement  n of reader updates
            this._iNumReadersUpdates--;

            //Assumption: Though first we increment numOfReaderUpdates every time sequentially and then set update
            //But then update might be happening in a diff thread then code flow here
            if (this._iNumReadersUpdates <= 0)
            {
                this.ReaderUpdateProcessCompleted = true;
                PopupViewModel.Instance.ProgressBarVisibility = false;
                PopupViewModel.Instance.ShowAnimation = false;

                if (CommonUtil._bPersistentLogIn)
                {
                    //We can simply close it
                    if (FiltersViewModel.Instance.FilterViewLoaded)
                    {
                        MainViewModel.Instance.PopupManager.DisplayMessagePopup = false;
                    }
                }
                else
                {
                    MainViewModel.Instance.PopupManager.DisplayMessagePopup = false;
                }

                EventHandler readersUpdatedHandler = this.ReadersUpdated;

                if (readersUpdatedHandler != null)
                {
                    //All readers updated
                    readersUpdatedHandler(this, new EventArgs());
                }
            }
        }
    }
}
