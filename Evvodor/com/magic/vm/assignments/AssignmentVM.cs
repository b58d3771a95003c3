/*
 * Wraps one assignment record as a bindable view model: most properties read straight through to
 * the AssignmentDetailVO it was built with, while Selected and Status raise change notifications.
 * When an attachment is added, the file is copied on a background thread into the per-user
 * attachments folder and then handed back to the UI dispatcher. There the database row and the
 * in-memory Response.Attachments list are updated, and AssignmentSelected is raised so listeners
 * refresh. Update applies queries received from a sync and reloads response text, status and
 * submitted date from the database. Remote attachments are downloaded into the system temp folder
 * and opened through the shell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Ionic.Zip;

using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.com.utils;

using Newtonsoft.Json;

using MvvmFoundation.Wpf;

namespace evranex.com.magic.vm.assignments
{
    public class AssignmentVM : ObservableObject
    {
        #region Local Declarations
        
        /// <summary>
        /// Raised by Select, which Update and OnAttachmentCopied call after they change the
        /// assignment, so subscribers can refresh their view of it.
        /// </summary>
        public event EventHandler AssignmentSelected;
        /// <summary>
        /// Raised by HideSyncStatusOnAssignmentView with the caller's status object wrapped in
        /// AssignmentSubmitStatus.
        /// </summary>
        public event EventHandler<events.AssignmentSubmitStatus> HideSyncStatus;

        /// <summary>
        /// The record this view model exposes; property setters and Response changes write into
        /// this same instance, which GetVO hands out.
        /// </summary>
        private AssignmentDetailVO _objAssignmentInfo;
        private bool _bSelected;
        private string _strStatus;
        /// <summary>
        /// Holds the most recent copy thread started by AddAttachment; each call with copying
        /// enabled replaces it.
        /// </summary>
        private Thread _thrdCopyFile;
        /// <summary>
        /// Created lazily on the first download and reused afterwards, so its IsBusy flag decides
        /// whether a new download may start.
        /// </summary>
        private DownloadFileAsyncExtended _objAttachmentDownloader = null;

        #endregion

        #region Constructor

        public AssignmentVM(AssignmentDetailVO objAssignmentInfo)
        {
            _objAssignmentInfo = objAssignmentInfo;
        }

        #endregion

        #region Public Properties

        public string ID
        {
            get
            {
                return _objAssignmentInfo.ID;
            }
        }

        public string Title
        {
            get
            {
                return _objAssignmentInfo.Title;
            }
        }

        public string Description
        {
            get
            {
                return _objAssignmentInfo.Description;
            }
        }

        public string CreatedDate
        {
            get
            {
                return _objAssignmentInfo.CreatedDate;
            }
        }

        public string DueOn
        {
            get
            {
                return _objAssignmentInfo.DueOn;
            }
        }

        public string ProductID
        {
            get
            {
                return _objAssignmentInfo.ProductID;
            }
        }

        /// <summary>
        /// Mutable response object shared with the record; Update, RemoveAttachment and
        /// OnAttachmentCopied change its status, text, date and attachment list in place.
        /// </summary>
        public AssignmentResponse Response
        {
            get
            {
                return _objAssignmentInfo.Response;
            }
        }

        public Boolean IsBookPrompt
        {
            get
            {
                return _objAssignmentInfo.IsBookPrompt;
            }
        }

        public bool Selected
        {
            get
            {
                return _bSelected;
            }

            set
            {
                _bSelected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public string Status
        {
            get
            {
                return _strStatus;
            }

            set
            {
                _strStatus = value;
                RaisePropertyChanged("Status");
            }
        }

        public string Score
        {
            get
            {
                return _objAssignmentInfo.Score;
            }
        }

        /// <summary>
        /// The setter writes through to the record, so clearing it here also clears it in the
        /// object returned by GetVO.
        /// </summary>
        public TinCanTransaction TinCanTransactionInfo
        {
            get
            {
                return _objAssignmentInfo.TinCanTransactionInfo;
            }

            set
            {
                _objAssignmentInfo.TinCanTransactionInfo = value;
            }
        }

        public AssignmentTeacherResponse[] TeacherResponse
        {
            get
            {
                return _objAssignmentInfo.TeacherResponse;
            }
        }

        public Boolean DueStatus
        {
            get{
                return _objAssignmentInfo.DueStatus;
            }
        }

        public string TeacherProfileImagePath
        {
            get
            {
                return _objAssignmentInfo.TeacherProfileImagePath;
            }
            set
            {
                _objAssignmentInfo.TeacherProfileImagePath = value;
            }
        }

        public Boolean TeacherProfileImageAdded
        {
            get
            {
                return _objAssignmentInfo.TeacherProfilepictureAdded;
            }
        }

        public string TeacherFirstName
        {
            get
            {
                return _objAssignmentInfo.TeacherFirstName;
            }
        }


        public string TeacherUserName
        {
            get
            {
                return _objAssignmentInfo.TeacherUserName;
            }
        }

        #endregion

        #region Public Methods

        public void Select()
        {
            if(this.AssignmentSelected != null)
            {
                this.AssignmentSelected(this, new EventArgs());
            }
        }

        /// <summary>
        /// Input is split on the literal "$$|$$"; only the first part is used as the query text.
        /// Having any second part is what makes the method mark the assignment as syncing, raise
        /// AssignmentSelected and return true.
        /// </summary>
        public bool Update(string strData)
        {
            string[] arrTempData = strData.Split(new string[] { "$$|$$" }, StringSplitOptions.None);
            string strAssignmentQueries = arrTempData[0];
            // Double quotes become single quotes before the text is handed to
            // UpdateAssignmentDetails.
            strAssignmentQueries = strAssignmentQueries.Replace("\"", "'");
            DatabaseManager.Instance.UpdateAssignmentDetails(strAssignmentQueries);

            // Reloads this assignment after the queries ran, so the values below reflect what was
            // just written.
            DataSet dsAssignments = DatabaseManager.Instance.FetchAssignmentInfo(LoginVM.Instance.UserName, _objAssignmentInfo.ID, false);

            //Rest Submitted Date
            Response.SubmittedDate = string.Empty;

            if (dsAssignments != null)
            {
                // Every row overwrites ResponseText and Status; the loop stops at the first row
                // whose status is "submitted" in any letter case, so that row's values win.
                foreach (DataRow row in dsAssignments.Tables["AssignmentDetails"].Rows)
                {
                    Response.ResponseText = row["LearnerResponseText"].ToString();
                    Response.Status = row["Status"].ToString();

                    if (row["SubmittedDate"] != null && Response.Status.ToLower() == "submitted".ToLower())
                    {
                        string strSubmittedDate = row["SubmittedDate"].ToString();

                        // The date is expected as three '-' separated numbers in year-month-day
                        // order and is rewritten as two-digit month, two-digit day and four-digit
                        // year; an empty value leaves SubmittedDate cleared.
                        if (strSubmittedDate != "undefined".ToLower() && !string.IsNullOrEmpty(strSubmittedDate))
                        {
                            string[] arrDate = strSubmittedDate.Split('-');
                            DateTime objSubmittedDate = new DateTime(Int32.Parse(arrDate[0]), Int32.Parse(arrDate[1]), Int32.Parse(arrDate[2]));
                            Response.SubmittedDate = objSubmittedDate.ToString("MM-dd-yyyy");
                        }
                        break;
                    }
                }
            }

            // A status that is already set is replaced with the syncing text even when only one
            // part was received.
            if (Status != null || arrTempData.Count() > 1)
            {
                Status = evranex.Properties.Resources.ASSIGNMENT_SYNCHING;
            }

            if (arrTempData.Count() > 1)
            {
                Select();
                return true;
            }
            return false;
        }

        public AssignmentDetailVO GetVO()
        {
            return _objAssignmentInfo;
        }

        /// <summary>
        /// With copying enabled the file is copied on a new thread and recorded later on the
        /// dispatcher; otherwise the given path itself is recorded at once. The catch here only
        /// covers starting the thread, not failures inside the copy.
        /// </summary>
        public void AddAttachment(string strFilePath, bool bCopyAttachment)
        {
            try
            {
                if (bCopyAttachment)
                {
                    _thrdCopyFile = new Thread(() => CopyAttachment(strFilePath));
                    _thrdCopyFile.Name = "CopyAttachment";
                    _thrdCopyFile.Start();
                }
                else
                {
                    OnAttachmentCopied(strFilePath);
                }
            }
            catch (Exception objException)
            {
                HandleException.ExceptionLogging(Config.LogFile, "AttachmentVM AddAttachment() :: " + objException.Message, objException.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Builds a JSON array with one object per attachment, each holding only AttachmentURL;
        /// with no attachments the array is empty.
        /// </summary>
        public object GetAttachmentDetails()
        {
            dynamic objAttachmentDetails = JsonConvert.DeserializeObject("[]");
            if (Response.Attachments.Count > 0)
            {
                dynamic objJsonData;

                foreach (AssignmentAttachment objTempData in Response.Attachments)
                {
                    objJsonData = JsonConvert.DeserializeObject("{}"); ;
                    objJsonData.AttachmentURL = objTempData.URL;
                    objAttachmentDetails.Add(objJsonData);
                }
            }
            return objAttachmentDetails;
        }

        /// <summary>
        /// A name without an http or https scheme is treated as a file in the current user's
        /// attachments folder, the same folder CopyAttachment writes to; the resolved full path
        /// must match the URL stored by OnAttachmentCopied for the database and list removals to
        /// find it.
        /// </summary>
        public void RemoveAttachment(string strName)
        {
            StringBuilder sbFullFilePath = new StringBuilder();

            //If Attachment is from local drive
            if (strName.IndexOf("http://") == -1 && strName.IndexOf("https://") == -1)
            {
                sbFullFilePath.Append(Config.AttachmentsFolder);
                sbFullFilePath.Append(LoginVM.Instance.UserName);
                sbFullFilePath.Append("\\");
                sbFullFilePath.Append(strName);

                //Delete File
                if (File.Exists(sbFullFilePath.ToString()))
                {
                    try
                    {
                        // A failed delete is ignored, so the database row and list entry are still
                        // removed.
                        File.Delete(sbFullFilePath.ToString());
                    }
                    catch (Exception) { }
                }
            }
            else {
                sbFullFilePath.Append(strName);
            }

             //Remove From Attachment Collection
            DatabaseManager.Instance.DeteleAttachment(LoginVM.Instance.UserName, this.ID, sbFullFilePath.ToString());

            AssignmentAttachment objFoundAttachment = Response.Attachments.Find(delegate(AssignmentAttachment objTemp)
            {
                return objTemp.URL == sbFullFilePath.ToString();
            });
            if (objFoundAttachment != null)
            {
                Response.Attachments.Remove(objFoundAttachment);
            }

            //Reset Tincan transactions
            TinCanTransactionInfo = null;
            string strHasAttachment = Response.Attachments.Count == 0 ? "false".ToLower() : "true".ToLower();
            SetHasAttachment(strHasAttachment);       
        }

        /// <summary>
        /// Expects JSON with transactionID and data; data is serialized back to a JSON string
        /// before the transaction is stored for this assignment and user.
        /// </summary>
        public void AddTransactionData(string strData)
        {           
            dynamic objTempData = JsonConvert.DeserializeObject(strData);
            TinCanTransactionInfo = new TinCanTransaction();
            TinCanTransactionInfo.ID = objTempData.transactionID;
            TinCanTransactionInfo.Data = JsonConvert.SerializeObject(objTempData.data);          
            DatabaseManager.Instance.InsertTincanTransactionInAssignmentsTable(LoginVM.Instance.UserName, ID, TinCanTransactionInfo);
        }

        /// <summary>
        /// Returns the lowercase text "true" or "false" instead of a bool, based on the database
        /// count of dirty attachments for this assignment and user.
        /// </summary>
        public string IsAnyAttachmentDirty()
        {
            int iCount = DatabaseManager.Instance.GetDirtyAttachmentsCount(LoginVM.Instance.UserName, ID);
            return iCount > 0 ? "true".ToLower() : "false".ToLower();
        }

        public void SetTincanTransactionID(string strID)
        {
            // Stores the given ID with an empty string as the accompanying value.
            DatabaseManager.Instance.SetTinCanInfoForAssignment(LoginVM.Instance.UserName, _objAssignmentInfo.ID, strID, string.Empty);
        }

        public void HideSyncStatusOnAssignmentView(object objStatus)
        {
            if(this.HideSyncStatus != null)
            {
                events.AssignmentSubmitStatus objSubmitStatus = new events.AssignmentSubmitStatus();
                objSubmitStatus.objStatus = objStatus;
                this.HideSyncStatus(this, objSubmitStatus);
            }
        }

        /// <summary>
        /// The cached file name is the last segment of the unescaped URI, so an address ending in
        /// "My%20Notes.pdf" is stored as "My Notes.pdf" in the temp folder. A cached file is opened
        /// only while no download is running; otherwise a new download starts, or a message is
        /// shown if one is already in progress.
        /// </summary>
        public void DownloadAndOpenAttachment(Uri objAttachmentUri)
        {
            string[] strSplittedPath = Uri.UnescapeDataString(objAttachmentUri.AbsoluteUri).Split('/');
            string strAttachmentTempPath = System.IO.Path.GetTempPath() + strSplittedPath[strSplittedPath.Length - 1];

            if ((_objAttachmentDownloader == null || !_objAttachmentDownloader.IsBusy) && System.IO.File.Exists(strAttachmentTempPath))
            {
                try
                {
                    LaunchAttachment(strAttachmentTempPath);
                }
                catch
                {
                    CommonUtil.ShowMessage(evranex.Properties.Resources.HOMEWORK_ATTACHMENT_LAUNCH_ERROR);
                }
            }
            else
            {
                if (_objAttachmentDownloader == null || !_objAttachmentDownloader.IsBusy)
                {
                    if (null == _objAttachmentDownloader)
                    {
                        _objAttachmentDownloader = new DownloadFileAsyncExtended();
                    }

                    // Subscribed once per download; DownloadCompleted unsubscribes itself, so a
                    // later download does not open the file twice.
                    _objAttachmentDownloader.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(this.DownloadCompleted);
                    
                    // Passed as the user token so DownloadCompleted knows which path to open.
                    DownloadParams objDownloadParams = new DownloadParams();
                    objDownloadParams.Uri = objAttachmentUri;
                    objDownloadParams.Path = strAttachmentTempPath;

                    _objAttachmentDownloader.DowloadFileAsync(
                        objAttachmentUri.AbsoluteUri,
                        strAttachmentTempPath,
                        objDownloadParams,
                        false,
                        true
                        );
                    
                } else {
                    CommonUtil.ShowMessage(evranex.Properties.Resources.HOMEWORK_ATTACHMENT_DOWNLOADING);
                }   
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on the copy thread. The copy gets a generated name from CreateFileName with an
        /// "ASGN-" plus ID prefix; if that name is taken, "(1)", "(2)" and so on are appended
        /// before the extension, so an existing "x.pdf" leads to "x(1)" and then "x(2)" with the
        /// same extension.
        /// </summary>
        private void CopyAttachment(string strFilePath)
        {
            string strDestinatedFileName = string.Empty;
            FileInfo objCopiedFile = null;
            Thread thrdCopyFile = Thread.CurrentThread;

            //Copy Files in another location
            if (File.Exists(strFilePath))
            {
                string strDestinateFolderPath = Config.AttachmentsFolder + LoginVM.Instance.UserName;

                // The root folder is created first, then the per-user folder under it.
                if (!Directory.Exists(Config.AttachmentsFolder))
                {
                    Directory.CreateDirectory(Config.AttachmentsFolder);
                }

                if (!Directory.Exists(strDestinateFolderPath))
                {
                    Directory.CreateDirectory(strDestinateFolderPath);
                }

                FileInfo objOriginalFile = new FileInfo(strFilePath);
                strDestinatedFileName = CommonUtil.CreateFileName("ASGN-" + ID, LoginVM.Instance.UserName, objOriginalFile.Extension);
                objCopiedFile = new FileInfo(strDestinateFolderPath + "\\" + strDestinatedFileName);

                //If file is alredy exist then check with its extension
                int i = 1;
                while (File.Exists(objCopiedFile.FullName) == true)
                {
                    objCopiedFile = new FileInfo(strDestinateFolderPath + "\\" + Path.GetFileNameWithoutExtension(strDestinatedFileName) + "(" + i + ")" + objOriginalFile.Extension);
                    i++;
                }

                //Copy file
                try
                {
                    File.Copy(strFilePath, objCopiedFile.FullName);
                }
                catch (Exception objException)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "AttachmentVM CopyAttachment() :: " + objException.Message, objException.StackTrace, Config.WriteLog);
                    // A failed copy leaves nothing to record, so no attachment is added.
                    objCopiedFile = null;
                }
            }

            // Work after the copy runs on the UI dispatcher because it changes bound data and
            // raises events; when the source file was missing, objCopiedFile stays null and
            // nothing is added.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    thrdCopyFile.Abort();
                    if (objCopiedFile != null)
                    {
                        OnAttachmentCopied(objCopiedFile.FullName);
                    }
                }
            ));
        }

        /// <summary>
        /// Records the attachment in the database, updates the stored row through SetHasAttachment,
        /// appends it to Response.Attachments and raises AssignmentSelected; the stored path later
        /// serves as the key RemoveAttachment looks for.
        /// </summary>
        private void OnAttachmentCopied(string strFilePath)
        {
            //Add in DB
            Response.Status = "draft".ToLower();
            DatabaseManager.Instance.InsertAttachmentData(LoginVM.Instance.UserName, ID, strFilePath, true);

            //Add in AssignmentVo
            SetHasAttachment("true".ToLower());
            AssignmentAttachment attachment = new AssignmentAttachment();
            attachment.URL = strFilePath;
            Response.Attachments.Add(attachment);

            Response.Status = "draft".ToLower();
            Select();
        }

        /// <summary>
        /// Fills placeholders in a fixed update statement; besides the attachment flag, it always
        /// resets the row's status to draft, blanks TransactionID and TinCanObject, and stamps
        /// ModifiedDate in UTC with milliseconds and a trailing Z.
        /// </summary>
        private void SetHasAttachment(string strHasAttachment)
        {
            StringBuilder sbTempQuery = new StringBuilder();
            sbTempQuery.Append("Update AssignmentDetails set status='draft', TransactionID='', TinCanObject='', hasAttachment='[hasAttachment]', ModifiedDate='[ModifiedDate]' where AssignmentID='[AssignmentID]' and LoginID='[LoginID]';");
            sbTempQuery.Replace("[AssignmentID]", EscapeSqlValue(ID));
            sbTempQuery.Replace("[LoginID]", EscapeSqlValue(LoginVM.Instance.UserName));
            sbTempQuery.Replace("[hasAttachment]", EscapeSqlValue(strHasAttachment));
            sbTempQuery.Replace("[ModifiedDate]", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));

            DatabaseManager.Instance.UpdateAssignmentDetails(sbTempQuery.ToString());
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, for example
        /// it's becomes it''s; null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string strValue)
        {
            return strValue == null ? strValue : strValue.Replace("'", "''");
        }

        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            // The token is the DownloadParams built in DownloadAndOpenAttachment.
            DownloadParams objDownloadParams = (DownloadParams)e.userToken;

            try
            {
                this._objAttachmentDownloader.DownloadCompleted -= new EventHandler<FileDownloadCompletedEventArgs>(DownloadCompleted);
                
                // A download that leaves no file at the expected path is reported as a download
                // error rather than opened.
                if(System.IO.File.Exists(objDownloadParams.Path))
                    LaunchAttachment(objDownloadParams.Path);
                else
                    CommonUtil.ShowMessage(evranex.Properties.Resources.HOMEWORK_ATTACHMENT_DOWNLOAD_ERROR);

            }
            catch (Exception)
            {
                 CommonUtil.ShowMessage(evranex.Properties.Resources.HOMEWORK_ATTACHMENT_DOWNLOAD_ERROR); 
            }
        }

        /// <summary>
        /// Process.Start opens the file with its shell association. Of the Win32 failures, only
        /// native code 1155 shows the exception message; others are ignored. Any other exception
        /// deletes the file, so the next request downloads it again instead of reusing it.
        /// </summary>
        private void LaunchAttachment(string strFilePath)
        {
            try
            {
                Process.Start(strFilePath);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                if (e.NativeErrorCode == 1155)
                {
                    CommonUtil.ShowMessage(e.Message);
                }
            }
            catch
            {
                File.Delete(strFilePath);
            }


        }
        #endregion
    }
}
