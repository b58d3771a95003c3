/*
 * Downloads grid thumbnail images for products not yet stored locally. Once an image arrives
 * intact, it saves the product and its filter rows to the local database and announces it.
 * Incoming id lists are split against the database, then StartDownload either starts every
 * download at once or, above the configured packet size, walks _objList one item at a time. Each
 * thumbnail finish, skip or failure funnels into OnProductThumbnailsDownload, which advances
 * _iTotalDownloadedThumbnails and decides whether to start the next item or end the run. Results
 * and errors reach listeners through events raised on the WPF dispatcher, and network availability
 * tracked by the singleton changes how a run ends.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows;
using System.Data;
using System.Windows.Threading;

using evranex.com.magic.vo;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.config;
using evranex.com.magic.constants;
using evranex.com.utils;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace evranex.com.magic.model
{
    public partial class ServiceManager
    {
        #region Variables

        #region Events

        // Backing fields of the events declared below with add/remove accessors.
        private EventHandler<RestServiceResponseEventArgs> _evtForgetPasswordResponseReceived;
        private EventHandler<RestServiceResponseEventArgs> _evtProductResourcesInfoReceived;
        private EventHandler<RestServiceResponseEventArgs> _evtProductResourcesSubmitToTeacherInfoReceived;
        private EventHandler<RestServiceResponseEventArgs> _evtProductResourceDelete;
        private EventHandler<RestServiceResponseEventArgs> _evtFilterInfoFetched;
        private EventHandler<RestServiceResponseEventArgs> _evtValidateTokenResponseReceived;
        private EventHandler<RestServiceResponseEventArgs> _evtExternalLinkResponseReceived;

        /// <summary>
        /// Subscribers are stored in the private fields above, so other code in the partial class
        /// raises the event through its field rather than the event name.
        /// </summary>
        public event EventHandler<RestServiceResponseEventArgs> ForgetPasswordResponseReceived
        {
            add { _evtForgetPasswordResponseReceived += value; }
            remove { _evtForgetPasswordResponseReceived -= value; }
        }

        public event EventHandler<RestServiceResponseEventArgs> OnProductResourcesInfoReceived
        {
            add { _evtProductResourcesInfoReceived += value; }
            remove { _evtProductResourcesInfoReceived -= value; }
        }

        public event EventHandler<RestServiceResponseEventArgs> OnProductResourcesSubmitToTeacherInfoReceived
        {
            add { _evtProductResourcesSubmitToTeacherInfoReceived += value; }
            remove { _evtProductResourcesSubmitToTeacherInfoReceived -= value; }
        }

        public event EventHandler<RestServiceResponseEventArgs> OnProducteResoureceDelete
        {
            add { _evtProductResourceDelete += value; }
            remove { _evtProductResourceDelete -= value; }
        }

        public event EventHandler<RestServiceResponseEventArgs> OnFilterInfoFetched
        {
            add { _evtFilterInfoFetched += value; }
            remove { _evtFilterInfoFetched -= value; }
        }

        public event EventHandler<RestServiceResponseEventArgs> OnValidateTokenResponseReceived
        {
            add { _evtValidateTokenResponseReceived += value; }
            remove { _evtValidateTokenResponseReceived -= value; }
        }

        #endregion

        /// <summary>
        /// Products queued for thumbnail download, keyed by product id as a string; list order is
        /// the order packet mode starts them, and completion lookups match on the key.
        /// </summary>
        private List<KeyValuePair<string, Product>> _objList = new List<KeyValuePair<string, Product>>();
        /// <summary>
        /// Downloaders still in flight; each is added when its download starts and removed when it
        /// completes, so onGlobalTimeout can cancel whatever remains.
        /// </summary>
        private List<DownloadFileAsyncExtended> _objWebClients = new List<DownloadFileAsyncExtended>();
        private string _strSysDate = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Private so instances come only through Instance; a second construction throws because
        /// _objInstance is already set. It also subscribes to system network changes so
        /// Network.IsAvailable follows the machine's connectivity.
        /// </summary>
        private ServiceManager()
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("ServiceManager can only be instantiated once");
            }

            _objInstance = this;
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
        }

        #endregion

        #region Networking Methods

        /// <summary>
        /// Creates the single instance on first access and returns the same one afterwards; the
        /// constructor assigns _objInstance itself, so the assignment here stores that same object.
        /// </summary>
        public static ServiceManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new ServiceManager();
                }
                return _objInstance;
            }
        }

        public event EventHandler<RestServiceResponseEventArgs> OnExternalLinkResponseReceived
        {
            add { _evtExternalLinkResponseReceived += value; }
            remove { _evtExternalLinkResponseReceived -= value; }
        }

        /// <summary>
        /// When true, a run that ends while the network is down finishes without raising the COD500
        /// service error.
        /// </summary>
        public bool Syncing
        {
            get;
            set;
        }

        /// <summary>
        /// Cancels every downloader still in flight, skipping null entries, then forgets them all;
        /// completions arriving afterwards find nothing to remove, which the IndexOf check in
        /// DownloadCompleted tolerates.
        /// </summary>
        private void onGlobalTimeout(object sender, EventArgs e)
        {
            foreach (DownloadFileAsyncExtended downloadFile in _objWebClients)
            {
                if (downloadFile != null)
                {
                    downloadFile.CancelAsync();
                }
            }
            _objWebClients.Clear();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Mirrors the system network state into Network.IsAvailable, which
        /// OnProductThumbnailsDownload reads to choose between continuing a run and stopping it
        /// with an error. Failures are logged, not rethrown.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                Network.IsAvailable = e.IsAvailable;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ServiceManager ==> NetworkChange_NetworkAvailabilityChanged() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        #endregion

        #region Public Methods

        //Checks if the product already exists in db and filters out from the download list
        private void FilterOutDownloadedProducts(string strIDs)
        {
            // Only the undownloaded list is reset here; _strDownloadedProducts is appended to and
            // never cleared, so it keeps growing across calls.
            _strUndownloadedProducts = string.Empty;
            DataSet dsProductDetails = DatabaseManager.Instance.FetchAllProducts();
            int[] objDownloadedProducts = new int[dsProductDetails.Tables["products"].Rows.Count];
            bool bIsDownloaded = false;
            int j;
            // Ids are compared as exact strings against each stored productId, so " 7" with a
            // space would not match "7". For strIDs "3,7,9" with product 7 stored, undownloaded
            // becomes "3,9" and "7" is appended to the downloaded list.
            string[] arrNewProductIDs = strIDs.Split(',');
            for (int i = 0; i < arrNewProductIDs.Length; i++)
            {
                bIsDownloaded = false;

                // Linear scan of every stored product for each requested id; the break stops at
                // the first match.
                for (j = 0; j < dsProductDetails.Tables["products"].Rows.Count; j++)
                {
                    string strProductID = dsProductDetails.Tables["products"].Rows[j]["productId"].ToString();
                    if (strProductID.Equals(arrNewProductIDs[i]))
                    {
                        objDownloadedProducts[j] = Convert.ToInt32(strProductID);
                        bIsDownloaded = true;
                        break;
                    }
                }

                // The first undownloaded id starts the list and later ones follow a comma, keeping
                // a plain comma-separated string with no leading comma.
                if (!bIsDownloaded && _strUndownloadedProducts == string.Empty)
                {
                    _strUndownloadedProducts = arrNewProductIDs[i];
                }
                else if (!bIsDownloaded && _strUndownloadedProducts != string.Empty)
                {
                    _strUndownloadedProducts += "," + arrNewProductIDs[i];
                }

                if (bIsDownloaded && String.IsNullOrEmpty(_strDownloadedProducts))
                {
                    _strDownloadedProducts = arrNewProductIDs[i];
                }
                else if (bIsDownloaded && !String.IsNullOrEmpty(_strDownloadedProducts))
                {
                    _strDownloadedProducts += "," + arrNewProductIDs[i];
                }
            }
        }

        /// <summary>
        /// Splits the request into ids still needing thumbnails and stores them de-duplicated in
        /// _arrThumbnailsToDownload. It then hands the full, unfiltered id list to
        /// ProcessProductIDs.
        /// </summary>
        private void GetThumbnailIdsToDownload(string strIDs, string strUserName)
        {
            HideLogInScreen();
            
            FilterOutDownloadedProducts(strIDs);

            try
            {
                // Reset first so a request whose ids are all stored leaves the array null rather
                // than holding the previous request's ids.
                _arrThumbnailsToDownload = null;

                if (_strUndownloadedProducts != string.Empty)
                {
                    _arrThumbnailsToDownload = _strUndownloadedProducts.Split(',');
                }

                if (_arrThumbnailsToDownload != null)
                {
                    // Repeated ids collapse here, for example "3,3,9" becomes {"3","9"}.
                    _arrThumbnailsToDownload = _arrThumbnailsToDownload.Distinct().ToArray();
                }
                ProcessProductIDs(strIDs, strUserName, 0);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetThumbnailIdsToDownload() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Short queues start every download at once; a queue longer than
        /// Config.ImageDownloadPacketSize is started one item at a time, each completion starting
        /// the next. With a packet size of 10, a queue of 10 starts all ten, while 11 starts only
        /// the first.
        /// </summary>
        private void StartDownload()
        {
            if (_objList.Count > Config.ImageDownloadPacketSize)
            {
                DownloadProductsInPackets();
            }
            else
            {
                for (int i = 0; i < _objList.Count; i++)
                {
                    DownloadGridThumbnailImage(_objList[i].Key);
                }
            } // end if else
        }

        /// <summary>
        /// The handler is copied to a local before the null check so an unsubscribe between the
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void SendSynchronizeCompleteEvent()
        {
            EventHandler evtSynchronizeComplete = OnSynchronizeComplete;
            if (evtSynchronizeComplete != null)
            {
                evtSynchronizeComplete(this, new EventArgs());
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows a popup by default.
        /// </summary>
        private void SendServiceError(int iServiceErrorCode)
        {
            SendServiceError(iServiceErrorCode, true);
        }

        /// <summary>
        /// Passes no text error code, only the numeric one.
        /// </summary>
        private void SendServiceError(int iServiceErrorCode, bool bDisplayPopup)
        {
            SendServiceError(iServiceErrorCode, string.Empty, bDisplayPopup);
        }

        /// <summary>
        /// Raises OnSynchronizeError synchronously on the UI dispatcher with a message from
        /// Errors.GetMessage for the codes and current user type. Any exception while dispatching
        /// or inside a handler is caught and discarded, so this call never throws to its caller.
        /// </summary>
        private void SendServiceError(int iServiceErrorCode, string strErrorCode, bool bDisplayPopup)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    EventHandler<SynchronizeErrorEventArgs> sendServiceErrorEvent = OnSynchronizeError;
                    if (sendServiceErrorEvent != null)
                    {
                        SynchronizeErrorEventArgs eventArgs = new SynchronizeErrorEventArgs();
                        eventArgs.Message = Errors.GetMessage(iServiceErrorCode, strErrorCode, _objUserType);
                        eventArgs.DisplayPopup = bDisplayPopup;
                        sendServiceErrorEvent(this, eventArgs);
                    }
                }));
            }
            catch (Exception ex) { }
        }

        private void DownloadProductsInPackets()
        {
            // Setting the target before the bounds check makes OnProductThumbnailsDownload wait
            // for exactly this one item before starting another.
            _iTotalThumbnailsToDownload = _iTotalDownloadedThumbnails + 1;
            // Packet mode walks the list one item at a time: the item at the completed count is
            // started and the target is one past it, so each finished download starts exactly the
            // next one. With 3 items and 2 done, item 2 starts with target 3; its completion brings
            // the count to 3, the list length, and OnProductThumbnailsDownload ends the run.
            if (_iTotalDownloadedThumbnails < _objList.Count)
            {
                DownloadGridThumbnailImage(_objList[_iTotalDownloadedThumbnails].Key);
            }
            else
            {
                // Reached when every queued item is already counted; the run ends without starting
                // a download.
                ClearLists();
                OnThumbnailsDownloadComplete();
            }
        }

        /// <summary>
        /// Decides per product whether a download is needed. Every path that does not start one
        /// counts the product at once through OnProductThumbnailsDownload, so the run's counter
        /// still advances.
        /// </summary>
        private void DownloadGridThumbnailImage(string strProductID)
        {
            try
            {
                DataSet dsProductInfo = DatabaseManager.Instance.FetchProductInfo(strProductID);
                // A product already found in the database needs no thumbnail and is counted as
                // done.
                if (dsProductInfo.Tables["Products"].Rows.Count <= 0)
                {
                    string strFullPath = Config.GridThumbnailPath + strProductID + CommonUtil.ConcatenateString(".", "png");

                    string strImageURL = string.Empty;
                    // The directory is created without the trailing separator. If creation fails,
                    // the product is counted without its image.
                    string strProductThumbnailPath = Config.GridThumbnailPath.Replace("\\ThumbNails\\", "\\ThumbNails");
                    if (CommonUtil.createDirectory(strProductThumbnailPath))
                    {
                        // Find returns a default pair with a null Value when no entry has this
                        // key, so a product missing from _objList keeps an empty URL and is
                        // counted without a download.
                        KeyValuePair<string, Product> objProductInfo = _objList.Find(objKV => objKV.Key == strProductID);
                        if (objProductInfo.Value != null)
                        {
                            strImageURL = objProductInfo.Value.GridImagePath;
                        }

                        if (!string.IsNullOrEmpty(strImageURL))
                        {
                            StartAsynchronousDownload(strImageURL, strFullPath, strProductID);
                        }
                        else
                        {
                            // Counting is marshalled onto the UI dispatcher, as on the other
                            // non-exception paths.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                OnProductThumbnailsDownload();

                            }));
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            OnProductThumbnailsDownload();
                        }));
                    }
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        OnProductThumbnailsDownload();
                    }));
                }
            }
            catch (Exception ex)
            {
                // The catch counts the product directly on the current thread, before logging. A
                // failure such as a malformed URL in StartAsynchronousDownload therefore still
                // lets the run advance.
                OnProductThumbnailsDownload();
                HandleException.ExceptionLogging(Config.LogFile, "DownloadThumbnailImage() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Creates one downloader per file, wires its progress and completion handlers, and records
        /// it in _objWebClients before starting. The DownloadParams carries the product id in
        /// ExtraInfo and is passed as the user token the handlers read back.
        /// </summary>
        private void StartAsynchronousDownload(string strURL, string strLocation, string strProductID)
        {
            DownloadFileAsyncExtended objDownloadFile = new DownloadFileAsyncExtended();
            objDownloadFile.DownloadProgressChanged += new EventHandler<FileDownloadProgressChangedEventArgs>(DownloadProgressChanged);
            objDownloadFile.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(DownloadCompleted);

            DownloadParams objParams = new DownloadParams();
            // new Uri throws on a malformed URL before the downloader is added to _objWebClients;
            // the exception reaches the caller's catch.
            objParams.Uri = new Uri(strURL);
            objParams.Path = strLocation;
            objParams.ExtraInfo = strProductID;

            _objWebClients.Add(objDownloadFile);
            objDownloadFile.DowloadFileAsync(strURL, strLocation, objParams, false, true);
        }

        /// <summary>
        /// Records the latest total and received byte counts on the token; DownloadCompleted
        /// compares these two values to judge whether the file arrived whole. A token of another
        /// type fails the cast and is only logged.
        /// </summary>
        private void DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e)
        {
            try
            {
                DownloadParams objParams = (DownloadParams)e.userToken;
                objParams.TotalByte = e.TotalBytesToReceive;
                objParams.ReceivedByte = e.BytesReceived;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadProgressChanged() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each apostrophe, so
        /// it's becomes it''s; a null value becomes an empty string.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            string strValue = Convert.ToString(value);
            return strValue == null ? string.Empty : strValue.Replace("'", "''");
        }

        /// <summary>
        /// Handles the end of any download started by StartAsynchronousDownload, thumbnails and the
        /// profile image alike, the latter marked by ExtraInfo "ProfileImage".
        /// </summary>
        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            KeyValuePair<string, Product> objProductInfo = new KeyValuePair<string, Product>();
            DownloadParams param = (DownloadParams)e.userToken;
            try
            {
                DownloadFileAsyncExtended objDownloadFile = (DownloadFileAsyncExtended)sender;
                // Removing with new delegate instances works because delegates compare equal by
                // target and method; this detaches the manager's handlers from the finished
                // downloader.
                objDownloadFile.DownloadProgressChanged -= new EventHandler<FileDownloadProgressChangedEventArgs>(DownloadProgressChanged);
                objDownloadFile.DownloadCompleted -= new EventHandler<FileDownloadCompletedEventArgs>(DownloadCompleted);

                if (_objWebClients.IndexOf(objDownloadFile) > -1)
                {
                    _objWebClients.Remove(objDownloadFile);
                }

                // Looks up the queued product by id; if none matches, objProductInfo keeps its
                // default with a null Value and nothing is saved.
                foreach (KeyValuePair<string, Product> kv in _objList)
                {
                    if (kv.Key == param.ExtraInfo)
                    {
                        objProductInfo = kv;
                        break;
                    }
                }

                // Success needs a nonzero total that the received count matches: 1000 of 1000
                // bytes succeeds, while 500 of 1000 or 0 of 0 is treated as a failed download.
                if (param.ReceivedByte != param.TotalByte || param.TotalByte == 0)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (e.ErrorMessage != null)
                        {
                            HandleException.ExceptionLogging(Config.LogFile, "ServiceManager: DownloadCompleted() :: " + e.ErrorMessage.Message, e.ErrorMessage.StackTrace, Config.WriteLog);
                        }
                        else
                        {
                            HandleException.ExceptionLogging(Config.LogFile, "Error in downloading thumbnail from: " + param.Uri, string.Empty, Config.WriteLog);
                        }
                    }));

                    // A failed thumbnail still counts toward the run. A failed profile image
                    // raises its completion event only if some bytes arrived; with zero bytes no
                    // event is raised.
                    if (!param.ExtraInfo.Equals("ProfileImage"))
                    {
                        OnProductThumbnailsDownload();
                    }
                    else if (param.ReceivedByte != 0)
                    {
                        OnProfileImageDownloadComplete();
                    }
                }
                else
                {
                    if (objProductInfo.Value != null && !param.ExtraInfo.Equals("ProfileImage"))
                    {
                        // Stamps the product with the current time before it is stored.
                        objProductInfo.Value.ModifiedDate = CommonUtil.GetCurrentDateTime();


                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            string strproductFilterValues = string.Empty;

                            // Builds one "('id', 'name', 'range')," tuple per filter with a
                            // non-empty Range and skips the rest. Two filters give "('12',
                            // 'Grade', '1-3'),('12', 'Level', 'A'),", and the trailing comma is
                            // cut off before the insert.
                            foreach (ProductFilters objProductFilter in objProductInfo.Value.ListProductFilters)
                            {
                                if (!string.IsNullOrEmpty(objProductFilter.Range))
                                {
                                    strproductFilterValues = strproductFilterValues + "('" + EscapeSqlValue(objProductInfo.Value.ID) + "', '" + EscapeSqlValue(objProductFilter.Name) + "', '" + EscapeSqlValue(objProductFilter.Range) + "'),";
                                }
                            }

                            if (!string.IsNullOrEmpty(strproductFilterValues))
                            {
                                DatabaseManager.Instance.InsertProductFilterInfo(strproductFilterValues.Substring(0, (strproductFilterValues.Length - 1)));
                            }

                            // The product is stored and ProductAdded raised only after its image
                            // downloaded fully; the database work and the event both run on the UI
                            // dispatcher.
                            DatabaseManager.Instance.Add(objProductInfo.Value);
                            OnProductDataRetrieved(objProductInfo.Value);
                        }));
                    }

                    // Dispatcher.Invoke is synchronous, so counting happens after the product is
                    // saved and before the next download can start.
                    if (!param.ExtraInfo.Equals("ProfileImage"))
                    {
                        OnProductThumbnailsDownload();
                    }
                    else
                    {
                        OnProfileImageDownloadComplete();
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the same counting or completion step still runs, so one bad file
                // does not stop the run.
                if (!param.ExtraInfo.Equals("ProfileImage"))
                {
                    OnProductThumbnailsDownload();
                }
                else
                {
                    OnProfileImageDownloadComplete();
                }
                HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Counts one finished, skipped or failed thumbnail and decides what follows. Online,
        /// reaching the packet target below the list length starts the next item, and reaching the
        /// list length ends the run. Offline, the run ends once the target is reached, clearing
        /// pending ids and, unless Syncing is set, reporting error 500 without a popup.
        /// </summary>
        private void OnProductThumbnailsDownload()
        {
            _iTotalDownloadedThumbnails++;
            if (Network.IsAvailable)
            {
                // With 5 items in packet mode and 2 counted, the target is 3; the third completion
                // makes the count 3, which equals the target and is below 5, so item 3 starts.
                if (_iTotalDownloadedThumbnails == _iTotalThumbnailsToDownload && _iTotalDownloadedThumbnails < _objList.Count)
                {
                    DownloadProductsInPackets();
                }
                else if (_iTotalDownloadedThumbnails == _objList.Count)
                {
                    ClearLists();
                    OnThumbnailsDownloadComplete();
                }
            }
            else
            {
                if (_iTotalDownloadedThumbnails == _iTotalThumbnailsToDownload)
                {
                    _arrThumbnailsToDownload = null;
                    OnThumbnailsDownloadComplete();
                    if (!Syncing)
                    {
                        SendServiceError(Errors.ERROR_500, "COD500: ", false);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the in-flight downloaders and pending thumbnail ids but leaves _objList and the
        /// counters as they are.
        /// </summary>
        private void ClearLists()
        {
            _objWebClients.Clear();
            _arrThumbnailsToDownload = null;
        }

        #endregion

        #region Event Dispatch

        /// <summary>
        /// Raises ProductAdded with the saved product. DownloadCompleted calls this inside a
        /// dispatcher call, so handlers run on the UI thread.
        /// </summary>
        private void OnProductDataRetrieved(Product objProduct)
        {
            EventHandler<ProductAddedEventArgs> productDataRetrieved = ProductAdded;
            if (productDataRetrieved != null)
            {
                ProductAddedEventArgs eventArgs = new ProductAddedEventArgs();
                eventArgs.Data = objProduct;
                productDataRetrieved(this, eventArgs);
            }
        }

        /// <summary>
        /// Aborts the thread held in _thrdStartDownload, then raises SynchronizeComplete
        /// synchronously on the UI dispatcher.
        /// </summary>
        private void OnThumbnailsDownloadComplete()
        {
            _thrdStartDownload.Abort();
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                SendSynchronizeCompleteEvent();
            }));
        }

        /// <summary>
        /// Raises ProfileImageDownloadComplete on the UI dispatcher after a full download, a
        /// partial one with some bytes received, or an exception.
        /// </summary>
        private void OnProfileImageDownloadComplete()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                EventHandler evtProfileImageDownloadComplete = ProfileImageDownloadComplete;
                if (evtProfileImageDownloadComplete != null)
                {
                    evtProfileImageDownloadComplete(this, new EventArgs());
                }
            }));
        }

        #endregion
    }
}
