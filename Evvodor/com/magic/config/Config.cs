using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace evranex.com.magic.config
{
	/// <summary>
	/// The Class gets the configuration of the application from Config.xml file.
	/// </summary>
	public class Config
	{
		#region API
		
		/// <summary>
		/// The Path to the Root folder. The complete Path will depend on where the application is installed.
		/// </summary>
		private static string _strApplicationPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

		/// <summary>
		/// This is the URL of the Content Server
		/// </summary>
		private static string _strServer = "http://www.server.example/";

		/// <summary>
		/// This is the URL of the Content Server that serves static image
		/// </summary>
		private static string _strStaticContentServer = "http://static.server.example/static/content/asgn";
		private static String _strAppName = "LearningApp";

	    private static String _strSupportEmailId = "support@server.example, info@partner.example";

		/// <summary>
		/// This is the name of the tenant that authenticates the user.
		/// </summary>
		private static string _strTenant = "evvodor";

		/// <summary>
		/// This is the device assigned explicitly for desktop.
		/// </summary>
		private static string _strDeviceType = "desktop";

		private static string _strAppID = "YOUR_APP_ID";

		/// <summary>
		/// Flag to write logs to Log file.
		/// </summary>
		private static int _iWriteLog = 1;

		/// <summary>
		/// Packet Size that will be downloaded for images
		/// </summary>
		private static int _iImageDownloadPacketSize = 20;

		private static int _iProductMetadataChunkSize = 50;

		/// <summary>
		/// This is to show or hide Grade Filters.
		/// </summary>
		private static bool _bGradeFilterAvailable = true;

		/// <summary>
		/// True to display subjects else false.
		/// </summary>
		private static bool _bSubjectFilterAvailable = true;

		/// <summary>
		/// True to display Download link to filter the products on the cover-grid based on whether they are downloaded or not.
		/// </summary>
		private static bool _bDownloadedFilterAvailable = true;

		/// <summary>
		/// Show or hide product filter in the filters popup.
		/// </summary>
		private static bool _bProductTypeFilterAvailable = true;

		/// <summary>
		/// Show or hide the panel on the left that contains the logo and filter buttons.
		/// </summary>
		private static bool _bLeftPanelAvailable = true;

		/// <summary>
		/// Show or hide the notifications tab in the UI.
		/// </summary>
		private static bool _bNotificationsAvailable = true;

		/// <summary>
		/// Show or hide View Options, Language Selection and Logout options.
		/// </summary>
		private static bool _bSettingsButtonVisible = true;

		/// <summary>
		/// Show or hide Filters button.
		/// </summary>
		private static bool _bFilterButtonVisible = true;

		/// <summary>
		/// Show or hide Sorts button.
		/// </summary>
		private static bool _bSortingButtonVisible = true;
		private static bool _bRecentSortVisible=true;
		private static bool _bTitleSortVisible=true;
		private static bool _bLexileSortVisible = true;

		/// <summary>
		/// True to show login screens. False otherwise.
		/// </summary>
		private static bool _bShowLoginScreen = true;
		/// <summary>
		/// Enables or disables content search bar on the top right.
		/// </summary>
		private static bool _bSearchAllowed = true;

		/// <summary>
		/// Shows Admin Button on the top bar.
		/// </summary>
		private static bool _bAdminButtonVisible = true;
		
		/// <summary>
		/// Shows or hides the Ink Pad button.
		/// </summary>
		private static bool _bInkPadButtonVisible = true;

		/// <summary>
		/// True if we need to allow MClassic reader to operate in offline mode.
		/// </summary>
		private static bool _bAllowMReadOffline = true;

		/// <summary>
		/// Logs of the content usage are sent to AnalyticsURL over HTTP(s) by the Application.
		/// </summary>
		private static bool _bAnalyticsEnabled = true;

		/// <summary>
		/// ReadOnlyMode, as the name suggests puts the application into read-only mode.
		/// </summary>
		private static bool _bReadOnlyMode = false;

		/// <summary>
		/// This is solely for debugging purposes and does not guarantee that the application will behave also in
		/// the production environment.
		/// </summary>
		private static bool _bReadOnlyModeDebug = false;

		/// <summary>
		/// Specifies the Default Locale for the Application.
		/// </summary>
		private static string _strLocale = string.Empty;

		private static bool _bShowPrivacyPolicy = true;
		private static bool _bShowAboutBox = true;
		private static bool _bShowProductOrder = false;
		private static bool _bShowSync = true;
		private static bool _bPollVisibility = true;
		private static bool _bShowRegisterNewUser = false;
		private static bool _bShowForgotPassword = true;
		private static bool _bShowExternalResourcesFilterButton = true;
		private static bool _bSyncProductResources = false;
		private static bool _bSyncProductResourcesTeacherSubmission = false;
		private static bool _bContentUpdateNotification = true;
		private static bool _bAssignmentButtonVisibility = true;
        private static bool _bAssessmentButtonVisibility = true;
		private static bool _bMultiLangugeVisibility = false;
		private static bool _bEnglishUSLanguageVisibility = true;
		private static bool _bFrechLanguageVisibility = true;
		private static bool _bAppUpgradeAvailable = true;
		private static bool _bCleverLogInVisibility = false;

		private static csecure.com.security.SecurityType _objSecurityType = csecure.com.security.SecurityType.AES;
		private static string _strLoginBg4By3 = @"/resources/images/LoginScreenBg4By3.png";
		private static string _strLoginBg16By9 = @"/resources/images/LoginScreenBg16By9.png";
		private static string _strFavIcon = @"/resources/images/favicon.ico";

		// Common Documents folder is for all users.
		private static string _strEvraNexResourcesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) +"\\"+_strAppName;

		private static string _strGridThumbnailPath = _strEvraNexResourcesPath + @"\resources\productThumbnails\";		
		private static string _strDatabasePath = _strEvraNexResourcesPath + @"\resources\db\db.sqlite";		
		private static string _strProductLocalFilePath = _strEvraNexResourcesPath + @"\resources\downloadedData\content\en\";		
		private static string _strProductUnzipPath = _strEvraNexResourcesPath + @"\resources\downloadedData\content\en\";		
		private static string _strArchiveFilePath = _strEvraNexResourcesPath + @"\resources\downloadedData\content\en";		
		private static string _strXrPath = _strEvraNexResourcesPath + @"\resources\xulrunner";		
		private static string _strProductSessionDataPath = _strEvraNexResourcesPath + @"\resources\downloadedData\content\en\";		
		private static string _strReaderDirectory = _strEvraNexResourcesPath + @"\resources\ClassicReader\index.html";		
		private static string _str_mReadDirectory = _strEvraNexResourcesPath + @"\resources\downloadedData\sapphire\web\build\index.html#/reader";		
		private static string _strHelpReaderDirectory = _strEvraNexResourcesPath + @"\resources\downloadedData\help\index.html";		
		private static string _strConfigFilePath = _strEvraNexResourcesPath + @"\resources\xmls\Config.xml";		
		private static string _strLogFilePath = _strEvraNexResourcesPath + @"\Log.txt";
		private static string _strAudioPlayerPath = _strEvraNexResourcesPath + @"\resources\managers\audioPlayer\audio.html";
		private static string _strAudioConverterPath = _strEvraNexResourcesPath + @"\resources\managers\audioPlayer\";
		private static string _strAssignmentViewerPathLocation = _strEvraNexResourcesPath + @"\resources\managers\assignments\";
		private static string _strAttachmentData = _strEvraNexResourcesPath + @"\resources\attachmentData\";
		private static string _strMreadReaderDirectory = _strEvraNexResourcesPath + @"\resources\downloadedData\sapphire";
		private static string _strTCMReaderDirectory = _strEvraNexResourcesPath + @"\resources\ClassicReader";
		private static string _strEvraNexContent = _strEvraNexResourcesPath + @"\resources\mbCnt";
		private static string _strUserProfileImage = _strEvraNexResourcesPath + @"\resources\mbCnt\UserProfileImage";
		private static string _strLoaderIcon = _strEvraNexResourcesPath + @"\resources\images\loader.gif";
		private static string _strPersistentLogIn = _strEvraNexResourcesPath + @"\resources\PersistentLogIn.xml";
		private static string _strProfileImagePath = _strEvraNexResourcesPath + @"\resources\ProfileImage.png";
		private static string _strURLErrorPath = _strEvraNexResourcesPath + @"\resources\managers\error\URLError.html";
		private static string _strTeacherProfileImagePath = _strEvraNexResourcesPath + @"\resources\TeacherProfileImage\";
		private static string _strFilterInfo = _strEvraNexResourcesPath + @"\resources\FilterInfo.dat";

		/// <summary>
		/// This is relative URL to the server and is the URL used to get token for the user. 
		/// Token is alphanumeric string that is used to populate information to the LHS VIew.
		/// Token Expiration results in the user being thrown back at the Login Screen.
		/// </summary>
		private const string _strGetTokenURL = @"services/authenticate/getToken.json";


		/// <summary>
		/// This URL gives the information about the products being served to the user. The information
		/// contains fileUrl (That is where the product lies on the server), XULURL, ReaderURL(The URL is different
		/// depending on the type of reader).
		/// </summary>
		private const string _strProductDetailURL = @"services/catalog/productdetaillist.json?productids=[productids]&tenant=[tenant]&username=[USERNAME]&version=1.0";

		private const string _strTeacherProductActivationURL = @"services/secure/licensing/accesscode/activation.json?username=[USERNAME]&token=[TOKEN]&devicetype=[DEVICETYPE]&uuid=[UUID]&tenant=[TENANTID]&appid=[APPID]&deviceName=[DEVICE_NAME]&OsVersion=[OS_VERSION]&appVersion=[APP_VERSION]";

		/// <summary>
		/// This URL gets the information of all the products assigned to the learner by his teacher.
		/// </summary>
		private const string _strLearnerProductsURL = @"services/secure/platform/getLearnerProducts.json?userName=[USERNAME]&token=[TOKEN]&tenant=[TENANTID]";

		/// <summary>
		/// This URL gets a list of all the notifications for the current logged-in user.
		/// </summary>
		private const string _strNotificationsURL = @"services/secure/notification/getusernotifications?userName=[USERNAME]&pageLength=15&start=1&token=[TOKEN]&version=1.0";

		/// <summary>
		/// Marks the notifications that were read by the user in Read Status. This is a POST request, unline other requests in this class that are GET requests.
		/// </summary>
		private const string _strNotificationsReadUpdateURL = @"services/secure/notification/readunreadnotification";

		private const string _strDownloadPath = @"[DOWNLOADSERVERPATH]?productid=[PRODUCTID]&devicetype=[DEVICETYPE]&uuid=[UUID]&tenant=[TENANT]&appid=[APPID]&version=2.0&token=[TOKEN]";

		/// <summary>
		/// Remote URL that collects the user analytics.
		/// </summary>
		private const string _strAnaliticsURL = @"services/tincanreceiver/insertstatement.json";

		private const string _strAnnotationsSyncURL = @"services/mread/annotation/syncannotation";
		private const string _strAnnotationGetURL = @"services/mread/annotation/getannotation";

		private const string _strAdminURL = @"j_spring_security_check?tenant=magic";

		/// <summary>
		/// Get the list of polls available for the user whether he has opinded on it or not.
		/// </summary>
		private const string _strPollURL = @"services/secure/survey/getSurvey.json";

		/// <summary>
		/// Gets the profile image URL.
		/// </summary>
		private const string _strProfileURL = @"upload/getprofileimage.htm";

		/// <summary>
		/// Post user responses back into the server.
		/// </summary>
		private const string _strSubmitPollURL = @"services/secure/survey/submitPollResponse.json";

		/// <summary>
		/// Gets a list of assignments on the server for the user.
		/// </summary>
		private const string _strAssignmentsURL = @"services/secure/platform/getStudentAssignemnts.json?userName=[USERNAME]&token=[TOKEN]&tenant=[TENANT]&pageLength=15";

		/// <summary>
		/// Uploads assignments asynchronously to the server.
		/// </summary>
		private const string _strUploadAssignmentsURL = @"upload/uploadStudentAssignemntContent.htm?userName=[USERNAME]&tenant=[TENANT]&assignmentId=[ASSIGNMENT_ID]";

		/// <summary>
		/// Web API that gets a response for reader session data.
		/// </summary>
		private const string _strReaderURL = @"services/download/reader.json";

		private const string _strKeyServer = @"services/encryption/content/database/activate.json?devicetype=[DEVICETYPE]&uuid=[UUID]&tenant=[TENANT]&appid=[APPID]";

		/// <summary>
		/// Upload a new Profile Image to the server.
		/// </summary>
		private const string _strUploadProfileImageURL = @"upload/uploadprofileimage.htm?userName=[USERNAME]&tenant=[TENANT]";

		/// <summary>
		/// Get the number of assignments available for the current user.
		/// </summary>
		private const string _strGetAssessmentAssignmentCount = @"services/secure/notification/getNotificationCountDetails.json?token=[TOKEN]";


		private const string _strForgetPasswordURL = @"services/user/account/forgetpassword.json?username=[USERNAME]&tenant=[TENANT]";

		private const string _strExternalContentURL = @"product/launchProduct.htm?token=[TOKEN]&productid=[PRODUCT_ID]";

		private const string _strProductResourcesURL = @"services/secure/reader/resource/get-page-audio.json?product_id=[PRODUCTID]&token=[TOKEN]";
		private const string _strProductResourcesSubmitToTeacherURL = @"services/secure/reader/resource/get-page-hotspot.json?product_id=[PRODUCTID]&token=[TOKEN]&userName=[USERNAME]";
		private const string _strProductResourceUploadURL = @"services/secure/reader/resource/save-page-audio.json?product_id=[PRODUCTID]&object_id=[OBJECT_ID]&page_title=[PAGE_TITLE]&resource_type=[RESOURCE_TYPE]&action=[ACTION]&token=[TOKEN]";
		private const string _strProductResourceTeacherSubmissionUploadURL = @"services/secure/reader/resource/save-page-audio.json?product_id=[PRODUCTID]&object_id=[OBJECT_ID]&page_title=[PAGE_TITLE]&resource_type=[RESOURCE_TYPE]&action=[ACTION]&token=[TOKEN]&hotspotId=[HOT_SPOT_ID]&status=[STATUS]";
		private const string _strProductResourceDeleteURL = @"services/secure/reader/resource/delete-page-audio.json?product_id=[PRODUCTID]&object_id=[OBJECT_ID]&page_title=[PAGE_TITLE]&resource_type=[RESOURCE_TYPE]&action=[ACTION]&token=[TOKEN]";
		private const string _strProductResourceTeacherSubmissionDeleteURL = @"services/secure/reader/resource/delete-page-audio.json?product_id=[PRODUCTID]&object_id=[OBJECT_ID]&hotspotId=[HOT_SPOT_ID]&page_title=[PAGE_TITLE]&resource_type=[RESOURCE_TYPE]&action=[ACTION]&token=[TOKEN]";

		private const string _strFilterURL = @"services/common/getFiltersUsingToken.json?token=[TOKEN]";

		private const string _strValidateTokenURL = @"services/secure/authenticate/validateToken.json?token=[TOKEN]";
		private const string _strExternalLinkURL = @"services/common/getMacDesktopURLUsingToken.json?token=[TOKEN]";
		private const string _strAppUpgradeURL = @"services/app/desktop/checkupdate.json?appid=[APPID]&version=[VERSION]";
		private const string _strCleverURL = @"https://clever.com/oauth/authorize?response_type=token&client_id=YOUR_CLEVER_CLIENT_ID&redirect_uri=[REDIRECT_URI]&state=[STATE]";
		private const string _strCleverRedirectURI = "https%3A%2F%2Fapp.server.example%2Fclever%2Foauth.htm";
		private const string _strReaderThemeDownloadURL = @"product/downloadReaderThemejsonAndAssets.htm?readerThemeId=[READER_THEME_ID]&devicetype=9&tenantId=[TENANT]";
		#endregion

		#region Implementation
		/// <summary>
		/// Reads the optional Config.xml and then always calls SetApplicationConfiguration, so the
		/// public properties are filled even when the file is missing. A missing file leaves every
		/// compiled-in default in place. Call this before reading any URL or visibility property,
		/// because those stay null until it has run.
		/// </summary>
		public static void Load()
		{
			if (File.Exists(_strConfigFilePath))
			{
				// The file path comes from the static path fields, which are built once, when the
				// type is initialised, from the compiled-in application name. An "appname" tag in
				// the file therefore changes ApplicationName but none of the folder paths,
				// including the path of this file.
				var reader = new XmlTextReader(_strConfigFilePath);
				reader.WhitespaceHandling = WhitespaceHandling.None;
				// With no resolver set, the reader fetches no external DTDs or entities that the
				// file refers to.
				reader.XmlResolver = null;

				// The first Read moves onto the root element, whatever its name. The loop expects
				// a flat file: a root whose direct children are simple text elements.
				reader.Read();
				while (!reader.EOF)
				{
					// Stops at anything that is not a start element, such as the closing root tag,
					// so the outer loop only runs while a root element is open.
					if(!reader.IsStartElement())break;
					reader.Read();
					// Walks the sibling elements under the root. ReadElementString moves the
					// reader past each element, so the loop ends at the root's end tag. An element
					// that holds child elements makes ReadElementString throw.
					while (reader.MoveToContent()==XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
					{
						var strTag = reader.Name;
						var strValue=reader.ReadElementString(strTag);

						// Tag matching ignores case. Unknown tags are read and dropped. If a tag
						// appears twice, the later value wins.
						switch (strTag.ToLower())
						{
							case "serverurl":
								_strServer=strValue;
								break;
							case "staticcontentserverurl":
								_strStaticContentServer = strValue;
								break;
							case "tenant":
								_strTenant = strValue;
								break;
							case "appid":
								_strAppID = strValue;
								break;
							case "createlog":
								// Text that is not a number, including an empty element, keeps
								// the current value.
								int iWriteLog;
								if (int.TryParse(strValue, out iWriteLog))
									_iWriteLog = iWriteLog;
								break;
							case "appname":
								_strAppName = strValue;
								break;
                            case "supportmail":
							    _strSupportEmailId = strValue;
							    break;
							case "filtersvisibilty":
								_bFilterButtonVisible = ConvertToBoolean(strValue);
								break;
							case "sortingsvisibilty":
								_bSortingButtonVisible = ConvertToBoolean(strValue);
								break;
							case "settingsvisibilty":
								_bSettingsButtonVisible=ConvertToBoolean(strValue);
								break;
							case "gradefiltersvisibilty":
								_bGradeFilterAvailable=ConvertToBoolean(strValue);
								break;
							case "subjectfiltersvisibilty":
								_bSubjectFilterAvailable=ConvertToBoolean(strValue);
								break;
							case "producttypefiltersvisibilty":
								_bProductTypeFilterAvailable=ConvertToBoolean(strValue);
								break;
							case "downloadfiltersvisibilty":
								_bDownloadedFilterAvailable=ConvertToBoolean(strValue);
								break;
							case "leftviewvisibilty":
								_bLeftPanelAvailable=ConvertToBoolean(strValue);
								break;
							case "notificationsvisibilty":
								_bNotificationsAvailable = ConvertToBoolean(strValue);
								break;
							case "loginviewvisibilty":
								_bShowLoginScreen = ConvertToBoolean(strValue);
								break;
							// The value read here only switches read-only mode on. The overrides
							// for it are applied afterwards in SetApplicationConfiguration, so
							// they take precedence over any visibility tag in the file, whatever
							// the tag order.
							case "readonlymode":
								_bReadOnlyMode = ConvertToBoolean(strValue);
								break;
							case "searchvisibilty":
								_bSearchAllowed = ConvertToBoolean(strValue);
								break;
							case "gotoadminvisibilty":
								_bAdminButtonVisible = ConvertToBoolean(strValue);
								break;
							case "recentsortvisibilty":
								_bRecentSortVisible = ConvertToBoolean(strValue);
								break;
							case "titlesortvisibilty":
								_bTitleSortVisible = ConvertToBoolean(strValue);
								break;
							case "lexilesortvisibilty":
								_bLexileSortVisible = ConvertToBoolean(strValue);
								break;
							case "inkpadvisibilty":
								_bInkPadButtonVisible = ConvertToBoolean(strValue);
								break;
							case "readeroffline":
								_bAllowMReadOffline = ConvertToBoolean(strValue);
								break;
							case "analyticsdatacapture":
								_bAnalyticsEnabled = ConvertToBoolean(strValue);
								break;
							case "locale":
								_strLocale = strValue;
								break;
							case "showabout":
								_bShowAboutBox = ConvertToBoolean(strValue);
								break;
							case "showprivacypolicy":
								_bShowPrivacyPolicy = ConvertToBoolean(strValue);
								break;
							case "showproductorder":
								_bShowProductOrder = ConvertToBoolean(strValue);
								break;
							case "showsync":
								_bShowSync = ConvertToBoolean(strValue);
								break;
							case "pollvisibility":
								_bPollVisibility = ConvertToBoolean(strValue);
								break;
							case "showregisternewuser":
								_bShowRegisterNewUser = ConvertToBoolean(strValue);
								break;
							case "showforgotpassword":
								_bShowForgotPassword = ConvertToBoolean(strValue);
								break;
							case "showexternalresources":
								_bShowExternalResourcesFilterButton = ConvertToBoolean(strValue);
								break;
							case "syncproductresources":
								_bSyncProductResources = ConvertToBoolean(strValue);
								break;
							case "syncproductresourcesteachersubmission":
								_bSyncProductResourcesTeacherSubmission = ConvertToBoolean(strValue);
								break;
							case "contentupdatenotification":
								_bContentUpdateNotification = ConvertToBoolean(strValue);
								break;
							case "assignmentbuttonvisibility":
								_bAssignmentButtonVisibility = ConvertToBoolean(strValue);
								break;
							case "assessmentbuttonvisibility":
								_bAssessmentButtonVisibility = ConvertToBoolean(strValue);
								break;
							case "productmetadatachunksize":
								// Text that cannot be parsed becomes 0, and the
								// ProductMetadataChunkSize setter then turns 0 into 30. For
								// example, "abc" gives 30 and "0" gives 30, while "50" stays 50.
								_iProductMetadataChunkSize = ConvertToInt(strValue);
								break;
							case "multilanguagevisibility":
								_bMultiLangugeVisibility = ConvertToBoolean(strValue);
								break;
							case "englishuslanguagevisibility":
								_bEnglishUSLanguageVisibility = ConvertToBoolean(strValue);
								break;
							case "frenchlanguagevisibility":
								_bFrechLanguageVisibility = ConvertToBoolean(strValue);
								break;
							case "app_upgrade_available":
								_bAppUpgradeAvailable = ConvertToBoolean(strValue);
								break;
							case "clever_log_in_visibility":
								_bCleverLogInVisibility = ConvertToBoolean(strValue);
								break;
							default:
								break;
						}
					}
				}
				reader.Close();
			}

			// This runs after the file has been read, so the read-only overrides and the URL
			// building below see the final file values.
			SetApplicationConfiguration();
		}

		public static string Locale
		{
			get { return _strLocale; }
		}

		/// <summary>
		/// The Path to the Root folder. The complete Path will depend on where the application is installed.
		/// </summary>
		public static string ApplicationPath
		{
			get { return _strApplicationPath; }
		}

		public static string GridThumbnailPath
		{
			get { return _strGridThumbnailPath; }
		}

		public static string ProfileImagePath
		{
			get { return _strProfileImagePath; }
		}

		public static string TeacherProfileImagePath
		{
			get { return _strTeacherProfileImagePath; }
		}

		public static string DatabasePath
		{
			get { return _strDatabasePath; }
		}

		public static string ProductLocalFilePath
		{
			get { return _strProductLocalFilePath; }
		}

	    /// <summary>
	    /// This is built on every read from ProductLocalFilePath, which ends with a backslash. For
	    /// example, the result is "...\resources\downloadedData\content\en\UserData\Themes\".
	    /// </summary>
	    public static String ReaderThemePath
	    {
            get { return ProductLocalFilePath +  @"UserData\Themes\"; }
	    }


        public static string MreadReaderPath
        {
			get { return _strMreadReaderDirectory; }
        }

		public static string TCMReaderPath
		{
			get { return _strTCMReaderDirectory; }
		}

        public static string ProductUnzipPath
        {
            get { return _strProductUnzipPath; }
        }

        public static string ArchiveFilePath
        {
            get { return _strArchiveFilePath; }
        }

        public static string XULRunnerPath
        {
            get { return _strXrPath; }
        }

        public static string ProductSessionDataPath
        {
            get { return _strProductSessionDataPath; }
        }

        public static string ReaderDirectory
        {
            get { return _strReaderDirectory; }
        }

        public static string mReadPath
        {
            get { return _str_mReadDirectory; }
        }

		public static string mReadDomainInfo { get; private set; }

        public static string HelpDirectory
        {
            get { return _strHelpReaderDirectory; }
        }

        public static string ConfigFilePath
        {
            get { return _strConfigFilePath; }
        }

        public static string LogFile
        {
            get { return _strLogFilePath; }
        }

        public static string LoginScreenPath4By3
        {
            get { return _strLoginBg4By3; }
        }

        public static string LoginScreenPath16By9
        {
            get { return _strLoginBg16By9; }
        }

        public static string AudioPlayerPath
        {
            get { return _strAudioPlayerPath; }
        }

		public static string AudioConverterContainerDirectory
		{
			get { return _strAudioConverterPath; }
		}

		public static string AssignmentViewerPath
		{
			get { return _strAssignmentViewerPathLocation; }
		}

		public static string AttachmentsFolder
		{
			get { return _strAttachmentData; }
		}

		public static string FavIcon
		{
			get { return _strFavIcon; }
		}

		public static string LoaderIcon
		{
			get { return _strLoaderIcon; }
		}

		public static string URLErrorHTML
		{
			get { return _strURLErrorPath; }
		}

		/// <summary>
		/// This is the URL of the Content Server
		/// </summary>
		public static string ServerURL { get; private set; }

		/// <summary>
		/// Set from the static content server value. AssignmentsImageURL receives the same string.
		/// </summary>
		public static string ImageURL { get; private set; }

		public static bool ReadOnlyMode
		{
			get { return _bReadOnlyMode; }
			private set { _bReadOnlyMode = value; }
		}

		/// <summary>
		/// This is the only public setter here, and Load never touches it, so its value depends
		/// only on the caller.
		/// </summary>
		public static bool ReadOnlyModeDebug
		{
			get { return _bReadOnlyModeDebug; }
			set { _bReadOnlyModeDebug = value; }
		}

		/// <summary>
		/// This is the URL used to get token for the user. 
		/// Token is alphanumeric string that is used to populate information to the LHS VIew.
		/// Token Expiration results in the user being thrown back at the Login Screen.
		/// </summary>
		public static string GetTokenURL { get; private set; }

		/// <summary>
		/// This is the URL that contains information about the products being served to the user. Contains fileURL, XULURL, ReaderURL.
		/// </summary>
		public static string ProductDetailURL { get; private set; }

		public static string TeacherProductActivationURL { get; private set; }

		public static string LearnerProductsURL { get; private set; }

		/// <summary>
		/// This URL gets a list of all the notifications for the current logged-in user.
		/// </summary>
		public static string NotificationsURL { get; private set; }

		public static string AnalyticsURL { get; private set; }

		public static string AnnotationSyncURL { get; private set; }

		public static string AnnotationGetURL { get; private set; }

		public static string ReaderURL { get; private set; }
		public static string AppUpgradeURL { get; private set; }
		public static string CleverURL { get; private set; }
		public static string CleverRedirectURI { get; private set; }
		public static string PollURL { get; private set; }
		public static string ProfileURL { get; private set; }
		public static string SubmitPollURL { get; private set; }
		/// <summary>
		/// Marks the notifications that were read by the user in Read Status. This is a POST request, unline other requests in this class that are GET requests.
		/// </summary>
		public static string NotificationsReadStatusUpdateURL { get; private set; }
		public static string DownloadPath { get; private set; }

		public static string AdminURL { get; private set; }

		public static string AssignmentsURL { get; private set; }

		public static string UploadAssignmentsURL { get; private set; }
		
		public static string UploadProfileImageURL { get; private set; }
		
		/// <summary>
		/// This is the URL for the final image obtained from the server after the user uploads assignment pictures.
		/// </summary>
		public static string AssignmentsImageURL { get; private set; }
		
		/// <summary>
		/// Tenant is a property that identifies the current environment of the application.
		/// </summary>
		public static string Tenant { get; private set; }

		/// <summary>
		/// Device type is desktop for all wpf applications.
		/// </summary>
		public static string DeviceType { get; private set; }

		public static string AppID { get; private set; }
		public static string ApplicationName { get; private set; }

	    public static String SupportEmail
	    {
	        get {   return _strSupportEmailId; }
	    }

		/// <summary>
		/// Application level or server level variable to determine whether to write logs to the file or not. Helps
		/// determining out-of-the-box experience.
		/// </summary>
		public static int WriteLog { get; private set; }

		public static bool AnalyticsEnabled { get; private set; }

		public static bool MReadOfflineEnabled { get; private set; }

		public static string KeyServer { get; private set; }

		public static string EvraNexContent
		{
			get { return _strEvraNexContent; }
		}

		public static string UserProfileImage
		{
			get { return _strUserProfileImage; }
		}

		public static int ImageDownloadPacketSize
		{
			get { return _iImgDownloadPacket;}
			// Values below 1 fall back to 20. For example, 0 or -5 gives 20, and 35 stays 35.
			private set
			{
				_iImgDownloadPacket = value < 1 ? 20 : value;
			}
		}

		/// <summary>
		/// This is zero until SetApplicationConfiguration copies in the packet size field.
		/// </summary>
		private static int _iImgDownloadPacket;

		public static int ProductMetadataChunkSize
		{
			get { return _iProductMetadataChunkSize; }
			// Values below 1 fall back to 30, which differs from the field default of 50. A
			// configured 0 or an unparseable entry gives 30. A missing entry keeps 50.
			private set { _iProductMetadataChunkSize = value < 1 ? 30 : value; }
		}


		/// <summary>
		/// The current application mode, currently, is AES.
		/// </summary>
		public static csecure.com.security.SecurityType ApplicationSecurityType
		{
			get { return _objSecurityType; }
		}

		public static string PersistentLogIn
		{
			get { return _strPersistentLogIn; }
		}

		public static bool ShowPrivacyPolicy
		{
			get { return _bShowPrivacyPolicy; }
		}

		public static bool ShowAboutBox
		{
			get { return _bShowAboutBox; }
		}

		public static bool ShowSync
		{
			get { return _bShowSync; }
		}

		public static string GetAssessmentAssignmentCount { get; private set; }

		public static string ForgetPasswordURL { get; private set; }

		public static string ShowRegisterNewUser { get; private set; }

		public static string ShowForgotPassword { get; private set; }

		public static bool AdminButtonVisible
		{
			get { return _bAdminButtonVisible; }
		}

		public static string ExternalURL { get; private set; }

		public static string ProductResourcesURL { get; private set; }

		public static string ProductResourcesSubmitToTeacherURL { get; private set; }

		public static string ProductResourceUploadURL { get; private set; }

		public static string ProductResourceTeacherSubmissionUploadURL { get; private set; }

		public static string ProductResourceDeleteURL { get; private set; }

		public static string ProductResourceTeacherSubmissionURL { get; private set; }
		
		public static bool SyncProductResources { get; private set; }
		public static bool SyncProductResourcesTeacherSubmission { get; private set; }

		public static bool ContentUpdateNotification { get; private set; }
		
		/// <summary>
		/// This is the URL for returning Filters information wrt the user.
		/// </summary>
		public static String FilterURL { get;  private set; }

		public static String FilterInfo
		{
			get { return _strFilterInfo; }
		}

		public static String ValidateTokenURL { get; private set;  }
		
		/// <summary>
		/// This is the URL for Third Party content Catalog.
		/// </summary>
		public static String ExternalLinkURL { get; private set; }

		public static Boolean AppUpgradeAvailable { get; private set; }

		/// <summary>
		/// This is the URL for downloading Downloading Reader Themes
		/// </summary>
		public static String ReaderThemeDownloadURL { get; private set; }

		#endregion

		#region private Methods
		/// <summary>
		/// Read-Only Mode puts the application in restricted, read-only state. Since the application might not get
		/// ideal data if it is recovered from a file or if the user is not logged-in, we need to nullify some of the
		/// properties from Config.xml. Example: We are in Read-Only mode, logout option does not make sense, since 
		/// it will mess with the registry. This means its a doomed case. So, we must remove the Setting view.
		/// </summary>
		private static void SetApplicationConfiguration()
		{
			// Read-only mode has to be decided before anything below copies the fields into
			// properties or the visibility manager, so the overrides here reach every consumer.
			ReadOnlyMode = _bReadOnlyMode;
			if (ReadOnlyMode)
			{
				// We dont want logging in the read only mode
				_iWriteLog = 0;
				_bAnalyticsEnabled = false;
				_bDownloadedFilterAvailable = false;

				// In read-only mode no security type is applied, and mbCnt content moves to the
				// user's temp folder. For example, the result might be
				// "C:\Users\x\AppData\Local\Temp\mbContent", because GetTempPath ends with a
				// separator. UserProfileImage keeps its path under the shared documents folder.
				_objSecurityType = csecure.com.security.SecurityType.NONE;
				_strEvraNexContent = Path.GetTempPath()+@"mbContent";
				_bGradeFilterAvailable = false;
				_bSubjectFilterAvailable = false;
				_bProductTypeFilterAvailable = false;
				_bLeftPanelAvailable = false;
				_bNotificationsAvailable = false;
				_bSettingsButtonVisible = false;
				_bFilterButtonVisible = false;
				_bSortingButtonVisible = false;
				// The three individual sort entries are forced on and the product-order sort is
				// switched on, while the sorting button itself is hidden just above. Whether a
				// sort shows in read-only mode rests on how ComponentVisibilityManager combines
				// these values.
				_bRecentSortVisible = true;
				_bTitleSortVisible = true;
				_bLexileSortVisible = true;
				_bShowLoginScreen = false;
				_bSearchAllowed = false;
				_bAdminButtonVisible = false;
				_bInkPadButtonVisible = false;
				_bShowPrivacyPolicy = false;
				_bShowAboutBox = false;
				_bShowProductOrder = true;
				_bShowSync = false;
				_bPollVisibility = false;
				_bShowRegisterNewUser = false;
				_bShowForgotPassword = false;
				_bShowExternalResourcesFilterButton = false;
				_bSyncProductResources = false;
				_bSyncProductResourcesTeacherSubmission = false;
				_bContentUpdateNotification = false;
				_bAssignmentButtonVisibility = false;
				_bAssessmentButtonVisibility = false;
				_bMultiLangugeVisibility = false;
				_bEnglishUSLanguageVisibility = false;
				_bFrechLanguageVisibility = false;
				_bAppUpgradeAvailable = false;
				_bCleverLogInVisibility = false;
			}

			ServerURL = _strServer;
			ImageURL = _strStaticContentServer;
			Tenant = _strTenant;
			DeviceType = _strDeviceType;
			AppID = _strAppID;
			WriteLog = _iWriteLog;
			// This goes through the property setters, so the range fallbacks (20 and 30) apply to
			// both compiled-in and file values.
			ImageDownloadPacketSize = _iImageDownloadPacketSize;
			ProductMetadataChunkSize = _iProductMetadataChunkSize;
			ApplicationName = _strAppName;
			AnalyticsEnabled = _bAnalyticsEnabled;
			MReadOfflineEnabled = _bAllowMReadOffline;
			SyncProductResources = _bSyncProductResources;
			SyncProductResourcesTeacherSubmission = _bSyncProductResourcesTeacherSubmission;
			ContentUpdateNotification = _bContentUpdateNotification;
			AppUpgradeAvailable = _bAppUpgradeAvailable;
			
			// Visibility flags are pushed into the shared ComponentVisibilityManager instance, not
			// kept here. Calling Load again overwrites whatever the manager was holding.
			ComponentVisibilityManager.Instance.FilterVisibility = _bFilterButtonVisible;
			ComponentVisibilityManager.Instance.SortingVisibility = _bSortingButtonVisible;
			ComponentVisibilityManager.Instance.SettingVisibility = _bSettingsButtonVisible;
			ComponentVisibilityManager.Instance.GradeFilterVisibility = _bGradeFilterAvailable;
			ComponentVisibilityManager.Instance.SubjectFilterVisibility = _bSubjectFilterAvailable;
			ComponentVisibilityManager.Instance.ProductTypeFilterVisibility = _bProductTypeFilterAvailable;
			ComponentVisibilityManager.Instance.DownloadFilterVisibility = _bDownloadedFilterAvailable;
			ComponentVisibilityManager.Instance.NotificationVisibility = _bNotificationsAvailable;
			ComponentVisibilityManager.Instance.LeftPanelAvailable = _bLeftPanelAvailable;
			ComponentVisibilityManager.Instance.ShowLoginScreen = _bShowLoginScreen;
			ComponentVisibilityManager.Instance.SearchVisible = _bSearchAllowed;
			ComponentVisibilityManager.Instance.AdminButtonVisible = _bAdminButtonVisible;
			ComponentVisibilityManager.Instance.RecentSortVisible = _bRecentSortVisible;
			ComponentVisibilityManager.Instance.TitleSortVisible = _bTitleSortVisible;
			ComponentVisibilityManager.Instance.LexileSortVisible = _bLexileSortVisible;
			ComponentVisibilityManager.Instance.InkPadButtonVisible = _bInkPadButtonVisible;
			ComponentVisibilityManager.Instance.ProductOrderSortVisibility = _bShowProductOrder;
			ComponentVisibilityManager.Instance.SyncVisibility = _bShowSync;
			ComponentVisibilityManager.Instance.ShowRegisterNewUser = _bShowRegisterNewUser;
			ComponentVisibilityManager.Instance.ShowForgotPassword = _bShowForgotPassword;
			ComponentVisibilityManager.Instance.ShowExternalResources = _bShowExternalResourcesFilterButton;
			ComponentVisibilityManager.Instance.PollVisibility = _bPollVisibility;
			ComponentVisibilityManager.Instance.AssignmentButtonVisibility = _bAssignmentButtonVisibility;
			ComponentVisibilityManager.Instance.AssessmentButtonVisibility = _bAssessmentButtonVisibility;
			ComponentVisibilityManager.Instance.MultiLanguageVisibility = _bMultiLangugeVisibility;
			ComponentVisibilityManager.Instance.EnglishUsLanguageVisibility = _bEnglishUSLanguageVisibility;
			ComponentVisibilityManager.Instance.FrechLanguageVisibility = _bFrechLanguageVisibility;
			ComponentVisibilityManager.Instance.CleverLogInVisibility = _bCleverLogInVisibility;

			// The bracketed tokens such as [TOKEN] and [USERNAME] are left in place. Callers
			// replace them before sending a request.
			GetTokenURL = ServerURL + _strGetTokenURL;
			ProductDetailURL = ServerURL + _strProductDetailURL;
			TeacherProductActivationURL = ServerURL + _strTeacherProductActivationURL;
			LearnerProductsURL = ServerURL + _strLearnerProductsURL;
			NotificationsURL = ServerURL + _strNotificationsURL;
			AnalyticsURL = ServerURL + _strAnaliticsURL;
			AnnotationSyncURL = ServerURL + _strAnnotationsSyncURL;
			AnnotationGetURL = ServerURL + _strAnnotationGetURL;

			PollURL = ServerURL + _strPollURL;
			ProfileURL = ServerURL + _strProfileURL;
			ReaderURL = ServerURL + _strReaderURL;
			SubmitPollURL = ServerURL + _strSubmitPollURL;
			NotificationsReadStatusUpdateURL = ServerURL + _strNotificationsReadUpdateURL;

			// The tenant in this query is fixed in the constant, not taken from the configured
			// Tenant.
			AdminURL = ServerURL + _strAdminURL;

			AssignmentsURL = ServerURL + _strAssignmentsURL;
			UploadAssignmentsURL = ServerURL + _strUploadAssignmentsURL;
			AssignmentsImageURL = ImageURL;
			// This is not prefixed with the server. It begins with the [DOWNLOADSERVERPATH]
			// placeholder, which the caller replaces with a full address.
			DownloadPath = _strDownloadPath;
			KeyServer = ServerURL + _strKeyServer;

			UploadProfileImageURL = ServerURL + _strUploadProfileImageURL;

			GetAssessmentAssignmentCount = ServerURL + _strGetAssessmentAssignmentCount;

			ForgetPasswordURL = ServerURL + _strForgetPasswordURL;
			
			ExternalURL = ServerURL + _strExternalContentURL;
			
			ProductResourcesURL = ServerURL + _strProductResourcesURL;
			ProductResourcesSubmitToTeacherURL = ServerURL + _strProductResourcesSubmitToTeacherURL;
			ProductResourceUploadURL = ServerURL + _strProductResourceUploadURL;
			ProductResourceTeacherSubmissionUploadURL = ServerURL + _strProductResourceTeacherSubmissionUploadURL;
			ProductResourceDeleteURL = ServerURL + _strProductResourceDeleteURL;
			// ProductResourceTeacherSubmissionURL is built from the teacher-submission delete
			// template, so it carries the hotspotId parameter.
			ProductResourceTeacherSubmissionURL = ServerURL + _strProductResourceTeacherSubmissionDeleteURL;

			FilterURL = ServerURL + _strFilterURL;
			ValidateTokenURL = ServerURL + _strValidateTokenURL;

			ExternalLinkURL = ServerURL + _strExternalLinkURL;

			AppUpgradeURL = ServerURL + _strAppUpgradeURL;

			// These are absolute and independent of ServerURL. The redirect URI is already
			// percent-encoded so that it can be placed into the [REDIRECT_URI] slot unchanged.
			CleverURL = _strCleverURL;
			CleverRedirectURI = _strCleverRedirectURI;
			ReaderThemeDownloadURL = ServerURL + _strReaderThemeDownloadURL;
		}

		/// <summary>
		/// Only "true" in any letter case gives true. Anything else gives false, including "1",
		/// "yes" or an empty element. Surrounding spaces are not trimmed, so " true" gives false.
		/// </summary>
		private static bool ConvertToBoolean(string strValue)
		{
			return (strValue.ToLower()==String.Concat("true").ToLower())?true:false;
		}

		/// <summary>
		/// Returns 0 for text that does not parse or is out of Int32 range, instead of throwing.
		/// Callers turn 0 into their own default.
		/// </summary>
		private static int ConvertToInt(string strValue)
		{
			try
			{
				return Convert.ToInt32(strValue);
			}
			catch
			{
			}

			return 0;
		}
		#endregion
	}
}
