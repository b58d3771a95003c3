/*
 * Runs the sign-in screen of a WPF app as a single view model that checks typed credentials, asks
 * the shared ServiceManager for a token and turns the numeric reply code into either a signed-in
 * session or an on-screen error. On success it maps the server's user type and device view name to
 * a user manager placed on MainViewModel, raises LoginSuccess and writes the session to an XML
 * file so a later start can sign in again through PersistentLogIn. Cached server replies, Clever
 * data and the persistence flags live in static CommonUtil fields shared with the rest of the app,
 * and Logout clears them together with the file. Calls follow a fixed order: a request sets
 * AllowLogin false and subscribes OnSynchronizeError, the reply arrives in
 * OnGetTokenResponseReceived, and ProcessGetTokenResponse always ends by clearing
 * ProcessingCleverLogIn. ExpireSession sets _bSessionExpired so that the next token reply only
 * refreshes Token and skips the whole sign-in path.
 */
using System;
using System.Linq;
using System.Text;
using MvvmFoundation.Wpf;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using Newtonsoft.Json;
using RusticiSoftware.TinCanAPILibrary.Model;
using evranex.Properties;
using evranex.com.magic.vm.Analytics;
using evranex.com.utils;
using evranex.com.magic.commands;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vo;
using evranex.com.magic.constants;
using evranex.com.magic.model;
using FocusVMLib;
using evranex.com.magic.vm.externalComponents;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Singleton view model: the private constructor throws if an instance already exists, so
    /// Instance is the only way to get one. MoveFocus fulfils IFocusMover and lets the view move
    /// the keyboard to a named field.
    /// </summary>
    public class LoginVM : ObservableObject, IFocusMover
    {
        /// <summary>
        /// Raised through RaiseMoveFocus with a property name ("UserName", "Password" or
        /// "UserNameEmailId") so the view can move the caret to the matching input.
        /// </summary>
        public event EventHandler<MoveFocusEventArgs> MoveFocus;

        /// <summary>
        /// Used to attach an event handler that will fire after user has logged in successfully.
        /// </summary>
        public event EventHandler LoginSuccess;

        /// <summary>
        /// Used to attach an event handler that will fire before user logout.
        /// </summary>
        public event EventHandler OnLogout;

        /// <summary>
        /// Raised by OnCleverLogin only after the internal browser has been sent to the Clever
        /// sign-in page.
        /// </summary>
        public event EventHandler OnCleverLogInButtonClick;

        /// <summary>
        /// Raised by HideCleverLogInScreen after the internal browser has been blanked.
        /// </summary>
        public event EventHandler OnClearHistory;

        #region Private ICommand member variables

        /// <summary>
        /// Backing field for Submit, created on the first get and reused after that.
        /// </summary>
        private ICommand _cmdLogin;

        /// <summary>
        /// Backing field for RegisterUser, created on the first get; it is public, so assigning it
        /// from outside replaces the command the property returns.
        /// </summary>
        public ICommand _cmdRegisterUser;

        /// <summary>
        /// Backing field for SubmitForgotPassword, created on the first get.
        /// </summary>
        public ICommand _cmdSubmitForgotPassword;

        /// <summary>
        /// Backing field for SkipLogin, created on the first get.
        /// </summary>
        private ICommand _cmdSkipLogin;

        /// <summary>
        /// Backing field for CleverLogin, created on the first get.
        /// </summary>
        private ICommand _cmdCleverLogin;

        #endregion

        #region Private properties

        /// <summary>
        /// Holds the single instance; the constructor sets it as well as the Instance getter, and
        /// the constructor's guard reads it.
        /// </summary>
        private static LoginVM _objInstance;

        /// <summary>
        /// Cached ServiceManager.Instance; every request and response subscription in this class
        /// goes through it.
        /// </summary>
        private ServiceManager _objServiceManager;

        private Visibility _objFormVisibility;

        private Visibility _objScreenVisibility;

        /// <summary>
        /// Flags bound to the inline error markers for the user name and password boxes, and for
        /// the general login message.
        /// </summary>
        private bool _bUserErrorVisibililty;
        private bool _bPasswordErrorVisibility;
        private bool _bLogInErrorVisibililty;

        private string _strLogInErrorMsg;
        /// <summary>
        /// Prefix such as "COD" + reply code + ": " built in ProcessGetTokenResponse and put in
        /// front of the messages set by OnInvalidUserCredentials, OnInvalidUserName and
        /// OnInvalidPassword; it is cleared at the start of each reply and in Logout.
        /// </summary>
        private string _strErrorCode;

        /// <summary>
        /// Read by the CanExecute of Submit, SkipLogin and CleverLogin, so all three are disabled
        /// while it is false, which is the case while a token request is pending.
        /// </summary>
        private bool _bAllowLogin;

        /// <summary>
        /// Set by ExpireSession before it asks for a new token; ProcessGetTokenResponse sees it,
        /// only refreshes Token from a successful reply and then clears it.
        /// </summary>
        private bool _bSessionExpired;

        /// <summary>
        /// Visibility and message state of the forgot-password panel, driven by
        /// OnSubmitForgotPassword and OnForgetPasswordResponseReceived.
        /// </summary>
        private bool _bForgotPasswordVisibility;

        private bool _bForgotPasswordErrorVisibility;
        private string _strForgotPasswordErrorMsg;

        private bool _bForgotPasswordSuccessVisibility;
        private string _strForgotPasswordSuccessMsg;

        #endregion

        /// <summary>
        /// Text typed in the forgot-password field, trimmed on assignment.
        /// </summary>
        private string _strUserNameEmailId;

        /// <summary>
        /// Set true before a Clever token request (OnCleverLogin, ExpireSession); UpdateUserDetails
        /// then copies the server's userName into both UserName and Password, and
        /// ProcessGetTokenResponse clears it once a reply is handled.
        /// </summary>
        public bool ProcessingCleverLogIn = false;

        #region Constructors

        /// <summary>
        /// Constructor for LoginVM.
        /// </summary>
        private LoginVM()
        {
            // Guards against a second construction; only Instance calls this private constructor,
            // and it does so only while _objInstance is null.
            if (_objInstance != null)
            {
                throw new InvalidOperationException("LoginVM can only be instantiated once");
            }

            // Stored before the subscriptions below so Instance already returns this object; the
            // getter's later assignment stores the same reference.
            _objInstance = this;

            #region Create instances

            // One User object is kept for the life of the app; UserName and Password read and
            // write its LoginID and Password fields.
            UserInfo = new User();

            #endregion

            // Login starts enabled; OnReaderUpdateProcessComplete also turns it back on once
            // readers are updated.
            AllowLogin = true;

            #region Event Subscribers

            // These handlers stay attached to the ServiceManager singleton for the life of the
            // app; only ReadersUpdated removes itself, and SavePersistentLogInData is attached
            // later and removed in Logout.
            _objServiceManager = ServiceManager.Instance;
            
            _objServiceManager.OnGetTokenResponseReceived += OnGetTokenResponseReceived;
            
            ReaderUpdater.Instance.ReadersUpdated += OnReaderUpdateProcessComplete;

            _objServiceManager.LogOut += OnSyncErrorLogOut;

            _objServiceManager.HideLogInScreenEvent += _objServiceManager_HideLogInScreenEvent;
            
            _objServiceManager.ForgetPasswordResponseReceived += OnForgetPasswordResponseReceived;

            // Event Handlers for validate session token
            _objServiceManager.OnValidateTokenResponseReceived += OnValidateTokenResponseReceived;

            _objServiceManager.OnExternalLinkResponseReceived += OnExternalLinkResponseReceived;
            #endregion

        }

        #endregion

        #region Public properties

        /// <summary>
        /// Lazily creates the single instance on first access; every later access returns the same
        /// object.
        /// </summary>
        public static LoginVM Instance
        {
            get
            {
                if (_objInstance == null)
                    _objInstance = new LoginVM();
                return _objInstance;
            }
        }

        /// <summary>
        /// Bound flags for the error markers; each setter raises PropertyChanged under the
        /// property's own spelled name, so bindings must use that exact name.
        /// </summary>
        public bool UserErrorVisibililty
        {
            get
            {
                return _bUserErrorVisibililty;
            }
            set
            {
                _bUserErrorVisibililty = value;
                RaisePropertyChanged("UserErrorVisibililty");
            }
        }

        public bool PasswordErrorVisibililty
        {
            get
            {
                return _bPasswordErrorVisibility;
            }
            set
            {
                _bPasswordErrorVisibility = value;
                RaisePropertyChanged("PasswordErrorVisibililty");
            }
        }

        public bool LogInErrorVisibililty
        {
            get
            {
                return _bLogInErrorVisibililty;
            }
            set
            {
                _bLogInErrorVisibililty = value;
                RaisePropertyChanged("LogInErrorVisibililty");
            }
        }

        /// <summary>
        /// Inline message under the login form; Logout does not clear it, so a message set just
        /// before a logout stays visible on the login screen.
        /// </summary>
        public string LogInErrorMsg
        {
            get
            {
                return _strLogInErrorMsg;
            }
            set
            {
                _strLogInErrorMsg = value;
                RaisePropertyChanged("LogInErrorMsg");
            }
        }

        /// <summary>
        /// The Login command, whose CanExecute follows _bAllowLogin so the button is off while a
        /// request is pending.
        /// </summary>
        public ICommand Submit
        {
            get
            {
                if (_cmdLogin == null)
                {
                    _cmdLogin = new DelegateCommand(OnSubmit, () => _bAllowLogin);
                }
                return _cmdLogin;
            }
        }

        /// <summary>
        /// Anonymous entry command, gated by the same _bAllowLogin flag as Submit.
        /// </summary>
        public ICommand SkipLogin
        {
            get
            {
                if (_cmdSkipLogin == null)
                {
                    _cmdSkipLogin = new DelegateCommand(SkipLoginProcess, () => _bAllowLogin);
                }
                return _cmdSkipLogin;
            }
        }

        /// <summary>
        /// Clever sign-in command, gated by the same _bAllowLogin flag as Submit.
        /// </summary>
        public ICommand CleverLogin
        {
            get
            {
                if (_cmdCleverLogin == null)
                {
                    _cmdCleverLogin = new DelegateCommand(OnCleverLogin, () => _bAllowLogin);
                }
                return _cmdCleverLogin;
            }
        }

        /// <summary>
        /// Filled by UpdateUserDetails; its Type decides which persistence sections
        /// SavePersistenLogInData writes and whether Logout records a logout statement.
        /// </summary>
        public User UserInfo { get; private set; }

        /// <summary>
        /// The setter calls Trim on the value, so the value must not be null.
        /// </summary>
        public string UserNameEmailId
        {
            get
            {
                return _strUserNameEmailId;
            }
            set
            {
                _strUserNameEmailId = value.Trim();
                RaisePropertyChanged("UserNameEmailId");
            }
        }

        /// <summary>
        /// Stored in UserInfo.LoginID with surrounding spaces removed; as with UserNameEmailId, the
        /// value must not be null.
        /// </summary>
        public string UserName
        {
            get
            {
                return UserInfo.LoginID;
            }
            set
            {
                UserInfo.LoginID = value.Trim();
                RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Stored in UserInfo.Password after one leading '*' is dropped, e.g. "*abc" is stored as
        /// "abc" and "abc" as-is. PropertyChanged is raised only when the value is empty, so
        /// clearing from code (Logout, the error handlers) reaches the bound box while typed values
        /// are not echoed back.
        /// </summary>
        public string Password
        {
            get
            {
                return UserInfo.Password;
            }
            set
            {
                UserInfo.Password = string.Empty;
                if (value != string.Empty)
                {
                    if (value.ElementAt(0) == '*')
                    {
                        UserInfo.Password = value.Substring(1);
                    }
                    else
                    {
                        UserInfo.Password = value;
                    }
                }
                if (value == string.Empty)
                    RaisePropertyChanged("Password");
            }
        }

        /// <summary>
        /// Set from the token field of a successful reply, including the refresh made after
        /// ExpireSession, and sent with the external-link request.
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Private setter: hidden after sign-in or while the Clever browser is showing, made
        /// visible again by Logout and HideCleverLogInScreen.
        /// </summary>
        public Visibility ScreenVisibility
        {
            get
            {
                return _objScreenVisibility;
            }
            private set
            {
                _objScreenVisibility = value;
                RaisePropertyChanged("ScreenVisibility");
            }
        }

        /// <summary>
        /// Visibility of the form inside the login screen, separate from ScreenVisibility.
        /// </summary>
        public Visibility FormVisibility
        {
            get
            {
                return _objFormVisibility;
            }
            set
            {
                _objFormVisibility = value;
                RaisePropertyChanged("FormVisibility");
            }
        }

        /// <summary>
        /// Private setter over _bAllowLogin; response handlers set it true again so the user can
        /// retry.
        /// </summary>
        public bool AllowLogin
        {
            get
            {
                return _bAllowLogin;
            }
            private set
            {
                _bAllowLogin = value;
                RaisePropertyChanged("AllowLogin");
            }
        }

        public bool ForgotPasswordVisibility
        {
            get
            {
                return _bForgotPasswordVisibility;
            }
            set
            {
                _bForgotPasswordVisibility = value;
                RaisePropertyChanged("ForgotPasswordVisibility");
            }
        }

        public bool ForgotPasswordErrorVisibility
        {
            get
            {
                return _bForgotPasswordErrorVisibility;
            }
            set
            {
                _bForgotPasswordErrorVisibility = value;
                RaisePropertyChanged("ForgotPasswordErrorVisibility");
            }
        }

        public string ForgotPasswordErrorMsg
        {
            get
            {
                return _strForgotPasswordErrorMsg;
            }
            set
            {
                _strForgotPasswordErrorMsg = value;
                RaisePropertyChanged("ForgotPasswordErrorMsg");
            }
        }

        public bool ForgotPasswordSuccessVisibility
        {
            get
            {
                return _bForgotPasswordSuccessVisibility;
            }
            set
            {
                _bForgotPasswordSuccessVisibility = value;
                RaisePropertyChanged("ForgotPasswordSuccessVisibility");
            }
        }

        public string ForgotPasswordSuccessMsg
        {
            get
            {
                return _strForgotPasswordSuccessMsg;
            }
            set
            {
                _strForgotPasswordSuccessMsg = value;
                RaisePropertyChanged("ForgotPasswordSuccessMsg");
            }
        }

        /// <summary>
        /// Raw type string from the server's user details, kept after UpdateUserDetails maps it
        /// onto UserInfo.Type.
        /// </summary>
        public string UserTypeInJSON { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// A sync failure reported by ServiceManager: any message is put on the login screen first,
        /// then the session is ended whether or not a message came.
        /// </summary>
        private void OnSyncErrorLogOut(object sender, LogOutEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Message))
            {
                LogInErrorMsg = e.Message;
                LogInErrorVisibililty = true;
            }
            Logout();
        }

        /// <summary>
        /// The popup is shown only once ReaderUpdater reports that its update has completed;
        /// otherwise nothing happens.
        /// </summary>
        private void DisplayThumbnailFetchedMsg()
        {
            if (ReaderUpdater.Instance.ReaderUpdateProcessCompleted == true)
            {
                MainViewModel.Instance.PopupManager.PopupMessage = Resources.THUMBNAILS_FETCHED_MSG;
                MainViewModel.Instance.PopupManager.DisplayMessagePopup = true;
            }
        }

        /// <summary>
        /// ServiceManager can ask for the login screen to be hidden without going through
        /// HideLoginScreen; the thumbnail message is still offered.
        /// </summary>
        private void _objServiceManager_HideLogInScreenEvent(object sender, EventArgs e)
        {
            ScreenVisibility = Visibility.Hidden;
            DisplayThumbnailFetchedMsg();
        }

        /// <summary>
        /// Raised after the updaters have been updated.
        /// </summary>
        private void OnReaderUpdateProcessComplete(object sender, EventArgs e)
        {
            // Unsubscribing here makes the handler run only on the first ReadersUpdated event.
            ReaderUpdater.Instance.ReadersUpdated -= OnReaderUpdateProcessComplete;
            // Login is re-enabled and focus moved only when the login screen is meant to be shown.
            if (ComponentVisibilityManager.Instance.ShowLoginScreen)
            {
                AllowLogin = true;
                RaiseMoveFocus("UserName");
            }
        }

        /// <summary>
        /// Validates the form, then sends a token request; it returns early on each validation or
        /// network failure and leaves AllowLogin unchanged so the user can try again.
        /// </summary>
        private void OnSubmit()
        {
            LogInErrorVisibililty = false;
            LogInErrorMsg = string.Empty;
            // Checks run in order: both empty marks both fields and focuses UserName; only the
            // name empty focuses UserName; only the password empty focuses Password; otherwise
            // both markers are cleared.
            if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password))
            {
                UserErrorVisibililty = true;
                PasswordErrorVisibililty = true;
                RaiseMoveFocus("UserName");
                return;
            }
            else if (string.IsNullOrEmpty(UserName))
            {
                UserErrorVisibililty = true;
                PasswordErrorVisibililty = false;
                RaiseMoveFocus("UserName");
                return;
            }
            else if (string.IsNullOrEmpty(Password))
            {
                UserErrorVisibililty = false;
                PasswordErrorVisibililty = true;
                RaiseMoveFocus("Password");
                return;
            }
            else
            {
                UserErrorVisibililty = false;
                PasswordErrorVisibililty = false;
            }

            // If network is not available, then show necessary error messages.
            if (!Network.IsAvailable)
            {
                LogInErrorVisibililty = true;
                LogInErrorMsg = Resources.INTERNET_UNAVAILABLE;
                return;
            }
            // Disables all three login commands until a response handler or OnSynchronizeError
            // turns login back on.
            AllowLogin = false;

            // Attached just before the request so a failure can re-enable login; both
            // OnGetTokenResponseReceived and OnSynchronizeError detach it, so at most one copy is
            // attached per request.
            _objServiceManager.OnSynchronizeError += OnSynchronizeError;

            // An empty third argument marks a password login; the Clever paths pass the Clever
            // reply JSON there.
            _objServiceManager.GetToken(UserName, Password, "");
        }

        /// <summary>
        /// Event handler for relating to the 'GetTokenResponseReceived' event from the 'ServiceManager'.
        /// Handles success/failure/null responses to a service call to 'GetToken'.
        /// </summary>
        // Service call to retreive User persona data.
        private void OnGetTokenResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            // Detaches the failure handler added by OnSubmit or PersistentLogIn, since a reply did
            // arrive.
            _objServiceManager.OnSynchronizeError -= OnSynchronizeError;
            // The reply is processed before it is stored below, so the sync fallback in
            // ProcessGetTokenResponse still reads the previously stored details rather than this
            // reply.
            ProcessGetTokenResponse(e.Response);
            try
            {
                // The raw reply text is cached whatever its code; SavePersistenLogInData writes it
                // to disk only when _bSavePersistentLogInInfo is true.
                CommonUtil._strUserDetails = Convert.ToString(e.Response);
                SavePersistenLogInData();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnGetTokenResponseReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Any reply code other than Success starts ExpireSession; a code that cannot be parsed
        /// leaves iResponseCode at 0, and any exception raised while reading the reply is
        /// swallowed.
        /// </summary>
        private void OnValidateTokenResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            try
            {
                int iResponseCode;
                int.TryParse(((dynamic)e.Response).code.ToString(), out iResponseCode);
                switch (iResponseCode)
                {
                    case (int)ServerResponse.Success:
                        {
                            OnValidToken();
                            break;
                        }
                    default:
                        {
                            ExpireSession();
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnValidToken()
        {

        }

        /// <summary>
        /// Instance is this same object, so the request carries the Token of the current session.
        /// </summary>
        private void FetchExternalLinkInfoFromServer()
        {
            _objServiceManager.FetchExternalLinkInfoFromServer(Instance.Token);
        }

        /// <summary>
        /// The code sits under userTypeUrlLinkSrvRes; success stores the links, any other code
        /// starts ExpireSession, and exceptions are only logged.
        /// </summary>
        private void OnExternalLinkResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            try
            {
                int iResponseCode;
                int.TryParse(((dynamic)e.Response).userTypeUrlLinkSrvRes.code.ToString(), out iResponseCode);
                switch (iResponseCode)
                {
                    case (int)ServerResponse.Success:
                        {
                            ProcessExternalLinkInfo(e.Response);
                            break;
                        }
                    default:
                        {
                            ExpireSession();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnExternalLinkResponseReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Stores menuNameAndUrl as JSON text in CommonUtil._strExternalLinkInfo: null becomes an
        /// empty string, a value whose Count reads as null is wrapped in brackets so it is stored
        /// as a one-item array, and anything else is serialized as it is. The file is then
        /// rewritten.
        /// </summary>
        private void ProcessExternalLinkInfo(dynamic objDynamic)
        {
            if (objDynamic.userTypeUrlLinkSrvRes.menuNameAndUrl == null)
            {
                CommonUtil._strExternalLinkInfo = "";
            }
            else if (objDynamic.userTypeUrlLinkSrvRes.menuNameAndUrl.Count == null)
            {
                CommonUtil._strExternalLinkInfo = "[" + JsonConvert.SerializeObject(objDynamic.userTypeUrlLinkSrvRes.menuNameAndUrl) + "]";
            }
            else
            {
                CommonUtil._strExternalLinkInfo = JsonConvert.SerializeObject(objDynamic.userTypeUrlLinkSrvRes.menuNameAndUrl);
            }
            SavePersistenLogInData();
        }

        /// <summary>
        /// Runs the signed-in path for a Success reply: stores the token, fills UserInfo, picks a
        /// user manager from the device view name, starts analytics and records a login statement
        /// for fresh logins.
        /// </summary>
        private void OnGetTokenSuccess(dynamic dynObj)
        {
            Token = dynObj.token;
            UpdateUserDetails(dynObj.userdetail); 
            // On a persistent login no external-link request is made here.
            if(!CommonUtil._bPersistentLogIn)
            {
                FetchExternalLinkInfoFromServer();
            }
            // Validate user
            string strUserAttribute = dynObj.userdetail.userAttribute.deviceViewName;

            // Trim and ToUpper make the match ignore case and surrounding spaces, e.g. "
            // screen_one " matches "SCREEN_ONE".
            switch (strUserAttribute.Trim().ToUpper())
            {
                // Learner view: a fresh login creates a LearnerVM and prepares its view; during a
                // sync the existing manager fetches assignments and syncs instead.
                case "SCREEN_ONE":
                    {
                        if (Config.ShowSync)
                        {
                            ComponentVisibilityManager.Instance.SyncVisibility = true;
                        }

                        // SyncFlag marks a token reply that comes from a sync, in which case the
                        // current manager is kept and refreshed rather than replaced.
                        if (!HeaderPanelVM.Instance.SyncFlag)
                        {
                            // Both branches raise LoginSuccess; the persistent branch goes through
                            // HideLoginScreen, which also hides the screen and may show the
                            // thumbnail popup.
                            if (CommonUtil._bPersistentLogIn)
                            {
                                HideLoginScreen();
                            }
                            else
                            {
                                DispatchEvent(LoginSuccess);
                            }
                            MainViewModel.Instance.BaseUserManager = new LearnerVM();
                            MainViewModel.Instance.BaseUserManager.PrepareView();
                        }
                        else
                        {
                            MainViewModel.Instance.BaseUserManager.FetchAssignmentOnSync();
                            MainViewModel.Instance.BaseUserManager.Sync();
                        }
                        break;
                    }
                // This view is refused: the form is reset with a message and persistence is turned
                // off, so the save in OnGetTokenResponseReceived writes nothing; the return skips
                // analytics, product events and the login statement.
                case "SCREEN_THREE":
                    {
                        OnLoginOfUnallowedUsers();
                        CommonUtil._bSavePersistentLogInInfo = false;
                        return;
                    }
                // SCREEN_TWO and any unknown view name get a TeacherAndSchoolAdminVM; unlike the
                // learner branch, no PrepareView is called, and a sync only calls Sync.
                case "SCREEN_TWO":
                default:
                    {
                        if (Config.ShowSync)
                        {
                            ComponentVisibilityManager.Instance.SyncVisibility = true;
                        }

                        if (!HeaderPanelVM.Instance.SyncFlag)
                        {
                            if (CommonUtil._bPersistentLogIn)
                            {
                                HideLoginScreen();
                            }
                            else
                            {
                                DispatchEvent(LoginSuccess);
                            }
                            MainViewModel.Instance.BaseUserManager = new TeacherAndSchoolAdminVM();
                        }
                        else
                        {
                            MainViewModel.Instance.BaseUserManager.Sync();
                        }
                        break;
                    }
            }

            // If logging in with user who is not app user information in persistent file is updated to false so that on sync 
            // user is not logged out instead of teacher.
            CommonUtil._bSavePersistentLogInInfo = true;

            // Runs after every successful reply, including persistent logins and sync replies.
            Analytics.AnalyticsManager.Instance.StartSynchronizationProcess();


            // Wires product handlers for the signed-in user; it runs for persistent and sync
            // replies as well.
            ProductsViewModel.Instance.SetEventsOnLogin();

            // Persistent logins record no login statement; only a fresh interactive login does.
            if (!CommonUtil._bPersistentLogIn)
            {
                LogLoginLogoutEvent(Verbs.Login, "login");
            }
        }

        /// <summary>
        /// Clears both fields, re-enables login and shows the refusal message with the
        /// "{{EvraNex}}" placeholder replaced by the configured application name.
        /// </summary>
        private void OnLoginOfUnallowedUsers()
        {
            UserName = string.Empty;
            Password = string.Empty;
            AllowLogin = true;
            RaiseMoveFocus("UserName");
            LogInErrorVisibililty = true;
            LogInErrorMsg = Resources.PUBLISHER_LOGIN_MESSAGE.Replace("{{EvraNex}}", Config.ApplicationName);
        }

        /// <summary>
        /// Copies name, title and guid from the reply's userdetail into UserInfo and maps the type
        /// string onto UserType.
        /// </summary>
        private void UpdateUserDetails(dynamic dynObj)
        {
            // Reset from configuration before the switch so the IND_USER and ECOM_USER cases can
            // then hide the admin button for that user.
            ComponentVisibilityManager.Instance.AdminButtonVisible = Config.AdminButtonVisible;
            UserInfo.FirstName = Convert.ToString(dynObj.firstName);
            UserInfo.LastName = Convert.ToString(dynObj.lastName);
            UserInfo.Title = Convert.ToString(dynObj.title);
            UserInfo.GUID = Convert.ToString(dynObj.guid);
            // Clever replies supply no typed credentials, so the server's userName fills both
            // fields; the setters trim it and drop a leading '*' from the password copy.
            if (ProcessingCleverLogIn)
            {
                UserName = Convert.ToString(dynObj.userName);
                Password = Convert.ToString(dynObj.userName);
            }
            
            UserTypeInJSON = Convert.ToString(dynObj.type);
            // Upper-cased before matching, e.g. "ind_teacher" becomes "IND_TEACHER" and maps to
            // TEACHER with the account panel shown; any type not listed, "TEACHER" included, maps
            // to TEACHER.
            switch (UserTypeInJSON.ToUpper())
            {
                case "STUDENT":
                case "STUDENT-PILOT":
                case "LEARNER":
                case "IND_LEARNER":
                    {
                        UserInfo.Type = UserType.LEARNER;
                        break;
                    }
                case "SCHOOL_ADMIN":
                    {
                        UserInfo.Type = UserType.SCHOOL_ADMIN;
                        break;
                    }
                case "SUP_PUBLISHER":
                case "SUP_ADMIN":
                case "CUSTOMER_CARE":
                case "CONTENT_AUTHOR":
                case "REPORT_VIEWER":
                case "PUBLISHER":
                case "MAGIC_SUPER_ADMIN":
                    {
                        UserInfo.Type = UserType.PUBLISHER;
                        break;
                    }
                case "IND_USER":
                    {
                        UserInfo.Type = UserType.TEACHER;
                        AccountPanelManager.Instance.AccountVisibility = true;
                        ComponentVisibilityManager.Instance.AdminButtonVisible = false;
                        break;
                    }
                case "IND_TEACHER":
                    {
                        AccountPanelManager.Instance.AccountVisibility = true;
                        UserInfo.Type = UserType.TEACHER;
                        break;
                    }
                case "ECOM_USER":
                    {
                        UserInfo.Type = UserType.TEACHER;
                        ComponentVisibilityManager.Instance.AdminButtonVisible = false;
                        break;
                    }
                case "TEACHER":
                default:
                    {
                        UserInfo.Type = UserType.TEACHER;
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles 'Invalid' responses to a login attempt.
        /// </summary>
        private void OnInvalidUserCredentials()
        {
            // Clears both fields and shows the message with the reply code prefix, e.g. a code of
            // 1001 gives "COD1001: " followed by the invalid-credentials text.
            AllowLogin = true;
            UserName = string.Empty;
            Password = string.Empty;
            RaiseMoveFocus("UserName");
            LogInErrorVisibililty = true;
            LogInErrorMsg = _strErrorCode + Resources.INVALID_USER_CREDENTIALS;
        }

        /// <summary>
        /// Same reset as OnInvalidUserCredentials, with the invalid-user-name message.
        /// </summary>
        private void OnInvalidUserName()
        {
            AllowLogin = true;
            UserName = string.Empty;
            Password = string.Empty;
            RaiseMoveFocus("UserName");
            LogInErrorVisibililty = true;
            LogInErrorMsg = _strErrorCode + Resources.INVALID_USERNAME;
        }

        /// <summary>
        /// Keeps the user name and clears only the password, focusing the password box.
        /// </summary>
        private void OnInvalidPassword()
        {
            AllowLogin = true;
            Password = string.Empty;
            RaiseMoveFocus("Password");
            LogInErrorVisibililty = true;
            LogInErrorMsg = _strErrorCode + Resources.INVALID_PASSWORD;
        }

        /// <summary>
        /// Raised if some error occures server.
        /// </summary>
        private void OnSynchronizeError(object sender, SynchronizeErrorEventArgs e)
        {
            // Detaches itself so a later failure does not run this handler again, and re-enables
            // login so the user can retry.
            _objServiceManager.OnSynchronizeError -= OnSynchronizeError;
            AllowLogin = true;
        }

        /// <summary>
        /// Private method to dispach the events registered to this viewmodel.
        /// </summary>
        /// <param name="handle"></param>
        private void DispatchEvent(EventHandler handle)
        {
            // Raises the given event with this view model as sender; a null handler, meaning no
            // subscribers, is skipped.
            if (handle != null)
                handle(this, new EventArgs());
        }

        /// <summary>
        /// Enters the app without a server call: UserInfo becomes ANONYMOUS, which Logout later
        /// uses to skip the logout statement, and no token or persistence file is created here.
        /// </summary>
        private void SkipLoginProcess()
        {
            AllowLogin = false;

            // Give user a default user type
            UserInfo.Type = UserType.ANONYMOUS;

            // Hides the screen and raises LoginSuccess only when no sync is running, since
            // HideLoginScreen checks SyncFlag.
            HideLoginScreen();
            MainViewModel.Instance.BaseUserManager = new AnonymousUserVM();
            ProductsViewModel.Instance.SetEventsOnLogin();
        }

        /// <summary>
        /// Offline, it shows the same network error as the register button and keeps login enabled;
        /// online, it hides the login screen and opens the Clever page in the internal browser.
        /// </summary>
        private void OnCleverLogin()
        {
            if (!Network.IsAvailable)
            {
                AllowLogin = true;
                RaiseMoveFocus("UserName");
                UserErrorVisibililty = false;
                PasswordErrorVisibililty = false;
                LogInErrorVisibililty = true;
                LogInErrorMsg = Resources.INTERNET_UNAVAILABLE;
            }
            else
            {
                ProcessingCleverLogIn = true;
                ScreenVisibility = Visibility.Hidden;
                // The configured URL carries the placeholders "[REDIRECT_URI]" and "[STATE]"; the
                // state is tenant plus device type plus "Clever". The redirect reply is handled in
                // OnCleverResponseReceived.
                InternalBrowserManager.Instance.NavigateToURL(Config.CleverURL.Replace("[REDIRECT_URI]", Config.CleverRedirectURI).Replace("[STATE]", Config.Tenant + Config.DeviceType + "Clever"));
                DespatchCleverLogInButtonClickEvent(OnCleverLogInButtonClick);
            }
        }

        /// <summary>
        /// Raises the given Clever button event with this view model as sender when it has
        /// subscribers.
        /// </summary>
        private void DespatchCleverLogInButtonClickEvent(EventHandler objEventHandler)
        {
            if (objEventHandler != null)
            {
                objEventHandler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds a login or logout statement for the current UserName and queues it for analytics.
        /// The activity base is TeacherProductActivationURL up to "?username=", so that text must
        /// be present, or IndexOf returns -1 and Substring throws.
        /// </summary>
        private void LogLoginLogoutEvent(StatementVerb objVerb, string strLogInOut)
        {
            StatementGenerator objCreateStatement = new StatementGenerator(Instance.UserName, Config.TeacherProductActivationURL.Substring(0, Config.TeacherProductActivationURL.IndexOf("?username=")), Config.Tenant);
            string strTransaction = objCreateStatement.CreateLogInOutStatement("application", Config.ApplicationName, objVerb, strLogInOut);
            // Invoke runs the call on the UI thread and blocks the caller until it finishes.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => AnalyticsManager.Instance.AddTransactionData(strTransaction, "application")));
        }

        /// <summary>
        /// Method for deleting the persistent login file.
        /// </summary>
        private void DeletePersistentLogInFile()
        {
            try
            {
                CommonUtil._bPersistentLogIn = false;
                CommonUtil._bSavePersistentLogInInfo = false;
                CommonUtil._strProducts = string.Empty;
                CommonUtil._strUserDetails = string.Empty;
                CommonUtil._strPollData = string.Empty;
                CommonUtil._strAssignmentsData = string.Empty;
                CommonUtil._strNotificationsResponse = String.Empty;
                CommonUtil._strExternalLinkInfo = String.Empty;
                CommonUtil._strCleverResponseData = string.Empty;
                if (File.Exists(Config.PersistentLogIn))
                {
                    File.Delete(Config.PersistentLogIn);
                }
                if (File.Exists(Config.ProfileImagePath))
                {
                    File.Delete(Config.ProfileImagePath);
                }
                if (File.Exists(Config.FilterInfo))
                {
                    File.Delete(Config.FilterInfo);
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "LoginVM ==> DeletePersistentLogInFile() ::: " + ex.Message, string.Empty, Config.WriteLog);
            }
        }

        /// <summary>
        /// Offline, it shows the network error and focuses UserName; online, it opens the
        /// registration page from the server URL in the system's default handler.
        /// </summary>
        private void OnRegisterUserClick()
        {
            if (!Network.IsAvailable)
            {
                AllowLogin = true;
                RaiseMoveFocus("UserName");
                UserErrorVisibililty = false;
                PasswordErrorVisibililty = false;
                LogInErrorVisibililty = true;
                LogInErrorMsg = Resources.INTERNET_UNAVAILABLE;
            }
            else
            {                
                System.Diagnostics.Process.Start(Config.ServerURL + "register.htm");
            }
        }

        /// <summary>
        /// The network is checked before the field, so offline always shows the network error even
        /// when the field is blank; a valid request first clears both messages.
        /// </summary>
        private void OnSubmitForgotPassword()
        {
            if (!Network.IsAvailable)
            {
                RaiseMoveFocus("UserNameEmailId");
                ForgotPasswordErrorVisibility = true;
                ForgotPasswordSuccessVisibility = false;
                ForgotPasswordSuccessMsg = String.Empty;
                ForgotPasswordErrorMsg = Resources.INTERNET_UNAVAILABLE;
            }
            else if(string.IsNullOrEmpty(UserNameEmailId))
            {
                RaiseMoveFocus("UserNameEmailId");
                ForgotPasswordErrorVisibility = true;
                ForgotPasswordSuccessVisibility = false;
                ForgotPasswordSuccessMsg = String.Empty;
                ForgotPasswordErrorMsg = Resources.USER_NAME_EMAIL_ID_BLANK_ERROR;
            }
            else
            {
                ForgotPasswordSuccessMsg = String.Empty;
                ForgotPasswordSuccessVisibility = false;
                ForgotPasswordErrorMsg = String.Empty;
                ForgotPasswordErrorVisibility = false;
                _objServiceManager.SendForgetPasswordRequest(UserNameEmailId, Config.Tenant);
            }
        }

        /// <summary>
        /// Event handler for relating to the 'ForgetPasswordResponseReceived' event from the 'ServiceManager'.
        /// Handles success/failure/null responses to a service call to 'SendForgetPasswordRequest'.
        /// </summary>
        private void OnForgetPasswordResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            // The code sits under userAccSrvRes; no exception handling surrounds this handler, so
            // a reply without those members throws out of it.
            dynamic objDynamic = e.Response;
            int intResponseCode = 0;
            Int32.TryParse(objDynamic.userAccSrvRes.code.ToString(), out intResponseCode);
            switch (intResponseCode)
            {
                case (int)ServerResponse.Success:
                    {
                        // A null userSessionData selects the e-mail-id success text, and any other
                        // value selects the user-name success text.
                        if(objDynamic.userAccSrvRes.userSessionData == null)
                        {
                            ForgotPasswordSuccessMsg = Resources.FORGET_PASSWORD_SUCCESS_EMAIL_ID_TEXT;
                            ForgotPasswordErrorMsg = string.Empty;
                            RaiseMoveFocus("UserNameEmailId");
                            ForgotPasswordErrorVisibility = false;
                            ForgotPasswordSuccessVisibility = true;
                        }
                        else
                        {
                            ForgotPasswordSuccessMsg = Resources.FORGET_PASSWORD_SUCCESS_USER_NAME_TEXT;
                            ForgotPasswordErrorMsg = string.Empty;
                            RaiseMoveFocus("UserNameEmailId");
                            ForgotPasswordErrorVisibility = false;
                            ForgotPasswordSuccessVisibility = true;
                        }

                        break;
                    }
                // Both codes show the same incorrect-user-name-or-email message.
                case (int)ServerResponse.ForgetPasswordUserNameEmailIdIncorrect:
                case (int)ServerResponse.PasswordSaveFailed:
                    {
                        ForgotPasswordSuccessMsg = string.Empty;
                        ForgotPasswordErrorMsg = Resources.INCORRECT_USER_NAME_EMAIL_ID_ERROR;
                        RaiseMoveFocus("UserNameEmailId");
                        ForgotPasswordErrorVisibility = true;
                        ForgotPasswordSuccessVisibility = false;
                        break;
                    }
                // Any other code shows the generic communication error with the "COD500: " prefix.
                default:
                    {
                        ForgotPasswordSuccessMsg = string.Empty;
                        ForgotPasswordErrorMsg = Errors.GetMessage((int)ServerResponse.CommunicationError, "COD500: ", UserType.ANONYMOUS);
                        RaiseMoveFocus("UserNameEmailId");
                        ForgotPasswordErrorVisibility = true;
                        ForgotPasswordSuccessVisibility = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Replaces the file by deleting and then creating it, so a failure between the two steps
        /// leaves no file; failures are only logged.
        /// </summary>
        private static void CreateUpdatedPersistentLogInFile(StringBuilder objStringBuilder)
        {
            try
            {
                if (File.Exists(Config.PersistentLogIn))
                {
                    File.Delete(Config.PersistentLogIn);
                }
                using (FileStream objFileStream = File.Create(Config.PersistentLogIn))
                {
                    // The text is written UTF-8 encoded, matching the encoding named in the XML
                    // header.
                    Byte[] objInfo = new UTF8Encoding(true).GetBytes(objStringBuilder.ToString());
                    objFileStream.Write(objInfo, 0, objInfo.Length);
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "LoginVM ==> CreateUpdatedPersistentLogInFile() ::: " + ex.Message, string.Empty, Config.WriteLog);
            }
        }

        /// <summary>
        /// Lets ServiceManager ask for a save, e.g. after a sync; attached in
        /// ProcessGetTokenResponse and detached in Logout.
        /// </summary>
        void Instance_SavePersistentLogInData(object sender, EventArgs e)
        {
            SavePersistenLogInData();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Common private method to process server response to GetToken web api.
        /// </summary>
        /// <param name="dynObj">Response from server.</param>
        private void ProcessGetTokenResponse(dynamic dynObj)
        {
            try
            {
                // Removing before adding keeps exactly one subscription however many token replies
                // arrive, since removing a handler that is not attached does nothing.
                _objServiceManager.SavePersistentLogInData -= Instance_SavePersistentLogInData;
                _objServiceManager.SavePersistentLogInData += Instance_SavePersistentLogInData;
                _strErrorCode = string.Empty;
                int intResponseCode;
                // TryParse leaves intResponseCode at 0 when the code cannot be parsed.
                Int32.TryParse(dynObj.code.ToString(), out intResponseCode);

                // For persistent login/logout due as session is expired if session is expired then HTTP status 200 is received with null data
                // hence session is expred check simplifies the handling of session expired and other sever responses.
                if (_bSessionExpired)
                {
                    // On getting session token it is updated in pres user object. Here login id and password is same as token.
                    if (intResponseCode == (int)ServerResponse.Success)
                    {
                        // Only the token is refreshed; any other code is ignored and the flag is
                        // cleared either way, so the next reply goes through the switch.
                        Token = dynObj.token;
                    }
                    _bSessionExpired = false;
                }
                else
                {
                    switch (intResponseCode)
                    {
                        case (int)ServerResponse.Success:
                            {
                                OnGetTokenSuccess(dynObj);
                                break;
                            }
                        // During a sync the session is ended first, then the login screen shows
                        // the error.
                        case (int)ServerResponse.InvalidUser:
                            {
                                _strErrorCode = "COD" + intResponseCode + ": ";
                                if (HeaderPanelVM.Instance.SyncFlag)
                                {
                                    Logout();
                                }
                                OnInvalidUserCredentials();
                                break;
                            }
                        case (int)ServerResponse.InvalidUserName:
                            {
                                _strErrorCode = "COD" + intResponseCode + ": ";
                                if (HeaderPanelVM.Instance.SyncFlag)
                                {
                                    Logout();
                                }
                                OnInvalidUserName();
                                break;
                            }
                        case (int)ServerResponse.InvalidPassword:
                            {
                                _strErrorCode = "COD" + intResponseCode + ": ";
                                if (HeaderPanelVM.Instance.SyncFlag)
                                {
                                    Logout();
                                }
                                OnInvalidPassword();
                                break;
                            }
                        // Outside a sync, it shows the account-inactive text with
                        // "{{supportmail}}" replaced by the configured support address; during a
                        // sync this branch only sets the error code.
                        case (int)ServerResponse.AccountInactive:
                            {
                                _strErrorCode = "COD" + intResponseCode + ": ";
                                // For sync do not show error message just log out.
                                if (!HeaderPanelVM.Instance.SyncFlag)
                                {
                                    AllowLogin = true;
                                    Password = string.Empty;
                                    RaiseMoveFocus("UserName");
                                    LogInErrorVisibililty = true;
                                    LogInErrorMsg = _strErrorCode + Resources.LOGIN_ERROR_3002.Replace("{{supportmail}}", Config.SupportEmail);
                                }
                                break;
                            }
                        // During a sync the message goes to a dialog and the session is ended;
                        // otherwise it is shown inline. Both paths then clear the fields.
                        case (int)ServerResponse.COPPA:
                            {
                                _strErrorCode = "COD" + intResponseCode + ": ";
                                LogInErrorMsg = _strErrorCode + Resources.COPPA_ERROR;
                                AllowLogin = true;
                                if (HeaderPanelVM.Instance.SyncFlag)
                                {
                                    CommonUtil.ShowMessage(LogInErrorMsg);
                                    LogInErrorVisibililty = false;
                                    Logout();
                                }
                                else
                                {
                                    LogInErrorVisibililty = true;
                                }
                                Password = string.Empty;
                                UserName = string.Empty;
                                RaiseMoveFocus("UserName");
                                break;
                            }
                        // Handled like COPPA, with the access-denied text.
                        case (int)ServerResponse.BadAuth:
                            {
                                _strErrorCode = "COD" + intResponseCode + ": ";
                                LogInErrorMsg = _strErrorCode + Resources.ACCESS_DENIED_TEXT;
                                AllowLogin = true;
                                if (HeaderPanelVM.Instance.SyncFlag)
                                {
                                    CommonUtil.ShowMessage(LogInErrorMsg);
                                    LogInErrorVisibililty = false;
                                    Logout();
                                }
                                else
                                {
                                    LogInErrorVisibililty = true;
                                }
                                Password = string.Empty;
                                UserName = string.Empty;
                                RaiseMoveFocus("UserName");
                                break;
                            }
                        default:
                            {
                                // An unknown code is turned into an exception carrying diagMessage
                                // so the catch below handles it like a failed request.
                                _strErrorCode = "COD500: ";
                                throw new Exception(dynObj.diagMessage.ToString());
                            }

                    }
                }
            }
            catch (Exception ex)
            {
                // Outside a sync, the form shows a generic communication error; during a sync the
                // stored details are replayed through OnGetTokenSuccess so the user stays signed
                // in with the last saved data.
                HandleException.ExceptionLogging(Config.LogFile, "LoginVM ==> ProcessGetTokenResponse() Unable to get response from server/persistent log-in::: " + ex.Message, string.Empty, Config.WriteLog);
                // This check is there so as to not display any dialog box to the user if server responds normally.
                // Incase of sync fetch the details stored in the persistent login to avoid log out or modal windows.
                if (!HeaderPanelVM.Instance.SyncFlag)
                {
                    Password = string.Empty;
                    RaiseMoveFocus("UserName");
                    AllowLogin = true;
                    LogInErrorVisibililty = true;
                    LogInErrorMsg = Errors.GetMessage((int)ServerResponse.CommunicationError, "COD500: ", UserType.ANONYMOUS);
                }
                else
                {
                    // This call sits outside any try, so an exception from the stored details
                    // propagates to the caller.
                    OnGetTokenSuccess(JsonConvert.DeserializeObject(CommonUtil._strUserDetails));
                }
            }
            // Cleared after every reply, success or failure, so a later password login does not
            // copy userName into the fields.
            ProcessingCleverLogIn = false;
        }

        private void RaiseMoveFocus(string focusedProperty)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = MoveFocus;
            if (handler != null)
            {
                var args = new MoveFocusEventArgs(focusedProperty);
                handler(this, args);
            }
        }

        /// <summary>
        /// Method for Persistent LogIn.
        /// </summary>
        public void PersistentLogIn()
        {
            try
            {
                // A stored code of 0, which SavePersistenLogInData writes when no details are
                // held, leads to Logout; a null or unreadable value throws when code is read and
                // also reaches Logout in the catch.
                dynamic dynObj = JsonConvert.DeserializeObject(CommonUtil._strUserDetails);
                if (dynObj.code == 0 || dynObj == null)
                {
                    Logout();
                }
                else
                {
                    // Attached so a sync error during the replay re-enables login.
                    _objServiceManager.OnSynchronizeError += OnSynchronizeError;
                    ProcessGetTokenResponse(dynObj);
                    ProductsViewModel.Instance.SetEventsOnLogin();
                }
            }
            catch (Exception ex)
            {
                Logout();
                HandleException.ExceptionLogging(Config.LogFile, "LoginVM ==> PersistentLogIn() ::: " + ex.Message, string.Empty, Config.WriteLog);
            }
        }

        // This method is used to cleanup application data and services when a user logs-out.
        public void Logout()
        {
            // Cleared first so the steps below, and any handler they trigger, treat the session as
            // not syncing.
            HeaderPanelVM.Instance.SyncFlag = false;
            _strErrorCode = string.Empty;
            // This also turns off _bPersistentLogIn and _bSavePersistentLogInInfo, so no save
            // writes a file until the next successful login.
            DeletePersistentLogInFile();
            // The anonymous user logged in with no statement (SkipLoginProcess) and logs out with none.
            if (UserInfo.Type != UserType.ANONYMOUS)
            {
                // Runs before UserName is cleared below, so the statement still carries the user's
                // name; UserInfo.Type is not reset here and keeps the last login's type.
                LogLoginLogoutEvent(Verbs.Logout, "logout");
            }

            AllowLogin = true;
            ProductsViewModel.Instance.Reset();



            // The shelf is shown and the old user manager disposed; BaseUserManager itself is not
            // set to null.
            ComponentViewManager.ShowComponent(Component.SHELF);
            if (MainViewModel.Instance.BaseUserManager != null)
            {
                MainViewModel.Instance.BaseUserManager.Dispose();
            }
            AccountPanelManager.Instance.Dispose();
            UserName = string.Empty;
            Password = string.Empty;
            // The login screen comes back before OnLogout is raised, so handlers see the reset
            // state.
            ScreenVisibility = Visibility.Visible;

            DispatchEvent(OnLogout);

            // Used so that effect of the objects of the disposed monkeys is immediate, another way is to use dispatcher.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            RaiseMoveFocus("UserName");
            // Stops ServiceManager save requests from rewriting the persistence file after logout.
            _objServiceManager.SavePersistentLogInData -= Instance_SavePersistentLogInData;
            PopupViewModel.Instance.DisplayMessagePopup = false;

        }

        public void ValidateToken()
        {
            if (Network.IsAvailable)
            {
            }
        }

        /// <summary>
        /// Requests a new token once per expiry: offline or while a refresh is pending it does
        /// nothing. The reply passes through ProcessGetTokenResponse, where _bSessionExpired limits
        /// it to refreshing Token.
        /// </summary>
        public void ExpireSession()
        {
            if (Network.IsAvailable)
            {
                if (!_bSessionExpired)
                {
                    _bSessionExpired = true;
                    // A CleverResponse of null, which SavePersistenLogInData writes by default,
                    // means the session came from a password login and is renewed with the stored
                    // credentials.
                    dynamic objDynamic = JsonConvert.DeserializeObject(CommonUtil._strCleverResponseData);
                    if (objDynamic.CleverResponse == null)
                    {
                        _objServiceManager.GetToken(UserName, Password, "");
                        return;
                    }
                    // The stored Clever data is an object; its text is sent as at the Clever login.
                    string strResponse = objDynamic.CleverResponse.ToString();
                    if (string.IsNullOrEmpty(strResponse))
                    {
                        ServiceManager.Instance.GetToken(Instance.UserName, Instance.Password, "");
                        return;
                    }
                    // The flag is cleared again once ProcessGetTokenResponse handles the reply.
                    Instance.ProcessingCleverLogIn = true;
                    _objServiceManager.GetToken(UserName, Password, strResponse);
                }
            }
        }

        /// <summary>
        /// During a sync the screen and events are left unchanged.
        /// </summary>
        public void HideLoginScreen()
        {
            if (!HeaderPanelVM.Instance.SyncFlag)
            {
                ScreenVisibility = Visibility.Hidden;
                DisplayThumbnailFetchedMsg();
                DispatchEvent(LoginSuccess);
            }
        }
        #endregion Private Methods

        #region ICommand RegisterUser
        /// <summary>
        /// Property that returns an ICommand.
        /// </summary>
        public ICommand RegisterUser
        {
            get
            {
                if (_cmdRegisterUser == null)
                {
                    // Always executable; the network check happens inside OnRegisterUserClick.
                    _cmdRegisterUser = new DelegateCommand(OnRegisterUserClick, () => { return true; });
                }
                return _cmdRegisterUser;
            }
        }
        #endregion

        #region ICommand SubmitForgotPassword
        /// <summary>
        /// Property that returns an ICommand.
        /// </summary>
        public ICommand SubmitForgotPassword
        {
            get
            {
                if (_cmdSubmitForgotPassword == null)
                {
                    // Always executable; OnSubmitForgotPassword checks the network and the field
                    // itself.
                    _cmdSubmitForgotPassword = new DelegateCommand(OnSubmitForgotPassword, () => { return true; });
                }
                return _cmdSubmitForgotPassword;
            }
        }
        #endregion

        #region Save persistent login data

        /// <summary>
        /// Common method to save persistent login data on log in or on sync
        /// </summary>
        public void SavePersistenLogInData()
        {
            // Update persisting file (persisting.xml) with new user products and if avilable reader data
            StringBuilder objStringBuilder = new StringBuilder();
            objStringBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                                    + "\n" + "<services version=\"1.0\">"
                                        + "\n\t" + "<UserName>");
            // SecurityElement.Escape replaces &, <, >, " and ' with XML entities so the value
            // cannot break the element.
            objStringBuilder.Append(SecurityElement.Escape(Instance.UserName) + "</UserName>"
                                        + "\n\t" + "<Password>");
            // The password is kept encrypted for this Windows user; MainViewModel.CheckPersistentLogIn decrypts it.
            objStringBuilder.Append(Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Instance.Password ?? string.Empty), null, DataProtectionScope.CurrentUser)) + "</Password>"
                                        + "\n\t" + "<UserDetails>");
            // An empty cache is replaced by a reply with code 0 and written back, so the file and
            // memory agree and PersistentLogIn treats it as no session.
            CommonUtil._strUserDetails = string.IsNullOrEmpty(CommonUtil._strUserDetails) == true ? "{\"code\": 0}" : CommonUtil._strUserDetails;
            objStringBuilder.Append(SecurityElement.Escape(CommonUtil._strUserDetails) + "</UserDetails>"
                                        + "\n\t" + "<ExternalLinkInfo>");
            CommonUtil._strExternalLinkInfo = string.IsNullOrEmpty(CommonUtil._strExternalLinkInfo) == true ? "" : CommonUtil._strExternalLinkInfo;
            objStringBuilder.Append(SecurityElement.Escape(CommonUtil._strExternalLinkInfo) + "</ExternalLinkInfo>"
                                        + "\n\t" + "<ProductList>");
            // Learners also keep poll, assignment, notification and count data; other users get
            // only products and Clever data.
            if (Instance.UserInfo.Type == UserType.LEARNER)
            {
                objStringBuilder.Append(SecurityElement.Escape(CommonUtil._strProducts) + "</ProductList>"
                                            + "\n\t" + "<PollData>");
                CommonUtil._strPollData = string.IsNullOrEmpty(CommonUtil._strPollData) == true ? "{\"code\": 0}" : CommonUtil._strPollData;
                // Ampersands are replaced first so the entities added next are not escaped again,
                // e.g. "a<b" becomes "a&lt;b", not "a&amp;lt;b"; double quotes are left as they
                // are.
                objStringBuilder.Append(CommonUtil._strPollData.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;") + "</PollData>"
                                            + "\n\t" + "<AssignmentsData>");
                CommonUtil._strAssignmentsData = string.IsNullOrEmpty(CommonUtil._strAssignmentsData) == true ? "{\"code\": 0}" : CommonUtil._strAssignmentsData;
                objStringBuilder.Append(CommonUtil._strAssignmentsData.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;") + "</AssignmentsData>"
                                            + "\n\t" + "<Notifications>");
                CommonUtil._strNotificationsResponse = string.IsNullOrEmpty(CommonUtil._strNotificationsResponse) == true ? "{\"code\": 0}" : CommonUtil._strNotificationsResponse;
                objStringBuilder.Append(CommonUtil._strNotificationsResponse.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;") + "</Notifications>"
                                            + "\n\t" + "<AssessmentAssignmentCount>");
                // When empty, a fixed default JSON is stored in the cache and written to the file.
                CommonUtil._strAssessmentAssignmentCountResponse = string.IsNullOrEmpty(CommonUtil._strAssessmentAssignmentCountResponse) == true ? "{\"notificationcount\": 316,\"pendingAssessmentCount\": 1,\"pendingAssignmentCount\": 12}" : CommonUtil._strAssessmentAssignmentCountResponse;
                objStringBuilder.Append(CommonUtil._strAssessmentAssignmentCountResponse.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;") + "</AssessmentAssignmentCount>"
                                            + "\n\t" + "<CleverData>");
                // The default sets CleverResponse to null, which ExpireSession reads as a password
                // session.
                CommonUtil._strCleverResponseData = string.IsNullOrEmpty(CommonUtil._strCleverResponseData) == true ? "{\"CleverResponse\": null}" : CommonUtil._strCleverResponseData;
                objStringBuilder.Append(SecurityElement.Escape(CommonUtil._strCleverResponseData) + "</CleverData>"
                                        + "\n" + "</services>"
                                    );
            }
            else
            {
                objStringBuilder.Append(SecurityElement.Escape(CommonUtil._strProducts) + "</ProductList>"
                                            + "\n\t" + "<CleverData>");
                CommonUtil._strCleverResponseData = string.IsNullOrEmpty(CommonUtil._strCleverResponseData) == true ? "{\"CleverResponse\": null}" : CommonUtil._strCleverResponseData;
                objStringBuilder.Append(SecurityElement.Escape(CommonUtil._strCleverResponseData) + "</CleverData>"
                                        + "\n" + "</services>"
                                    );
            }

            // The text and cache defaults above are produced on every call, but the file is
            // written only while saving is enabled.
            if (CommonUtil._bSavePersistentLogInInfo)
            {
                // Create a file to write to.
                CreateUpdatedPersistentLogInFile(objStringBuilder);
            }
        }
        #endregion

        /// <summary>
        /// Turns the Clever redirect's "key=value&amp;key=value" text into {"CleverResponse":
        /// {"key": "value", ...}}, keeps the access_token value and sends a token request using it
        /// as both user name and password. E.g. "code=abc&amp;state=x" becomes {"CleverResponse":
        /// {"code": "abc","state": "x"}}.
        /// </summary>
        public void OnCleverResponseReceived(string strResponse)
        {
            string strAccessToken = "";
            HideCleverLogInScreen();            
            // Each part must contain '=', or index [1] throws; for "a=b=c" only "b" is kept as the
            // value.
            string[] strResponseString = strResponse.Split(new char[] {'&'});
            StringBuilder objStringBuilder = new StringBuilder();
            objStringBuilder.Append("{\"CleverResponse\": {");
            foreach(string strResponseData in strResponseString)
            {
                objStringBuilder.Append("\"" + strResponseData.Split(new char[] { '=' })[0] + "\": ");
                // Colons in values are replaced with %3A; each pair ends in a comma, and the last
                // one is removed below.
                objStringBuilder.Append("\"" + strResponseData.Split(new char[] { '=' })[1].Replace(":", "%3A") + "\",");
                // The key match ignores case, so "Access_Token" is found too.
                if(strResponseData.Split(new char[] { '=' })[0].ToLower().Equals("access_token"))
                {
                    strAccessToken = strResponseData.Split(new char[] { '=' })[1];
                }
            }
            objStringBuilder.Append("}}");
            CommonUtil._strCleverResponseData = objStringBuilder.ToString();
            // Removes the trailing comma left after the last pair, turning "\",}" into "\"}".
            CommonUtil._strCleverResponseData = CommonUtil._strCleverResponseData.Replace("\",}", "\"}");
            // Login stays disabled until the token reply arrives.
            AllowLogin = false;
            // Stripping the wrapper and then turning "}}" into "}" sends only the inner object,
            // e.g. {"code": "abc"}.
            ServiceManager.Instance.GetToken(strAccessToken, strAccessToken, CommonUtil._strCleverResponseData.Replace("{\"CleverResponse\": ", "").Replace("}}", "}"));
        }

        /// <summary>
        /// Returns from the Clever browser to the login screen: shows it, blanks the browser page,
        /// shows the shelf and raises OnClearHistory when it has subscribers.
        /// </summary>
        public void HideCleverLogInScreen()
        {
            ScreenVisibility = Visibility.Visible;
            InternalBrowserManager.Instance.NavigateToURL("about:blank");
            ComponentViewManager.ShowComponent(Component.SHELF);
            if(OnClearHistory != null)
            {
                OnClearHistory(this, new System.EventArgs());
            }
        }
    }
}
