/*
 * Acts as the application's single root view model: other singleton managers are exposed as
 * properties so the UI can bind to them through one object. The first read of Instance runs the
 * constructor, which calls init. init does the startup work in order: it opens the database, loads
 * configuration, chooses between read-only and normal startup, clears old content, loads products
 * and culture, and in normal mode starts the background sync processes and subscribes to service
 * events. CheckPersistentLogIn restores a saved login from an XML file into LoginManager and
 * CommonUtil, then triggers the login. The remaining methods handle expired-product cleanup, a
 * locked-resources message and the built-in help book.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;

using evranex.com.magic.config;
using evranex.com.utils;
using MvvmFoundation.Wpf;
using evranex.com.magic.model;
using evranex.Properties;
using evranex.com.magic.vo;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.magic.backgroundTasks;
using System.Threading;
using evranex.com.magic.vm.assignments;
using System.Globalization;
using evranex.com.magic.commands;
using evranex.com.magic.events;
using evranex.com.magic.vm.externalComponents;
using evranex.com.magic.vm.Analytics;


namespace evranex.com.magic.vm
{
    public class MainViewModel : ObservableObject
    {
        #region "Constructor"

        /// <summary>
        /// Holds the one instance. It is set inside the constructor, before init runs, as well as
        /// by Instance.
        /// </summary>
        private static MainViewModel _objInstance;

        /// <summary>
        /// Assigned only in init. It stays null in design mode because init returns early there.
        /// </summary>
        private ProductsViewModel _objProductsVM;
        private BaseUserVM _objBaseUserVM;

        private bool _bBrowserNavigating = false;

        /// <summary>
        /// The constructor is private, so instances come only from Instance. A second construction
        /// throws.
        /// </summary>
        private MainViewModel()
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("MainViewModel can only be instantiated once");
            }

            // The field is stored before init so that init's own call to MainViewModel.Instance
            // (read-only branch) returns this object. Otherwise it would re-enter the constructor
            // and hit the exception above.
            _objInstance = this;

            init();


        }


        public static MainViewModel Instance
        {
            get
            {

                // The instance is created on the first access, and that access runs the whole
                // startup sequence in init.
                if (_objInstance == null)
                {
                    _objInstance = new MainViewModel();
                }

                return _objInstance;
            }
        }

        #endregion

        #region "Properties"

        public AppUpgrade AppUpgradeVM
        {
            get { return AppUpgrade.Instance; }
        }

        public ComponentVisibilityManager ComponentVisibilityVM
        {
            get { return ComponentVisibilityManager.Instance; }
        }

       
        public RecordAudioVM RecordAudioVM
        {
            get { return RecordAudioVM.Instance; }
        }

        /// <summary>
        /// Unlike most properties here, this returns the field cached in init rather than reading a
        /// singleton each time.
        /// </summary>
        public ProductsViewModel ProductsVM
        {

            get { return _objProductsVM; }
        }

        public WebCamManager WebCamVM
        {
            get { return WebCamManager.Instance; }
        }


        public PollVM PollManager
        {
            get { return PollVM.Instance; }
        }


        public ArchiveVM ArchiveManager
        {
            get { return ArchiveVM.Instance; }
        }

        public PopupViewModel PopupManager
        {
            get { return PopupViewModel.Instance; }
        }

        public LoginVM LoginManager
        {
            get { return LoginVM.Instance; }
        }

        public CollectionsViewModel CollectionsVM
        {
            get { return CollectionsViewModel.Instance; }
        }

        public AssignmentsVM AssignmentsManager
        {
            get { return AssignmentsVM.Instance; }
        }

        public AssessmentManager AssessmentManager 
        {
            get { return AssessmentManager.Instance; }
        }

        public SortingVM SortManager
        {
            get { return SortingVM.Instance; }
        }

        public MultiLanguageViewModel MultiLanguageVM
        {
            get { return MultiLanguageViewModel.Instance; }
        }

        /// <summary>
        /// The setter raises change notification so bindings update when the user object is
        /// replaced, for example with the anonymous user in read-only mode.
        /// </summary>
        public BaseUserVM BaseUserManager
        {
            get { return _objBaseUserVM; }

            set
            {
                _objBaseUserVM = value;
                RaisePropertyChanged("BaseUserManager");
            }
        }

        /// <summary>
        /// Raises change notification so a bound loader indicator shows or hides when the flag is
        /// set.
        /// </summary>
        public bool ShowBrowerNavigatingLoader
        {
            get { return _bBrowserNavigating; }

            set
            {
                _bBrowserNavigating = value;
                RaisePropertyChanged("ShowBrowerNavigatingLoader");
            }
        }

        public InternalBrowserManager InternalBrowserManager
        {
            get { return InternalBrowserManager.Instance; }
        }

        public PDFManager PDFManager
        {
            get { return PDFManager.Instance; }
        }

        public VideoManager VideoManager
        {
            get { return VideoManager.Instance; }
        }

        public MReadManager mReadManager
        {
            get { return MReadManager.Instance; }
        }

        public AccountPanelManager AccountPanelVM
        {
            get { return AccountPanelManager.Instance; }
        }

        public HeaderPanelVM HeaderPanelVM
        {
            get { return HeaderPanelVM.Instance; }
        }

        public FiltersViewModel FiltersVM
        {
            get { return FiltersViewModel.Instance; }
        }

        #endregion

        #region "Methods"

        private void init()
        {

            // UsageMode is Designtime when a visual designer loads the class. The early return
            // then skips all database, file and network work.
            CommonUtil.DesignMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;

            if (CommonUtil.DesignMode)
            {

                return;
            }

            // Records the thread that first reads Instance as the main thread.
            CommonUtil.mainThreadId = Thread.CurrentThread.ManagedThreadId;

            DatabaseManager.Instance.OpenConnection();
            // Config.Load must run before any Config value below is read.
            Config.Load();


            // PersistentLogin
            if (System.IO.File.Exists(Config.PersistentLogIn))
            {
                // This only marks that a saved login exists. Its contents are read later by
                // CheckPersistentLogIn.
                CommonUtil._bPersistentLogIn = true;
            }

            // In read-only mode no login screen is shown and the current user becomes an
            // AnonymousUserVM. Otherwise the master key is requested before any further startup
            // step.
            if (Config.ReadOnlyMode == true)
            {
                LoginManager.HideLoginScreen();
                MainViewModel.Instance.BaseUserManager = new AnonymousUserVM();
            }
            else
            {
                //call for key before anything else
                SecurityVM.Instance.GetMasterKey();
            }

            // Content from the previous session is removed on every start that gets past the
            // design-mode check.
            ClearOldContentData();

            // We need to load products for filter and sorting  
            _objProductsVM = ProductsViewModel.Instance;

            ApplyCulture();

            // ServicePointManager applies this to ServicePoint objects created after the change,
            // capping concurrent HTTP connections per host at 5.
            System.Net.ServicePointManager.DefaultConnectionLimit = 5;

            //Delete unwanted attachments created in previous session
            AssignmentAttachmentManager.Instance.DeleteUnwantedAttachments();

            // This check repeats the read-only test, so background sync, reader updates and the
            // event subscriptions run only in normal mode. The handlers are attached once, because
            // the constructor runs once.
            if (Config.ReadOnlyMode == false)
            {
                //Initialize synchronization of throughput data
                AnalyticsManager.Instance.StartSynchronizationProcess();

                //Synchronize annotations
                AnnotationsManager.Instance.StartAutoSyncAnnotations();
                AssignmentAttachmentManager.Instance.StartUploadProcess();

               //Auto update of reader software
               ReaderUpdater.Instance.DownloadLatestReader();
                
                //Register to delete expired products event
                ServiceManager.Instance.DeleteExpiredProducts+=  DeleteExpiredProductsFromSystem;

                ServiceManager.Instance.OnSynchronizeError += new EventHandler<SynchronizeErrorEventArgs>(OnSynchronizeError);
            }

        }

        private void ApplyCulture()
        {
            // An empty or missing locale leaves the thread's UI culture unchanged. Otherwise the
            // lower-cased value must be a culture name that CultureInfo accepts, or the
            // constructor throws. Only the calling thread's UI culture is changed.
            if (!string.IsNullOrEmpty(Config.Locale))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Config.Locale.ToLower());

            }

            // Building the language list applies the language saved by the last switch (MultiLanguageViewModel.ApplyLanguage).
            MultiLanguageViewModel objMultiLanguageVM = MultiLanguageVM;

        }

        /// <summary>
        /// Reads the saved login file, if it exists, into LoginManager and CommonUtil, then calls
        /// LoginManager.PersistentLogIn. Nothing happens when the file is absent.
        /// </summary>
        public void CheckPersistentLogIn()
        {
            string strPersistantLogInFilePath = Config.PersistentLogIn;

            if (System.IO.File.Exists(strPersistantLogInFilePath))
            {

                CommonUtil._bPersistentLogIn = true;

                System.Xml.XmlTextReader textReader = new System.Xml.XmlTextReader(strPersistantLogInFilePath);

                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                textReader.XmlResolver = null;

                // Skipping whitespace nodes matters for the inner loop: whitespace between child
                // elements would otherwise be the current node and end the loop early.
                textReader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;

                // The first Read lands on the first node, such as a declaration or the root.
                // IsStartElement below moves past non-content nodes to the root.
                textReader.Read();

                while (!textReader.EOF)
                {

                    try
                    {
                        // After the children have been read, the reader sits on the root's end
                        // tag. IsStartElement is then false, which ends the outer loop.
                        if (!textReader.IsStartElement())
                        {
                            break;
                        }

                        // Moves from the root start tag to its first child.
                        textReader.Read();

                        // Each ReadElementString consumes one whole child element and advances to
                        // the next node. For
                        // <root><username>a</username><password>p</password></root> this yields
                        // two iterations before the end tag stops the loop.
                        while (textReader.NodeType == System.Xml.XmlNodeType.Element && textReader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            try
                            {
                                string strName = textReader.Name;
                                string strValue = textReader.ReadElementString(strName);

                                // Names are matched case-insensitively. Unknown element names are
                                // read and ignored.
                                switch (strName.ToLower())
                                {
                                    case "username":
                                        LoginManager.UserName = strValue;
                                        break;
                                    case "password":
                                        try
                                        {
                                            // The stored value is expected to be Base64 of bytes
                                            // protected with DPAPI for the current Windows user,
                                            // with no extra entropy. Only that user account can
                                            // unprotect it. If decoding or unprotecting fails,
                                            // strValue keeps the text as read.
                                            strValue = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(strValue), null, DataProtectionScope.CurrentUser));
                                        }
                                        catch
                                        {
                                            // A file written before the password was encrypted holds it as typed.
                                        }
                                        LoginManager.Password = strValue;
                                        break;
                                    case "userdetails":
                                        CommonUtil._strUserDetails = strValue;
                                        break;
                                    case "externallinkinfo":
                                        CommonUtil._strExternalLinkInfo = strValue;
                                        break;
                                    case "productlist":
                                        CommonUtil._strProducts = strValue;
                                        break;
                                    case "polldata":
                                        CommonUtil._strPollData = strValue;
                                        break;
                                    case "assignmentsdata":
                                        CommonUtil._strAssignmentsData = strValue;
                                        break;
                                    case "notifications":
                                        CommonUtil._strNotificationsResponse = strValue;
                                        break;
                                    case "assessmentassignmentcount":
                                        CommonUtil._strAssessmentAssignmentCountResponse = strValue;
                                        break;
                                    case "cleverdata":
                                        CommonUtil._strCleverResponseData = strValue;
                                        break;

                                }
                            }
                            catch
                            {

                            }
                        }

                    }
                    catch
                    {

                    }
                }

                // The reader is closed before the login call so the file is released.
                textReader.Close();

                // Logs in with the user name and password loaded above.
                LoginManager.PersistentLogIn();
            }
        }

        private void OnSynchronizeError(object sender, SynchronizeErrorEventArgs e)
        {
            // Shows each synchronization error from ServiceManager to the user as a message.
            CommonUtil.ShowMessage(e.Message);
        }
        /// <summary>
        /// Handler for ServiceManager's expired-products event. It hands the work to the
        /// DeleteExpiredProducts task instead of deleting here.
        /// </summary>
        private void DeleteExpiredProductsFromSystem(object sender, EventArgs e)
        {
            DeleteExpiredProductsTaskVO objTask = new DeleteExpiredProductsTaskVO();
            // The server's date, not the local clock, is the reference for deciding expiry.
            objTask.SystemDate = ServiceManager.Instance.GetServerDate();
            objTask.ProductPath = Config.ProductLocalFilePath;
            objTask.ThumbnailPath = Config.GridThumbnailPath;

            DeleteExpiredProducts.Instance.StartTask(objTask, null);

        }
        private void ClearOldContentData()
        {
            // Config.EvraNexContent is treated as a folder whose whole tree is disposable.
            DirectoryInfo directory = new DirectoryInfo(Config.EvraNexContent);


            if (directory.Exists)
            {
                // Deletes the folder recursively. The Exists check avoids an exception when it is
                // absent.
                directory.Delete(true);
            }

        }


        /// <summary>
        /// Builds a message with the resource text, a blank line, then one numbered line per app
        /// starting at 1. For ["A", "B"] this gives the header, an empty line, "1. A" and "2. B".
        /// An empty list yields only the header and one newline.
        /// </summary>
        public void ShowProductResourcesLockedMessage(List<string> lstAppNames)
        {
            StringBuilder stbMessage = new StringBuilder();
            stbMessage.Append(Resources.PRODUCTS_RESOURCES_LOCKED);
            stbMessage.Append(System.Environment.NewLine);

            int intCount = 0;

            foreach (string strAppName in lstAppNames)
            {
                intCount++;
                stbMessage.Append(System.Environment.NewLine);
                stbMessage.Append(intCount);
                stbMessage.Append(". ");
                stbMessage.Append(strAppName);
            }
            CommonUtil.ShowMessage(stbMessage.ToString());
        }


        /// <summary>
        /// Adds a synthetic help book to the product list, marked as already downloaded and not
        /// archivable.
        /// </summary>
        public void LoadHelpBook()
        {


            try
            {

                Product objProduct = new Product();
                objProduct.ID = "help";
                objProduct.Name = " Help";

                objProduct.ThumbnailHeight = 170;
                objProduct.ThumbnailWidth = 136;
                objProduct.IsArchivable = false;
                objProduct.IsProductExtracted = false;
                objProduct.IsDownloaded = true;
                objProduct.Type = magic.enums.ProductType.BOOK;
                objProduct.ShowReadingLevelInfo = false;
                objProduct.CollectionChangable = false;
                // The modified date is set a century ahead of now, as a string in yyyy/MM/dd
                // HH:mm:ss.fff format.
                objProduct.ModifiedDate = DateTime.Now.AddYears(100).ToString("yyyy/MM/dd HH:mm:ss.fff");
                _objProductsVM.AddProduct(objProduct);
            }
            catch (Exception ex)
            {

                // Failures are only logged, with the method name prefixed. The exception is not
                // rethrown.
                HandleException.ExceptionLogging(Config.LogFile, "LoadHelpBook() " + ex.Message, ex.StackTrace, Config.WriteLog);

            }
        }

        #endregion

    }


}
