// Stand-in for the content server that the client reaches under Config.ServerURL (Config.xml
// <serverurl>): a small working replacement on System.Net.HttpListener, listening on 127.0.0.1.
// It answers the URL templates of Config.cs in the shapes that ServiceManager, FileUploader,
// AnalyticsSynchronizer and the view-models parse. Users, products, assignments, the poll,
// notifications, filters and the reader and app versions come from data.json in the data folder
// (the product zips, thumbnails and other files lie beside it); tokens live in memory; votes, read
// flags, annotations, statements, recordings, assignment responses and uploaded files are kept in
// the state folder. The pages that the program opens in a browser (the admin log-in, an external
// resource's launch, the registration) are answered with plain HTML pages or a redirect.
//
// Start: mono ContentServer.exe [data-dir] [port] [state-dir]   (an empty argument takes the default)
// Defaults: ../../../data from the exe (stubs/ContentServer/data), "port" of data.json or 8090,
// "state" beside the data folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContentServer
{
    public class Program
    {
        /// <summary>
        /// The namespace of the program's own statement terms (StatementGenerator, the assignment page).
        /// </summary>
        private const string ANALYTICS_NAMESPACE = "http://www.calvivik.com/mAnalytics";

        private static readonly JsonSerializerSettings _objJsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Sub-folders of the data folder served under "files/"; data.json itself is never served.
        /// </summary>
        private static readonly string[] _arrServedFolders = { "products/", "thumbnails/", "reader/", "installer/" };

        private static readonly Dictionary<string, Action<HttpListenerContext>> _objRoutes = new Dictionary<string, Action<HttpListenerContext>>(StringComparer.OrdinalIgnoreCase)
        {
            { "services/authenticate/getToken.json", GetToken },
            { "services/secure/authenticate/validateToken.json", ValidateToken },
            { "services/common/getMacDesktopURLUsingToken.json", GetExternalLinks },
            { "services/user/account/forgetpassword.json", ForgetPassword },
            { "services/secure/licensing/accesscode/activation.json", ActivateProducts },
            { "services/catalog/productdetaillist.json", GetProductDetails },
            { "services/common/getFiltersUsingToken.json", GetFilters },
            { "services/encryption/content/database/activate.json", GetMasterKey },
            { "services/secure/notification/getusernotifications", GetNotifications },
            { "services/secure/notification/readunreadnotification", SetNotificationReadStatus },
            { "services/secure/notification/getNotificationCountDetails.json", GetNotificationCount },
            { "services/secure/survey/getSurvey.json", GetPoll },
            { "services/secure/survey/submitPollResponse.json", SubmitPoll },
            { "services/secure/platform/getStudentAssignemnts.json", GetAssignments },
            { "upload/uploadStudentAssignemntContent.htm", UploadAssignmentContent },
            { "upload/uploadprofileimage.htm", UploadProfileImage },
            { "upload/getprofileimage.htm", GetProfileImage },
            { "services/mread/annotation/syncannotation", SyncAnnotation },
            { "services/mread/annotation/getannotation", GetAnnotation },
            { "services/secure/reader/resource/get-page-audio.json", GetPageAudio },
            { "services/secure/reader/resource/get-page-hotspot.json", GetPageHotspot },
            { "services/secure/reader/resource/save-page-audio.json", SavePageAudio },
            { "services/secure/reader/resource/delete-page-audio.json", DeletePageAudio },
            { "services/download/reader.json", GetReaderUpdate },
            { "services/app/desktop/checkupdate.json", GetAppUpgrade },
            { "services/tincanreceiver/insertstatement.json", InsertStatement },
            { "product/downloadReaderThemejsonAndAssets.htm", DownloadReaderTheme },
            { "j_spring_security_check", SecurityCheck },
            { "product/launchProduct.htm", LaunchProduct },
            { "register.htm", Register }
        };

        private class Session
        {
            public JObject User;
            public DateTime Expires;
        }

        private static readonly object _objLock = new object();
        private static readonly Dictionary<string, Session> _objSessions = new Dictionary<string, Session>();

        private static JObject _objData;
        private static JObject _objState;
        private static string _strDataDir;
        private static string _strStateDir;

        public static int Main(string[] args)
        {
            _strDataDir = Path.GetFullPath(args.Length > 0 && args[0].Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data"));
            string strDataFile = Path.Combine(_strDataDir, "data.json");
            if (!File.Exists(strDataFile))
            {
                Console.Error.WriteLine("No data file: " + strDataFile);
                return 1;
            }
            _objData = (JObject)ParseJson(File.ReadAllText(strDataFile));

            int iPort = args.Length > 1 && args[1].Length > 0 ? int.Parse(args[1]) : (_objData["port"] != null ? (int)_objData["port"] : 8090);
            _strStateDir = Path.GetFullPath(args.Length > 2 && args[2].Length > 0 ? args[2] : Path.Combine(_strDataDir, "..", "state"));
            Directory.CreateDirectory(Path.Combine(_strStateDir, "uploads"));
            string strStateFile = Path.Combine(_strStateDir, "state.json");
            _objState = File.Exists(strStateFile) ? (JObject)ParseJson(File.ReadAllText(strStateFile)) : new JObject();
            foreach (string strKey in new[] { "votes", "readNotifications", "profileImages" })
            {
                if (_objState[strKey] == null)
                {
                    _objState[strKey] = new JObject();
                }
            }
            foreach (string strKey in new[] { "annotations", "statements", "pageAudio", "attachments", "responses" })
            {
                if (_objState[strKey] == null)
                {
                    _objState[strKey] = new JArray();
                }
            }

            HttpListener objListener = new HttpListener();
            objListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            objListener.Start();
            Console.WriteLine("ContentServer listening on http://127.0.0.1:{0}/ (data {1}, state {2})", iPort, _strDataDir, _strStateDir);

            while (true)
            {
                HttpListenerContext objContext = objListener.GetContext();
                ThreadPool.QueueUserWorkItem(HandleRequest, objContext);
            }
        }

        private static void HandleRequest(object objState)
        {
            HttpListenerContext objContext = (HttpListenerContext)objState;
            string strPath = Uri.UnescapeDataString(objContext.Request.Url.AbsolutePath).TrimStart('/');
            try
            {
                Action<HttpListenerContext> objHandler;
                if (_objRoutes.TryGetValue(strPath, out objHandler))
                {
                    objHandler(objContext);
                }
                else if (strPath.StartsWith("files/", StringComparison.OrdinalIgnoreCase))
                {
                    ServeDataFile(objContext, strPath.Substring("files/".Length));
                }
                else if (strPath.StartsWith("uploads/", StringComparison.OrdinalIgnoreCase))
                {
                    ServeStoredFile(objContext, strPath.Substring("uploads/".Length));
                }
                else
                {
                    WriteText(objContext, 404, "Not found");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(strPath + ": " + ex);
                try
                {
                    WriteText(objContext, 500, "Server error");
                }
                catch (Exception)
                {
                }
            }
            Console.WriteLine("{0} {1} {2} -> {3}", DateTime.Now.ToString("HH:mm:ss"), objContext.Request.HttpMethod, objContext.Request.Url.PathAndQuery, objContext.Response.StatusCode);
        }

        #region Log in, tokens, account

        /// <summary>
        /// Body: {"object": {"userName","password","tenant"[,"cleverSo"]}}; with cleverSo its access_token
        /// is matched against the user's cleverAccessToken.
        /// </summary>
        private static void GetToken(HttpListenerContext objContext)
        {
            JObject objBody = Unwrap(ReadJsonBody(objContext)) as JObject;
            string strUserName = objBody != null ? (string)objBody["userName"] : null;
            string strPassword = objBody != null ? (string)objBody["password"] : null;
            string strTenant = objBody != null ? (string)objBody["tenant"] : null;
            JObject objUser = null;
            int iCode;

            if (string.IsNullOrEmpty(strUserName) || string.IsNullOrEmpty(strPassword))
            {
                iCode = Code("invalidUser");
            }
            else if (objBody["cleverSo"] != null)
            {
                objUser = Users().FirstOrDefault(objU => !string.IsNullOrEmpty((string)objU["cleverAccessToken"]) && (string)objU["cleverAccessToken"] == (string)objBody["cleverSo"]["access_token"]);
                iCode = objUser == null ? Code("invalidUser") : UserStatusCode(objUser, strTenant);
            }
            else
            {
                objUser = FindUser(strUserName);
                if (objUser == null)
                {
                    iCode = Code("invalidUserName");
                }
                else if ((string)objUser["password"] != strPassword)
                {
                    iCode = Code("invalidPassword");
                }
                else
                {
                    iCode = UserStatusCode(objUser, strTenant);
                }
            }

            JObject objReply = new JObject();
            objReply["code"] = iCode;
            if (iCode != Code("success"))
            {
                objReply["diagMessage"] = DiagMessage(iCode);
                WriteJson(objContext, Wrap(objReply));
                return;
            }

            string strToken = Guid.NewGuid().ToString("N");
            lock (_objLock)
            {
                _objSessions[strToken] = new Session { User = objUser, Expires = DateTime.UtcNow.AddMinutes(_objData["tokenLifetimeMinutes"] != null ? (double)_objData["tokenLifetimeMinutes"] : 60) };
            }
            objReply["diagMessage"] = "Success";
            objReply["token"] = strToken;
            objReply["userdetail"] = new JObject
            {
                { "userName", objUser["userName"] },
                { "firstName", objUser["firstName"] },
                { "lastName", objUser["lastName"] },
                { "title", objUser["title"] },
                { "guid", objUser["guid"] },
                { "type", objUser["type"] },
                { "userAttribute", new JObject { { "deviceViewName", objUser["deviceViewName"] } } }
            };
            WriteJson(objContext, Wrap(objReply));
        }

        private static int UserStatusCode(JObject objUser, string strTenant)
        {
            if (!string.Equals(strTenant, (string)objUser["tenant"], StringComparison.OrdinalIgnoreCase))
            {
                return Code("invalidUser");
            }
            switch (((string)objUser["status"] ?? "active").ToLower())
            {
                case "inactive":
                    return Code("accountInactive");
                case "coppa":
                    return Code("coppa");
                case "denied":
                    return Code("badAuth");
                default:
                    return Code("success");
            }
        }

        private static void ValidateToken(HttpListenerContext objContext)
        {
            JObject objReply = new JObject();
            objReply["code"] = GetSessionUser(objContext) != null ? Code("success") : Code("tokenRejected");
            WriteJson(objContext, Wrap(objReply));
        }

        private static void GetExternalLinks(HttpListenerContext objContext)
        {
            WriteListForSession(objContext, "userTypeUrlLinkSrvRes", "menuNameAndUrl", "externalLinks");
        }

        /// <summary>
        /// Answers a valid session with data.json's list strDataKey (empty when absent) under
        /// strListKey, any other with tokenRejected; the reply is {"object": {strReplyKey: {...}}}.
        /// </summary>
        private static void WriteListForSession(HttpListenerContext objContext, string strReplyKey, string strListKey, string strDataKey)
        {
            JObject objInner = new JObject();
            if (GetSessionUser(objContext) != null)
            {
                objInner["code"] = Code("success");
                objInner[strListKey] = _objData[strDataKey] ?? new JArray();
            }
            else
            {
                objInner["code"] = Code("tokenRejected");
            }
            WriteJson(objContext, Wrap(new JObject { { strReplyKey, objInner } }));
        }

        /// <summary>
        /// A match on the user name answers with userSessionData; a match on the e-mail address with
        /// userSessionData null (the client words its message after that).
        /// </summary>
        private static void ForgetPassword(HttpListenerContext objContext)
        {
            string strName = objContext.Request.QueryString["username"];
            string strTenant = objContext.Request.QueryString["tenant"];
            JObject objInner = new JObject();
            JObject objByName = FindUser(strName);
            JObject objByMail = Users().FirstOrDefault(objU => !string.IsNullOrEmpty(strName) && string.Equals((string)objU["email"], strName, StringComparison.OrdinalIgnoreCase));
            JObject objUser = objByName ?? objByMail;

            if (objUser == null || !string.Equals(strTenant, (string)objUser["tenant"], StringComparison.OrdinalIgnoreCase))
            {
                objInner["code"] = Code("forgetPasswordUserNameEmailIdIncorrect");
                objInner["diagMessage"] = "user name or e-mail id incorrect";
            }
            else
            {
                objInner["code"] = Code("success");
                objInner["diagMessage"] = "mail sent";
                objInner["userSessionData"] = objByName != null ? new JObject { { "userName", objUser["userName"] } } : null;
            }
            WriteJson(objContext, Wrap(new JObject { { "userAccSrvRes", objInner } }));
        }

        #endregion

        #region Pages opened in a browser

        /// <summary>
        /// Config.AdminURL: the admin, account, assessment and ink-pad panels post the form j_username,
        /// j_password, hideHeaderFooter [, landingPage, landingPageParam]. A user and password of the data
        /// file get a plain page naming the landing page and its parameters ("|"-separated, then the "#"
        /// section), any other a log-in error page. The URL's tenant is fixed in the client, so it is not
        /// checked.
        /// </summary>
        private static void SecurityCheck(HttpListenerContext objContext)
        {
            NameValueCollection objForm = ReadForm(objContext);
            JObject objUser = FindUser(objForm["j_username"]);
            if (objUser == null || (string)objUser["password"] != objForm["j_password"])
            {
                WriteHtml(objContext, 401, "Log-in error", "<p>The user name or the password is wrong.</p>");
                return;
            }
            string[] arrParams = (objForm["landingPageParam"] ?? string.Empty).Split(new[] { '#' }, 2);
            StringBuilder sbBody = new StringBuilder();
            sbBody.Append("<p>Signed in: " + WebUtility.HtmlEncode((string)objUser["userName"]) + " (" + WebUtility.HtmlEncode((string)objUser["type"]) + ")</p>");
            sbBody.Append("<p>Landing page: " + WebUtility.HtmlEncode(objForm["landingPage"] ?? "(none)") + "</p><ul>");
            foreach (string strParam in arrParams[0].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                sbBody.Append("<li>" + WebUtility.HtmlEncode(strParam) + "</li>");
            }
            sbBody.Append("</ul>");
            if (arrParams.Length > 1)
            {
                sbBody.Append("<p>Section: " + WebUtility.HtmlEncode(arrParams[1]) + "</p>");
            }
            WriteHtml(objContext, 200, "Signed in", sbBody.ToString());
        }

        /// <summary>
        /// Config.ExternalURL (token, productid): the token's user is redirected to the address ("url" in
        /// the data file) of an external-resource product of theirs.
        /// </summary>
        private static void LaunchProduct(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            string strId = objContext.Request.QueryString["productid"];
            JObject objProduct = FindProduct(strId);
            if (objUser == null || objProduct == null || string.IsNullOrEmpty((string)objProduct["url"]) || objUser["products"] == null || !objUser["products"].Any(objId => (string)objId == strId))
            {
                WriteHtml(objContext, 403, "Not available", "<p>The session has ended, or the product is not an external resource of this user.</p>");
                return;
            }
            objContext.Response.Redirect((string)objProduct["url"]);
            objContext.Response.Close();
        }

        /// <summary>
        /// LoginVM.OnRegisterUserClick opens this page in the system browser.
        /// </summary>
        private static void Register(HttpListenerContext objContext)
        {
            WriteHtml(objContext, 200, "Register", "<p>This server registers no one: its users are those of its data file.</p>");
        }

        #endregion

        #region Products, filters, content key

        /// <summary>
        /// Replies without the "object" wrapper, which both the teacher (raw) and the learner (unwrapping)
        /// paths read. Positive codes other than 200 are negated by the client (-3005, -779 ...).
        /// </summary>
        private static void ActivateProducts(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objInner = new JObject();
            int iCode;
            JArray objIds = new JArray();

            if (objUser == null)
            {
                iCode = Code("sessionExpired");
            }
            else if (!string.Equals(objContext.Request.QueryString["username"], (string)objUser["userName"], StringComparison.OrdinalIgnoreCase))
            {
                iCode = Code("usernamePasswordMismatch");
            }
            else if (!string.Equals(objContext.Request.QueryString["devicetype"], "desktop", StringComparison.OrdinalIgnoreCase))
            {
                iCode = Code("productsNotOnThisDevice");
            }
            else if (objUser["activationCode"] != null)
            {
                iCode = (int)objUser["activationCode"];
            }
            else if (objUser["products"] == null || !objUser["products"].Any())
            {
                iCode = Code("noProductsAssigned");
            }
            else
            {
                foreach (JToken objId in objUser["products"])
                {
                    if (FindProduct((string)objId) != null)
                    {
                        objIds.Add(objId);
                    }
                }
                iCode = objIds.Count > 0 ? Code("success") : Code("productsNotAvailable");
            }

            objInner["code"] = iCode;
            objInner["diagMessage"] = DiagMessage(iCode);
            if (iCode == Code("success"))
            {
                objInner["productsIds"] = new JObject { { "listProductId", objIds } };
            }
            WriteJson(objContext, new JObject { { "licensingSrvRes", objInner } });
        }

        /// <summary>
        /// Details of the asked ids that the named user has; raw reply (top-level productdetail).
        /// </summary>
        private static void GetProductDetails(HttpListenerContext objContext)
        {
            string strIds = objContext.Request.QueryString["productids"] ?? string.Empty;
            JObject objUser = FindUser(objContext.Request.QueryString["username"]);
            JArray objDetails = new JArray();
            string strBase = BaseUrl(objContext);

            if (objUser != null && objUser["products"] != null)
            {
                HashSet<string> objAssigned = new HashSet<string>(objUser["products"].Select(objId => (string)objId));
                foreach (string strId in strIds.Split(',').Select(s => s.Trim()).Distinct())
                {
                    JObject objProduct = FindProduct(strId);
                    if (objProduct == null || !objAssigned.Contains(strId))
                    {
                        continue;
                    }
                    JObject objDetail = (JObject)objProduct.DeepClone();
                    objDetail.Remove("zip");
                    objDetail.Remove("thumbnail");
                    objDetail.Remove("url");
                    objDetail["cartImage"] = strBase + "files/" + (string)objProduct["thumbnail"];
                    objDetail["thumnailImage"] = strBase + "files/" + (string)objProduct["thumbnail"];
                    if (objProduct["zip"] != null)
                    {
                        objDetail["downloadPath"] = strBase + "files/" + (string)objProduct["zip"];
                    }
                    objDetail["sysDate"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    objDetails.Add(objDetail);
                }
            }
            WriteJson(objContext, new JObject { { "code", Code("success") }, { "productdetail", objDetails } });
        }

        private static void GetFilters(HttpListenerContext objContext)
        {
            WriteListForSession(objContext, "userAccSrvRes", "contentFilter", "filters");
        }

        private static void GetMasterKey(HttpListenerContext objContext)
        {
            JObject objReply = new JObject();
            string strKey = (string)_objData["contentKey"];
            if (string.IsNullOrEmpty(strKey))
            {
                objReply["code"] = Code("keyNotAvailable");
                objReply["diagMessage"] = DiagMessage(Code("keyNotAvailable"));
            }
            else
            {
                objReply["code"] = Code("success");
                objReply["publicKey"] = strKey;
            }
            WriteJson(objContext, Wrap(objReply));
        }

        private static void DownloadReaderTheme(HttpListenerContext objContext)
        {
            string strId = objContext.Request.QueryString["readerThemeId"];
            JToken objTheme = (_objData["readerThemes"] ?? new JArray()).FirstOrDefault(objT => (string)objT["id"] == strId);
            if (objTheme == null)
            {
                WriteText(objContext, 404, "No reader theme " + strId);
                return;
            }
            WriteFile(objContext, Path.Combine(_strDataDir, (string)objTheme["zip"]), "application/zip");
        }

        /// <summary>
        /// files/products/..., files/thumbnails/..., files/reader/..., files/installer/...; a product zip
        /// needs the token of a user who has that product.
        /// </summary>
        private static void ServeDataFile(HttpListenerContext objContext, string strRelative)
        {
            if (!_arrServedFolders.Any(s => strRelative.StartsWith(s, StringComparison.OrdinalIgnoreCase)))
            {
                WriteText(objContext, 404, "Not found");
                return;
            }
            JObject objProduct = Products().FirstOrDefault(objP => string.Equals((string)objP["zip"], strRelative, StringComparison.OrdinalIgnoreCase));
            if (objProduct != null)
            {
                JObject objUser = GetSessionUser(objContext);
                if (objUser == null || objUser["products"] == null || !objUser["products"].Any(objId => (string)objId == (string)objProduct["productId"]))
                {
                    WriteText(objContext, 403, "Token expired or product not assigned");
                    return;
                }
            }
            ServeFileUnder(objContext, _strDataDir, strRelative);
        }

        #endregion

        #region Notifications, poll, assignments

        private static void GetNotifications(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objReply = new JObject();
            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
                objReply["diagMessage"] = DiagMessage(Code("tokenRejected"));
                WriteJson(objContext, Wrap(objReply));
                return;
            }

            int iStart;
            int iPageLength;
            if (!int.TryParse(objContext.Request.QueryString["start"], out iStart) || iStart < 1)
            {
                iStart = 1;
            }
            if (!int.TryParse(objContext.Request.QueryString["pageLength"], out iPageLength) || iPageLength < 1)
            {
                iPageLength = 15;
            }
            JArray objAll = UserNotifications(objUser);
            JArray objPage = new JArray();
            lock (_objLock)
            {
                foreach (JObject objNotification in objAll.Skip(iStart - 1).Take(iPageLength))
                {
                    JObject objItem = (JObject)objNotification.DeepClone();
                    objItem["isRead"] = IsNotificationRead(objUser, (string)objNotification["notificationId"]);
                    objPage.Add(objItem);
                }
            }
            objReply["code"] = Code("success");
            objReply["totalCount"] = objAll.Count;
            objReply["unreadCount"] = UnreadNotificationCount(objUser);
            objReply["notifications"] = objPage;
            WriteJson(objContext, Wrap(objReply));
        }

        /// <summary>
        /// Body: {"object": {"userName","notificationId","isRead":"true"|"false"}}.
        /// </summary>
        private static void SetNotificationReadStatus(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objBody = Unwrap(ReadJsonBody(objContext)) as JObject;
            JObject objReply = new JObject();
            string strId = objBody != null ? (string)objBody["notificationId"] : null;

            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
            }
            else if (strId == null || !UserNotifications(objUser).Any(objN => (string)objN["notificationId"] == strId))
            {
                objReply["code"] = Code("notFound");
            }
            else
            {
                bool bRead = string.Equals((string)objBody["isRead"], "true", StringComparison.OrdinalIgnoreCase);
                lock (_objLock)
                {
                    JObject objReads = (JObject)_objState["readNotifications"];
                    string strUser = (string)objUser["userName"];
                    JArray objIds = (JArray)(objReads[strUser] ?? (objReads[strUser] = new JArray()));
                    JToken objExisting = objIds.FirstOrDefault(objId => (string)objId == strId);
                    if (bRead && objExisting == null)
                    {
                        objIds.Add(strId);
                    }
                    else if (!bRead && objExisting != null)
                    {
                        objExisting.Remove();
                    }
                    SaveState();
                }
                objReply["code"] = Code("success");
            }
            objReply["diagMessage"] = DiagMessage((int)objReply["code"]);
            WriteJson(objContext, Wrap(objReply));
        }

        private static void GetNotificationCount(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objReply = new JObject();
            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
                objReply["diagMessage"] = DiagMessage(Code("tokenRejected"));
            }
            else
            {
                objReply["code"] = Code("success");
                objReply["notificationcount"] = UnreadNotificationCount(objUser);
                objReply["pendingAssessmentCount"] = objUser["pendingAssessmentCount"] != null ? (int)objUser["pendingAssessmentCount"] : 0;
                lock (_objLock)
                {
                    objReply["pendingAssignmentCount"] = UserAssignments(objUser).Select(objA => RecordedResponse(objUser, (string)objA["assignmentId"]) ?? objA["assignmentResponseSO"])
                        .Count(objR => objR == null || !string.Equals((string)objR["status"], "submitted", StringComparison.OrdinalIgnoreCase));
                }
            }
            WriteJson(objContext, Wrap(objReply));
        }

        /// <summary>
        /// pollPercentCorrect is the share of votes for the option with relevancyorder 1.
        /// </summary>
        private static void GetPoll(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objPoll = (JObject)_objData["poll"];
            JObject objReply = new JObject();
            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
                objReply["diagMessage"] = DiagMessage(Code("tokenRejected"));
            }
            else if (objPoll == null)
            {
                objReply["code"] = Code("notFound");
                objReply["diagMessage"] = "no poll";
            }
            else
            {
                JArray objOptions = new JArray();
                foreach (JToken objOption in objPoll["options"])
                {
                    objOptions.Add(new JObject { { "optionChoice", new JObject { { "optionChoiceName", objOption["name"] }, { "relevancyorder", objOption["relevancyorder"] }, { "id", objOption["id"] } } } });
                }
                lock (_objLock)
                {
                    JObject objVotes = (JObject)_objState["votes"][(string)objPoll["surveyId"]] ?? new JObject();
                    JToken objFirst = objPoll["options"].FirstOrDefault(objO => (int)objO["relevancyorder"] == 1);
                    int iVotes = objVotes.Count;
                    int iFirstVotes = objFirst == null ? 0 : objVotes.Properties().Count(objP => (int)objP.Value == (int)objFirst["id"]);
                    objReply["code"] = Code("success");
                    objReply["surveyId"] = objPoll["surveyId"];
                    objReply["questionId"] = objPoll["questionId"];
                    objReply["questionName"] = objPoll["questionName"];
                    objReply["pollAttempted"] = objVotes[(string)objUser["userName"]] != null;
                    objReply["pollPercentCorrect"] = iVotes == 0 ? 0 : (int)Math.Round(100.0 * iFirstVotes / iVotes);
                    objReply["questionOptions"] = objOptions;
                }
            }
            WriteJson(objContext, Wrap(objReply));
        }

        /// <summary>
        /// Body: {"object": {"surveyId","questionId","userName","optionChoiceId"}} (numbers as strings);
        /// one counted vote per user, a new vote replaces the user's earlier one.
        /// </summary>
        private static void SubmitPoll(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objBody = Unwrap(ReadJsonBody(objContext)) as JObject;
            JObject objPoll = (JObject)_objData["poll"];
            JObject objReply = new JObject();
            int iOption;

            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
            }
            else if (objBody == null || objPoll == null || (string)objBody["surveyId"] != (string)objPoll["surveyId"] || (string)objBody["questionId"] != (string)objPoll["questionId"])
            {
                objReply["code"] = Code("notFound");
            }
            else if (!string.Equals((string)objBody["userName"], (string)objUser["userName"], StringComparison.OrdinalIgnoreCase)
                || !int.TryParse((string)objBody["optionChoiceId"], out iOption)
                || !objPoll["options"].Any(objO => (int)objO["id"] == iOption))
            {
                objReply["code"] = Code("badRequest");
            }
            else
            {
                lock (_objLock)
                {
                    JObject objAllVotes = (JObject)_objState["votes"];
                    string strSurvey = (string)objPoll["surveyId"];
                    JObject objVotes = (JObject)(objAllVotes[strSurvey] ?? (objAllVotes[strSurvey] = new JObject()));
                    objVotes[(string)objUser["userName"]] = iOption;
                    SaveState();
                }
                objReply["code"] = Code("success");
            }
            objReply["diagMessage"] = (int)objReply["code"] == Code("success") ? "poll response saved" : DiagMessage((int)objReply["code"]);
            WriteJson(objContext, Wrap(objReply));
        }

        /// <summary>
        /// The list is given as assignmentDetailVOList (read by AssignmentsVM.AssignmentList.cs and AssignmentsVM.CreateAssignment.cs) and as data.assignments
        /// (read by AssignmentsVM.cs). A response recorded from a statement replaces the data file's status,
        /// responseText and timeStampData; uploaded attachments are added to
        /// assignmentResponseSO.attachemtSOList (a draft response, dated by the last upload, is made when
        /// there is none).
        /// </summary>
        private static void GetAssignments(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objReply = new JObject();
            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
                objReply["diagMessage"] = DiagMessage(Code("tokenRejected"));
                WriteJson(objContext, Wrap(objReply));
                return;
            }

            JArray objList = new JArray();
            lock (_objLock)
            {
                foreach (JObject objAssignment in UserAssignments(objUser))
                {
                    JObject objItem = (JObject)objAssignment.DeepClone();
                    string strId = (string)objItem["assignmentId"];
                    JToken objRecorded = RecordedResponse(objUser, strId);
                    if (objRecorded != null)
                    {
                        JObject objResponse = (JObject)objItem["assignmentResponseSO"];
                        if (objResponse == null)
                        {
                            objItem["assignmentResponseSO"] = objResponse = new JObject { { "assignmentId", strId } };
                        }
                        foreach (string strField in new[] { "status", "responseText", "timeStampData" })
                        {
                            objResponse[strField] = objRecorded[strField];
                        }
                        objItem["last_attempt_status"] = objRecorded["status"];
                    }
                    JArray objFiles = new JArray();
                    string strLastUpload = null;
                    foreach (JToken objAttachment in _objState["attachments"].Where(objA => (string)objA["userName"] == (string)objUser["userName"] && (string)objA["assignmentId"] == strId))
                    {
                        objFiles.Add(new JObject { { "fileUrl", BaseUrl(objContext) + "uploads/" + (string)objAttachment["file"] } });
                        strLastUpload = (string)objAttachment["uploaded"] ?? strLastUpload;
                    }
                    if (objFiles.Count > 0)
                    {
                        JObject objResponse = (JObject)objItem["assignmentResponseSO"];
                        if (objResponse == null)
                        {
                            objItem["assignmentResponseSO"] = objResponse = new JObject
                            {
                                { "status", "draft" },
                                { "assignmentId", strId },
                                { "responseText", string.Empty },
                                { "timeStampData", strLastUpload ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") }
                            };
                        }
                        JArray objExisting = objResponse["attachemtSOList"] as JArray;
                        if (objExisting != null)
                        {
                            foreach (JToken objFile in objFiles)
                            {
                                objExisting.Add(objFile);
                            }
                        }
                        else
                        {
                            objResponse["attachemtSOList"] = objFiles;
                        }
                    }
                    objList.Add(objItem);
                }
            }

            if (objList.Count == 0)
            {
                objReply["code"] = Code("noAssignments");
                objReply["diagMessage"] = DiagMessage(Code("noAssignments"));
            }
            else
            {
                objReply["code"] = Code("success");
                objReply["diagMessage"] = "Success";
                objReply["assignmentDetailVOList"] = objList;
                objReply["data"] = new JObject { { "assignments", objList.DeepClone() } };
            }
            WriteJson(objContext, Wrap(objReply));
        }

        /// <summary>
        /// Query userName, tenant, assignmentId (no token in this URL); multipart part "file".
        /// </summary>
        private static void UploadAssignmentContent(HttpListenerContext objContext)
        {
            JObject objUser = FindUserOfTenant(objContext);
            string strAssignmentId = objContext.Request.QueryString["assignmentId"];
            string strFileName;
            byte[] arrFile = ReadUploadedFile(objContext.Request, out strFileName);

            if (objUser == null || arrFile == null || !UserAssignments(objUser).Any(objA => (string)objA["assignmentId"] == strAssignmentId))
            {
                WriteUploadError(objContext, objUser == null || arrFile == null ? Code("badRequest") : Code("notFound"));
                return;
            }
            string strRelative = "attachments/" + SafeName((string)objUser["userName"]) + "/" + SafeName(strAssignmentId) + "/" + SafeName(strFileName ?? "attachment");
            lock (_objLock)
            {
                StoreFile(strRelative, arrFile);
                _objState["attachments"].Where(objA => (string)objA["file"] == strRelative).ToList().ForEach(objA => objA.Remove());
                ((JArray)_objState["attachments"]).Add(new JObject { { "userName", objUser["userName"] }, { "assignmentId", strAssignmentId }, { "file", strRelative }, { "uploaded", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") } });
                SaveState();
            }
            WriteUploadSaved(objContext, strRelative);
        }

        #endregion

        #region Profile image

        private static void UploadProfileImage(HttpListenerContext objContext)
        {
            JObject objUser = FindUserOfTenant(objContext);
            string strFileName;
            byte[] arrFile = ReadUploadedFile(objContext.Request, out strFileName);
            if (objUser == null || arrFile == null)
            {
                WriteUploadError(objContext, Code("badRequest"));
                return;
            }
            string strRelative = "profile/" + SafeName((string)objUser["userName"]) + ".png";
            lock (_objLock)
            {
                StoreFile(strRelative, arrFile);
                _objState["profileImages"][(string)objUser["userName"]] = strRelative;
                SaveState();
            }
            WriteUploadSaved(objContext, strRelative);
        }

        /// <summary>
        /// The stored image as PNG (the JSON call of the client then fails to parse, which it reads as
        /// "image exists"), else a JSON object with code 404 ("no image").
        /// </summary>
        private static void GetProfileImage(HttpListenerContext objContext)
        {
            JObject objUser = FindUserOfTenant(objContext);
            string strRelative = null;
            if (objUser != null)
            {
                lock (_objLock)
                {
                    strRelative = (string)_objState["profileImages"][(string)objUser["userName"]];
                }
            }
            if (strRelative == null || !File.Exists(Path.Combine(_strStateDir, "uploads", strRelative)))
            {
                WriteJson(objContext, new JObject { { "code", Code("notFound") }, { "diagMessage", "no profile image" } });
                return;
            }
            WriteFile(objContext, Path.Combine(_strStateDir, "uploads", strRelative), "image/png");
        }

        #endregion

        #region Annotations

        /// <summary>
        /// The body is whatever the reader's annotation manager sends; it is kept as is, filed under the
        /// content id and user name found in it (content_id/contentId/productId/ProductID,
        /// userName/Login_ID) or in the query string.
        /// </summary>
        private static void SyncAnnotation(HttpListenerContext objContext)
        {
            JToken objBody = ReadJsonBody(objContext);
            JToken objData = Unwrap(objBody);
            if (objData == null)
            {
                WriteJson(objContext, Wrap(new JObject { { "code", Code("badRequest") }, { "diagMessage", DiagMessage(Code("badRequest")) } }));
                return;
            }
            string strContentId = FirstValue(objData, objContext, "content_id", "contentId", "productId", "ProductID");
            string strUserName = FirstValue(objData, objContext, "userName", "Login_ID");
            lock (_objLock)
            {
                ((JArray)_objState["annotations"]).Add(new JObject
                {
                    { "contentId", strContentId },
                    { "userName", strUserName },
                    { "received", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") },
                    { "data", objData }
                });
                SaveState();
            }
            WriteJson(objContext, Wrap(new JObject { { "code", Code("success") }, { "diagMessage", "annotations saved" } }));
        }

        private static void GetAnnotation(HttpListenerContext objContext)
        {
            string strContentId = objContext.Request.QueryString["content_id"];
            string strUserName = objContext.Request.QueryString["userName"];
            JArray objList = new JArray();
            lock (_objLock)
            {
                foreach (JToken objEntry in _objState["annotations"])
                {
                    if ((string)objEntry["contentId"] == strContentId && string.Equals((string)objEntry["userName"], strUserName, StringComparison.OrdinalIgnoreCase))
                    {
                        objList.Add(objEntry["data"].DeepClone());
                    }
                }
            }
            WriteJson(objContext, Wrap(new JObject { { "code", Code("success") }, { "annotations", objList } }));
        }

        #endregion

        #region Page-audio recordings

        private static void GetPageAudio(HttpListenerContext objContext)
        {
            ListPageAudio(objContext, "1");
        }

        private static void GetPageHotspot(HttpListenerContext objContext)
        {
            ListPageAudio(objContext, "2");
        }

        /// <summary>
        /// {"audio": {"code", "pageLevelResponseSOList": [...]}} of the token's user for product_id;
        /// resource type "2" items add hotspotId and status.
        /// </summary>
        private static void ListPageAudio(HttpListenerContext objContext, string strResourceType)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objAudio = new JObject();
            if (objUser == null)
            {
                objAudio["code"] = Code("tokenRejected");
                objAudio["diagMessage"] = DiagMessage(Code("tokenRejected"));
                WriteJson(objContext, Wrap(new JObject { { "audio", objAudio } }));
                return;
            }
            string strProductId = objContext.Request.QueryString["product_id"];
            JArray objList = new JArray();
            lock (_objLock)
            {
                foreach (JToken objRecord in _objState["pageAudio"])
                {
                    if ((string)objRecord["userName"] != (string)objUser["userName"] || (string)objRecord["productId"] != strProductId || (string)objRecord["resourceType"] != strResourceType)
                    {
                        continue;
                    }
                    JObject objItem = new JObject
                    {
                        { "audioPath", BaseUrl(objContext) + "uploads/" + (string)objRecord["file"] },
                        { "checksum", objRecord["checksum"] },
                        { "object_id", objRecord["objectId"] },
                        { "page_title", objRecord["pageTitle"] },
                        { "product_id", objRecord["productId"] },
                        { "userName", objRecord["userName"] }
                    };
                    if (strResourceType == "2")
                    {
                        objItem["hotspotId"] = objRecord["hotspotId"];
                        objItem["status"] = objRecord["status"];
                    }
                    objList.Add(objItem);
                }
            }
            objAudio["code"] = Code("success");
            objAudio["diagMessage"] = "Success";
            objAudio["pageLevelResponseSOList"] = objList;
            WriteJson(objContext, Wrap(new JObject { { "audio", objAudio } }));
        }

        /// <summary>
        /// Query product_id, object_id, page_title, resource_type, action, token [, hotspotId, status];
        /// multipart part "file". The recording is stored as page_title[-hotspotId].wav and replaces the
        /// user's earlier one for the same product, object, type and hotspot.
        /// </summary>
        private static void SavePageAudio(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            string strFileName;
            byte[] arrFile = ReadUploadedFile(objContext.Request, out strFileName);
            if (objUser == null)
            {
                WriteUploadError(objContext, Code("tokenRejected"));
                return;
            }
            var objQuery = objContext.Request.QueryString;
            string strProductId = objQuery["product_id"];
            string strObjectId = objQuery["object_id"];
            string strPageTitle = objQuery["page_title"];
            string strResourceType = objQuery["resource_type"];
            string strHotspotId = objQuery["hotspotId"];
            if (arrFile == null || string.IsNullOrEmpty(strProductId) || string.IsNullOrEmpty(strObjectId) || string.IsNullOrEmpty(strPageTitle) || string.IsNullOrEmpty(strResourceType))
            {
                WriteUploadError(objContext, Code("badRequest"));
                return;
            }
            string strName = strPageTitle + (strResourceType == "2" ? "-" + strHotspotId : string.Empty) + ".wav";
            string strRelative = "audio/" + SafeName((string)objUser["userName"]) + "/" + SafeName(strProductId) + "/" + SafeName(strName);
            lock (_objLock)
            {
                StoreFile(strRelative, arrFile);
                FindPageAudio(objUser, strProductId, strObjectId, strResourceType, strHotspotId).ForEach(objR => objR.Remove());
                string strChecksum;
                using (MD5 objMd5 = MD5.Create())
                {
                    strChecksum = BitConverter.ToString(objMd5.ComputeHash(arrFile)).Replace("-", "").ToLower();
                }
                ((JArray)_objState["pageAudio"]).Add(new JObject
                {
                    { "userName", objUser["userName"] },
                    { "productId", strProductId },
                    { "objectId", strObjectId },
                    { "pageTitle", strPageTitle },
                    { "resourceType", strResourceType },
                    { "hotspotId", strHotspotId ?? string.Empty },
                    { "status", objQuery["status"] ?? string.Empty },
                    { "action", objQuery["action"] ?? string.Empty },
                    { "checksum", strChecksum },
                    { "file", strRelative }
                });
                SaveState();
            }
            WriteUploadSaved(objContext, strRelative);
        }

        /// <summary>
        /// Same query as the upload; removes the user's recording and its file.
        /// </summary>
        private static void DeletePageAudio(HttpListenerContext objContext)
        {
            JObject objUser = GetSessionUser(objContext);
            JObject objReply = new JObject();
            if (objUser == null)
            {
                objReply["code"] = Code("tokenRejected");
            }
            else
            {
                var objQuery = objContext.Request.QueryString;
                lock (_objLock)
                {
                    List<JToken> objRecords = FindPageAudio(objUser, objQuery["product_id"], objQuery["object_id"], objQuery["resource_type"], objQuery["hotspotId"]);
                    foreach (JToken objRecord in objRecords)
                    {
                        string strPath = Path.Combine(_strStateDir, "uploads", (string)objRecord["file"]);
                        if (File.Exists(strPath))
                        {
                            File.Delete(strPath);
                        }
                        objRecord.Remove();
                    }
                    if (objRecords.Count > 0)
                    {
                        SaveState();
                    }
                    objReply["code"] = objRecords.Count > 0 ? Code("success") : Code("notFound");
                }
            }
            objReply["diagMessage"] = (int)objReply["code"] == Code("success") ? "deleted" : DiagMessage((int)objReply["code"]);
            WriteJson(objContext, Wrap(objReply));
        }

        private static List<JToken> FindPageAudio(JObject objUser, string strProductId, string strObjectId, string strResourceType, string strHotspotId)
        {
            return _objState["pageAudio"].Where(objR => (string)objR["userName"] == (string)objUser["userName"]
                && (string)objR["productId"] == strProductId
                && (string)objR["objectId"] == strObjectId
                && (string)objR["resourceType"] == strResourceType
                && (strResourceType != "2" || (string)objR["hotspotId"] == (strHotspotId ?? string.Empty))).ToList();
        }

        #endregion

        #region Reader, app upgrade, analytics

        /// <summary>
        /// Body: {"downloadSrvArg": {"readerVersion","deviceVersion","readerType","tenant"}}; raw reply
        /// {"downloadServiceResponse": {...}}, downloadable when the client's version differs.
        /// </summary>
        private static void GetReaderUpdate(HttpListenerContext objContext)
        {
            JObject objArg = ReadJsonBody(objContext) as JObject;
            objArg = objArg != null ? objArg["downloadSrvArg"] as JObject : null;
            JObject objReader = (JObject)_objData["reader"];
            JObject objInner = new JObject();
            if (objArg == null || objReader == null || !string.Equals((string)objArg["readerType"], (string)objReader["readerType"], StringComparison.OrdinalIgnoreCase))
            {
                objInner["code"] = Code("readerNotFound");
                objInner["diagMessage"] = DiagMessage(Code("readerNotFound"));
            }
            else
            {
                objInner["code"] = Code("success");
                objInner["isDownloadable"] = (string)objArg["readerVersion"] != (string)objReader["version"] ? "true" : "false";
                // version.xml's checksum hashes the paths under web with the separator of the client's system
                // (CommonUtil.CalculateMd5ForFolder); the client is on this server's machine.
                objInner["readerPath"] = BaseUrl(objContext) + "files/" + (string)objReader[Environment.OSVersion.Platform == PlatformID.Win32NT ? "windowsZip" : "zip"];
                objInner["readerVersion"] = objReader["version"];
            }
            WriteJson(objContext, new JObject { { "downloadServiceResponse", objInner } });
        }

        /// <summary>
        /// Raw reply {"status": {"code"}, "data": {"updaterequire","downloadurl"}}; an update is required
        /// when the data file's app version is above the asked one.
        /// </summary>
        private static void GetAppUpgrade(HttpListenerContext objContext)
        {
            JObject objApp = (JObject)_objData["app"];
            Version objAsked;
            Version objLatest;
            JObject objReply = new JObject();
            if (objApp == null || !Version.TryParse(objContext.Request.QueryString["version"], out objAsked) || !Version.TryParse((string)objApp["version"], out objLatest))
            {
                objReply["status"] = new JObject { { "code", Code("badRequest") } };
            }
            else
            {
                objReply["status"] = new JObject { { "code", Code("success") } };
                objReply["data"] = new JObject
                {
                    { "updaterequire", objLatest > objAsked ? "true" : "false" },
                    { "downloadurl", BaseUrl(objContext) + "files/" + (string)objApp["installer"] }
                };
            }
            WriteJson(objContext, objReply);
        }

        /// <summary>
        /// Body: one xAPI statement. Reply {"object": {"code","diagMessage"}}: 200 "...saved" or, for an id
        /// already stored, 1305 "duplicate ..."; the client deletes its row on either. A saved statement
        /// about an assignment is recorded as the learner's response (RecordAssignmentResponse).
        /// </summary>
        private static void InsertStatement(HttpListenerContext objContext)
        {
            JObject objStatement = ReadJsonBody(objContext) as JObject;
            JObject objReply = new JObject();
            if (objStatement == null)
            {
                objReply["code"] = Code("badRequest");
                objReply["diagMessage"] = "invalid statement";
            }
            else
            {
                string strId = (string)objStatement["id"];
                lock (_objLock)
                {
                    if (!string.IsNullOrEmpty(strId) && _objState["statements"].Any(objS => (string)objS["id"] == strId))
                    {
                        objReply["code"] = Code("duplicateStatement");
                        objReply["diagMessage"] = "duplicate statement " + strId;
                    }
                    else
                    {
                        ((JArray)_objState["statements"]).Add(objStatement);
                        RecordAssignmentResponse(objStatement);
                        SaveState();
                        objReply["code"] = Code("success");
                        objReply["diagMessage"] = "statement saved";
                    }
                }
            }
            WriteJson(objContext, Wrap(objReply));
        }

        /// <summary>
        /// The statement that the assignment page sends through setAnalyticsData (the one that
        /// AssignmentsVM.OnTransactionSynchronized reads back, and whose id is the transaction ID): "object"
        /// {"id":".../assignment/&lt;assignmentId&gt;","definition":{"extensions":{".../status":"draft" or
        /// "submitted"}}}, the learner as "actor" account name, the response text as "result" response, and
        /// "timestamp". It replaces the learner's earlier response to that assignment. Called under _objLock.
        /// </summary>
        private static void RecordAssignmentResponse(JObject objStatement)
        {
            string strObjectId = (string)objStatement.SelectToken("object.id");
            JObject objUser = FindUser((string)objStatement.SelectToken("actor.account.name"));
            if (strObjectId == null || !strObjectId.Contains("/assignment/") || objUser == null)
            {
                return;
            }
            string strAssignmentId = LastPathPart(strObjectId);
            string strStatus = (string)objStatement.SelectToken("object.definition.extensions['" + ANALYTICS_NAMESPACE + "/status']");
            if ((strStatus != "draft" && strStatus != "submitted") || !UserAssignments(objUser).Any(objA => (string)objA["assignmentId"] == strAssignmentId))
            {
                return;
            }
            JToken objEarlier = RecordedResponse(objUser, strAssignmentId);
            if (objEarlier != null)
            {
                objEarlier.Remove();
            }
            ((JArray)_objState["responses"]).Add(new JObject
            {
                { "userName", objUser["userName"] },
                { "assignmentId", strAssignmentId },
                { "status", strStatus },
                { "responseText", (string)objStatement.SelectToken("result.response") ?? string.Empty },
                { "timeStampData", (string)objStatement["timestamp"] ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") }
            });
        }

        private static string LastPathPart(string strId)
        {
            return string.IsNullOrEmpty(strId) ? null : strId.Substring(strId.LastIndexOf('/') + 1);
        }

        #endregion

        #region Data and state

        private static IEnumerable<JObject> Users()
        {
            return (_objData["users"] ?? new JArray()).OfType<JObject>();
        }

        private static IEnumerable<JObject> Products()
        {
            return (_objData["products"] ?? new JArray()).OfType<JObject>();
        }

        private static JObject FindUser(string strUserName)
        {
            return string.IsNullOrEmpty(strUserName) ? null : Users().FirstOrDefault(objU => string.Equals((string)objU["userName"], strUserName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The user named by the userName query value, when the tenant value is the user's tenant.
        /// </summary>
        private static JObject FindUserOfTenant(HttpListenerContext objContext)
        {
            JObject objUser = FindUser(objContext.Request.QueryString["userName"]);
            if (objUser == null || !string.Equals(objContext.Request.QueryString["tenant"], (string)objUser["tenant"], StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return objUser;
        }

        private static JObject FindProduct(string strId)
        {
            return Products().FirstOrDefault(objP => (string)objP["productId"] == strId);
        }

        private static IEnumerable<JObject> UserAssignments(JObject objUser)
        {
            JToken objAll = _objData["assignments"];
            JToken objList = objAll != null ? objAll[(string)objUser["userName"]] : null;
            return objList != null ? objList.OfType<JObject>() : Enumerable.Empty<JObject>();
        }

        /// <summary>
        /// The user's response to the assignment recorded from a statement, or null. Called under _objLock.
        /// </summary>
        private static JToken RecordedResponse(JObject objUser, string strAssignmentId)
        {
            return _objState["responses"].FirstOrDefault(objR => (string)objR["userName"] == (string)objUser["userName"] && (string)objR["assignmentId"] == strAssignmentId);
        }

        private static JArray UserNotifications(JObject objUser)
        {
            JToken objAll = _objData["notifications"];
            return (objAll != null ? objAll[(string)objUser["userName"]] as JArray : null) ?? new JArray();
        }

        private static bool IsNotificationRead(JObject objUser, string strId)
        {
            JToken objIds = _objState["readNotifications"][(string)objUser["userName"]];
            return objIds != null && objIds.Any(objId => (string)objId == strId);
        }

        private static int UnreadNotificationCount(JObject objUser)
        {
            lock (_objLock)
            {
                return UserNotifications(objUser).Count(objN => !IsNotificationRead(objUser, (string)objN["notificationId"]));
            }
        }

        /// <summary>
        /// The user of the token query value; null when the token is unknown or expired.
        /// </summary>
        private static JObject GetSessionUser(HttpListenerContext objContext)
        {
            string strToken = objContext.Request.QueryString["token"];
            if (string.IsNullOrEmpty(strToken))
            {
                return null;
            }
            lock (_objLock)
            {
                Session objSession;
                if (!_objSessions.TryGetValue(strToken, out objSession))
                {
                    return null;
                }
                if (objSession.Expires < DateTime.UtcNow)
                {
                    _objSessions.Remove(strToken);
                    return null;
                }
                return objSession.User;
            }
        }

        private static int Code(string strName)
        {
            return (int)_objData["codes"][strName];
        }

        private static string DiagMessage(int iCode)
        {
            JProperty objName = ((JObject)_objData["codes"]).Properties().FirstOrDefault(objP => (int)objP.Value == iCode);
            return objName != null ? objName.Name : "code " + iCode;
        }

        /// <summary>
        /// Called under _objLock after each change.
        /// </summary>
        private static void SaveState()
        {
            File.WriteAllText(Path.Combine(_strStateDir, "state.json"), _objState.ToString(Formatting.Indented));
        }

        private static void StoreFile(string strRelative, byte[] arrData)
        {
            string strPath = Path.Combine(_strStateDir, "uploads", strRelative);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllBytes(strPath, arrData);
        }

        private static string SafeName(string strName)
        {
            string strSafe = new string((strName ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '/' || c == '\\' ? '_' : c).ToArray()).Trim();
            return strSafe.Length == 0 || strSafe == "." || strSafe == ".." ? "_" : strSafe;
        }

        private static string FirstValue(JToken objData, HttpListenerContext objContext, params string[] arrNames)
        {
            foreach (string strName in arrNames)
            {
                JToken objValue = objData is JObject ? objData[strName] : null;
                if (objValue != null && objValue.Type != JTokenType.Object && objValue.Type != JTokenType.Array)
                {
                    return (string)objValue;
                }
                if (!string.IsNullOrEmpty(objContext.Request.QueryString[strName]))
                {
                    return objContext.Request.QueryString[strName];
                }
            }
            return null;
        }

        #endregion

        #region Requests and replies

        private static string BaseUrl(HttpListenerContext objContext)
        {
            return objContext.Request.Url.GetLeftPart(UriPartial.Authority) + "/";
        }

        private static JToken ParseJson(string strText)
        {
            return JsonConvert.DeserializeObject<JToken>(strText, _objJsonSettings);
        }

        /// <summary>
        /// The request body as JSON; null when it is empty or not JSON.
        /// </summary>
        private static JToken ReadJsonBody(HttpListenerContext objContext)
        {
            string strBody;
            using (StreamReader objReader = new StreamReader(objContext.Request.InputStream, Encoding.UTF8))
            {
                strBody = objReader.ReadToEnd();
            }
            try
            {
                return string.IsNullOrWhiteSpace(strBody) ? null : ParseJson(strBody);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The query values, and over them the fields of an application/x-www-form-urlencoded body.
        /// </summary>
        private static NameValueCollection ReadForm(HttpListenerContext objContext)
        {
            NameValueCollection objForm = new NameValueCollection(objContext.Request.QueryString);
            string strBody;
            using (StreamReader objReader = new StreamReader(objContext.Request.InputStream, Encoding.UTF8))
            {
                strBody = objReader.ReadToEnd();
            }
            foreach (string strField in strBody.Split('&'))
            {
                int iEquals = strField.IndexOf('=');
                if (iEquals > 0)
                {
                    objForm.Set(WebUtility.UrlDecode(strField.Substring(0, iEquals)), WebUtility.UrlDecode(strField.Substring(iEquals + 1)));
                }
            }
            return objForm;
        }

        private static JToken Unwrap(JToken objBody)
        {
            if (objBody is JObject && objBody["object"] is JObject)
            {
                return objBody["object"];
            }
            return objBody;
        }

        private static JObject Wrap(JObject objInner)
        {
            return new JObject { { "object", objInner } };
        }

        /// <summary>
        /// The bytes of the multipart/form-data part named "file" (its file name in strFileName), or the
        /// whole body when the request is not multipart; null when there is no such part.
        /// </summary>
        private static byte[] ReadUploadedFile(HttpListenerRequest objRequest, out string strFileName)
        {
            strFileName = null;
            byte[] arrBody;
            using (MemoryStream objBuffer = new MemoryStream())
            {
                objRequest.InputStream.CopyTo(objBuffer);
                arrBody = objBuffer.ToArray();
            }
            string strContentType = objRequest.ContentType ?? string.Empty;
            string strBoundary = strContentType.Split(';').Select(s => s.Trim()).Where(s => s.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Select(s => s.Substring("boundary=".Length).Trim('"')).FirstOrDefault();
            if (!strContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(strBoundary))
            {
                return arrBody.Length > 0 ? arrBody : null;
            }

            // Each part starts after "--boundary" CRLF and ends before CRLF "--boundary".
            byte[] arrDelimiter = Encoding.ASCII.GetBytes("\r\n--" + strBoundary);
            byte[] arrHeaderEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int iPart = IndexOf(arrBody, Encoding.ASCII.GetBytes("--" + strBoundary), 0);
            while (iPart >= 0)
            {
                int iHeaders = iPart + arrDelimiter.Length;
                int iHeadersEnd = IndexOf(arrBody, arrHeaderEnd, iHeaders);
                if (iHeadersEnd < 0)
                {
                    break;
                }
                string strHeaders = Encoding.UTF8.GetString(arrBody, iHeaders, iHeadersEnd - iHeaders);
                int iData = iHeadersEnd + arrHeaderEnd.Length;
                int iNext = IndexOf(arrBody, arrDelimiter, iData);
                if (iNext < 0)
                {
                    break;
                }
                if (strHeaders.IndexOf("name=\"file\"", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    int iName = strHeaders.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                    if (iName >= 0)
                    {
                        iName += "filename=\"".Length;
                        strFileName = Path.GetFileName(strHeaders.Substring(iName, strHeaders.IndexOf('"', iName) - iName).Replace('\\', '/'));
                    }
                    byte[] arrFile = new byte[iNext - iData];
                    Array.Copy(arrBody, iData, arrFile, 0, arrFile.Length);
                    return arrFile;
                }
                iPart = iNext + 2;
            }
            return null;
        }

        private static int IndexOf(byte[] arrData, byte[] arrPattern, int iStart)
        {
            for (int i = Math.Max(iStart, 0); i <= arrData.Length - arrPattern.Length; i++)
            {
                int j = 0;
                while (j < arrPattern.Length && arrData[i + j] == arrPattern[j])
                {
                    j++;
                }
                if (j == arrPattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static void WriteUploadSaved(HttpListenerContext objContext, string strRelative)
        {
            WriteJson(objContext, Wrap(new JObject { { "code", Code("success") }, { "diagMessage", "file saved" }, { "fileURL", BaseUrl(objContext) + "uploads/" + strRelative } }));
        }

        private static void WriteUploadError(HttpListenerContext objContext, int iCode)
        {
            WriteJson(objContext, Wrap(new JObject { { "code", iCode }, { "diagMessage", DiagMessage(iCode) } }));
        }

        /// <summary>
        /// Every service reply is HTTP 200: the client turns any other status into an empty reply.
        /// </summary>
        private static void WriteJson(HttpListenerContext objContext, JToken objReply)
        {
            byte[] arrBody = Encoding.UTF8.GetBytes(objReply.ToString(Formatting.None));
            objContext.Response.StatusCode = 200;
            objContext.Response.ContentType = "application/json; charset=utf-8";
            objContext.Response.ContentLength64 = arrBody.Length;
            objContext.Response.OutputStream.Write(arrBody, 0, arrBody.Length);
            objContext.Response.OutputStream.Close();
        }

        private static void WriteText(HttpListenerContext objContext, int iStatus, string strText, string strContentType = "text/plain; charset=utf-8")
        {
            byte[] arrBody = Encoding.UTF8.GetBytes(strText);
            objContext.Response.StatusCode = iStatus;
            objContext.Response.ContentType = strContentType;
            objContext.Response.ContentLength64 = arrBody.Length;
            objContext.Response.OutputStream.Write(arrBody, 0, arrBody.Length);
            objContext.Response.OutputStream.Close();
        }

        /// <summary>
        /// strBody is HTML already; strTitle is plain text.
        /// </summary>
        private static void WriteHtml(HttpListenerContext objContext, int iStatus, string strTitle, string strBody)
        {
            string strTitleHtml = WebUtility.HtmlEncode(strTitle);
            WriteText(objContext, iStatus, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + strTitleHtml + "</title></head><body><h1>" + strTitleHtml + "</h1>" + strBody + "</body></html>", "text/html; charset=utf-8");
        }

        private static void ServeStoredFile(HttpListenerContext objContext, string strRelative)
        {
            ServeFileUnder(objContext, Path.Combine(_strStateDir, "uploads"), strRelative);
        }

        private static void ServeFileUnder(HttpListenerContext objContext, string strRoot, string strRelative)
        {
            string strRootFull = Path.GetFullPath(strRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string strPath = Path.GetFullPath(Path.Combine(strRootFull, strRelative));
            if (!strPath.StartsWith(strRootFull, StringComparison.Ordinal) || !File.Exists(strPath))
            {
                WriteText(objContext, 404, "Not found");
                return;
            }
            string strType;
            switch (Path.GetExtension(strPath).ToLower())
            {
                case ".png":
                    strType = "image/png";
                    break;
                case ".zip":
                    strType = "application/zip";
                    break;
                case ".wav":
                    strType = "audio/x-wav";
                    break;
                default:
                    strType = "application/octet-stream";
                    break;
            }
            WriteFile(objContext, strPath, strType);
        }

        /// <summary>
        /// Sends the file with Content-Length; a "Range: bytes=a-b" header (also "a-" and "-n") gets
        /// 206 with Content-Range so that a download can resume; HEAD sends the headers only.
        /// </summary>
        private static void WriteFile(HttpListenerContext objContext, string strPath, string strContentType)
        {
            if (!File.Exists(strPath))
            {
                WriteText(objContext, 404, "Not found");
                return;
            }
            HttpListenerResponse objResponse = objContext.Response;
            using (FileStream objFile = File.OpenRead(strPath))
            {
                long lTotal = objFile.Length;
                long lStart = 0;
                long lEnd = lTotal - 1;
                string strRange = objContext.Request.Headers["Range"];
                objResponse.AddHeader("Accept-Ranges", "bytes");
                objResponse.ContentType = strContentType;
                if (!string.IsNullOrEmpty(strRange))
                {
                    if (!TryParseRange(strRange, lTotal, out lStart, out lEnd))
                    {
                        objResponse.StatusCode = 416;
                        objResponse.AddHeader("Content-Range", "bytes */" + lTotal);
                        objResponse.ContentLength64 = 0;
                        objResponse.OutputStream.Close();
                        return;
                    }
                    objResponse.StatusCode = 206;
                    objResponse.AddHeader("Content-Range", "bytes " + lStart + "-" + lEnd + "/" + lTotal);
                }
                else
                {
                    objResponse.StatusCode = 200;
                }
                long lLength = lEnd - lStart + 1;
                objResponse.ContentLength64 = lLength;
                if (objContext.Request.HttpMethod != "HEAD")
                {
                    objFile.Seek(lStart, SeekOrigin.Begin);
                    byte[] arrBuffer = new byte[64 * 1024];
                    while (lLength > 0)
                    {
                        int iRead = objFile.Read(arrBuffer, 0, (int)Math.Min(arrBuffer.Length, lLength));
                        if (iRead <= 0)
                        {
                            break;
                        }
                        objResponse.OutputStream.Write(arrBuffer, 0, iRead);
                        lLength -= iRead;
                    }
                }
                objResponse.OutputStream.Close();
            }
        }

        private static bool TryParseRange(string strRange, long lTotal, out long lStart, out long lEnd)
        {
            lStart = 0;
            lEnd = lTotal - 1;
            if (!strRange.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string[] arrParts = strRange.Substring("bytes=".Length).Split(',')[0].Trim().Split('-');
            if (arrParts.Length != 2)
            {
                return false;
            }
            long lFirst;
            long lLast;
            if (arrParts[0].Length == 0)
            {
                // "-n": the last n bytes.
                if (!long.TryParse(arrParts[1], out lLast) || lLast <= 0)
                {
                    return false;
                }
                lStart = Math.Max(0, lTotal - lLast);
                return lTotal > 0;
            }
            if (!long.TryParse(arrParts[0], out lFirst) || lFirst >= lTotal)
            {
                return false;
            }
            lStart = lFirst;
            if (arrParts[1].Length > 0)
            {
                if (!long.TryParse(arrParts[1], out lLast) || lLast < lFirst)
                {
                    return false;
                }
                lEnd = Math.Min(lLast, lTotal - 1);
            }
            return true;
        }

        #endregion
    }
}
