/*
 * Wraps one Product record for WPF binding and drives its whole lifecycle: a licence check on
 * click, download of the product zip with resume, an integrity check and extraction, a metadata
 * refresh from the service, and then download and extraction of the product's reader theme. Most
 * properties forward straight to the wrapped Product, and some also raise change notifications or
 * static events that every instance shares. Control runs from OnClick or OnUpgradeClick through
 * Download, StartDownload and the download callbacks to Unzip, OnUnzipComplete,
 * ValidateAndDownloadReaderTheme and the reader-theme download chain. A static counter of running
 * downloads, shared by all instances, caps parallel downloads and decides which errors are shown.
 * DownloadedSize, TotalSize and DownloadedPercentage set to -1 mark the archived state that
 * Download treats as a fresh start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Ionic.Zip;
using MvvmFoundation.Wpf;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.commands;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.model;
using evranex.com.magic.vm.externalComponents;
using evranex.com.magic.vo;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.utils;
using evranex.Properties;
using evranex.com.magic.constants;
using System.Text;
using Newtonsoft.Json.Linq;

namespace evranex.com.magic.vm {
    public class ProductViewModel : ObservableObject {
        #region Fields
        /// <summary>
        /// Static events are raised for whichever product changes, so one subscriber hears every
        /// instance; the raisers pass this instance or a null sender.
        /// </summary>
        public static event EventHandler LaunchProduct;
        public static event EventHandler ForceUpdateValueChanged;
        public static event EventHandler ProductSelectionChanged;
        public static event EventHandler TotalProductsDownloadingCountChanged;
        /// <summary>
        /// Per-instance event, raised with this instance as sender whenever selection is toggled
        /// through toggleSelection.
        /// </summary>
        public event EventHandler ProductSelectionForCollectionMovementChanged;

        private ICommand _cmdSelectProduct = null;
        private ICommand _cmdUpgradeProduct = null;
        private Product _objProduct;
        private DatabaseManager _objDatabaseManager;
        private ServiceManager _objServiceManager;
        /// <summary>
        /// Shared across all instances: incremented in StartDownload and decremented at the end of
        /// DownloadCompleted, so it counts downloads in flight for the whole library.
        /// </summary>
        private static int _iTotalProductsDownloading = 0;
        /// <summary>
        /// True only for the duration of the low-disk-space ShowMessage call in Download; a
        /// download finishing in that window sends Enter through SendKeys and clears it.
        /// </summary>
        private static bool _bLowDiskSpaceMessageAppearing = false;
        private string _strProductRootPath;
        /// <summary>
        /// One download client per instance, reused for pause and resume; handlers are attached in
        /// StartDownload and detached in DownloadCompleted.
        /// </summary>
        private DownloadFileAsyncExtended _objDownloadClient;
        /// <summary>
        /// Stays null until DownloadReaderTheme creates it, and a new client is made for each theme
        /// download.
        /// </summary>
        private DownloadFileAsyncExtended _objReaderThemeDownloadClient;
        /// <summary>
        /// While false, the Visible setter ignores assignments, so filters cannot show or hide this
        /// product.
        /// </summary>
        private bool _bAllowVisibilityChange = true;
        private bool _bLoad = true;
        private ICommand _cmdInkPad;
        #endregion

        #region Constructor
        /// <summary>
        /// The product root path is read from Config once here, so later changes to that setting do
        /// not move this instance's zip.
        /// </summary>
        public ProductViewModel(Product objProduct) {
            _objProduct = objProduct;
            _objDownloadClient = new DownloadFileAsyncExtended();
            _strProductRootPath = Config.ProductLocalFilePath;
            _objDatabaseManager = DatabaseManager.Instance;
            _objServiceManager = ServiceManager.Instance;
        }
        #endregion

        #region Properties
        public static int TotalProductsDownloading {
            get {
                return _iTotalProductsDownloading;
            }
            // The setter raises the static count event with null sender and args on every
            // assignment, even when the value is unchanged.
            set {
                _iTotalProductsDownloading = value;
                if (TotalProductsDownloadingCountChanged != null) TotalProductsDownloadingCountChanged(null, null);
            }
        }

        public string ID {
            get { return _objProduct.ID; }
            set { _objProduct.ID = value; }
        }

        public bool ShowAnimation {
            get { return _objProduct.ShowAnimation; }
            private set {
                _objProduct.ShowAnimation = value;
                RaisePropertyChanged("ShowAnimation");
            }
        }

        public bool ProductMenuVisibility {
            get { return _objProduct.ProductMenuVisibility; }
            private set {
                _objProduct.ProductMenuVisibility = value;
                RaisePropertyChanged("ProductMenuVisibility");
            }
        }

        public string ProductPath {
            get { return _objProduct.ProductPath; }
            private set {
                _objProduct.ProductPath = value;
                RaisePropertyChanged("ProductPath");
            }
        }

        public System.Windows.Visibility Visible {
            get { return _objProduct.Visible; }
            set {
                // Blocked changes raise no notification, so bound views keep the old visibility.
                if (_bAllowVisibilityChange) {
                    _objProduct.Visible = value;
                    RaisePropertyChanged("Visible");
                }
            }
        }

        public string Name {
            get { return _objProduct.Name; }
            set { _objProduct.Name = value; }
        }

        public string Author {
            get { return _objProduct.Author; }
            set { _objProduct.Author = value; }
        }

        public string Description {
            get { return _objProduct.Description; }
            set { _objProduct.Description = value; }
        }

        public string ListImagePath {
            get { return _objProduct.ListImagePath; }
            set { _objProduct.ListImagePath = value; }
        }        

        public string GridImagePath {
            get { return _objProduct.GridImagePath; }
            set { _objProduct.GridImagePath = value; }
        }

        public string ProductServerPath {
            get { return _objProduct.ProductServerPath; }
            set { _objProduct.ProductServerPath = value; }
        }

        public string ReadingLevel {
            get { return _objProduct.ReadingLevel; }
            set { _objProduct.ReadingLevel = value; }
        }

        public string ISBN10 {
            get { return _objProduct.ISBN10; }
            set { _objProduct.ISBN10 = value; }
        }

        public string ISBN13 {
            get { return _objProduct.ISBN13; }
            set { _objProduct.ISBN13 = value; }
        }

        public ProductType Type {
            get { return _objProduct.Type; }
            set { _objProduct.Type = value; }
        }

        public SubjectType Subject {
            get { return _objProduct.Subject; }
            set { _objProduct.Subject = value; }
        }

        public SubjectType Subject2 {
            get { return _objProduct.Subject2; }
            set { _objProduct.Subject2 = value; }
        }

        public string UDID {
            get { return _objProduct.UDID; }
            set { _objProduct.UDID = value; }
        }

        public string ProductRootDirectory {
            get { return _strProductRootPath; }
        }

        public string RenderMetadata {
            get { return _objProduct.RenderMetadata; }
            set { _objProduct.RenderMetadata = value; }
        }

        public int ThumbnailHeight {
            get { return _objProduct.ThumbnailHeight; }
            set { _objProduct.ThumbnailHeight = value; }
        }

        public int ThumbnailWidth {
            get { return _objProduct.ThumbnailWidth; }
            set { _objProduct.ThumbnailWidth = value; }
        }

        public int DownloadedPercentage {
            get { return _objProduct.DownloadedPercentage; }
            // Reaching exactly 100 clears both update flags and raises the static
            // ForceUpdateValueChanged, so a finished download no longer shows an update badge;
            // values such as -1 (archived) pass through unchanged.
            set {
                _objProduct.DownloadedPercentage = value;
                if (DownloadedPercentage == 100) {
                    OptionalUpdate = false;
                    ForceUpdate = false;
                    if (ForceUpdateValueChanged != null) ForceUpdateValueChanged(null, null);
                }
                RaisePropertyChanged("DownloadedPercentage");
            }
        }

        public int ReadingLevelAsInteger {
            get { return _objProduct.ReadingLevelAsInteger; }
        }

        public double DownloadedSize {
            get { return _objProduct.DownloadedSize; }
            set { _objProduct.DownloadedSize = value; }
        }

        public double TotalSize {
            get { return _objProduct.TotalSize; }
            // The setter recomputes the percentage from DownloadedSize. For example, 512 received
            // of 1024 gives 50. A ratio that rounds to 100, such as 1020 of 1024 (99.6), is
            // skipped, so 100 is set only by DownloadCompleted's floor once every byte has
            // arrived. A TotalSize of zero or -1 skips the recompute entirely.
            set {
                _objProduct.TotalSize = value;
                if (TotalSize > 0 && (Convert.ToInt32((DownloadedSize / value) * 100) != 100))
                    DownloadedPercentage = Convert.ToInt32((DownloadedSize / value) * 100);
            }
        }

        public bool IsDownloaded {
            get { return _objProduct.IsDownloaded; }
            set {
                _objProduct.IsDownloaded = value;
                RaisePropertyChanged("IsDownloaded");
            }
        }

        public bool IsArchivable {
            get { return _objProduct.IsArchivable; }
        }

        public bool IsProductExtracted {
            get { return _objProduct.IsProductExtracted; }
            set { _objProduct.IsProductExtracted = value; }
        }

        public bool IsDownloading {
            get { return _objProduct.IsDownloading; }
            set { 
                _objProduct.IsDownloading = value;
                RaisePropertyChanged("IsDownloading");
            }
        }

        public bool IsReaderThemeDownloading {
            get { return _objProduct.IsReaderThemeDownloading; }
            set {
                _objProduct.IsReaderThemeDownloading = value;
                RaisePropertyChanged("IsReaderThemeDowloading");
            }
        }

        public bool Load {
            get { return _bLoad; }
            set {
                // Notification is raised only on a real change, unlike most setters here.
                if (_bLoad == value)
                    return;
                _bLoad = value;
                RaisePropertyChanged("Load");
            }
        }

        public bool Selected {
            get { return _objProduct.Selected; }
            // Besides notifying the binding, every assignment raises the static
            // ProductSelectionChanged with a null sender, including SetToArchivedState's reset to
            // false.
            set { 
                _objProduct.Selected = value;
                RaisePropertyChanged("Selected");
                if (ProductSelectionChanged != null)
                    ProductSelectionChanged(null, null);
            }
        }

        public bool CollectionChangable {
            get { return _objProduct.CollectionChangable; }
            set { _objProduct.CollectionChangable = value; }
        }

        
        public bool ShowReadingLevelInfo {
            get { return _objProduct.ShowReadingLevelInfo; }
        }

        public bool ManageSessionData {
            get { return _objProduct.ManageSessionData; }
        }

        public bool AllowVisibilityChange {
            get { return _bAllowVisibilityChange; }
            set { _bAllowVisibilityChange = value; }
        }

        public string ModifiedDate {
            get { return _objProduct.ModifiedDate; }
            set { _objProduct.ModifiedDate = value; }
        }

        public string SysDate {
            get { return _objProduct.SysDate; }
            set { _objProduct.SysDate = value; }
        }

        public string SubStartDate {
            get { return _objProduct.SubStartDate; }
            set { _objProduct.SubStartDate = value; }
        }

        public string SubExpiryDate {
            get { return _objProduct.SubExpiryDate; }
            set { _objProduct.SubExpiryDate = value; }
        }

        /// <summary>
        /// The command is created lazily on first read and can always execute; Archiving and the
        /// licence checks are applied inside OnClick instead.
        /// </summary>
        public ICommand SelectProduct {
            get {
                if (_cmdSelectProduct == null) {
                    _cmdSelectProduct = new DelegateCommand(
                        () => this.OnClick(),
                        () => { return true; }
                    );
                }
                return _cmdSelectProduct;
            }
        }

        public ICommand UpgradeProduct {
            get {
                if (_cmdUpgradeProduct == null) {
                    _cmdUpgradeProduct = new DelegateCommand(
                        () => this.OnUpgradeClick(),
                        () => { return true; }
                    );
                }
                return _cmdUpgradeProduct;
            }
        }

        public string GradeFrom {
            get { return _objProduct.GradeFrom; }
            set { _objProduct.GradeFrom = value; }
        }

        public string GradeTo {
            get { return _objProduct.GradeTo; }
            set { _objProduct.GradeTo = value; }
        }

        public string Key {
            get { return _objProduct.Key; }
            set { _objProduct.Key = value; }
        }

        public ICommand InkPadClick {
            get {
                if (_cmdInkPad == null) {
                    _cmdInkPad = new DelegateCommand(
                         () => this.OnInkPadClick(),
                         () => { return true; }
                    );
                }
                return _cmdInkPad;
            }
        }

        public string ProductOrder {
            set { _objProduct.ProductOrder = value; }
            get { return _objProduct.ProductOrder; }
        }

        public int ProductOrderAsInteger {
            get { return _objProduct.ProductOrderAsInteger; }
        }

        public bool IsArchived {
            get { return _objProduct.IsArchived; }
            set { _objProduct.IsArchived = value; }
        }

        public bool IsRedownloaded {
            get { return _objProduct.IsRedownloaded; }
            set { _objProduct.IsRedownloaded = value; }
        }

        public bool OptionalUpdate {
            get { return _objProduct.OptionalUpdate; }
            set {
                _objProduct.OptionalUpdate = value;
                RaisePropertyChanged("OptionalUpdate");
            }
        }

        public bool ForceUpdate {
            get { return _objProduct.ForceUpdate; }
            set {
                _objProduct.ForceUpdate = value;
                RaisePropertyChanged("ForceUpdate");
            }
        }

        public string Version {
            get { return _objProduct.Version; }
            set {
                _objProduct.Version = value;
                RaisePropertyChanged("Version");
            }
        }

        public bool Archiving {
            get { return _objProduct.Archiving; }
            set {
                _objProduct.Archiving = value;
                RaisePropertyChanged("Archiving");
            }
        }

        public ContentUpdateType UpdateType {
            get { return _objProduct.UpdateType; }
            set { 
                _objProduct.UpdateType = value;
                RaisePropertyChanged("UpdateType");
            }
        }

        public string KeyWords {
            get { return _objProduct.KeyWords; }
            set { _objProduct.KeyWords = value; }
        }

        public string ReaderThemeID {
            get { return _objProduct.ReaderThemeID; }
            set { _objProduct.ReaderThemeID = value; }
        }

        public string ReaderThemeVersion {
            get { return _objProduct.ReaderThemeVersion; }
            set { _objProduct.ReaderThemeVersion = value; }
        }

        public List<ProductFilters> ListProductFilters {
            get { return _objProduct.ListProductFilters; }
            set { _objProduct.ListProductFilters = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Expects "MM-dd-yyyy HH:mm:ss": the first date part is the month, the second the day, the
        /// third the year, and the result is marked as UTC. A string without a space, with fewer
        /// parts, or with non-numeric parts throws from indexing or int.Parse. The TryParse result
        /// is not used.
        /// </summary>
        private DateTime GetFormatedDateTime(string strDateTime) {
            string[] strDateTimeParts = strDateTime.Split(' ');
            string strDate = strDateTimeParts[0], strTime = strDateTimeParts[1];
            string[] strDateParts = strDate.Split('-'), strTimeParts = strTime.Split(':');

            DateTime dtParsed;
            DateTime.TryParse(strDateTime, out dtParsed);
            DateTime dt = new DateTime(int.Parse(strDateParts[2]), int.Parse(strDateParts[0]), int.Parse(strDateParts[1]), int.Parse(strTimeParts[0]), int.Parse(strTimeParts[1]), int.Parse(strTimeParts[2]), DateTimeKind.Utc);
            return dt;
        }

        /// <summary>
        /// Returns true when the product may be used; the read-only mode skips the check entirely
        /// and returns true.
        /// </summary>
        private bool ConfirmProductValidity() {
            bool bShowProduct = true;
            if (Config.ReadOnlyMode) {
                return bShowProduct;
            }

            DateTime dtSysDate = GetFormatedDateTime(SysDate);
            DateTime dtSubExpiryDate = GetFormatedDateTime(SubExpiryDate);

            // The current time is converted to the "GMT Standard Time" zone and round-tripped
            // through the same text format, which drops fractional seconds so it compares on the
            // same footing as the parsed server dates.
            TimeZoneInfo ukZone = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
            DateTime dt = TimeZoneInfo.ConvertTime(DateTime.Now, ukZone);
            string strCurDateTime = dt.ToString("MM-dd-yyyy HH:mm:ss");
            dt = GetFormatedDateTime(strCurDateTime);

            // If the local clock is behind the server's SysDate, the server time is used instead.
            // Days is truncated, so the clamp applies only when the clock is at least one whole
            // day behind.
            TimeSpan diff = dt.Subtract(dtSysDate);
            if (diff.Days < 0)
                dt = dtSysDate;
            diff = dt.Subtract(dtSubExpiryDate);
            // A positive TimeSpan has at least one positive component, while a negative or zero
            // one has none, so this is true exactly when now is past SubExpiryDate. Milliseconds
            // are zero because both sides come from whole-second strings.
            if (diff.Seconds > 0 || diff.Minutes > 0 || diff.Hours > 0 || diff.Days > 0) {
                CommonUtil.ShowMessage(Resources.LINCESE_EXPIRED_MSG);

                // An expired product is archived only when it is fully downloaded, extracted and
                // archivable; the licence message is shown in every expired case.
                if (IsDownloaded && IsArchivable && IsProductExtracted)
                    ArchiveVM.Instance.ArchiveProduct(this);
                bShowProduct = false;
            }
            return bShowProduct;
        }

        /// <summary>
        /// Click routing: ignored while archiving or when the licence has expired; in selection or
        /// collection-edit mode it toggles selection; otherwise it starts or pauses a download,
        /// starts a forced update, or opens the product.
        /// </summary>
        private void OnClick() {
            if (Archiving)
                return;
            if (!ConfirmProductValidity()) {
                return;
            }
            if (ProductsViewModel.Instance.Mode == ProductMode.SELECT || CollectionsViewModel.Instance.InEditCollectionsMode) {
                toggleSelection();
            } else if (!IsDownloaded) {
                if (!IsDownloading)
                    Download();
                else
                    PauseDownload();
            } else {
                // A forced update first archives the local copy. The download then restarts from
                // ForceUpdateOnArchiveComplete, which reads the FORCE type set here.
                if (ForceUpdate) {
                    UpdateType = ContentUpdateType.FORCE;
                    IsDownloading = true;
                    DownloadedPercentage = 0;
                    ArchiveVM.Instance.ArchiveProduct(this);
                } else {
                    OpenProduct();
                }
            }
        }

        /// <summary>
        /// Like OnClick, but a downloaded product is archived for an optional update. Archiving is
        /// set to true so further clicks are ignored until the archive step finishes.
        /// </summary>
        private void OnUpgradeClick() {
            if (Archiving)
                return;
            if (!ConfirmProductValidity()) {
                return;
            }
            if (ProductsViewModel.Instance.Mode == ProductMode.SELECT || CollectionsViewModel.Instance.InEditCollectionsMode) {
                toggleSelection();
            } else if (IsDownloaded) {
                IsDownloading = true;
                Archiving = true;
                UpdateType = ContentUpdateType.OPTIONAL;
                DownloadedPercentage = 0;
                ProductMenuVisibility = false;
                ArchiveVM.Instance.ArchiveProduct(this);
            } else {
                Download();
            }
        }

        private void RaiseProductSelectionForCollectionMovementChangedEvent() {
            EventHandler handler = ProductSelectionForCollectionMovementChanged;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// Downloads are refused when the network is down, when the shared count has reached the
        /// connection limit, or when disk space is low. The space requirement is 300 MB for each
        /// running download plus this one; with two running, 900 MB must be free.
        /// </summary>
        private void Download() {
            if (!Network.IsAvailable) {
                CommonUtil.ShowMessage(Resources.INTERNET_UNAVAILABLE);
                return;
            } else if (TotalProductsDownloading == ServicePointManager.DefaultConnectionLimit) {
                CommonUtil.ShowMessage(Resources.MAX_DOWNLOAD_LIMIT_MSG);
                return;
            } else if (!IsEnoughDiskSpaceAvailable(300 * (TotalProductsDownloading + 1))) {
                // A product still at the archived sentinel -1 is reset to 0 and stored as not
                // downloaded, so it no longer shows as archived after the refusal.
                if (DownloadedPercentage == -1) {
                    DownloadedPercentage = 0;
                    _objDatabaseManager.UpdateIsProductDownloaded(ID, "NO".ToUpper(), DownloadedSize, 0, null, "NO");
                }
                _bLowDiskSpaceMessageAppearing = true;
                CommonUtil.ShowMessage(Resources.NOT_ENOUGH_MEMORY_MSG);
                _bLowDiskSpaceMessageAppearing = false;
                return;
            }

            IsDownloading = true;
            // Both sizes at -1 mean the archived or never-downloaded state: the record is reset,
            // the root directory is created and a fresh download starts. Any other state resumes
            // from the bytes already on disk.
            if (DownloadedSize == -1 && TotalSize == -1) {
                DownloadedPercentage = 0;
                _objDatabaseManager.UpdateIsProductDownloaded(ID, "NO", 0, 0, null, "NO");
                CommonUtil.createDirectory(ProductRootDirectory);
                StartDownload(false);
            }
            else
                StartDownload(true);
        }

        /// <summary>
        /// Handlers are attached on every start and detached in DownloadCompleted, so each start
        /// must be paired with exactly one completion or the handlers would fire twice.
        /// </summary>
        private void StartDownload(bool bResume) {
            try {
                _objDownloadClient.DownloadProgressChanged += DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted += DownloadCompleted;
                _objDownloadClient.ProgressUpdateFrequency = DownloadFileAsyncExtended.UpdateFrequency.Never;
                TotalProductsDownloading++;
                // The zip is saved as the root path followed by ID and ".zip"; Unzip looks for the
                // same name.
                string strDownloadPath = _strProductRootPath + ID + CommonUtil.ConcatenateString(".", "zip");
                DownloadParams objDownloadParams = new DownloadParams();
                objDownloadParams.Uri = new Uri(ProductServerPath);
                objDownloadParams.Path = strDownloadPath;
                objDownloadParams.ExtraInfo = ID;
                // The "[TOKEN]" placeholder is replaced with the login token only in the URL
                // actually requested; the Uri kept in the params keeps the placeholder.
                _objDownloadClient.DowloadFileAsync(ProductServerPath.Replace("[TOKEN]", LoginVM.Instance.Token), strDownloadPath, objDownloadParams, bResume);
            } catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "StartDownload() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Progress is copied into the DownloadParams token, which DownloadCompleted later reads to
        /// decide completeness. Setting TotalSize last makes its setter see the new DownloadedSize.
        /// </summary>
        private void DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e) {
            try {
                DownloadParams objDownloadParams = ((DownloadParams)e.userToken);
                objDownloadParams.TotalByte = e.TotalBytesToReceive;
                objDownloadParams.ReceivedByte = e.BytesReceived;
                DownloadedSize = objDownloadParams.ReceivedByte;
                TotalSize = e.TotalBytesToReceive;
            } catch (Exception ex) {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadProgressChanged() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Runs when the transfer ends for any reason, including success, pause (cancel) and error.
        /// It records the result, updates state, unzips a full download and releases this
        /// download's slot in the shared count.
        /// </summary>
        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e) {
            DownloadParams objDownloadParams = ((DownloadParams)e.userToken);
            try {
                DownloadFileAsyncExtended objDownloadClient = (DownloadFileAsyncExtended)sender;
                Thread.Sleep(100);
                _objDownloadClient.DownloadProgressChanged -= DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted -= DownloadCompleted;
                // Complete only when received equals total and total is non-zero; a zero total
                // means no progress was ever reported, so nothing is written.
                if (objDownloadParams.ReceivedByte == objDownloadParams.TotalByte && objDownloadParams.TotalByte != 0) {
                    _objDatabaseManager.UpdateIsProductDownloaded(ID, "YES".ToUpper(), objDownloadParams.ReceivedByte, objDownloadParams.TotalByte, "zipped".ToLower(), "NO");
                    //if archived earlier, set redownloaded flag
                    if (IsArchived) {
                        // Marks a product that was archived earlier as downloaded again.
                        IsRedownloaded = true;
                    }

                    // Dismisses the low-disk-space message if it is showing, by sending Enter to
                    // the focused window.
                    if (_bLowDiskSpaceMessageAppearing) {
                        SendKeys.SendWait("{Enter}");
                        _bLowDiskSpaceMessageAppearing = false;
                    }
                } else if (objDownloadParams.TotalByte != 0)
                    _objDatabaseManager.UpdateIsProductDownloaded(ID, "NO".ToUpper(), objDownloadParams.ReceivedByte, objDownloadParams.TotalByte, null, "NO");
                // Errors are reported only for downloads that were not paused, and only when this
                // is the last one running; the counter has not been decremented yet, so 1 means
                // this one alone.
                if (!objDownloadClient.cancelDownload) {
                    if (e.ErrorMessage != null && !Network.IsAvailable && TotalProductsDownloading == 1) {
                        CommonUtil.ShowMessage(Resources.INTERNET_UNAVAILABLE);
                    } else if (e.ErrorMessage != null && Network.IsAvailable && TotalProductsDownloading == 1) {
                        CommonUtil.ShowMessage(Errors.GetMessage(Errors.ERROR_500, "COD0: ", LoginVM.Instance.UserInfo.Type));
                        HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + e.ErrorMessage, string.Empty, Config.WriteLog);
                    }
                }
            } catch (Exception ex) {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

            IsDownloading = false;
            if (TotalSize > 0)
                DownloadedPercentage = Convert.ToInt32(Math.Floor((DownloadedSize / TotalSize) * 100));
            IsDownloaded = (DownloadedPercentage == 100) ? true : false;
            if (IsDownloaded)
                Unzip();

            // The decrement comes last so the error checks above still count this download.
            TotalProductsDownloading--;
        }

        /// <summary>
        /// Requires _objReaderThemeDownloadClient to have been created by DownloadReaderTheme.
        /// Without it, the first access throws and is only logged, leaving IsReaderThemeDownloading
        /// true.
        /// </summary>
        private void StartReaderthemeDownload() {
            try {
                IsReaderThemeDownloading = true;
                //download process
                if (!Directory.Exists(Config.ReaderThemePath))
                    Directory.CreateDirectory(Config.ReaderThemePath);
                _objReaderThemeDownloadClient.DownloadProgressChanged += ReaderThemeDownloadProgressChanged;
                _objReaderThemeDownloadClient.DownloadCompleted += ReaderThemeDownloadCompleted;
                _objReaderThemeDownloadClient.ProgressUpdateFrequency = DownloadFileAsyncExtended.UpdateFrequency.Never;
                // The theme URL is built from config by filling in the theme ID and tenant; the
                // zip goes to ReaderThemePath followed by the theme ID and ".zip".
                string strReaderThemeDownloadURL = Config.ReaderThemeDownloadURL.
                                                        Replace("[READER_THEME_ID]", ReaderThemeID).
                                                        Replace("[TENANT]", Config.Tenant);
                string strDownloadPath = Config.ReaderThemePath + ReaderThemeID + CommonUtil.ConcatenateString(".", "zip");
                DownloadParams objDownloadParams = new DownloadParams();
                objDownloadParams.Uri = new Uri(strReaderThemeDownloadURL);
                objDownloadParams.Path = strDownloadPath;
                objDownloadParams.ExtraInfo = ReaderThemeID;
                // Always requested as a resume, unlike product downloads, though
                // DownloadReaderTheme deletes only the extracted folder and not an earlier zip.
                _objReaderThemeDownloadClient.DowloadFileAsync(strReaderThemeDownloadURL, strDownloadPath, objDownloadParams, true);
            } catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "StartReaderthemeDownload() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Only fills the token with byte counts for the completeness test; no progress is shown
        /// for themes.
        /// </summary>
        private void ReaderThemeDownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e) {
            try {
                DownloadParams objDownloadParams = ((DownloadParams)e.userToken);
                objDownloadParams.TotalByte = e.TotalBytesToReceive;
                objDownloadParams.ReceivedByte = e.BytesReceived;
            } catch (Exception ex) {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadProgressChanged() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// A complete theme zip goes on to extraction. An incomplete, cancelled or failed transfer
        /// ends in OnInvalidReaderThemeZip, which leaves the product usable without the theme.
        /// </summary>
        private void ReaderThemeDownloadCompleted(object sender, FileDownloadCompletedEventArgs e) {
            DownloadParams objDownloadParams = ((DownloadParams)e.userToken);
            try {
                IsReaderThemeDownloading = false;
                Thread.Sleep(100);
                _objReaderThemeDownloadClient.DownloadProgressChanged -= ReaderThemeDownloadProgressChanged;
                _objReaderThemeDownloadClient.DownloadCompleted -= ReaderThemeDownloadCompleted;
                if (objDownloadParams.ReceivedByte == objDownloadParams.TotalByte && objDownloadParams.TotalByte != 0) {
                    UnzipReaderTheme();
                } else {
                    OnInvalidReaderThemeZip();
                }
            } catch (Exception ex) {
                OnInvalidReaderThemeZip();
                HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

        }

        /// <summary>
        /// Extracts the theme into a folder named after the theme ID under ReaderThemePath and
        /// deletes the zip afterwards. A missing or corrupt zip, or any exception, falls back to
        /// OnInvalidReaderThemeZip.
        /// </summary>
        private void UnzipReaderTheme() {
            string path = Config.ReaderThemePath + ReaderThemeID + CommonUtil.ConcatenateString(".", "zip");
            FileInfo objZipFileInfo = new FileInfo(path);
            try {
                if (objZipFileInfo.Exists) {
                    ShowAnimation = true;
                    bool isValidZip = ZipFile.CheckZip(path);
                    if (isValidZip) {
                        UnzipTaskVO objUnzipVO = new UnzipTaskVO();
                        objUnzipVO.ZipFilePath = path;
                        objUnzipVO.UnzipPath = Config.ReaderThemePath + ReaderThemeID;
                        objUnzipVO.DeleteZipAfterExtraction = true;
                        Unzip objUnzip = new Unzip();
                        objUnzip.StartTask(objUnzipVO, new Action(this.OnReaderThemeUnzipComplete));
                    }
                    else {
                        OnInvalidReaderThemeZip();
                    }
                }else {
                    OnInvalidReaderThemeZip();
                }
            }catch (Exception e) {
                ShowAnimation = false;
                OnInvalidReaderThemeZip();
                HandleException.ExceptionLogging(Config.LogFile, "ProductViewModel :: UnzipReaderTheme() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Shared end state for every theme path that does not extract a theme: the animation stops
        /// and the product menu returns, with the product marked extracted so it can be opened.
        /// </summary>
        private void OnInvalidReaderThemeZip() {
            ShowAnimation = false;
            ProductMenuVisibility = true;
            IsProductExtracted = true;
        }
        /// <summary>
        /// Check for enough space in
        ///     1. redownload 
        ///     2. downloading when not archived state (when not archive and not downloaded)
        /// </summary>
        private bool IsEnoughDiskSpaceAvailable(long lRequiredSpace) {
            // Free space is measured on the drive holding the application path, not the product
            // path, and bytes are divided twice by 1024 to give whole MB to compare with
            // lRequiredSpace.
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(Config.ApplicationPath));
            long lFreeSpace = driveInfo.AvailableFreeSpace / 1024 / 1024;
            if (lFreeSpace < lRequiredSpace) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles a zip that fails the integrity or size check: it clears the update type, shows a
        /// message that depends on the user type, and archives the product so it returns to the
        /// downloadable state.
        /// </summary>
        private void OnInvalidZip() {
            UpdateType = ContentUpdateType.NONE;
            ShowAnimation = false;
            if (LoginVM.Instance.UserInfo.Type == UserType.LEARNER)
                PopupViewModel.Instance.PopupMessage = Resources.INVALID_ZIP_LEARNER;
            else
                PopupViewModel.Instance.PopupMessage = Resources.INVALID_ZIP_OTHERS.Replace("{{supportmail}}", Config.SupportEmail);
            PopupViewModel.Instance.DisplayMessagePopup = true;

            ArchiveVM.Instance.ArchiveProduct(this, false);

            // A finished download reaches here on the download's thread; the timer runs on the UI
            // dispatcher so the message is hidden after 10 s.
            DispatcherTimer objDispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal, System.Windows.Application.Current.Dispatcher);
            // A ten-second interval; the handler stops the timer, so it fires only once.
            objDispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            objDispatcherTimer.Tick += new EventHandler(HideInvalidZipMessage);
            objDispatcherTimer.Start();
        }

        /// <summary>
        /// Stops and unsubscribes the one-shot timer before hiding the popup. Removal works because
        /// an equal delegate for the same method and target is built.
        /// </summary>
        private void HideInvalidZipMessage(object sender, EventArgs e) {
            DispatcherTimer objDispatcherTimer = (DispatcherTimer)sender;
            objDispatcherTimer.Stop();
            objDispatcherTimer.Tick -= new EventHandler(HideInvalidZipMessage);
            PopupViewModel.Instance.DisplayMessagePopup = false;
        }

        private void toggleSelection() {
            Selected = !Selected;
            // Counted by the library while the collections' move mode is on.
            RaiseProductSelectionForCollectionMovementChangedEvent();
        }

        /// <summary>
        /// Opening updates the stored modified date, except for the "help" product, then raises the
        /// static LaunchProduct with this instance as sender for the launcher to handle. The parsed
        /// local time dt is not used afterwards.
        /// </summary>
        private void OpenProduct() {
            DateTime dt;
            string cultureString = "MM/dd/yyyy hh:mm:ss.fff tt";
            var dt1 = DateTime.Now.ToString(cultureString);
            DateTime.TryParseExact(dt1, cultureString, null,
            DateTimeStyles.None, out dt); //find the now date and time into a local variable dt which is of DateTime datatype

            if (ID != "help") {
                ModifiedDate = CommonUtil.GetCurrentDateTime();
                DatabaseManager.Instance.UpdateModifiedDate(ID, ModifiedDate);
            }
            if (LaunchProduct != null)
                LaunchProduct(this, new EventArgs());
        }

        //InkPad URL needs to open within same domain, the product library is not preffered due to security restrictions
        //Hence created new browser to open InkPad content in InkPad organization
        private void OnInkPadClick() {
            // Builds a login query for the admin URL. The user name and password are escaped, with
            // null treated as empty. The landing-page parameter packs productId, isNative and
            // tenant separated by '|', and the string ends with a "#blog" fragment.
            StringBuilder sbQueryPrams = new StringBuilder();
            sbQueryPrams.Append("j_username=");
            sbQueryPrams.Append(Uri.EscapeDataString(LoginVM.Instance.UserName ?? string.Empty));
            sbQueryPrams.Append("&j_password=");
            sbQueryPrams.Append(Uri.EscapeDataString(LoginVM.Instance.Password ?? string.Empty));
            sbQueryPrams.Append("&hideHeaderFooter=true&landingPage=launchpad/index.html&landingPageParam=");
            sbQueryPrams.Append("productId=");
            sbQueryPrams.Append(ID);
            sbQueryPrams.Append("|");
            sbQueryPrams.Append("isNative=true");
            sbQueryPrams.Append("|");
            sbQueryPrams.Append("tenant=");
            sbQueryPrams.Append(Config.Tenant);
            sbQueryPrams.Append("#blog");

            InternalBrowserManager.Instance.NavigateToURL(Config.AdminURL, sbQueryPrams.ToString());
        }
        
        /// <summary>
        /// Copies the server's fresh metadata onto this instance and clears both update flags. ID,
        /// type, image paths and all download state keep their current values.
        /// </summary>
        private void UpdateProductViewModelInstance(Product objProduct) {
            Name = objProduct.Name;
            Author = objProduct.Author;
            ThumbnailHeight = objProduct.ThumbnailHeight;
            ThumbnailWidth = objProduct.ThumbnailWidth;
            Description = objProduct.Description;
            ISBN10 = objProduct.ISBN10;
            ISBN13 = objProduct.ISBN13;
            ReadingLevel = objProduct.ReadingLevel;
            ProductServerPath = objProduct.ProductServerPath;
            UDID = objProduct.UDID;
            Subject = objProduct.Subject;
            Subject2 = objProduct.Subject2;
            RenderMetadata = objProduct.RenderMetadata;
            GradeFrom = objProduct.GradeFrom;
            GradeTo = objProduct.GradeTo;
            SysDate = objProduct.SysDate;
            SubStartDate = objProduct.SubStartDate;
            SubExpiryDate = objProduct.SubExpiryDate;
            Key = objProduct.Key;
            ForceUpdate = false;
            OptionalUpdate = false;
            Version = objProduct.Version;
            KeyWords = objProduct.KeyWords;
            ReaderThemeID = objProduct.ReaderThemeID;
            ReaderThemeVersion = objProduct.ReaderThemeVersion;
        }

        /// <summary>
        /// A theme is downloaded when the stored record is missing, has no rows, or holds a
        /// different version than ReaderThemeVersion. In that case the old record is deleted first,
        /// so a failed download leaves no stale version behind. A matching version ends straight in
        /// OnInvalidReaderThemeZip, which here just restores the product menu.
        /// </summary>
        public void ValidateAndDownloadReaderTheme() {
            try {
                bool bDownloadReaderTheme = false;
                DataSet dsReaderThemeInfo = DatabaseManager.Instance.FetchReaderThemeInfo(ReaderThemeID);
                if (dsReaderThemeInfo != null) {
                    if (dsReaderThemeInfo.Tables["ReaderThemeInfo"].Rows.Count > 0) {
                        if (!dsReaderThemeInfo.Tables["ReaderThemeInfo"].Rows[0]["ReaderThemeVersion"].ToString().Equals(ReaderThemeVersion)) {
                            bDownloadReaderTheme = true;
                        }
                    }
                    else {
                        bDownloadReaderTheme = true;
                    }
                }
                else {
                    bDownloadReaderTheme = true;
                }
                if (bDownloadReaderTheme) {
                    DatabaseManager.Instance.DeleteReaderTheme(ReaderThemeID);
                    DownloadReaderTheme();
                }
                else {
                    OnInvalidReaderThemeZip();
                }
            }
            catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "ProductViewModel :: ValidateAndDownloadReaderTheme() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }
        //This method downloads the reader theme for a product
        public void DownloadReaderTheme() {
            try {
                // The menu is hidden and the product marked not extracted until one of the theme
                // completion paths restores it.
                ShowAnimation = true;
                ProductMenuVisibility = false;
                IsProductExtracted = false;
                if (Directory.Exists(Config.ReaderThemePath + ReaderThemeID)) {
                    try {
                        // A folder that cannot be deleted is ignored, and the download still
                        // proceeds.
                        Directory.Delete(Config.ReaderThemePath + ReaderThemeID, true);
                    } catch { 
                    }
                }
                // With no network, the product is released without a theme instead of waiting.
                if (Network.IsAvailable) {
                    _objReaderThemeDownloadClient = new DownloadFileAsyncExtended();
                    StartReaderthemeDownload();
                }
                else {
                    OnInvalidReaderThemeZip();
                }
            }
            catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "ProductViewModel :: DownloadReaderTheme() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Cancelling triggers DownloadCompleted, which stores the partial byte counts so a later
        /// Download resumes.
        /// </summary>
        public void PauseDownload() {
            try {
                _objDownloadClient.CancelAsync();
            } catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "PauseDownload() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        public void PauseReaderThemeDownload() {
            try {
                _objReaderThemeDownloadClient.CancelAsync();
            }
            catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "PauseReaderThemeDownload() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Puts the product back to the not-downloaded state. The -1 sizes and percentage are the
        /// sentinels Download checks for a fresh start. Because DownloadedPercentage is set before
        /// TotalSize, and TotalSize -1 skips the recompute, the percentage stays at -1.
        /// </summary>
        public void SetToArchivedState() {
            DownloadedSize = -1;
            DownloadedPercentage = -1;
            IsDownloaded = false;
            IsDownloading = false;
            IsProductExtracted = false;
            Selected = false;
            TotalSize = -1;
            ProductMenuVisibility = false;

            // Only audio products are flagged as archived here; DownloadCompleted later uses the
            // flag to mark a redownload.
            if (Type.Equals(ProductType.AUDIO)) {
                IsArchived = true;
            }

            // Filters are reapplied so the list reflects the changed state.
            foreach (FilterViewModel objFilterViewModel in FiltersViewModel.Instance.Filters) {
                objFilterViewModel.ApplyFilter(null, null);
            }
        }

        //method comprising of unzip logic
        public void Unzip() {
            // Does nothing if the zip is missing. Otherwise the database is marked "unzipping",
            // and extraction starts only when the zip passes the check and its size equals
            // TotalSize; any mismatch or exception goes to OnInvalidZip.
            string path = _strProductRootPath + ID + CommonUtil.ConcatenateString(".", "zip");
            FileInfo objZipFileInfo = new FileInfo(path);
            if (objZipFileInfo.Exists) {
                ShowAnimation = true;
                try {
                    _objDatabaseManager.UpdateIsProductDownloaded(ID, "YES".ToUpper(), DownloadedSize, TotalSize, "unzipping".ToLower(), "NO");
                    bool isValidZip = ZipFile.CheckZip(path);
                    FileInfo objFileInfo = new FileInfo(path);
                    if (isValidZip && objFileInfo.Length == TotalSize) {
                        UnzipTaskVO objUnzipVO = new UnzipTaskVO();
                        objUnzipVO.ZipFilePath = path;
                        objUnzipVO.UnzipPath = Config.ProductUnzipPath;
                        // The zip is removed after extraction, so a later Unzip call finds no file
                        // and returns.
                        objUnzipVO.DeleteZipAfterExtraction = true;
                        Unzip objUnzip = new Unzip();
                        objUnzip.StartTask(objUnzipVO, new Action(this.OnUnzipComplete));
                    } else {
                        OnInvalidZip();
                    }
                } catch (Exception ex) {
                    ShowAnimation = false;
                    OnInvalidZip();
                    HandleException.ExceptionLogging(Config.LogFile, "Launch() " + ex.Message, ex.StackTrace, Config.WriteLog);
                }
            }
        }

        /// <summary>
        /// Cancels an active product download; a running reader-theme download is not cancelled
        /// here.
        /// </summary>
        public void Dispose() {
            if (IsDownloading)
                PauseDownload();
        }

        /// <summary>
        /// this method set the state for upgrade
        /// after completion of archieve process this method is called
        /// to set the product in default stat/downloading upgrade content
        /// </summary>
        /// <param name="bErrorOnArchive"></param>
        public void ForceUpdateOnArchiveComplete(bool bErrorOnArchive) {
            // Sets the update badge from the update type in progress, so a failed archive keeps
            // the badge visible.
            if (UpdateType.Equals(ContentUpdateType.FORCE)) {
                OptionalUpdate = false;
                ForceUpdate = true;
            } else if (UpdateType.Equals(ContentUpdateType.OPTIONAL)) {
                OptionalUpdate = true;
                ForceUpdate = false;
            } else {
                OptionalUpdate = false;
                ForceUpdate = false;
            }
            // With a successful archive and a pending update, the new content is downloaded. On an
            // archive error, the downloading state set by OnClick or OnUpgradeClick is undone and
            // the menu shown again. NONE changes nothing beyond the flags.
            if (!bErrorOnArchive && !UpdateType.Equals(ContentUpdateType.NONE))
                Download();
            else if (!UpdateType.Equals(ContentUpdateType.NONE)) {
                IsDownloading = false;
                ProductMenuVisibility = true;
            }
        }

        /// <summary>
        /// Records the extraction in the database, then fetches fresh product data from the
        /// service. Only a non-null response clears the update state, saves and copies the
        /// metadata, and moves on to the reader theme; after a null response the animation started
        /// in Unzip keeps running.
        /// </summary>
        protected virtual void OnUnzipComplete() {
            PopupViewModel.Instance.PopupOpacity = 0;
            PopupViewModel.Instance.DisplayMessagePopup = false;
            _objDatabaseManager.UpdateIsProductDownloaded(ID, "YES".ToUpper(), DownloadedSize, TotalSize, "unzipped".ToLower(), "NO");
            _objDatabaseManager.UpdateIsProductUpzipped(ID, "YES");
            _objServiceManager.GetProductData(ID, LoginVM.Instance.UserName, (objProduct) => {
                try {
                    if (objProduct != null) {
                        UpdateType = ContentUpdateType.NONE;
                        OptionalUpdate = false;
                        ForceUpdate = false;
                        _objDatabaseManager.UpdateProductInfo(objProduct, OptionalUpdate, ForceUpdate);
                        UpdateProductViewModelInstance(objProduct);
                        ValidateAndDownloadReaderTheme();
                    }
                } catch (Exception e) {
                    HandleException.ExceptionLogging(Config.LogFile, "OnUnzipComplete(), OnResponseReceived Handler from _objServiceManager.GetProductData ::: " + e.Message, e.StackTrace, Config.WriteLog);
                }
            });
        }

        /// <summary>
        /// Final step of the successful chain: it stores the theme version, which
        /// ValidateAndDownloadReaderTheme compares next time, ends the animation and makes the
        /// product openable. Filters are reapplied unless a search filter is active.
        /// </summary>
        protected virtual void OnReaderThemeUnzipComplete() {
            try {
                PopupViewModel.Instance.PopupOpacity = 0;
                PopupViewModel.Instance.DisplayMessagePopup = false;
                _objDatabaseManager.InsertReaderThemeInfo(ReaderThemeID, ReaderThemeVersion);
                ShowAnimation = false;
                ProductMenuVisibility = true;
                IsProductExtracted = true;
                if (!ProductsViewModel.Instance.SearchFilterApplied) {
                    foreach (FilterViewModel objFilterViewModel in FiltersViewModel.Instance.Filters) {
                        objFilterViewModel.ApplyFilter(null, null);
                    }
                }               
                GC.Collect();
            }
            catch (Exception e) {
                HandleException.ExceptionLogging(Config.LogFile, "ProductsViewModel :: OnReaderThemeUnzipComplete() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }
        #endregion
    }
}
