/*
 * Keeps one shared list of filter view models built from the user-account service response. The
 * server response arrives through ServiceManager's OnFilterInfoFetched event, is saved to
 * Config.FilterInfo and then turned into FilterViewModel entries. When the response is unusable,
 * the saved copy on disk is read back in its place. A local Download Status filter is added when
 * download filters are visible. LoadFilterView and Dispose raise PopulateFilterView and
 * DisposeFilterView on the application dispatcher so the view can build or tear down its filter
 * controls.
 */
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.utils;
using MvvmFoundation.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace evranex.com.magic.vm
{
    public class FiltersViewModel : ObservableObject
    {
        #region Public Events
        public event EventHandler PopulateFilterView;
        public event EventHandler DisposeFilterView;
        #endregion Public Events

        #region Private Members
        private bool _bNoFilterVisibility;
        private ObservableCollection<FilterViewModel> _objAllFilterChild = new ObservableCollection<FilterViewModel>();

        /// <summary>
        /// Static, so the loaded state is shared through the singleton; it is set only when the
        /// delayed update fires, and cleared by Dispose.
        /// </summary>
        private static bool _bFilterViewLoaded;
        private static FiltersViewModel _objFilters;

        #endregion Private Members

        #region Constructors
        /// <summary>
        /// Logic for Singleton Instance Creation of FiltersViewModel.
        /// </summary>
        private FiltersViewModel()
        {
            // Instance assigns _objFilters only after this constructor returns, so the first
            // creation passes this check and subscribes exactly once to the server event.
            if (_objFilters == null)
            {
                ServiceManager.Instance.OnFilterInfoFetched += OnFilterInfoReceived;
            }
            else
            {
                throw new System.InvalidOperationException("Filters Can not be instantiated more than once.");
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Public instance property member to return a singleton instance of FiltersViewModel.
        /// </summary>
        public static FiltersViewModel Instance
        {
            get
            {
                if (_objFilters == null)
                {
                    // Creation is lazy and unlocked; the first read of Instance also subscribes to
                    // the server filter event.
                    _objFilters = new FiltersViewModel();
                }

                return _objFilters;
            }
        }

        public bool NoFilterVisibility
        {
            get { return _bNoFilterVisibility; }
            set
            {
                _bNoFilterVisibility = value;
                RaisePropertyChanged("NoFilterVisibility");
            }
        }

        /// <summary>
        /// Getter Setter to retrieve Filters
        /// </summary>
        public ObservableCollection<FilterViewModel> Filters
        {
            get { return _objAllFilterChild; }
            set { _objAllFilterChild = value; }
        }

        public bool FilterViewLoaded
        {
            get { return _bFilterViewLoaded; }
            private set { _bFilterViewLoaded = value; }
        }
        #endregion

        #region Event Handlers
        private void OnFilterInfoReceived(object sender, RestServiceResponseEventArgs e)
        {
            // The response is read as dynamic JSON, and true asks PopulateFilterInfo to save it to
            // disk first.
            dynamic response = e.Response;

            this.PopulateFilterInfo(response, true);
        }
        #endregion

        #region Private Methods

        private void PopulateFilterInfo(dynamic objDynamic, bool bCheckPersistent)
        {
            try
            {
                int count = 0;
                bool bisServerFilter = true;
                // Parsing only goes on when the text contains userAccSrvRes; a null or blank
                // response skips straight to the fallback choice below.
                if ((((object)objDynamic) != null) && ((((string)objDynamic.ToString()).Trim().Length > 0) && objDynamic.ToString().Contains("userAccSrvRes")))
                {
                    if (objDynamic.userAccSrvRes.code == 200)
                    {
                        if (bCheckPersistent)
                        {
                            // Clearing the flag after saving means the fallback below will not
                            // reload the file we just wrote.
                            bCheckPersistent = false;
                            this.SaveFilterInfo(objDynamic.ToString());
                        }

                        NoFilterVisibility = false;

                        string strFilterInfo = objDynamic.userAccSrvRes.ToString();

                        if (strFilterInfo.Contains("contentFilter"))
                        {
                            if (objDynamic.userAccSrvRes.contentFilter.Count != 0)
                            {
                                foreach (var filterItem in objDynamic.userAccSrvRes.contentFilter)
                                {
                                    bisServerFilter = true;
                                    FilterViewModel filterViewModel = new FilterViewModel(filterItem, bisServerFilter);
                                    // Server filters are inserted in arrival order at the front;
                                    // with three items they take indexes 0, 1 and 2, leaving count
                                    // at 3.
                                    _objAllFilterChild.Insert((count++), filterViewModel);
                                }
                            }
                        }
                    }
                }

                // Still true only when called from the server event with a missing or non-200
                // response, so the saved file is used instead.
                if (bCheckPersistent)
                {
                    PopulatePersistentFilterInfo();
                }
                // Create Local filters.
                else if (ComponentVisibilityManager.Instance.DownloadFilterVisibility)
                {
                    // The built-in filter goes at index count, after any server filters; in the
                    // three-filter example it lands at index 3.
                    bisServerFilter = false;
                    dynamic filterItem = JsonConvert.DeserializeObject("{\"filterList\":[{\"id\":\"Downloaded\",\"name\":\"Downloaded\",\"range\":\"Downloaded\"},{\"id\":\"PendingDownload\",\"name\":\"Pending Download\",\"range\":\"PendingDownload\"}],\"id\":\"DownloadStatus\",\"title\":\"Download Status\"}");
                    FilterViewModel filterViewModel = new FilterViewModel(filterItem, bisServerFilter);
                    _objAllFilterChild.Insert((count++), filterViewModel);
                }
                else if (_objAllFilterChild.Count == 0)
                {
                    // Reached when there is no fallback and no local filter; the message shows
                    // only if nothing at all is listed.
                    NoFilterVisibility = true;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the saved copy with the full raw response text, so the next offline load sees
        /// the same JSON the server sent.
        /// </summary>
        private void SaveFilterInfo(string strFilterInfo)
        {
            try
            {
                if (System.IO.File.Exists(Config.FilterInfo))
                {
                    System.IO.File.Delete(Config.FilterInfo);
                }

                using (System.IO.FileStream objFileStream = System.IO.File.Create(Config.FilterInfo))
                {
                    // GetBytes never writes the preamble, so the file holds plain UTF-8 bytes
                    // whatever the constructor flag says.
                    Byte[] info = new System.Text.UTF8Encoding(true).GetBytes(strFilterInfo.ToString());
                    objFileStream.Write(info, 0, info.Length);
                }
            }
            catch (Exception ex)
            {
                // A write failure is only logged; the filters from this response are still built
                // by the caller.
                HandleException.ExceptionLogging(Config.LogFile, "FiltersViewModel ==> SaveFilterInfo() ::: " + ex.Message, String.Empty, Config.WriteLog);
            }
        }
        #endregion

        #region Public Methods

        private void UpdateFilterView(object sender, EventArgs e)
        {
            // Stopping and unhooking the timer makes it fire once; without this the view would be
            // repopulated every two seconds.
            DispatcherTimer dispatcherTimer = (DispatcherTimer)sender;
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= new EventHandler(this.UpdateFilterView);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                            {
                                if (PopulateFilterView != null)
                                    PopulateFilterView(this, new EventArgs());

                                // Marks the view as loaded so any later LoadFilterView call does
                                // nothing until Dispose resets it.
                                _bFilterViewLoaded = true;
                            }));

            // The pending popup is closed only after the reader update process reports it has
            // completed.
            if (ReaderUpdater.Instance.ReaderUpdateProcessCompleted)
            {
                PopupViewModel.Instance.DisplayMessagePopup = false;
                PopupViewModel.Instance.PopupMessage = string.Empty;
            }
        }

        public void PopulatePersistentFilterInfo()
        {
            string strFilterInfo = string.Empty;

            if (System.IO.File.Exists(Config.FilterInfo))
            {
                strFilterInfo = System.IO.File.ReadAllText(Config.FilterInfo);
            }
            else
            {
                // A missing file leaves an empty string to parse, which the null and blank checks
                // in PopulateFilterInfo turn into the no-filter case.
                strFilterInfo = String.Empty;
            }

            // Passing false stops PopulateFilterInfo from coming back here, so a bad saved file
            // cannot cause a loop.
            this.PopulateFilterInfo(JsonConvert.DeserializeObject(strFilterInfo), false);
        }

        /// <summary>
        /// With a remembered login this makes no request, and the event handler never runs from it;
        /// filters then come only from PopulatePersistentFilterInfo.
        /// </summary>
        public void CheckForFilters()
        {
            // If previous loged in Username and Password detected, then no http call.
            // Instead, use persistent memory for filters.
            if (!CommonUtil._bPersistentLogIn)
                ServiceManager.Instance.GetFilterInfoFromServer(LoginVM.Instance.Token);
        }

        /// <summary>
        /// Method to Load Filter View based on certain condition
        /// </summary>
        public void LoadFilterView()
        {
            if (!_bFilterViewLoaded)
            {
                // A two-second DispatcherTimer delays raising PopulateFilterView; the tick runs on
                // the thread that created the timer.
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
                dispatcherTimer.Tick += new EventHandler(UpdateFilterView);
                dispatcherTimer.Start();
            }
        }

        public void Dispose()
        {
            try
            {
                // Resetting the shared flag lets a later LoadFilterView schedule a new population.
                _bFilterViewLoaded = false;
                //Clean Filter Array
                foreach (FilterViewModel filter in Filters)
                {
                    filter.Dispose();
                    ((IDisposable)filter).Dispose();
                }
                (Filters as System.Collections.IList).Clear();
                // The singleton and its server event subscription stay in place, so a later
                // response fills the emptied list again.
                _objAllFilterChild.Clear();
                // DisposeFilterView is raised through the application dispatcher so handlers can
                // touch UI elements.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        if (this.DisposeFilterView != null)
                            this.DisposeFilterView(this, new EventArgs());
                    }));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FiltersViewModel ==> Dispose() ::: " + ex.Message, String.Empty, Config.WriteLog);
            }
        }
        #endregion
    }
}
