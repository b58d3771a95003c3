/*
 * Builds requests for the content, poll, notification, product, key and version services and hands
 * each one to GetResponseFromRESTServices, or to GetResponseFromRESTServicesWithPostData for POST
 * calls, together with a callback. The callback is usually an event or a handler wrapped by
 * OnResponseReceived, so the server reply comes back through that handler and not as a return
 * value. Most methods first check Network.IsAvailable and silently do nothing when offline. The
 * product-data methods are the exception: when offline they still call the completion delegate so
 * the caller can carry on. Failures are caught and logged through HandleException, and a few
 * methods also report them with SendServiceError.
 */
using System;
using System.Collections.Concurrent;
using evranex.com.magic.config;
using evranex.com.magic.constants;
using evranex.com.magic.events;
using evranex.com.utils;
using evranex.com.magic.vo;
using System.Text;
using Newtonsoft.Json;

namespace evranex.com.magic.model
{
    public partial class ServiceManager
    {
        /// <summary>
        /// Method to request server for forget password
        /// </summary>
        /// <param name="strUserNameEmailId">strUserNameEmailId</param>
        /// <param name="strTenant">strTenant</param>
        public void SendForgetPasswordRequest(String strUserNameEmailId, String strTenant)
        {
            try
            {
                // When offline no request is made and no event is raised, so listeners on the
                // forget-password event simply never hear back.
                if (Network.IsAvailable)
                {
                    // Both placeholders are swapped by plain case-sensitive string replacement.
                    // For a template like ".../[TENANT]/reset?u=[USERNAME]", the tenant and the
                    // user name or email are put in as given.
                    String strURL = Config.ForgetPasswordURL.Replace("[USERNAME]", strUserNameEmailId).Replace("[TENANT]", strTenant);
                    GetResponseFromRESTServices(strURL, OnResponseReceived(_evtForgetPasswordResponseReceived));
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "SendForgetPasswordRequest() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Method to request to server with notification item read status.
        //  This was not done with APIManager class because in case of no network, this 
        //  call request should not be queued to process later having wrong data
        /// </summary>
        /// <param name="strUserName">strUserName</param>
        /// <param name="strToken">strToken</param>
        /// <param name="strID">strID</param>
        /// <param name="bRead">bRead</param>
        public void UpdateNotificationItemReadStatus(string strUserName, string strToken, string strID, bool bRead)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    StringBuilder data = new StringBuilder();
                    // The body is built by hand as nested JSON of the form {"object": {...}}.
                    // Every value, the boolean included, is written inside quotes, so the server
                    // receives strings.
                    data.Append("{\"object\": {\"userName\":\"");
                    data.Append(strUserName);
                    data.Append("\",\"notificationId\":\"");
                    data.Append(strID);
                    data.Append("\",\"isRead\":\"");
                    // bool.ToString() gives "True" or "False", so lowering it turns true into
                    // "true" and false into "false" in the body.
                    data.Append(bRead.ToString().ToLower());
                    data.Append("\"}}");

                    // The token travels in the query string and not in the JSON body.
                    string strURL = Config.NotificationsReadStatusUpdateURL + "?token=" + strToken;
                    GetResponseFromRESTServicesWithPostData(strURL, data.ToString(), OnResponseReceived(NotificationReadStatusUpdatedResponseReceived));
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "UpdateNotificationItemReadStatus() " + e.Message, e.StackTrace, Config.WriteLog);
                // Besides logging, a failure here is surfaced to the user through
                // SendServiceError, unlike the forget-password request above.
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", true);
            }
        }

        /// <summary>
        /// Method to update product data to server.
        /// </summary>
        /// <param name="strData">strData</param>

        public void UpdateProductDataOnServer(string strData, Delegate OnCompleteHandler)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    // The caller's completion delegate is passed into the OnResponseReceived
                    // wrapper along with the response handler, so it rides with the request until
                    // the reply arrives.
                    GetResponseFromRESTServicesWithPostData(Config.AnnotationSyncURL, strData, OnResponseReceived(UpdateProductDataResponseRecieved, OnCompleteHandler));
                }
                else
                {
                    // When offline the completion delegate is still invoked, with no arguments, so
                    // whatever flow waits on it is not left hanging. DynamicInvoke with an empty
                    // array expects a parameterless delegate. Any other signature throws, and that
                    // error is caught and logged below.
                    if (OnCompleteHandler != null)
                        OnCompleteHandler.DynamicInvoke(new object[] { });
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "UpdateProductDataOnServer() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }


        /// <summary>
        /// Method to sync product data with server.
        /// </summary>
        /// <param name="strUserName">strUserName</param>
        /// <param name="strContentId">strContentId</param>
        /// <param name="OnCompleteHandler">OnCompleteHandler</param>
        public void SyncProductDataWithServer(String strUserName, String strContentId, Delegate OnCompleteHandler)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    // The query has the form
                    // "<AnnotationGetURL>?content_id=42&userName=u1&tenant=t1". Content id and
                    // user name come from the arguments and the tenant from Config.Tenant.
                    StringBuilder builder = new StringBuilder();
                    builder.Append(Config.AnnotationGetURL);
                    builder.Append("?content_id=");
                    builder.Append(strContentId);
                    builder.Append("&userName=");
                    builder.Append(strUserName);
                    builder.Append("&tenant=");
                    builder.Append(Config.Tenant);

                    // As with the update call, the completion delegate is carried through the
                    // OnResponseReceived wrapper to SyncProductDataWithServerResponseRecieved.
                    GetResponseFromRESTServices(builder.ToString(), OnResponseReceived(SyncProductDataWithServerResponseRecieved, OnCompleteHandler));
                }
                else
                {
                    // Offline fallback mirrors UpdateProductDataOnServer: the caller is told the
                    // step has finished even though nothing was synced.
                    if (OnCompleteHandler != null)
                        OnCompleteHandler.DynamicInvoke(new object[] { });
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "SyncProductDataWithServer() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Method to submit Poll data.
        /// </summary>
        /// <param name="iSurveyId">iSurveyId</param>
        /// <param name="iQuestionId">iQuestionId</param>
        /// <param name="strUserName">strUserName</param>
        /// <param name="strToken">strToken</param>
        /// <param name="iOptionChoiceId">iOptionChoiceId</param>
        public void SubmitPollData(int iSurveyId, int iQuestionId, string strUserName, string strToken, int iOptionChoiceId)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    StringBuilder data = new StringBuilder();
                    // The integer ids are written as quoted strings. For example, surveyId 5,
                    // questionId 2 and optionChoiceId 7 give "surveyId":"5", "questionId":"2" and
                    // "optionChoiceId":"7".
                    data.Append("{\"object\": {\"surveyId\":\"");
                    data.Append(iSurveyId.ToString());
                    data.Append("\",\"questionId\":\"");
                    data.Append(iQuestionId.ToString());
                    data.Append("\",\"userName\":\"");
                    data.Append(strUserName);
                    data.Append("\",\"optionChoiceId\":\"");
                    data.Append(iOptionChoiceId.ToString());
                    data.Append("\"}}");

                    // As with the read-status update, the token is appended to the submit URL as a
                    // query parameter.
                    string strURL = Config.SubmitPollURL + "?token=" + strToken;
                    GetResponseFromRESTServicesWithPostData(strURL, data.ToString(), OnResponseReceived(SubmitPollDataResponseReceived));
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "SubmitPollData() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Download new poll data from the server.
        /// </summary>
        public void GetPollData(string strUserName, string strToken)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    // This produces a GET URL of the form "<PollURL>?userName=u1&token=abc". The
                    // reply is handled by PollGetDataResponseReceived.
                    StringBuilder strbPollURL = new StringBuilder();
                    strbPollURL.Append(Config.PollURL);
                    strbPollURL.Append("?userName=");
                    strbPollURL.Append(strUserName);
                    strbPollURL.Append("&token=");
                    strbPollURL.Append(strToken);
                    GetResponseFromRESTServices(strbPollURL.ToString(), OnResponseReceived(PollGetDataResponseReceived));
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetPollData() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Fetching Profile Image
        /// </summary>
        public void FetchProfileImage(string strTenant, string strWidth, string strHeight, string strUserName)
        {
            try
            {
                // Unlike the calls above, this one has no Network.IsAvailable check. The URL is
                // built and used whether or not the network is reported as available.
                StringBuilder strProfileURL = new StringBuilder();
                strProfileURL.Append(Config.ProfileURL);
                strProfileURL.Append("?tenant=");
                strProfileURL.Append(strTenant);
                strProfileURL.Append("&wd=");
                strProfileURL.Append(strWidth);
                strProfileURL.Append("&ht=");
                strProfileURL.Append(strHeight);
                strProfileURL.Append("&userName=");
                strProfileURL.Append(strUserName);

                // The same URL is used twice. First it goes to GetResponseFromRESTServices with
                // "application/json" as an extra argument, and the reply goes to
                // FetchProfileImageResponseReceived.
                GetResponseFromRESTServices(strProfileURL.ToString(), OnResponseReceived(FetchProfileImageResponseReceived), "application/json");
                // It is then passed to StartAsynchronousDownload with the profile image path from
                // Config and the "ProfileImage" label.
                StartAsynchronousDownload(strProfileURL.ToString(), Config.ProfileImagePath, "ProfileImage");
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchProfileImage() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }
        /* Assignment starts*/
        public void GetLearnerAssignments(string strUserName, string strToken)
        {
            try
            {
                // The template already holds the placeholders. StringBuilder.Replace swaps every
                // occurrence of each one in place, so the order of the three replacements does not
                // matter.
                StringBuilder strAssignmentURL = new StringBuilder();
                strAssignmentURL.Append(Config.AssignmentsURL);
                strAssignmentURL.Replace("[USERNAME]", strUserName);
                strAssignmentURL.Replace("[TOKEN]", strToken);
                strAssignmentURL.Replace("[TENANT]", Config.Tenant);
                GetResponseFromRESTServices(strAssignmentURL.ToString(), OnResponseReceived(AssignmentsDataReveived));
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetLearnerAssignments() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }
        /* Assignments ends*/

        /// <summary>
        /// Download latest app version information from the server.
        /// </summary>
        /// <param name="strReaderName">strReaderName</param>
        /// <param name="strVersion">strVersion</param>
        /// <param name="OnResponseReceived">OnResponseReceived</param>
        public void DownloadLatestReader(string strReaderName, string strVersion, Action<Object> OnResponseReceived)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    StringBuilder data = new StringBuilder();
                    // The body is wrapped in a "downloadSrvArg" object. The device version is
                    // fixed to "desktop", while the reader name, version and Config.Tenant are
                    // filled in from their sources.
                    data.Append("{\"downloadSrvArg\":{\"readerVersion\":\"");
                    data.Append(strVersion.ToString());
                    data.Append("\",\"deviceVersion\":\"desktop");
                    data.Append("\",\"readerType\":\"");
                    data.Append(strReaderName);
                    data.Append("\",\"tenant\":\"");
                    data.Append(Config.Tenant);
                    data.Append("\"}}");
                    // Inside this method the name OnResponseReceived refers to the Action<Object>
                    // parameter, not the wrapper method. The caller's callback is therefore passed
                    // straight to the POST call without wrapping.
                    GetResponseFromRESTServicesWithPostData(Config.ReaderURL, data.ToString(), OnResponseReceived);
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadLatestReader() " + e.Message, e.StackTrace, Config.WriteLog);
                // The error is reported with false as the last argument, where the read-status
                // update passes true.
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", false);
            }

        }

        /// <summary>
        /// Activate free products from server.
        /// </summary>
        /// <param name="dynObj">dynObj</param>
        /// <param name="strUserName">strUserName</param>
        public void ActivateLearnerProducts(dynamic dynObj, String strUserName)
        {
            // Activation is done locally by handing the already parsed response object and user
            // name to OnProductActivationResponse. No request is sent from here.
            OnProductActivationResponse(dynObj, strUserName);
        }

        /// <summary>
        /// Method to get masterkey.
        /// </summary>
        public void GetMasterKey()
        {
            // The key-server URL is filled from Config. The device's MAC address from Network goes
            // into the [UUID] slot. There is no network check and no try/catch, so any exception
            // here reaches the caller.
            String strMasterkeyURL = Config.KeyServer.Replace("[DEVICETYPE]", Config.DeviceType).Replace("[UUID]", Network.MACAddress)
                                                 .Replace("[TENANT]", Config.Tenant).Replace("[APPID]", Config.AppID);
            GetResponseFromRESTServices(strMasterkeyURL, OnResponseReceived(OnMasterKeyReceived));
        }

        /// <summary>
        /// Method to get product details .
        /// </summary>
        /// <param name="strProductID">strProductID</param>
        /// <param name="strUserName">strUserName</param>
        /// <param name="OnResponseReceived">OnResponseReceived</param>
        public void GetProductData(String strProductID, String strUserName, Action<Product> OnResponseReceived)
        {
            // The parameter named OnResponseReceived hides the wrapper method, so this lambda is
            // built by hand. It turns the raw dynamic reply into a Product before calling the
            // caller's callback.
            Action<dynamic> OnResponseReceivedHandler = (dynObj) =>
            {
                try
                {
                    // Only the first entry of the productdetail array is used. If the array is
                    // missing or empty, the dynamic access throws, and the outer catch logs it and
                    // hands null to the caller.
                    dynamic productDetail = dynObj.productdetail[0];
                    try
                    {
                        // If ConvertJsonToProduct fails on a malformed entry, the inner catch logs
                        // it and the caller gets null instead of a Product.
                        Product objProduct = ConvertJsonToProduct(productDetail);
                        OnResponseReceived(objProduct);
                    }
                    catch (Exception e)
                    {
                        HandleException.ExceptionLogging(Config.LogFile, "GetProductData() " + e.Message, e.StackTrace, Config.WriteLog);
                        OnResponseReceived(null);
                    }
                }
                catch (Exception e)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "GetProductData() " + e.Message, e.StackTrace, Config.WriteLog);
                    OnResponseReceived(null);
                }
            };
            try
            {
                // The placeholders are case-sensitive. This template uses lowercase "[productids]"
                // and "[tenant]" but uppercase "[USERNAME]", and each must match the configured
                // URL exactly or it stays in the URL unchanged.
                String strProductDetailURL = Config.ProductDetailURL.Replace("[productids]", strProductID).Replace("[tenant]", Config.Tenant).Replace("[USERNAME]", strUserName);
                GetResponseFromRESTServices(strProductDetailURL, OnResponseReceivedHandler);
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetProductData() " + e.Message, e.StackTrace, Config.WriteLog);
                // A failure while building or sending the request is reported the same way as a
                // bad reply: the callback receives null.
                OnResponseReceived(null);
            }
        }

        /// <summary>
        /// Get product resources from the server.
        /// </summary>
        /// <param name="strID">strID</param>
        /// <param name="strToken">strToken</param>
        public void GetProductResourcesInfo(String strID, String strToken)
        {
            try
            {
                // This uses only the product id and token. The submit-to-teacher variant below
                // also fills in [USERNAME] and raises a different event.
                String strURL = Config.ProductResourcesURL.Replace("[PRODUCTID]", strID).Replace("[TOKEN]", strToken);
                GetResponseFromRESTServices(strURL, OnResponseReceived(_evtProductResourcesInfoReceived));
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetProductResourcesInfo() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Get product resources from the server.
        /// </summary>
        /// <param name="strID">strID</param>
        /// <param name="strToken">strToken</param>
        /// <param name="strUserName">strUserName</param>
        public void GetProductResourcesSubmitToTeacherInfo(String strID, String strToken, String strUserName)
        {
            try
            {
                String strURL = Config.ProductResourcesSubmitToTeacherURL.Replace("[PRODUCTID]", strID).Replace("[TOKEN]", strToken).Replace("[USERNAME]", strUserName);
                GetResponseFromRESTServices(strURL, OnResponseReceived(_evtProductResourcesSubmitToTeacherInfoReceived));
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetProductResourcesInfo() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Delete product resources from server side
        /// </summary>
        /// <param name="strURL">strURL</param>
        public void DeleteProductResourceFromServer(String strURL)
        {
            try
            {
                // The caller supplies the full delete URL, and it is sent as a POST with an empty
                // body. The reply raises the product-resource-delete event.
                GetResponseFromRESTServicesWithPostData(strURL, "", OnResponseReceived(_evtProductResourceDelete));
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ServiceManager :: DeleteProductResourceFromServer() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Get filter information from the server.
        /// </summary>
        /// <param name="strToken">strToken</param>
        public void GetFilterInfoFromServer(String strToken)
        {
            try
            {
                // The token is the only value placed into the filter URL.
                String strURL = Config.FilterURL.Replace("[TOKEN]", strToken);
                GetResponseFromRESTServices(strURL, OnResponseReceived(_evtFilterInfoFetched));

            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ServiceManager :: GetFilterInfoFromServer() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Method to download app version from the server
        /// </summary>
        /// <param name="strVersion">strVersion</param>
        /// <param name="OnResponseReceived">OnResponseReceived</param>
        public void ValidateLatestAppVersionFromServer(String strVersion, Action<Object> OnResponseReceived)
        {
            try
            {
                if (Network.IsAvailable)
                {
                    // The URL carries the app id from Config and the version string from the
                    // caller, for example "[VERSION]" becomes "2.1.0".
                    String strAppUpgradeURL = Config.AppUpgradeURL.Replace("[APPID]", Config.AppID).Replace("[VERSION]", strVersion);
                    // As in DownloadLatestReader, the OnResponseReceived parameter hides the
                    // wrapper method, so the caller's callback receives the reply directly.
                    GetResponseFromRESTServices(strAppUpgradeURL, OnResponseReceived);
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ValidateLatestAppVersionFromServer() " + e.Message, e.StackTrace, Config.WriteLog);
                SendServiceError(Errors.SOME_ERROR_OCCURRED, "COD0: ", false);
            }

        }

        #region Convenient methods
        /// <summary>
        ///  Method to download teacher profile image from the server.
        /// </summary>
        /// <param name="strURL">strURL</param>
        /// <param name="strLocation">strLocation</param>
        /// <param name="strProductID">strProductID</param>
        public void DownloadTeacherProfileImage(string strURL, string strLocation, string strProductID)
        {
        }
        #endregion

    }
}
