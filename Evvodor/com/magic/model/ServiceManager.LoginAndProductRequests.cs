/*
 * Sends the login, token, product activation, notification and assignment-count REST requests and
 * turns their replies into events for the rest of the application. Each request method fills the
 * placeholders of a configured URL or builds a JSON body, then passes a callback built by
 * OnResponseReceived or OnTeacherProductActivationResponse to the shared REST helpers. Product
 * activation replies run through OnProductActivationResponse, which caches the product data, saves
 * the login data and either goes on to thumbnail downloads or hands negative codes to
 * OnSynchronizeFailure. The Syncing flag decides whether failures are shown at once or carried in
 * the LogOut event's message. Most failures are logged to Config.LogFile and many are also
 * reported through SendServiceError.
 */
using System;
using System.Data.SQLite;
using System.Reflection;
using System.Text;
using System.Windows;
using csecure.com.security;
using evranex.com.magic.config;
using evranex.com.magic.constants;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.utils;
using Newtonsoft.Json;

namespace evranex.com.magic.model
{
    public partial class ServiceManager
    {
        #region SyncServices

        /// <summary>
        /// Maps a negative server code to a user-facing error and, for some codes, a logout. While
        /// Syncing is true the error is sent at once and LogOut gets an empty message; otherwise
        /// the message text travels in the LogOut args. For example, -780 during a login builds the
        /// message with GetMessage for the current user type and raises LogOut. Code 0, used by the
        /// exception path below, falls to the default case.
        /// </summary>
        private void OnSynchronizeFailure(int iErrorCode)
        {
            EventHandler<LogOutEventArgs> objHandler;
            // One args object is shared by every case.
            LogOutEventArgs objArgs = new LogOutEventArgs();

            switch (iErrorCode)
            {
                case -3005:
                    //Session Expired
                    if (Syncing)
                    {
                        SendServiceError(Errors.SESSION_EXPIRED, "COD3005: ", true);
                        objArgs.Message = "";
                    }
                    else
                    {
                        objArgs.Message = Errors.GetMessage(Errors.SESSION_EXPIRED, "COD3005: ", _objUserType);
                    }

                    // Copying the event to a local before the null test means the invoked handler
                    // list can't turn null between the test and the call.
                    if ((objHandler = LogOut) != null)
                        objHandler(this, objArgs);
                    break;
                // These codes hide the login screen and report the error without raising LogOut.
                case -1104:
                    //No Products assigned
                    HideLogInScreen();
                    SendServiceError(Errors.NO_ACCESS_CODE_ASSIGNED, "COD1104: ", true);
                    break;
                case -779:
                    //Username Password mismatch 
                    HideLogInScreen();
                    SendServiceError(Errors.INVALID_USERNAME_PASSWORD, "COD779: ", true);
                    // A bad password raises LogOut only during a sync; during a login the error
                    // alone is shown.
                    if (Syncing)
                    {
                        objArgs.Message = "";
                        if ((objHandler = LogOut) != null)
                            objHandler(this, objArgs);
                    }
                    break;
                case -780:
                    //Username Password OK but Products not available on this device
                    if (Syncing)
                    {
                        SendServiceError(Errors.INVALID_DEVICE_APP_CODE_FOR_TENANT_ERROR, "COD780: ", true);
                        objArgs.Message = "";
                    }
                    else
                    {
                        objArgs.Message = Errors.GetMessage(Errors.INVALID_DEVICE_APP_CODE_FOR_TENANT_ERROR, "COD780: ", _objUserType);
                    }

                    if ((objHandler = LogOut) != null)
                        objHandler(this, objArgs);
                    break;
                case -781:
                    //Username Password OK but Products not available
                    HideLogInScreen();
                    SendServiceError(Errors.NO_ACCESS_CODE_ASSIGNED, "COD781: ", true);
                    break;
                case -783:
                    // No products to be activated
                    HideLogInScreen();
                    SendServiceError(Errors.LEARNER_PRODUCT_EMPTY, "COD783: ", true);
                    break;
                case -784:
                    // Products to be activated but not available
                    if (Syncing)
                    {
                        SendServiceError(Errors.INACTIVE_LICENSE_ERROR, "COD784: ", true);
                        objArgs.Message = "";
                    }
                    else
                    {
                        objArgs.Message = Errors.GetMessage(Errors.INACTIVE_LICENSE_ERROR, "COD784: ", _objUserType);
                    }

                    if ((objHandler = LogOut) != null)
                        objHandler(this, objArgs);
                    break;
                // Connection failures are reported only outside a sync, so a background sync that
                // loses the network stays silent.
                case -500:
                    if (!Syncing)
                    {
                        //No internet connection or internet connection issue
                        HideLogInScreen();
                        SendServiceError(Errors.INTERNET_UNAVAILABLE, "COD500: ", true);
                        HandleException.ExceptionLogging(Config.LogFile,
                            "FetchIdsFromServer() Service returned Error Code: -500", string.Empty,
                            Config.WriteLog);
                    }

                    break;

                // Any unlisted code, including 0, is handled like -500 but with the COD0 prefix.
                default:
                    if (!Syncing)
                    {
                        //No internet connection or internet connection issue
                        HideLogInScreen();
                        SendServiceError(Errors.INTERNET_UNAVAILABLE, "COD0: ", true);
                        HandleException.ExceptionLogging(Config.LogFile,
                            "FetchIdsFromServer() Service returned Error Code: 0", string.Empty,
                            Config.WriteLog);
                    }

                    break;
            }
        }

        /// <summary>
        /// Handles the product activation reply for the given user. A usable reply replaces the
        /// cached CommonUtil._strProducts, while an empty one falls back to whatever was cached
        /// before. A reply that parses as a negative integer is an error code; anything else is
        /// product data passed to GetThumbnailIdsToDownload.
        /// </summary>
        private void OnProductActivationResponse(dynamic objResponse, string strUserName)
        {
            try
            {
                string strResponse = string.Empty;

                // Convert.ToString yields an empty string for a null response, so nothing is
                // parsed in that case.
                if (!string.IsNullOrEmpty(Convert.ToString(objResponse)))
                    strResponse = ParseProductActivationResponse(objResponse);

                if (!string.IsNullOrEmpty(strResponse))
                {
                    CommonUtil._strProducts = strResponse;
                    if (!string.IsNullOrEmpty(CommonUtil._strUserDetails) ||
                        !string.IsNullOrEmpty(CommonUtil._strProducts) || !string.IsNullOrEmpty(CommonUtil._strPollData) ||
                        !string.IsNullOrEmpty(CommonUtil._strAssignmentsData) ||
                        !string.IsNullOrEmpty(CommonUtil._strNotificationsResponse))
                    {
                        // Saving the login data lets a later offline start reuse the product and
                        // user data held in CommonUtil.
                        EventHandler evtSavePersistentLogInData = SavePersistentLogInData;
                        if (evtSavePersistentLogInData != null)
                            evtSavePersistentLogInData(null, null);
                    }
                }
                else
                {
                    // With no new reply, the previously cached products are used so the flow can
                    // still go on.
                    strResponse = CommonUtil._strProducts;
                }

                if (!string.IsNullOrEmpty(strResponse))
                {
                    int iErrorCode;
                    // For example, "-784" parses to -784 and goes to OnSynchronizeFailure, while a
                    // JSON product list fails TryParse and goes on to thumbnails.
                    if (int.TryParse(strResponse, out iErrorCode) && iErrorCode < 0)
                    {
                        OnSynchronizeFailure(iErrorCode);
                        SendSynchronizeCompleteEvent();
                    }
                    else
                    {
                        GetThumbnailIdsToDownload(strResponse, strUserName);
                    }
                }
                else
                {
                    // Neither a new reply nor cached products exist, so the login screen is closed
                    // and the sync is ended.
                    HideLogInScreen();
                    SendSynchronizeCompleteEvent();
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                    "OnProductActivationResponse() " + ex.Message, ex.StackTrace,
                    Config.WriteLog);
                // The sync is marked complete first, then code 0 takes the default branch, which
                // reports no connection when not syncing.
                SendSynchronizeCompleteEvent();
                OnSynchronizeFailure(0);
            }
        }

        #endregion

        #region ResponseHandlers

        /// <summary>
        /// The REST callback receives only the response, so the user name is captured here and
        /// passed on. The raw response goes straight to OnProductActivationResponse without the
        /// "object" unwrapping of OnResponseReceived.
        /// </summary>
        private Action<dynamic> OnTeacherProductActivationResponse(string strUserName)
        {
            return dynObj => OnProductActivationResponse(dynObj, strUserName);
        }

        private Action<dynamic> OnResponseReceived(EventHandler<RestServiceResponseEventArgs> handle)
        {
            return OnResponseReceived(handle, null);
        }

        /// <summary>
        /// Builds the callback that unwraps a response and raises the given event with it. The
        /// completion delegate rides along in the event args for the handler to use.
        /// </summary>
        private Action<dynamic> OnResponseReceived(EventHandler<RestServiceResponseEventArgs> handle, Delegate OnCompleteHandler)
        {
            return dynObj =>
            {
                try
                {
                    // A reply shaped like {"object": {...}} has no Length value, so its inner
                    // "object" value is handed on; a string has a Length and passes unchanged.
                    if (dynObj.Length == null && dynObj["object"] != null)
                        dynObj = dynObj["object"];
                }
                catch (Exception)
                {
                    // Any failure while probing the response, such as a null value, turns it into
                    // an empty string so the handler still runs.
                    dynObj = string.Empty;
                }
                finally
                {
                    // The handler is raised from finally, so it fires whether or not the
                    // unwrapping threw.
                    if (handle != null)
                    {
                        var responseEventArgs = new RestServiceResponseEventArgs();
                        responseEventArgs.Response = dynObj;
                        responseEventArgs.OnCompleteHandler = OnCompleteHandler;
                        handle(this, responseEventArgs);
                    }
                }
            };
        }
        #endregion

        #region Common
        public string GetServerDate()
        {
            return _strSysDate;
        }

        public void SetContentSecurer(SecurityManager objContentSecurer)
        {
            _objContentSecurer = objContentSecurer;
        }

        public void SetUserType(UserType objUserType)
        {
            _objUserType = objUserType;
        }

        /// <summary>
        /// Escapes a value for use inside a JSON string literal that is already quoted.
        /// JsonConvert.ToString returns the value with escapes and surrounding quotes, which are
        /// cut off: a"b becomes "a\"b" and then a\"b. Null and empty values are returned as they
        /// are.
        /// </summary>
        private static string EscapeJsonValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
                return strValue;
            string strQuoted = JsonConvert.ToString(strValue);
            return strQuoted.Substring(1, strQuoted.Length - 2);
        }

        #endregion

        #region ServiceRequests

        /// <summary>
        /// Requests a login token with a hand-built JSON body, for example {"object":
        /// {"userName":"u","password":"p","tenant":"T"}}. The reply is unwrapped and raised through
        /// OnGetTokenResponseReceived.
        /// </summary>
        public void GetToken(string strUserName, string strPassword, string strClever = "")
        {
            try
            {
                var strTokenRequest = new StringBuilder();
                strTokenRequest.Append("{\"object\": {\"userName\":\"");
                strTokenRequest.Append(EscapeJsonValue(strUserName));
                strTokenRequest.Append("\",\"password\":\"");
                strTokenRequest.Append(EscapeJsonValue(strPassword));
                strTokenRequest.Append("\",\"tenant\":\"");
                strTokenRequest.Append(Config.Tenant);
                // strClever is inserted without quotes or escaping, so it must already be a valid
                // JSON value.
                if (string.IsNullOrEmpty(strClever))
                {
                    strTokenRequest.Append("\"}}");
                }
                else
                {
                    strTokenRequest.Append("\",\"cleverSo\":");
                    strTokenRequest.Append(strClever);
                    strTokenRequest.Append("}}");
                }

                GetResponseFromRESTServicesWithPostData(Config.GetTokenURL, strTokenRequest.ToString(), OnResponseReceived(OnGetTokenResponseReceived));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                "GetToken() " + ex.Message, ex.StackTrace,
                Config.WriteLog);
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", true);
            }
        }

        /// <summary>
        /// The token is placed in the [TOKEN] slot of the configured URL; failures are only logged,
        /// with no error sent to the user.
        /// </summary>
        public void ValidateToken(string strToken)
        {
            try
            {
                GetResponseFromRESTServices(Config.ValidateTokenURL.Replace("[TOKEN]", strToken), OnResponseReceived(_evtValidateTokenResponseReceived));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                    "ServiceManager :: ValidateToken() " + ex.Message, ex.StackTrace,
                    Config.WriteLog);
            }
        }

        /// <summary>
        /// Failures here are only logged, so no error reaches the user.
        /// </summary>
        public void FetchExternalLinkInfoFromServer(string strToken)
        {
            try
            {
                GetResponseFromRESTServices(Config.ExternalLinkURL.Replace("[TOKEN]", strToken),
                    OnResponseReceived(_evtExternalLinkResponseReceived));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                    "ServiceManager :: FetchExternalLinkInfoFromServer() " + ex.Message, ex.StackTrace,
                    Config.WriteLog);
            }
        }

        /// <summary>
        /// Activates the teacher's products on this device. When offline, the sync is ended and a
        /// no-connection error is sent without any request.
        /// </summary>
        public void ActivateTeacherProducts(string strUserName, string strToken)
        {
            try
            {
                if (!Network.IsAvailable)
                {
                    SendSynchronizeCompleteEvent();
                    SendServiceError(Errors.INTERNET_UNAVAILABLE);
                    return;
                }
                Assembly objAssembly = Assembly.GetExecutingAssembly();
                // The URL carries the device identity: MAC address, machine name and assembly
                // version, plus the OS version with spaces turned into underscores, such as
                // "Microsoft_Windows_NT_x".
                string strURL = Config.TeacherProductActivationURL.Replace("[USERNAME]", strUserName)
                    .Replace("[TOKEN]", strToken)
                    .Replace("[DEVICETYPE]", Config.DeviceType)
                    .Replace("[UUID]", Network.MACAddress)
                    .Replace("[TENANTID]", Config.Tenant)
                    .Replace("[APPID]", Config.AppID)
                    .Replace("[DEVICE_NAME]", Environment.MachineName)
                    .Replace("[OS_VERSION]", Environment.OSVersion.ToString().Replace(" ", "_"))
                    .Replace("[APP_VERSION]", objAssembly.GetName().Version.ToString());

                GetResponseFromRESTServices(strURL, OnTeacherProductActivationResponse(strUserName));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                "ActivateTeacherProducts() " + ex.Message, ex.StackTrace,
                Config.WriteLog);
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", true);
            }
            
        }

        /// <summary>
        /// Uses the same activation URL as teacher products, but its reply is unwrapped and raised
        /// through LearnerProductsResponseReceived instead of going to OnProductActivationResponse.
        /// </summary>
        public void GetLearnerProducts(string strUserName, string strToken)
        {
            try
            {
                if (!Network.IsAvailable)
                {
                    // When offline, the handler is called at once with an empty string so
                    // listeners still get a response, and then the no-connection error is sent.
                    OnResponseReceived(LearnerProductsResponseReceived).DynamicInvoke(string.Empty);
                    SendServiceError(Errors.INTERNET_UNAVAILABLE);
                    return;
                }

                Assembly objAssembly = Assembly.GetExecutingAssembly();
                string strURL = Config.TeacherProductActivationURL.Replace("[USERNAME]", strUserName)
                   .Replace("[TOKEN]", strToken)
                   .Replace("[DEVICETYPE]", Config.DeviceType)
                   .Replace("[UUID]", Network.MACAddress)
                   .Replace("[TENANTID]", Config.Tenant)
                   .Replace("[APPID]", Config.AppID)
                   .Replace("[DEVICE_NAME]", Environment.MachineName)
                   .Replace("[OS_VERSION]", Environment.OSVersion.ToString().Replace(" ", "_"))
                   .Replace("[APP_VERSION]", objAssembly.GetName().Version.ToString());

                GetResponseFromRESTServices(strURL, OnResponseReceived(LearnerProductsResponseReceived));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                "GetLearnerProducts() " + ex.Message, ex.StackTrace,
                Config.WriteLog);
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", true);
            }
            
        }

        /// <summary>
        /// When offline it returns without a callback or error, so no notification event follows.
        /// </summary>
        public void GetNotifications(string strUserName,string strToken)
        {
            try
            {
                if (!Network.IsAvailable)
                {
                    return;
                }

                string strURL = Config.NotificationsURL.Replace("[USERNAME]", strUserName).Replace("[TOKEN]", strToken);

                GetResponseFromRESTServices(strURL, OnResponseReceived(NotificationsResponseReceived));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                "GetNotifications() " + ex.Message, ex.StackTrace,
                Config.WriteLog);
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", true);
            }
        }

        /// <summary>
        /// Like GetNotifications, it does nothing offline, and exceptions are only logged without a
        /// service error.
        /// </summary>
        public void GetAssessmentAssignmentCount(string strToken)
        {
            try
            {
                if (!Network.IsAvailable)
                {
                    return;

                }
                string strURL = Config.GetAssessmentAssignmentCount.Replace("[TOKEN]", strToken);

                GetResponseFromRESTServices(strURL, OnResponseReceived(GetAssessmentAssignmentCountResponseReceived));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                "GetAssessmentAssignmentCount() " + ex.Message, ex.StackTrace,
                Config.WriteLog);
            }
        }

        #endregion
    }
}
