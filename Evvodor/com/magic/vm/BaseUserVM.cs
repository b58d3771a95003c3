/*
 * Loads stored products from the local database, decrypts their fields when SecurityVM has a
 * content securer, and adds each one as a Product to the shared ProductsViewModel. It also links
 * ServiceManager events to that same list and to the sorting and filter view models, and raises
 * ProductsAdded once a sync has finished. LoginVM must already hold UserInfo when a derived class
 * is built. SetEvents attaches the service handlers and Dispose removes them. PrepareView and Sync
 * each attach a key-sync handler that removes itself after it runs.
 */
using System;
using System.Collections.Generic;
using MvvmFoundation.Wpf;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.com.magic.enums;
using evranex.com.utils;
using System.Data;
using csecure;
using csecure.com.security;
using evranex.com.magic.config;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// This is the base class for the UserViewModels which manages a user's transactions
    /// </summary>
    public abstract class BaseUserVM : ObservableObject
    {
        // This event is dispatched on new products addition
        public event EventHandler ProductsAdded;

        // This stores the reference of the product manager
        protected ProductsViewModel _objProductsVM;

        // This stores the reference of the service manager
        protected ServiceManager _objServiceManager;
        
        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseUserVM()
        {
            // Both fields point at shared singletons, so every derived view model adds to the same
            // product list and listens to the same service.
            _objProductsVM = ProductsViewModel.Instance;
            _objServiceManager = ServiceManager.Instance;

            // This reads LoginVM.Instance.UserInfo.Type, so a derived class built before login has
            // set UserInfo fails here.
            _objServiceManager.SetUserType(LoginVM.Instance.UserInfo.Type); 
        }

        #region Public members

        public NotificationItemsVM NotificationsManager { get; set; }

        /// <summary>
        /// To load all already done thumbnails
        /// </summary>
        protected void LoadAllAlreadyDownloadedThumbnails()
        {
            // Any failure while fetching or processing is logged to Config.LogFile and not
            // rethrown. Rows added before the failing row stay in the product list, and later rows
            // are skipped.
            try
            {
                ProcessProductsInfoFromDatabase(DatabaseManager.Instance.FetchAllProducts());
            }
            catch (Exception err)
            {
                HandleException.ExceptionLogging(Config.LogFile, "LoadAllAlreadyDownloadedThumbnails() " + err.Message, err.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// To load all already done thumbnails
        /// </summary>
        protected void LoadDownloadedThumbnails()
        {
            // Uses the same row processing, limited to the products named in
            // CommonUtil._strProducts. There is no catch here, so exceptions reach the caller.
            ProcessProductsInfoFromDatabase(DatabaseManager.Instance.FetchProductInfo(CommonUtil._strProducts));
        }

        /// <summary>
        /// To process products info from database
        /// </summary>
        /// <param name="ds"></param>
        protected void ProcessProductsInfoFromDatabase(DataSet ds)
        {
            // The rows must be in a table named "Products". Each row that passes the check below
            // yields one new Product, and no duplicate check is made at this point.
            foreach (DataRow row in ds.Tables["Products"].Rows)
            {
                //To calculate percentage completion of progress bar
                if (Convert.ToDouble(row["TotalSize"]) != -1 && Convert.ToDouble(row["TotalSize"]) != 0)
                {
                    Convert.ToInt32(Math.Floor((Convert.ToDouble(DecodeData(row["downloaded"].ToString())) * 100) / Convert.ToDouble(row["TotalSize"])));
                }

                if (row["PRODUCTID"] != null)
                {
                    var objProduct = new Product();
                    objProduct.ID = row["PRODUCTID"].ToString();
                    // Text is decrypted first, then each doubled single quote is collapsed to one,
                    // so It''s becomes It's.
                    objProduct.Name = DecodeData(row["Title"].ToString()).Replace("''", "'");
                    objProduct.Author = DecodeData(row["Author"].ToString()).Replace("''", "'");
                    objProduct.ListImagePath = DecodeData(row["ListThumbnailPath"].ToString());
                    objProduct.GridImagePath = DecodeData(row["GridThumbnailPath"].ToString());
                    // The decrypted height and width must parse as whole numbers, or Convert
                    // throws and loading stops.
                    objProduct.ThumbnailHeight = Convert.ToInt32(DecodeData(row["ThumbnailHeight"].ToString()));
                    objProduct.ThumbnailWidth = Convert.ToInt32(DecodeData(row["ThumbnailWidth"].ToString()));
                    objProduct.Description = DecodeData(row["MetaData"].ToString()).Replace("''", "'");
                    objProduct.ISBN10 = DecodeData(row["ISBN10"].ToString());
                    objProduct.ISBN13 = DecodeData(row["ISBN13"].ToString());
                    objProduct.ReadingLevel = DecodeData(row["ReadingLevel"].ToString()).Replace("''", "'");
                    // True only when the reading level has at least one character that is not
                    // whitespace.
                    objProduct.ShowReadingLevelInfo = objProduct.ReadingLevel != null && objProduct.ReadingLevel.Trim() != string.Empty;
                    objProduct.UDID = DecodeData(row["UDID"].ToString());
                    objProduct.ProductServerPath = DecodeData(row["ProductServerPath"].ToString());
                    objProduct.RenderMetadata = DecodeData(row["RenderMetadata"].ToString());
                    // The isProductDownloaded and isProductExtracted flags are read without
                    // decryption and count as true only for "yes", in any letter case.
                    objProduct.IsDownloaded = row["isProductDownloaded"].ToString().ToLower() == "YES".ToLower();
                    objProduct.ProductPath = DecodeData(row["ProductPath"].ToString());
                    // The product menu shows only when the decrypted ProductPath is "unzipped" and
                    // the decrypted ForceUpdate is "false", both checked without regard to case.
                    objProduct.ProductMenuVisibility = DecodeData(row["ProductPath"].ToString()).ToLower() == "unzipped".ToLower() && DecodeData(row["ForceUpdate"].ToString()).ToLower() == "false";
                    objProduct.DownloadedSize = Convert.ToDouble(DecodeData(row["downloaded"].ToString()));
                    // totalSize is read raw, while downloaded above is decrypted first, so the two
                    // columns are stored in different forms.
                    objProduct.TotalSize = Convert.ToDouble(row["totalSize"]);
                    // ProductType is decrypted before the enum cast, while Subject and Subject2
                    // are cast from the raw column values.
                    objProduct.Type = (ProductType)Convert.ToInt32(DecodeData(row["ProductType"].ToString()));
                    objProduct.Subject = (SubjectType)Convert.ToInt32(row["Subject"]);
                    objProduct.Subject2 = (SubjectType)Convert.ToInt32(row["Subject2"]);
                    objProduct.ModifiedDate = DecodeData(row["modified_date"].ToString());
                    objProduct.IsArchivable = true;
                    objProduct.IsProductExtracted = row["isProductExtracted"].ToString().ToLower() == "YES".ToLower();
                    objProduct.ManageSessionData = true;
                    objProduct.CollectionChangable = true;
                    objProduct.GradeFrom = row["GradeFrom"].ToString();
                    objProduct.GradeTo = row["GradeTo"].ToString();
                    objProduct.SysDate = DecodeData(row["SysDate"].ToString());
                    objProduct.SubStartDate = DecodeData(row["SubStartDate"].ToString());
                    objProduct.SubExpiryDate = DecodeData(row["SubExpiryDate"].ToString());
                    objProduct.Key = DecodeData(row["ProductAuth"].ToString());

                    // The percentage is rounded down, for example 149 of 150 gives 99 and 37.5 of
                    // 150 gives 25. A negative TotalSize such as -1 matches neither branch, so
                    // DownloadedPercentage is not set.
                    if (objProduct.TotalSize > 0)
                        objProduct.DownloadedPercentage = Convert.ToInt32(Math.Floor((objProduct.DownloadedSize / objProduct.TotalSize) * 100));
                    else if(objProduct.TotalSize == 0)
                        objProduct.DownloadedPercentage = 0;

                    objProduct.ProductOrder = row["ProductOrder"].ToString();
                    // Both update flags stay false whenever Config.ContentUpdateNotification is
                    // off, whatever the stored values say.
                    objProduct.OptionalUpdate = DecodeData(row["OptionalUpdate"].ToString()).ToLower() == "true" && Config.ContentUpdateNotification;
                    objProduct.ForceUpdate = DecodeData(row["ForceUpdate"].ToString()).ToLower() == "true" && Config.ContentUpdateNotification;

                    // Every product loaded from the database starts with no pending update type.
                    objProduct.UpdateType = ContentUpdateType.NONE;

                    objProduct.Version = row["Version"].ToString();

                    objProduct.KeyWords = DecodeData(row["KeyWords"].ToString());

                    objProduct.ReaderThemeID = row["ReaderThemeID"].ToString();
                    // Each product costs one more theme query. ReaderThemeVersion becomes "0" when
                    // no data set comes back or it has no rows.
                    DataSet objDataSet = DatabaseManager.Instance.FetchReaderThemeInfo(objProduct.ReaderThemeID);

                    if (objDataSet != null)
                    {
                        if (objDataSet.Tables["ReaderThemeInfo"].Rows.Count > 0)
                        {
                            objProduct.ReaderThemeVersion = objDataSet.Tables["ReaderThemeInfo"].Rows[0]["ReaderThemeVersion"].ToString().Trim();
                        }
                        else
                        {
                            objProduct.ReaderThemeVersion = "0";
                        }
                    }
                    else
                    {
                        objProduct.ReaderThemeVersion = "0";
                    }
                    // Filter begin
                    // ListProductFilters is left as it was when no filter data set comes back;
                    // otherwise it is replaced by a new list even when no rows are found.
                    objDataSet = DatabaseManager.Instance.FetchProductFilterInfo(objProduct.ID, "");
                    if (objDataSet != null)
                    {
                        objProduct.ListProductFilters = new List<ProductFilters>();
                        DataRowCollection objRowCollection = objDataSet.Tables["ProductFilters"].Rows;
                        foreach (DataRow objRow in objRowCollection)
                        {
                            // Each filter row gives one ProductFilters made from its name and
                            // range text, read without decryption.
                            ProductFilters objProductFilters = new ProductFilters(objRow["FilterName"].ToString(), objRow["FilterRange"].ToString());
                            objProduct.ListProductFilters.Add(objProductFilters);
                        }
                       
                    }
                    // Filter End
                    _objProductsVM.AddProduct(objProduct);
                }
            }            
        }

        /// <summary>
        /// To dispatch products added event
        /// </summary>
        protected void DispatchProductsAddedEvent()
        {
            // The null check avoids a NullReferenceException when nothing is subscribed. Handlers
            // receive this view model as the sender.
            if (ProductsAdded != null)
                ProductsAdded(this, new EventArgs());
        }

        /// <summary>
        /// To set the events
        /// </summary>
        protected virtual void SetEvents()
        {
            // Nothing is subscribed while HeaderPanelVM's SyncFlag is set. Each call made while
            // the flag is clear adds another copy of all three handlers, and one Dispose removes
            // only one copy.
            if (!HeaderPanelVM.Instance.SyncFlag)
            {
                _objServiceManager.OnSynchronizeComplete += OnSynchronizeComplete;
                _objServiceManager.ProductAdded += OnProductAdded;
                _objServiceManager.ProductsInfoReceived += OnProductsInfoReceived;
            }
        }

        /// <summary>
        /// on product synchronize complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSynchronizeComplete(object sender, EventArgs e)
        {
            // Filters are checked and sorting is applied before ProductsAdded is raised, so
            // ProductsAdded is always the last step.
            FiltersViewModel.Instance.CheckForFilters();
            // During a header-panel sync, the sort type picked there is applied again. Otherwise
            // the order falls back to PRODUCT_ORDER.
            if (HeaderPanelVM.Instance.SyncFlag)
                SortingVM.Instance.SetSorting(HeaderPanelVM.Instance.SelectedSortTypeOnSync, true);
            else
                SortingVM.Instance.SetSorting(SortType.PRODUCT_ORDER, true);
            DispatchProductsAddedEvent();
        }

        /// <summary>
        /// This function gets executed on key sync completes
        /// For a persistent login, the filter information is populated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnKeySyncProcessComplete(object sender, EventArgs e)
        {
            // Saved filter information is restored only for a persistent login.
            if (CommonUtil._bPersistentLogIn)
                FiltersViewModel.Instance.PopulatePersistentFilterInfo();

            // The handler removes itself, so one subscription from PrepareView or Sync gives
            // exactly one call. If both subscribed first, it runs twice for that event and each
            // run removes one copy.
            SecurityVM.Instance.KeySyncProcessComplete -= OnKeySyncProcessComplete;
        }

        /// <summary>
        /// To dispose the current class
        /// </summary>
        public virtual void Dispose()
        {
            // Removes the three handlers attached in SetEvents. Removing a handler that was never
            // attached has no effect, and the key-sync handler is not touched here.
            _objServiceManager.ProductAdded -= OnProductAdded;
            _objServiceManager.OnSynchronizeComplete -= OnSynchronizeComplete;
            _objServiceManager.ProductsInfoReceived -= OnProductsInfoReceived;
        }

        /// <summary>
        /// To prepare the view
        /// </summary>
        public virtual void PrepareView()
        {
            // The handler is attached here and is removed inside OnKeySyncProcessComplete once
            // that event fires.
            SecurityVM.Instance.KeySyncProcessComplete += OnKeySyncProcessComplete;
        }

        /// <summary>
        /// Empty hook that derived view models can override.
        /// </summary>
        public virtual void FetchAssignmentOnSync()
        {
        }

        /// <summary>
        /// To sync the data
        /// </summary>
        public virtual void Sync()
        {
            SecurityVM.Instance.KeySyncProcessComplete += OnKeySyncProcessComplete;
        }

        /// <summary>
        /// To do the activities after library data is loaded
        /// </summary>
        public virtual void LibraryLoaded()
        {
        }

        #endregion

        #region Private members

        /// <summary>
        /// To decode the security data
        /// </summary>
        /// <param name="strData"></param>
        private string DecodeData(string strData)
        {
            // When there is no content securer, the stored text is returned unchanged and used as
            // plain text.
            var objContentSecurer = SecurityVM.Instance.ContentSecurer;

            if (objContentSecurer == null)
                return strData;

            return objContentSecurer.DecryptString(strData);
        }

        /// <summary>
        /// Handles the product download event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProductAdded(object sender, ProductAddedEventArgs e)
        {
            // Invoke runs AddProduct on the application dispatcher synchronously, so the thread
            // raising the event waits until the product has been added.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
            {
                _objProductsVM.AddProduct(e.Data);
            });
        }

        /// <summary>
        /// When a new product thumbnail is fetched
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProductsInfoReceived(object sender, ProductInfoReceivedEventArgs e)
        {
            // The message text is set before the flag that shows the popup.
            PopupViewModel.Instance.PopupMessage = Properties.Resources.THUMBNAILS_FETCHED_MSG;
            PopupViewModel.Instance.DisplayMessagePopup = true;
        }

        #endregion
    }
}
