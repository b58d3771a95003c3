using System;
using System.ComponentModel;
using System.Collections.Generic;
using evranex.com.magic.model;
using System.Windows.Threading;
using evranex.com.magic.vo;
using evranex.com.utils;
using evranex.com.magic.interfaces;
using evranex.com.magic.events;
using evranex.com.magic.config;
using System.Windows;
using System.Data;
using MvvmFoundation.Wpf;
using System.IO;
using Microsoft.CSharp.RuntimeBinder;
using System.Linq;
using Newtonsoft.Json;

namespace evranex.com.magic.vm.assignments
{
    /// <summary>
    /// ViewModel for Assignment View 
    /// </summary>
    public partial class AssignmentsVM : ObservableObject, IActionableObject
    {
        #region Private_Methods
        /// <summary>
        /// OnlyFetch the assignments information that needs to be added to the
        /// database but does not add it onto the view.  Instead of sending the
        /// list to the view it checks for assignments that exists and then checks
        /// if the assignments need to be updated in the database.
        /// </summary>
        /// <param name="objList">List of assignment to be added to database.</param>
        /// <remarks>private void UpdateDatabase(List&lt;AssignmentVM&gt; objList)</remarks>
        private void UpdateDatabase(List<AssignmentVM> objList)
        {
            // The count decides between a plain insert of every assignment and a per-assignment
            // reconcile against the stored rows; with no stored rows nothing local can override
            // the server data.
            int iAssignmentCount = DatabaseManager.Instance.GetAssignmentsCount(LoginVM.Instance.UserName);
            if (iAssignmentCount == 0)
            {
                // Available in local DB - Zero Records
                foreach (AssignmentVM objAssignment in objList)
                {
                    DatabaseManager.Instance.InsertAssignmentDetails(LoginVM.Instance.UserName, objAssignment.GetVO());
                    this._objAssignments.Add(objAssignment);
                }
            }
            else
            {
                // Available in local DB - Have Records
                foreach (AssignmentVM objAssignment in objList)
                {
                    DataSet objDataSet = DatabaseManager.Instance.FetchAssignmentInfo(LoginVM.Instance.UserName, objAssignment.ID, true);
                    DataRowCollection objRows = objDataSet.Tables["AssignmentDetails"].Rows;
                    if (objRows.Count > 0)
                    {
                        DataRow objDataRow = objRows[0];
                        DateTime dtLocalModifiedDate;
                        // If the stored ModifiedDate does not parse, neither the response fields
                        // nor the attachments are reconciled, but the assignment is still replaced
                        // in the database below.
                        if (DateTime.TryParse(objDataRow["ModifiedDate"].ToString(), out dtLocalModifiedDate))
                        {
                            // The local row wins only when its ModifiedDate is strictly newer than
                            // the server response's; on equal dates the server copy is kept
                            // unchanged.
                            if (dtLocalModifiedDate > objAssignment.Response.ModifiedDate)
                            {
                                objAssignment.Response.ResponseText = objDataRow["LearnerResponseText"].ToString();
                                objAssignment.Response.Status = objDataRow["Status"].ToString();
                                // "submitted".ToLower() is already lower case, so this is a
                                // case-sensitive match against the stored status.
                                if (objDataRow["SubmittedDate"] != null && objAssignment.Response.Status == "submitted".ToLower())
                                {
                                    string strDateTime = objDataRow["SubmittedDate"].ToString();
                                    if (strDateTime != "undefined".ToLower() && !string.IsNullOrEmpty(strDateTime))
                                    {
                                        // SubmittedDate is expected as year-month-day separated by
                                        // dashes, e.g. "2015-3-7" becomes 03-07-2015; any other
                                        // shape makes int.Parse or the index throw out of this
                                        // method.
                                        string[] arrDateTime = strDateTime.Split('-');
                                        DateTime dtSubmittedDate = new DateTime(int.Parse(arrDateTime[0]), int.Parse(arrDateTime[1]), int.Parse(arrDateTime[2]));
                                        objAssignment.Response.SubmittedDate = dtSubmittedDate.ToString("MM-dd-yyyy");
                                    }
                                }
                                string strTransactionID = objDataRow["TransactionID"].ToString();
                                // A stored TransactionID means a local change is still waiting to
                                // sync, so the assignment is shown as synching until
                                // OnTransactionSynchronized clears it.
                                if (!string.IsNullOrEmpty(strTransactionID))
                                {
                                    objAssignment.TinCanTransactionInfo = new TinCanTransaction();
                                    objAssignment.TinCanTransactionInfo.ID = strTransactionID ;
                                    objAssignment.TinCanTransactionInfo.Data = objDataRow["TinCanObject"].ToString() ;
                                    objAssignment.Status = Properties.Resources.ASSIGNMENT_SYNCHING;
                                }
                            }
                            DataSet objDSAttachment = DatabaseManager.Instance.FetchAttachmentDetails(LoginVM.Instance.UserName, objAssignment.ID);
                            DataRowCollection objRowsAttachments = objDSAttachment.Tables["AttachmentDetails"].Rows;
                            if (objRowsAttachments.Count > 0)
                            {
                                for (int iRecordNo = 0; iRecordNo < objRowsAttachments.Count; iRecordNo++)
                                {
                                    string strAttachmentURL = objRowsAttachments[iRecordNo]["AttachmentURL"].ToString();
                                    // IsDirty is true when the stored flag reads "false" and false
                                    // for every other value, including "true" or an empty cell.
                                    Boolean bIsDirty = objRowsAttachments[iRecordNo]["isDirty"].ToString() == "false".ToLower() ? true : false;
                                    // The same date comparison decides attachments: a newer local
                                    // row re-adds stored attachments missing from the response,
                                    // otherwise the stored attachment is dropped from the response
                                    // and its local file deleted.
                                    if (dtLocalModifiedDate > objAssignment.Response.ModifiedDate)
                                    {
                                        AssignmentAttachment objAttachment = new AssignmentAttachment();
                                        objAttachment.URL = strAttachmentURL;
                                        objAttachment.IsDirty = bIsDirty;
                                        // Matching is by exact URL, so an attachment already in
                                        // the response is not added twice.
                                        AssignmentAttachment objTempAttachment = objAssignment.Response.Attachments.Find(delegate(AssignmentAttachment objTemp)
                                        {
                                            return objTemp.URL == strAttachmentURL;
                                        });
                                        if (objTempAttachment == null)
                                        {
                                            objAssignment.Response.Attachments.Add(objAttachment);
                                        }
                                    }
                                    else
                                    {
                                        AssignmentAttachment objTempAttachment = objAssignment.Response.Attachments.Find(delegate(AssignmentAttachment objTemp)
                                        {
                                            return objTemp.URL == strAttachmentURL;
                                        });
                                        if (objTempAttachment != null)
                                        {
                                            objAssignment.Response.Attachments.Remove(objTempAttachment);
                                        }
                                        if (File.Exists(strAttachmentURL))
                                        {
                                            File.Delete(strAttachmentURL);
                                        }
                                    }
                                }
                            }
                        }
                        // Every assignment found locally is deleted and reinserted with the merged
                        // values, so the database always ends up holding the reconciled copy.
                        UpdateAssignmentInfo(objAssignment);
                    }
                    else
                    {
                        // new assignment is available
                        UpdateAssignmentInfo(objAssignment);
                    }
                }
            }
        }
        /// <summary>
        /// To update assignment information after deleting particular assignment
        /// and inserting updated assignment.
        /// </summary>
        /// <param name="objAssignment">Assignment by which assignment information 
        /// will be updated.</param>
        /// <remarks>private void UpdateAssignmentInfo(AssignmentVM objAssignment)</remarks>
        private void UpdateAssignmentInfo(AssignmentVM objAssignment)
        {
            // Delete before insert keeps a single row per assignment for this user; reversing the
            // order would remove the row just written.
            DatabaseManager.Instance.DeleteAssignment(LoginVM.Instance.UserName, objAssignment.GetVO());
            DatabaseManager.Instance.InsertAssignmentDetails(LoginVM.Instance.UserName, objAssignment.GetVO());
            // Every assignment passed in is added to the visible collection, whether it was new or
            // already stored.
            this._objAssignments.Add(objAssignment);
        }

        /// <summary>
        /// Event raised when Component changes.
        /// Close the assigment view if component changes from asignment component.
        /// </summary>
        /// <param name="sender">sender for which event raised.</param>
        /// <param name="e">params for eventargs</param>
        /// <remarks>private void OnShowComponentEvent(object sender, ShowComponentEventArgs e)</remarks>
        private void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            // Close the viewer if some other component is launching
            if (AssignmentViewerVisible && e.Type != enums.Component.ASSIGNMENT_VIEW)
            {
                AssignmentViewerVisible = false;
                // Deselecting keeps no assignment marked as selected once its viewer is closed by
                // another component.
                this.DeselectAllAssignments();
            }
        }

        /// <summary>
        /// Event raised when a transaction has been synchronized.
        /// Clears the stored transaction of the related assignment and hides its sync status.
        /// </summary>
        /// <param name="sender">sender for which event raised.</param>
        /// <param name="e">params for eventargs which contains the synchronized transaction.</param>
        /// <remarks>private void OnTransactionSynchronized(object sender, TransactionSynchronizedEventArgs e)</remarks>
        private void OnTransactionSynchronized(object sender, TransactionSynchronizedEventArgs e)
        {
            // Only transactions tagged as assignment transactions are handled; all others belong
            // to other components.
            if (e.TransactionInfo.AdditionalInfo != "assignment".ToLower())
            {
                return;
            }
            string strAssignmentID = null;
            string strLoginID = null;
            DataSet objDataSet = DatabaseManager.Instance.GetAssignmentAndUserID(e.TransactionInfo.ID);
            DataRowCollection objRows = objDataSet.Tables["AssignmentDetails"].Rows;
            // objRows is read before the null test, so the null check adds nothing; an empty
            // result leaves the assignment ID null and nothing is cleared.
            if (objDataSet != null && objRows.Count > 0)
            {
                DataRow objDataRow = objRows[0];
                strAssignmentID = objDataRow["AssignmentID"].ToString();
                strLoginID = objDataRow["LoginID"].ToString();
            }
            if (!string.IsNullOrEmpty(strAssignmentID))
            {
                // Empty transaction ID and data mark the assignment as having no pending sync
                // record.
                DatabaseManager.Instance.SetTinCanInfoForAssignment(strLoginID, strAssignmentID, string.Empty, string.Empty);
                AssignmentVM objAssignment = _objAssignments.ToList().Find(objTemp => objTemp.ID == strAssignmentID);
                if (objAssignment != null)
                {
                    // Status and sync display are bound to the view, so they are changed on the UI
                    // thread; this handler can run off it.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                    {
                        objAssignment.Status = null;
                        // The transaction data is JSON whose verb property selects which sync
                        // status to hide; missing or invalid data throws inside the dispatcher
                        // call.
                        dynamic objTransactionData = JsonConvert.DeserializeObject(e.TransactionInfo.Data);
                        objAssignment.HideSyncStatusOnAssignmentView(objTransactionData.verb);
                    });
                }
            }
        }

        /// <summary>
        /// Event raised when the download of attachment completes.
        /// </summary>
        /// <param name="sender">sender for which event raised.</param>
        /// <param name="e">params for eventargs which contains AssignmentAttachmentDownloadComplete.</param>
        /// <remarks>private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)</remarks>
        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            // The handler is removed first because each download creates a new client and
            // subscribes once; the client is then dropped so CancelDownload sees no active
            // download.
            _objDownloadClient.DownloadCompleted -= new EventHandler<FileDownloadCompletedEventArgs>(DownloadCompleted);
            DownloadParams param = (DownloadParams)e.userToken ;
            if(!e.Cancelled)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    if (AttachmentDownloadComplete != null)
                    {
                        AttachmentDownloadComplete(this, new AssignmentAttachmentDownloadComplete() { DownloadPath = param.Path });
                    }
                });
            }
            else
            {
                // A cancelled download leaves a partial file at the destination, which is removed
                // here.
                File.Delete(param.Path);
            }
            _objDownloadClient = null;
        }

        /// <summary>
        /// Method for assignment error on sync.
        /// </summary>
        /// <param name="dynObj">dynamic object</param>
        /// <remarks>private void AssignmentErrorOnSync(dynamic dynObj)</remarks>
        private void AssignmentErrorOnSync(dynamic dynObj)
        {
            // The sync flag is cleared before reprocessing so the cached data is treated as a
            // normal fetch and cannot loop back here.
            HeaderPanelVM.Instance.SyncFlag = false;
            // The cached assignments data is reprocessed when a sync fetch fails, so the list is
            // rebuilt from the last stored response instead of showing an error.
            ProcessAssignmentsData(dynObj);
        }
        #endregion Private_Methods
        #region Public_Methods
        /// <summary>
        /// To show first assignment
        /// </summary>
        /// <remarks>public void ShowAssignmentView()</remarks>
        public void ShowAssignmentView()
        {
            if (this._objAssignments.Count > 0)
            {
                this._objAssignments.First().Select();
                return;
            }
        }

        /// <summary>
        /// Fetches the assignment information from the server.
        /// </summary>
        /// <remarks>public void FetchAssignmentsInfo()</remarks>
        public void FetchAssignmentsInfo()
        {
            this._objserviceManager.GetLearnerAssignments(LoginVM.Instance.UserName, LoginVM.Instance.Token);
        }

        /// <summary>
        /// To show animation when data is loading from server and no assignments are displaying currently.
        /// </summary>
        /// <remarks>public void ShowAnimation()</remarks>
        public void ShowAnimation()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                if (_objAssignments.Count > 0)
                {
                    _objAssignments.Clear();
                }
            });
            ShowLoadingAnimation = true;
        }

        /// <summary>
        /// Call this to resources used by this AssignmentVM 
        /// </summary>
        /// <remarks> public void Dispose()</remarks>
        public void Dispose()
        {
            UnreadAssignments = 0;
            HeaderPanelVM.Instance.SyncFlag = false;
            ShowLoadingAnimation = false;
           // Handlers are detached before the list is cleared so the dropped assignments no longer
           // call back into this view model.
           foreach (AssignmentVM objTempAssignment in _objAssignments)
            {
                objTempAssignment.AssignmentSelected -= OnAssignmentSelected ;
            }
           _iAssignmentResponseCode = 0;
            this.Message = string.Empty ;
            MessageVisible = false;
            Assignments.Clear();
            _objAssignments.Clear();
        }

        /// <summary>
        /// Method to open prompt from assignment.
        /// </summary>
        /// <param name="strProductID">Product ID to open.</param>
        /// <remarks>public void OpenPrompt(string strProductID)</remarks>
        public void OpenPrompt(string strProductID)
        {
            // The handler is added on every call and not removed here, so repeated calls add
            // further subscriptions.
            ProductsViewModel.Instance.ProductLaunching += OnProductLaunching;
            ProductsViewModel.Instance.PromptSelected(strProductID);
        }

        /// <summary>
        /// To download attachment.
        /// </summary>
        /// <param name="strURI">URI from which attachment to be downloaded.</param>
        /// <param name="strLocalFilePath">Destination path for attachment.</param>
        /// <remarks>public void DownloadAttachment(string strURI, string strLocalFilePath)</remarks>
        public void DownloadAttachment(string strURI, string strLocalFilePath)
        {
            _objDownloadClient = new DownloadFileAsyncExtended();
            _objDownloadClient.DownloadCompleted += DownloadCompleted;
            DownloadParams pParams = new DownloadParams();
            pParams.Uri = new Uri(strURI);
            pParams.Path = strLocalFilePath ;

            // The DownloadParams token is returned in the completion event, which uses its Path to
            // report or delete the file.
            _objDownloadClient.DowloadFileAsync(strURI, strLocalFilePath, pParams, false);
        }

        /// <summary>
        /// To cancel the attachment download.
        /// </summary>
        /// <param name="str">it is not used in method.</param>
        /// <remarks>public void CancelDownload(string str)</remarks>
        public void CancelDownload(string str)
        {
            if (_objDownloadClient != null)
            {
                _objDownloadClient.CancelAsync(); 
            }
        }

        /// <summary>
        /// This method is used for fetching data.
        /// </summary>
        /// <param name="dynObj"> data is fetched in this object based on Response Code</param>
        /// <remarks>public void ProcessAssignmentsData(dynamic dynObj)</remarks>
        public void ProcessAssignmentsData(dynamic dynObj)
        {
            try
            {
                int iResponseCode;
                _iAssignmentResponseCode = 0;
                // An unparseable code leaves iResponseCode at 0, which falls through to the sync
                // fallback or the diagnostic message branch.
                int.TryParse(dynObj.code.ToString(), out iResponseCode);
                // The list is cleared before every branch, so a failed fetch never leaves stale
                // assignments on screen.
                if (this._objAssignments.Count > 0)
                {
                    this._objAssignments.Clear();
                }
                if (iResponseCode == 200)
                {
                    this._iAssignmentResponseCode = iResponseCode;
                    OnAssignmentsResponseDataSuccess(dynObj);
                    return;
                }
                // 403 ends the session only on a user-driven fetch; during sync the cached data is
                // used and the session is kept.
                if (iResponseCode == 403)
                {
                    if (HeaderPanelVM.Instance.SyncFlag)
                    {
                        AssignmentErrorOnSync(JsonConvert.DeserializeObject(CommonUtil._strAssignmentsData));
                        return;
                    }
                    this._iAssignmentResponseCode = iResponseCode;
                    ShowErrorFetchingAssignmentError(null);
                    LoginVM.Instance.ExpireSession();
                    return;
                }
                else if (iResponseCode == 5001)
                {
                    this._iAssignmentResponseCode = iResponseCode;
                    ShowErrorFetchingAssignmentError(Properties.Resources.NO_ASSIGNMENTS);
                    return;
                }
                else if (HeaderPanelVM.Instance.SyncFlag == true)
                {
                    this.AssignmentErrorOnSync(JsonConvert.DeserializeObject(CommonUtil._strAssignmentsData));
                    return;
                }
                else
                {
                    this._iAssignmentResponseCode = iResponseCode;
                    ShowErrorFetchingAssignmentError(dynObj.diagMessage.ToString());
                    return;
                }
            }
            catch (Exception objEx)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProcessAssignmentsData() " + objEx.Message, objEx.StackTrace, Config.WriteLog);
                // Any exception while parsing the response follows the same split: during sync the
                // cached data is used, otherwise code 500 is stored and a generic error shown.
                if (HeaderPanelVM.Instance.SyncFlag == false)
                {
                    _iAssignmentResponseCode = 500;
                    ShowErrorFetchingAssignmentError(null);
                }
                else
                {
                    AssignmentErrorOnSync(JsonConvert.DeserializeObject(CommonUtil._strAssignmentsData));
                }
            }
            finally
            {
                // The persistent-login flag is cleared on every exit path, including returns and
                // exceptions.
                if (CommonUtil._bPersistentLogIn)
                {
                    CommonUtil._bPersistentLogIn = false;
                }
            }
        }

        /// <summary>
        /// To show Assignments if available. Raised by the assignment icon.
        /// </summary>
        /// <remarks>public void AssignmentHeaderIconClicked()</remarks>
        public void AssignmentHeaderIconClicked()
        {
            // With an empty list, a stored 5001 shows the no-assignments message and any other
            // code shows the fetch error; only a non-empty list opens the component, so First() is
            // not reached on an empty list.
            if (_objAssignments.Count == 0 && _iAssignmentResponseCode == 5001)
            {
                CommonUtil.ShowMessage(Properties.Resources.NO_ASSIGNMENTS);
                return;
            }
            if (_objAssignments.Count == 0 && _iAssignmentResponseCode != 5001)
            {
                CommonUtil.ShowMessage(Properties.Resources.ERROR_IN_FETCHING_ASSIGNMENT_MSG);
                return;
            }
            ComponentViewManager.ShowComponent(enums.Component.ASSIGNMENT_VIEW);
            _objAssignments.First().Select();
        }

        /// <summary>
        /// Opens Assignment by ID
        /// </summary>
        /// <param name="strID">The assignment id of the assignment to be opened</param>
        /// <param name="strTitle">not used</param>
        /// <param name="strObjectID">not used</param>
        /// <remarks>public void Open(string strID, string strTitle, string strObjectID)</remarks>
        public void Open(string strID, string strTitle, string strObjectID)
        {
            var objResult = _objAssignments.ToList().Find(objTemp => objTemp.ID == strID);
            if (objResult != null)
            {
                // The viewer component is shown only when neither the assignment list nor the
                // viewer is already on screen.
                if (ComponentViewManager.ComponentType != enums.Component.ASSIGNMENT_VIEW && !AssignmentViewerVisible)
                {
                    ComponentViewManager.ShowComponent(enums.Component.ASSIGNMENT_VIEW);
                }
                objResult.Select();
                return;
            }
            CommonUtil.ShowMessage(Properties.Resources.ASSIGNMENT_NOT_FOUND_ERROR);
        }

        /// <summary>
        /// Deleting an assignment is not supported.
        /// </summary>
        /// <param name="strID">not used</param>
        /// <remarks>public void Delete(string strID)</remarks>
        public void Delete(string strID)
        {
        }
        
        /// <summary>
        /// Method to open unique case prompts for offline assignment.
        /// </summary>
        /// <param name="strID">Tutor response id</param>
        /// <param name="strAction">Action which needs to be performed</param>
        /// <param name="strEntityID">Inkpad Item Id</param>
        /// <param name="strTitle">Title of the Inkpad item.</param>
        /// <remarks>public void HandleUniqueCase(string strID, string strAction, string strEntityID, string strTitle)</remarks>
        public void HandleUniqueCase(string strID, string strAction, string strEntityID, string strTitle)
        {
            // "inkpad".ToLower() is already lower case, so the action must match exactly; other
            // actions do nothing.
            if (strAction == "inkpad".ToLower())
            {
                ProductsViewModel.Instance.OpenInkPad(strEntityID, strTitle);
            }
        }
        #endregion Public_Methods
    }
}
