/*
 * Keeps a product's recorded audio files in step between the server's resource lists, the local
 * database and the user's AudioRecordings folder. DownloadResources first prunes database rows and
 * files that the server lists no longer back. It then cuts both server lists down to the entries
 * that still need fetching and starts one asynchronous download for each. DownloadCompleted
 * records each finished file in the database, and when the count reaches the size of _objList, or
 * when nothing needed downloading, PrepareJSON builds two JSON payloads from the database and the
 * "_TempFile_" files on disk and sends them. The upload and delete methods handle single
 * resources: type "1" for plain product resources and type "2" for teacher submissions, which are
 * also keyed by hotspot. Each of those calls OnProducteResourceDeletedOrUploaded whatever the
 * outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vm;
using evranex.com.magic.vo;
using evranex.com.utils;
using Newtonsoft.Json;

namespace evranex.com.magic.vm
{
    //Singleton - One object for all productResources including audio and other types
    public partial class ProductResourcesManager
    {

        #region Private methods

        #region Download Resources

        /// <summary>
        /// Runs the download phase. Both resource lists are expected to hold the server's entries
        /// already, and _objList and _iTotalFilesDownloaded are shared with DownloadCompleted,
        /// which finishes the phase.
        /// </summary>
        private void DownloadResources()
        {
            
            // The counter must be zero before any download starts, because each completion
            // increments it and compares it with _objList.Count to detect the last file.
            _iTotalFilesDownloaded = 0;            
            
            #region MSC - Create User Audio Directory

            // The folder has to exist before downloads write into it. Both Prepare*JSON methods
            // also call GetFiles on this folder, which throws if it is missing.
            if (!Directory.Exists(Config.ProductSessionDataPath + @"\" + _objProductViewModel.ID.ToString() + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings"))
            {
                Directory.CreateDirectory(Config.ProductSessionDataPath + @"\" + _objProductViewModel.ID.ToString() + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings");
            }

            #endregion


            #region Validate ProductResourcesList & ProductResourcesTeacherSubmissionList with data present in SQLite DB

            // Both validations run before the lists are combined. Each one deletes stale local
            // rows and files, then removes from its list every entry already present locally with
            // a matching checksum, so only the entries still to fetch remain.
            ValidataProductResourcesList();
            ValidataProductResourcesTeacherSubmissionList();

            #endregion

            #region Combine & Start Download

            // Entries whose local path resolves outside this user's AudioRecordings folder are
            // dropped here. They are never downloaded and never counted toward completion.
            IEnumerable<KeyValuePair<string, ProductResource>> allResources = _objProductResourcesList.Concat(_objProductResourcesTeacherSubmissionList).Where(item => IsInsideAudioRecordingsFolder(item.Value.FileLocalPath));
            // Stored in a field so that DownloadCompleted can find an entry by its download URL
            // and know how many completions to wait for.
            _objList = allResources.ToList<KeyValuePair<string, ProductResource>>();

            // Every download is started without waiting for the previous one, so completion events
            // can arrive in any order and from any of the clients.
            for (int i = 0; i < _objList.Count; i++)
            {
                //Start downloading
                DownloadProductResource(_objList[i].Value.FileDownloadPath, _objList[i].Value.FileLocalPath, _objList[i].Value.ProductID.ToString());
            }

            // With an empty list no completion event will ever fire, so the payload is built and
            // sent here instead.
            if (_objList.Count == 0)
            {
                PrepareJSON();
            }

            #endregion
            
        }

		#region Validate
		
        /// <summary>
        /// Works like ValidataProductResourcesList but on teacher-submission rows, which are also
        /// identified by HotSpotID and deleted with resource type "2".
        /// </summary>
        private void ValidataProductResourcesTeacherSubmissionList()
        {
            // The dataset is read once, so both passes below see the same snapshot. Rows deleted
            // in the first pass can still be matched in the second, but only if their file still
            // exists on disk.
            DataSet objDataSet = DatabaseManager.Instance.FetchProductResourceTeacherSubmissionData(_objProductViewModel.ID, LoginVM.Instance.UserName, "");//3rd Parameter will send ActionType

            bool isDirtyData;
            bool isResourceAvailable;
            bool isPathMatched;
            bool hasChecksumMatched;
            bool isCompliant;

            //Delete Compliant Teacher Submission Resource file if Deleted on Server
            for (int i = 0; i < objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows.Count; i++)
            {
                // The flags are reset for each database row. Inside the inner loop they are
                // overwritten for each list entry, so after the loop they describe either the
                // matching entry or the last one compared.
                isDirtyData = false;
                isResourceAvailable = false;
                isPathMatched = false;
                hasChecksumMatched = false;
                isCompliant = false;

                for (int j = 0; j < _objProductResourcesTeacherSubmissionList.Count; j++)
                {
                    // Rows and list entries are matched by page title. The list path has its
                    // backslashes turned into forward slashes, because rows store paths with
                    // forward slashes.
                    isResourceAvailable = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["pageTitle"].ToString().Equals(_objProductResourcesTeacherSubmissionList[j].Value.PageTitle.ToString());
                    isPathMatched = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["fileLocalPath"].ToString().Equals(_objProductResourcesTeacherSubmissionList[j].Value.FileLocalPath.ToString().Replace("\\", "/"));
                    hasChecksumMatched = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["fileCheckSum"].ToString().Equals(_objProductResourcesTeacherSubmissionList[j].Value.FileCheckSum.ToString());
                    // isDirty is stored as text and counts as set only when it reads "true" in any
                    // letter case after trimming.
                    isDirtyData = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["isDirty"].ToString().Trim().ToLower().Equals("true");
                    // A row is kept only if some list entry has the same page title and path and
                    // the row is marked dirty. The checksum is computed but plays no part in this
                    // pass. For example, a row with a matching title and path but isDirty "false"
                    // is deleted.
                    if (isResourceAvailable)
                    {
                        if (isPathMatched)
                        {
                            if (isDirtyData)
                            {
                                isCompliant = true;
                                break;
                            }
                        }
                    }
                }

                // A row that fails the test loses its database record. The flags passed here
                // differ from the ones used by the delete and upload handlers further down.
                if (!isCompliant)
                {
                    //delete db record
                    DatabaseManager.Instance.DeleteProductResourceTeacherSubmission(LoginVM.Instance.UserName, _objProductViewModel.ID, objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["objectID"].ToString(), objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["HotSpotID"].ToString(), "2", true, false);

                    //delete resource file on local drive
                    try
                    {
                        // The file is removed only when its stored path lies inside the user's
                        // AudioRecordings folder. Any exception is swallowed so that one locked or
                        // missing file does not stop the remaining rows from being processed.
                        if (IsInsideAudioRecordingsFolder(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["fileLocalPath"].ToString()))
                        {
                            System.IO.File.Delete(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["fileLocalPath"].ToString());
                        }
                    }
                    catch { }
                }
            }                     

            //Download Not Compliant or isDirty Data
            for (int i = 0; i < _objProductResourcesTeacherSubmissionList.Count; i++)
            {
                // The second pass runs over the list entries instead of the rows, to decide which
                // entries can skip downloading.
                isDirtyData = false;
                isResourceAvailable = false;
                isPathMatched = false;
                hasChecksumMatched = false;
                isCompliant = false;

                for (int j = 0; j < objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows.Count; j++)
                {
                    // Here the checksum matters: an entry is up to date only if some row has the
                    // same title, path and checksum and the file is still on disk. The isDirty
                    // flag is not read in this pass.
                    isResourceAvailable = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[j]["pageTitle"].ToString().Equals(_objProductResourcesTeacherSubmissionList[i].Value.PageTitle.ToString());
                    isPathMatched = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[j]["fileLocalPath"].ToString().Equals(_objProductResourcesTeacherSubmissionList[i].Value.FileLocalPath.ToString().Replace("\\", "/"));
                    hasChecksumMatched = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[j]["fileCheckSum"].ToString().Equals(_objProductResourcesTeacherSubmissionList[i].Value.FileCheckSum.ToString());
                    if (isResourceAvailable)
                    {
                        if (isPathMatched)
                        {
                            //Resource file must still be present on the local drive
                            if (System.IO.File.Exists(_objProductResourcesTeacherSubmissionList[i].Value.FileLocalPath.ToString()))
                            {
                                if (hasChecksumMatched)
                                {
                                    isCompliant = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Up-to-date entries are removed from the list, so what remains is exactly what
                // DownloadResources will fetch.
                if (isCompliant)
                {
                    _objProductResourcesTeacherSubmissionList.Remove(_objProductResourcesTeacherSubmissionList[i]);
                    // After Remove, the next entry moves into slot i. Stepping back makes the loop
                    // look at it instead of skipping it. For example, with [A, B] where A is up to
                    // date, A is removed, i goes from 0 to -1 and back to 0, and B is then
                    // checked.
                    i--;

                }

            }
           
        }
        
        /// <summary>
        /// Reconciles the product-resource list with the local "AnnotationFilesData" rows in two
        /// passes. First, rows that no dirty list entry backs are deleted along with their files.
        /// Second, list entries that are already on disk with a matching checksum are removed, so
        /// only entries needing download remain.
        /// </summary>
        private void ValidataProductResourcesList()
        {

            // A single snapshot is used for both passes, just as in the teacher-submission
            // version.
            DataSet objDataSet = DatabaseManager.Instance.FetchProductResourceData(_objProductViewModel.ID, LoginVM.Instance.UserName, "");//3rd Parameter will send ActionType

            bool isDirtyData;
            bool isResourceAvailable;
            bool isPathMatched;
            bool hasChecksumMatched;
            bool isCompliant;

            //Delete Compliant product resource file if Deleted on Server
            for (int i = 0; i < objDataSet.Tables["AnnotationFilesData"].Rows.Count; i++)
            {
                isDirtyData = false;
                isResourceAvailable = false;
                isPathMatched = false;
                hasChecksumMatched = false;
                isCompliant = false;

                for (int j = 0; j < _objProductResourcesList.Count; j++)
                {
                    // Same matching rules as the teacher-submission version: title, path with
                    // forward slashes, and checksum. Rows are identified only by objectID here.
                    isResourceAvailable = objDataSet.Tables["AnnotationFilesData"].Rows[i]["pageTitle"].ToString().Equals(_objProductResourcesList[j].Value.PageTitle.ToString());
                    isPathMatched = objDataSet.Tables["AnnotationFilesData"].Rows[i]["fileLocalPath"].ToString().Equals(_objProductResourcesList[j].Value.FileLocalPath.ToString().Replace("\\", "/"));
                    hasChecksumMatched = objDataSet.Tables["AnnotationFilesData"].Rows[i]["fileCheckSum"].ToString().Equals(_objProductResourcesList[j].Value.FileCheckSum.ToString());
                    // Only a row whose isDirty text is "true", ignoring case and surrounding
                    // spaces, can be kept by the first pass.
                    isDirtyData = objDataSet.Tables["AnnotationFilesData"].Rows[i]["isDirty"].ToString().Trim().ToLower().Equals("true");
                    if (isResourceAvailable)
                    {
                        if (isPathMatched)
                        {
                            if (isDirtyData)
                            {
                                isCompliant = true;
                                break;
                            }
                        }
                    }                    
                }

                // Unmatched rows are deleted as resource type "1", using the same flag pair as the
                // teacher-submission first pass.
                if (!isCompliant)
                {
                    //delete db record
                    DatabaseManager.Instance.DeleteProductResource(LoginVM.Instance.UserName, _objProductViewModel.ID, objDataSet.Tables["AnnotationFilesData"].Rows[i]["objectID"].ToString(), "1", true, false);

                    //delete resource file on local drive
                    try
                    {
                        // The path guard and the swallowed exception work as in the
                        // teacher-submission version: a failed file delete leaves the file but the
                        // database row is already gone.
                        if (IsInsideAudioRecordingsFolder(objDataSet.Tables["AnnotationFilesData"].Rows[i]["fileLocalPath"].ToString()))
                        {
                            System.IO.File.Delete(objDataSet.Tables["AnnotationFilesData"].Rows[i]["fileLocalPath"].ToString());
                        }
                    }
                    catch { }
                }                
            }

            //Download Not Compliant or isDirty Data
            for (int i = 0; i < _objProductResourcesList.Count; i++)
            {
                isDirtyData = false;
                isResourceAvailable = false;
                isPathMatched = false;
                hasChecksumMatched = false;
                isCompliant = false;

                for (int j = 0; j < objDataSet.Tables["AnnotationFilesData"].Rows.Count; j++)
                {
                    // The match is checked against every row, and the loop stops at the first row
                    // with the same title, path and checksum whose file exists.
                    isResourceAvailable = objDataSet.Tables["AnnotationFilesData"].Rows[j]["pageTitle"].ToString().Equals(_objProductResourcesList[i].Value.PageTitle.ToString());
                    isPathMatched = objDataSet.Tables["AnnotationFilesData"].Rows[j]["fileLocalPath"].ToString().Equals(_objProductResourcesList[i].Value.FileLocalPath.ToString().Replace("\\", "/"));
                    hasChecksumMatched = objDataSet.Tables["AnnotationFilesData"].Rows[j]["fileCheckSum"].ToString().Equals(_objProductResourcesList[i].Value.FileCheckSum.ToString());
                    if (isResourceAvailable)
                    {
                        if (isPathMatched)
                        {
                            //Resource file must still be present on the local drive
                            if (System.IO.File.Exists(_objProductResourcesList[i].Value.FileLocalPath.ToString()))
                            {
                                if (hasChecksumMatched)
                                {
                                    isCompliant = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Removing matched entries leaves only files that are missing, changed or new.
                // Each of these is downloaded.
                if (isCompliant)
                {
                    _objProductResourcesList.Remove(_objProductResourcesList[i]);
                    // Stepping back by one keeps the entry that shifted into slot i from being
                    // skipped.
                    i--;

                }
            }

        }

        #endregion

        #region Download Resource

        private bool IsInsideAudioRecordingsFolder(string strPath)
        {
            // Null or empty paths are rejected before GetFullPath, which would throw on them.
            if (string.IsNullOrEmpty(strPath))
            {
                return false;
            }
            try
            {
                // The base is rebuilt on every call from the current product and user, so it
                // always matches the folder DownloadResources creates.
                string strBase = Path.GetFullPath(Path.Combine(Config.ProductSessionDataPath, _objProductViewModel.ID.ToString(), "UserData", LoginVM.Instance.UserName, "AudioRecordings")).TrimEnd('\\') + "\\";
                string strFull = Path.GetFullPath(strPath.Replace("/", "\\"));
                // The comparison ignores case, as Windows paths do.
                return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any path GetFullPath cannot handle, for example one with invalid characters,
                // counts as outside the folder.
                return false;
            }
        }

        //Start downloading "AudioResource","AnnotationAudioResource" of Current Product in PRODNAME/UserData/UserName/AudioRecordings folder
        private void DownloadProductResource(string strURL, string strLocation, string strProductID)
        {
            // Each file gets its own client, so the completion handler can tell from the sender
            // and the token which download finished.
            DownloadFileAsyncExtended objWebClient = new DownloadFileAsyncExtended();

            //Progress and Completed
            objWebClient.DownloadProgressChanged += new EventHandler<FileDownloadProgressChangedEventArgs>(DownloadProgressChanged);
            // Both handlers are detached again in DownloadCompleted, so a finished client raises
            // no further events into this object.
            objWebClient.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(DownloadCompleted);


            //Download Params
            DownloadParams objDownloadParams = new DownloadParams();

            // The URL is parsed here, and an invalid one throws UriFormatException out of this
            // method. DownloadCompleted later matches _objList entries against this Uri's string
            // form.
            objDownloadParams.Uri = new Uri(strURL);

            //Local Path for resource to be downloaded
            objDownloadParams.Path = strLocation;

            // The product ID travels with the token so that a retry from DownloadCompleted can
            // call this method again with the same three arguments.
            objDownloadParams.ExtraInfo = strProductID;
            
            // Every client is kept in _objWebClients, including clients created for retries.
            _objWebClients.Add(objWebClient);

            //start downloading
            objWebClient.DowloadFileAsync(strURL, strLocation, objDownloadParams, false, true);
        }
        /// <summary>
        /// Records the latest byte counts in the download's own token. DownloadCompleted relies on
        /// these last values to judge whether the file arrived whole.
        /// </summary>
        private void DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e)
        {
            try
            {
                // The token is the DownloadParams built in DownloadProductResource. A failed cast
                // or missing token is only logged.
                DownloadParams param = (DownloadParams)e.userToken;
                param.TotalByte = e.TotalBytesToReceive;
                param.ReceivedByte = e.BytesReceived;
            }
            catch (Exception oException)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DownloadProgressChanged() " + oException.Message, oException.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Decides, from the byte counts stored by DownloadProgressChanged, whether a download
        /// succeeded, was empty, or must be retried. Only successes are written to the database,
        /// but both successes and empty downloads count toward finishing the phase.
        /// </summary>
        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            try
            {             

                DownloadFileAsyncExtended dSender = (DownloadFileAsyncExtended)sender;

                DownloadParams param = (DownloadParams)e.userToken;
                // A new delegate instance still detaches the original handler, because delegates
                // compare equal when their target and method match.
                dSender.DownloadProgressChanged -= new EventHandler<FileDownloadProgressChangedEventArgs>(DownloadProgressChanged);
                dSender.DownloadCompleted -= new EventHandler<FileDownloadCompletedEventArgs>(DownloadCompleted);

                // A download counts as complete when the received bytes equal a non-zero total.
                // For example, 5120 of 5120 is a success, while 4096 of 5120 falls through to a
                // retry.
                if (param.ReceivedByte == param.TotalByte && param.TotalByte != 0)
                {
                    //Insert data into DB                    
                    KeyValuePair<string, ProductResource> oPair = _objList.Find(item => item.Value.FileDownloadPath.ToString() == param.Uri.ToString());

                    // An empty HotSpotID marks a plain product resource, stored with resource type
                    // "1". Any other value marks a teacher submission, stored with type "2" and
                    // its status.
                    if (string.IsNullOrEmpty(oPair.Value.HotSpotID))
                    {
                        DatabaseManager.Instance.InsertProductResourcesData(oPair.Value.UserID, oPair.Value.ProductID, oPair.Value.ObjectID, "", oPair.Value.PageTitle, oPair.Value.FileDownloadPath, oPair.Value.FileLocalPath, oPair.Value.FileCheckSum, "INSERT", "1", "true");//Product Resources - FK = "1"
                    }
                    else
                    {
                        DatabaseManager.Instance.InsertProductResourcesTeacherSubmissionData(oPair.Value.UserID, oPair.Value.ProductID, oPair.Value.ObjectID, oPair.Value.HotSpotID, "", oPair.Value.PageTitle, oPair.Value.FileDownloadPath, oPair.Value.FileLocalPath, oPair.Value.FileCheckSum, "INSERT", "2", oPair.Value.Status, "true");//Product Resources TeacherSubmission - FK = "2"
                    }

                    //If all files are downloaded - Prepare data and send
                    if (_objList.Count == ++_iTotalFilesDownloaded)
                    {
                        // The list is cleared before PrepareJSON, because the phase is over once
                        // the count reaches the list size.
                        _objList.Clear();
                        PrepareJSON();
                    }
                }
                else if (param.ReceivedByte == param.TotalByte && param.TotalByte == 0)
                {
                    //If all files are downloaded - Prepare data and send
                    if (_objList.Count == ++_iTotalFilesDownloaded)
                    {
                        _objList.Clear();
                        PrepareJSON();
                    }
                }
                else
                {
                    //if any record not match with file info, file might not downloaded successfully..should retry..
                    DownloadProductResource(param.Uri.ToString(), param.Path, param.ExtraInfo);
                }
            }
            catch (Exception oException)
            {
                // An exception here, for example from the database insert, is logged and the
                // counter is not advanced for that file.
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : DownloadCompleted() " + oException.Message, oException.StackTrace, Config.WriteLog);
            }
        }
        #endregion

        #region Prepare JSON -&- Write to Temp Files -&- Send JSON

        /// <summary>
        /// Calls its four steps in a fixed order. The temporary files are created before the two
        /// Prepare methods scan the AudioRecordings folder for "_TempFile_" names, and both payload
        /// strings are filled before they are sent.
        /// </summary>
        private void PrepareJSON()
        {            
            //Create Temp files
            CreateTempFiles(this._objProductViewModel.ID.ToString());

            //prepare _strProductResourcesData
            PrepareProductResourcesJSON();

            //prepare _strProductResourcesTecherSubmissionData
            PrepareProductResourceTeacherSubmissionJSON();

            //SendProductResourcesData
            SendProductResourcesData();

        }

		#region Prepare JSON ProductResources
		
        /// <summary>
        /// Builds _strProductResourcesData from the local "AnnotationFilesData" rows. Each row not
        /// marked DELETE becomes one JSON object, and its audio path points at the newest temporary
        /// copy of the recording.
        /// </summary>
        private void PrepareProductResourcesJSON()
        {
            // The status is reset for every row. A row with no matching temporary file gets 0 and
            // a path ending in "_TempFile_0.wav".
            int iStatus = 0;

            //Object Array to store all hashtables
            List<Hashtable> arrayList = new List<Hashtable>();
            try
            {
                //Audio FilesinProductFolder
                DirectoryInfo objDirectoryInfo = new DirectoryInfo(Config.ProductSessionDataPath + this._objProductViewModel.ID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\");
                // GetFiles throws if the folder is missing. The catch below then logs the error
                // and leaves _strProductResourcesData unchanged.
                FileInfo[] arrFileInfo = objDirectoryInfo.GetFiles();

                DataSet objDataSet = DatabaseManager.Instance.FetchProductResourceData(this._objProductViewModel.ID, LoginVM.Instance.UserName, "");//3rd Parameter will send ActionType
                for (int iCounter = 0; iCounter < objDataSet.Tables["AnnotationFilesData"].Rows.Count; iCounter++)
                {
                    iStatus = 0;
                    // Rows whose action type is DELETE, in any letter case, are left out of the
                    // payload.
                    if (!objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["actionType"].ToString().ToUpper().Equals("DELETE"))
                    {
                        //actionType,fileCheckSum,fileLocalPath,objectID,pageTitle,productID,userID - for DB                        
                        Hashtable objHashtable = new Hashtable();
                        //Get TempFile - status for Audio
                        foreach (FileInfo objFileInfo in arrFileInfo)
                        {
                            // A status is taken from any file whose name is the page title,
                            // "_TempFile_" and a number. If several match, the highest, newest
                            // take wins. For example, "Page1_TempFile_3" gives status 3.
                            if (Path.GetFileNameWithoutExtension(objFileInfo.FullName).StartsWith(objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["pageTitle"].ToString() + "_TempFile_", StringComparison.Ordinal))
                            {
                                // The status is whatever remains after removing the page title and
                                // marker. A leftover that is not numeric makes Convert.ToInt32
                                // throw into the catch.
                                iStatus = Math.Max(iStatus, Convert.ToInt32(Path.GetFileNameWithoutExtension(objFileInfo.FullName).Replace(objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["pageTitle"].ToString(), "").Replace("_TempFile_", "")));
                            }
                        }


                        objHashtable.Add("audioPath", @"file:///" + objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["fileLocalPath"].ToString().Replace("/", "\\").Replace(".wav", ("_TempFile_" + iStatus + ".wav")));
                        objHashtable.Add("checksum", objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["fileChecksum"].ToString());
                        // objectID and productID must convert to Int32. A value that does not
                        // convert throws, and the whole payload is then left unbuilt.
                        objHashtable.Add("object_id", Convert.ToInt32(objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["objectID"]));
                        objHashtable.Add("page_title", objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["pageTitle"].ToString());
                        objHashtable.Add("product_id", Convert.ToInt32(objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["productID"]));
                        objHashtable.Add("userName", objDataSet.Tables["AnnotationFilesData"].Rows[iCounter]["userID"].ToString());
                        arrayList.Add(objHashtable);
                    }

                }

                string jsonResponse = JsonConvert.SerializeObject(arrayList);
                // The serialized array is wrapped in a fixed envelope with code 200 and the
                // message "Success", whatever the row count. With no rows the list is [].
                _strProductResourcesData = @"{""audio"":{""code"":200,""diagMessage"":""Success"",""pageLevelResponseSOList"":" + jsonResponse + "}}";
            }
            catch (Exception oException)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : PrepareProductResourcesJSON() " + oException.Message, oException.StackTrace, Config.WriteLog);
            }
        }
        
        #endregion

        #region Prepare JSON ProductResourceTeacherSubmission
        
        /// <summary>
        /// Builds _strProductResourcesTecherSubmissionData from the
        /// "AnnotationFilesDataTeacherSubmission" rows, in the same way as
        /// PrepareProductResourcesJSON. The temporary files and the resource name are keyed by
        /// "&lt;pageTitle&gt;-&lt;HotSpotID&gt;", and each object also carries its hotspot ID and
        /// status.
        /// </summary>
        private void PrepareProductResourceTeacherSubmissionJSON()
        {
            int iStatus = 0;

            //Object Array to store all hashtables
            List<Hashtable> arrayList = new List<Hashtable>();
            try
            {
                //Audio FilesinProductFolder
                DirectoryInfo objDirectoryInfo = new DirectoryInfo(Config.ProductSessionDataPath + this._objProductViewModel.ID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\");
                FileInfo[] arrFileInfo = objDirectoryInfo.GetFiles();

                DataSet objDataSet = DatabaseManager.Instance.FetchProductResourceTeacherSubmissionData(this._objProductViewModel.ID, LoginVM.Instance.UserName, "");//3rd Parameter will send ActionType
                for (int iCounter = 0; iCounter < objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows.Count; iCounter++)
                {
                    // The status starts at 0 for every row, so a row with no temporary file gets
                    // "_TempFile_0" in its path.
                    iStatus = 0;
                    if (!objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["actionType"].ToString().ToUpper().Equals("DELETE"))
                    {
                        //actionType,fileCheckSum,fileLocalPath,objectID,pageTitle,productID,userID - for DB                        
                        Hashtable objHashtable = new Hashtable();
                        //Get TempFile - status for Audio
                        string strTempFilePrefix = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["pageTitle"].ToString() + "-" + objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["HotSpotID"].ToString() + "_TempFile_";
                        foreach (FileInfo objFileInfo in arrFileInfo)
                        {
                            // Because the prefix ends with "_TempFile_", hotspot 7 does not pick
                            // up files that belong to hotspot 70. For example, with page P2 and
                            // hotspot 7, "P2-7_TempFile_2" matches and "P2-70_TempFile_1" does
                            // not.
                            if (Path.GetFileNameWithoutExtension(objFileInfo.FullName).StartsWith(strTempFilePrefix, StringComparison.Ordinal))
                            {
                                // The highest number among the matching files becomes the status.
                                // Text left after removing the prefix that is not numeric throws
                                // into the catch.
                                iStatus = Math.Max(iStatus, Convert.ToInt32(Path.GetFileNameWithoutExtension(objFileInfo.FullName).Replace(strTempFilePrefix, "")));
                            }
                        }

                        // The ".wav" text is replaced by "_TempFile_<n>" plus the stored file's
                        // own extension.
                        objHashtable.Add("audioPath", @"file:///" + objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["fileLocalPath"].ToString().Replace("/", "\\").Replace(".wav", "_TempFile_" + iStatus + Path.GetExtension(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["fileLocalPath"].ToString())));
                        objHashtable.Add("checksum", objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["fileChecksum"].ToString());
                        // HotSpotID, objectID and productID must all convert to Int32, or the row
                        // aborts the whole payload.
                        objHashtable.Add("hotspotId", Convert.ToInt32(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["HotSpotID"]));
                        objHashtable.Add("object_id", Convert.ToInt32(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["objectID"]));
                        objHashtable.Add("page_title", objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["pageTitle"].ToString());
                        objHashtable.Add("product_id", Convert.ToInt32(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["productID"]));
                        objHashtable.Add("resourceName", objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["pageTitle"] + "-" + objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["HotSpotID"] + Path.GetExtension(objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["fileLocalPath"].ToString()));
                        string strStatus = objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["resourceStatus"].ToString();
                        // An empty resourceStatus is sent as STR_STATUS_NOT_SUBMIT, so every
                        // object carries a status.
                        strStatus = string.IsNullOrEmpty(strStatus) ? STR_STATUS_NOT_SUBMIT : strStatus;
                        objHashtable.Add("status", strStatus);
                        objHashtable.Add("userName", objDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCounter]["userID"].ToString());
                        
                        arrayList.Add(objHashtable);
                    }

                }
                string jsonResponse = JsonConvert.SerializeObject(arrayList);
                _strProductResourcesTecherSubmissionData = @"{""audio"":{""code"":200,""diagMessage"":""Success"",""pageLevelResponseSOList"":" + jsonResponse + "}}";
            }
            catch (Exception oException)
            {
                // On failure the field still gets a value: the bare JSON array of the rows built
                // so far, without the envelope the success path adds.
                _strProductResourcesTecherSubmissionData = JsonConvert.SerializeObject(arrayList);
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : PrepareProductResourceTeacherSubmissionJSON() " + oException.Message, oException.StackTrace, Config.WriteLog);
            }
        }

        #endregion

        #endregion

        #region handeling POST & RESPONSE For delete/upload product resource from server

        // Unblock Document Reader.
        private void UnblockReaderUI(bool bCloseBrowser)
        {
            // Copying the event to a local first means a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler<MReadBrowserEventArgs> objUnblockUIHandler = this.UnblockUI;
            if (objUnblockUIHandler != null)
            {
                MReadBrowserEventArgs args = new MReadBrowserEventArgs();
                // The argument tells the subscribers whether the browser should close as well as
                // be unblocked.
                args.CloseBrowser = bCloseBrowser;

                objUnblockUIHandler(this, args);
            }
        }

        #region Upload Classic Product resources
        /// <summary>
        /// Runs when an upload started by UploadProductResourceOnServer succeeds. It marks the
        /// local record as uploaded and then reports the item as done.
        /// </summary>
        private void OnUploadComplete(object sender, EventArgs e)
        {
            FileUploader objFileUploader = (FileUploader)sender;
            // Both handlers are detached whichever event fires, so each uploader reports at most
            // once.
            objFileUploader.UploadComplete -= OnUploadComplete;
            objFileUploader.UploadError -= OnUploadError;

            // The uploader returns the same hashtable and key it was built with, which is how the
            // resource being uploaded is found again.
            ProductResource objProductResource = (ProductResource)objFileUploader.Data[objFileUploader.Key];

            // An empty resource type is treated like "1". Paths are passed with forward slashes,
            // the same form the validation methods compare against.
            if (string.IsNullOrEmpty(objProductResource.ResourceType.ToString()) || objProductResource.ResourceType.Equals("1"))
            {
                DatabaseManager.Instance.UpdateOnProductResourceUploaded(objProductResource.UserID, objProductResource.ProductID, objProductResource.PageTitle, objProductResource.ActionType, objProductResource.ResourceType, objProductResource.FileLocalPath.Replace("\\", "/"), objProductResource.ObjectID.ToString());
            }
            else if (objProductResource.ResourceType.Equals("2"))
            {
                DatabaseManager.Instance.UpdateOnProductResourceTeacherSubmissionUploaded(objProductResource.UserID, objProductResource.ProductID, objProductResource.ActionType, objProductResource.ResourceType, objProductResource.FileLocalPath.Replace("\\","/"), objProductResource.ObjectID.ToString(), objProductResource.HotSpotID.ToString());
            }
            
            // Reporting happens on every path, including a resource type that matches neither
            // branch.
            OnProducteResourceDeletedOrUploaded();
        }

        /// <summary>
        /// A failed upload leaves the database untouched but is still reported, so the caller's
        /// count of pending items keeps moving.
        /// </summary>
        private void OnUploadError(object sender, EventArgs e)
        {
            FileUploader objFileUploader = (FileUploader)sender;
            objFileUploader.UploadComplete -= OnUploadComplete;
            objFileUploader.UploadError -= OnUploadError;

            OnProducteResourceDeletedOrUploaded();
        }
        /// <summary>
        /// Runs after a server delete succeeds. It removes the matching local record, and the
        /// finally block reports the item as done even if the database call throws.
        /// </summary>
        private void OnDeleteComplete(object sender, EventArgs e)
        {            
            try
            {
                FileDeleter objFileDeleter = (FileDeleter)sender;
                // Unlike upload completion, this choice tests whether HotSpotID is empty. A
                // resource with no hotspot is deleted as a product resource even if its type is
                // "2".
                if (string.IsNullOrEmpty(objFileDeleter.HotSpotID.ToString()) || objFileDeleter.ResourceType.Equals("1"))
                {
                    DatabaseManager.Instance.DeleteProductResource(LoginVM.Instance.UserName, objFileDeleter.ProductID, objFileDeleter.ObjectID, objFileDeleter.ResourceType, true, true);
                }
                else if (objFileDeleter.ResourceType.Equals("2"))
                {
                    DatabaseManager.Instance.DeleteProductResourceTeacherSubmission(LoginVM.Instance.UserName, objFileDeleter.ProductID, objFileDeleter.ObjectID, objFileDeleter.HotSpotID, objFileDeleter.ResourceType, true, true);
                }
            }
            catch (Exception oException)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : OnDeleteComplete() " + oException.Message, oException.StackTrace, Config.WriteLog);
            }
            finally
            {
                OnProducteResourceDeletedOrUploaded();
            }

        }
        /// <summary>
        /// Delete failures are not written to the database, but they are still reported so the
        /// overall count completes.
        /// </summary>
        private void OnDeleteError(object sender, EventArgs e)
        {
            OnProducteResourceDeletedOrUploaded();
        }

        /// <summary>
        /// Sends a server delete for one resource looked up in the hashtable by key. Type "1" and
        /// type "2" fill different URL templates and name the expected local file differently.
        /// </summary>
        private void DeleteProductResourceFromServer(Hashtable objHashTable, string strKey)
        {
            StringBuilder objStringBuilder = null;
            string strFileLocation = string.Empty;
            // Only resource types "1" and "2" are handled. Anything else leaves the builder null
            // and goes to the immediate report below.
            ProductResource objProductResource = ((ProductResource)objHashTable[strKey]);

            if (objProductResource.ResourceType.Equals("1"))
            {
                #region Audio Annotation Processing

                // The local file name is derived rather than read from the record:
                // "<pageTitle>.wav" for a product resource.
                strFileLocation = Config.ProductSessionDataPath + objProductResource.ProductID.ToString() + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\" + objProductResource.PageTitle.ToString() + ".wav";
                // The configured URL is a template, and each bracketed placeholder is replaced
                // with the resource's values and the login token.
                objStringBuilder = new StringBuilder(Config.ProductResourceDeleteURL);
                objStringBuilder.Replace("[PRODUCTID]", objProductResource.ProductID);
                objStringBuilder.Replace("[OBJECT_ID]", objProductResource.ObjectID);
                objStringBuilder.Replace("[TOKEN]", LoginVM.Instance.Token);
                objStringBuilder.Replace("[PAGE_TITLE]", objProductResource.PageTitle);
                objStringBuilder.Replace("[RESOURCE_TYPE]", objProductResource.ResourceType);
                objStringBuilder.Replace("[ACTION]", objProductResource.ActionType);
                objStringBuilder.Replace("[TOKEN]", LoginVM.Instance.Token);

                #endregion
            }
            else if (objProductResource.ResourceType.Equals("2"))
            {
                #region Audio Teacher Submission Processing

                // For a teacher submission the file name also carries the hotspot:
                // "<pageTitle>-<HotSpotID>.wav".
                strFileLocation = Config.ProductSessionDataPath + objProductResource.ProductID.ToString() + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\" + objProductResource.PageTitle.ToString() + "-" + objProductResource.HotSpotID + ".wav";
                objStringBuilder = new StringBuilder(Config.ProductResourceTeacherSubmissionURL);
                objStringBuilder.Replace("[PRODUCTID]", objProductResource.ProductID);
                objStringBuilder.Replace("[OBJECT_ID]", objProductResource.ObjectID);
                objStringBuilder.Replace("[HOT_SPOT_ID]", objProductResource.HotSpotID);
                objStringBuilder.Replace("[PAGE_TITLE]", objProductResource.PageTitle);
                objStringBuilder.Replace("[RESOURCE_TYPE]", objProductResource.ResourceType);
                objStringBuilder.Replace("[ACTION]", objProductResource.ActionType);
                objStringBuilder.Replace("[TOKEN]", LoginVM.Instance.Token);

                #endregion
            }

            // A deleter is created only when a known resource type produced both a URL and a file
            // path; any other entry is counted as done at once, so the sync still completes.
            if (objStringBuilder != null && !string.IsNullOrEmpty(strFileLocation))
            {
                FileDeleter objFileDeleter = new FileDeleter(objStringBuilder.ToString(), objProductResource.ObjectID, objProductResource.HotSpotID, objProductResource.ResourceType, strFileLocation, objProductResource.ProductID.ToString());
                objFileDeleter.DeleteComplete += OnDeleteComplete;
                objFileDeleter.DeleteError += OnDeleteError;
                objFileDeleter.DeleteFile();
            }
            else
            {
                OnProducteResourceDeletedOrUploaded();
            }

        }

        /// <summary>
        /// Uploads one resource if its local file exists. If the file is missing, the local record
        /// is deleted through the database manager instead and the item is reported as done without
        /// contacting the server.
        /// </summary>
        private void UploadProductResourceOnServer(Hashtable objHashTable, string strKey)
        {
            StringBuilder objStringBuilder = null;

            ProductResource objProductResource = ((ProductResource)objHashTable[strKey]);

            if (objProductResource.ResourceType.Equals("1"))
            {
                #region Audio Annotation Processing
                // The existence check uses the stored path as it is, before any slash conversion.
                if (System.IO.File.Exists(objProductResource.FileLocalPath))
                {
                    objStringBuilder = new StringBuilder(Config.ProductResourceUploadURL);
                    objStringBuilder.Replace("[PRODUCTID]", objProductResource.ProductID);
                    objStringBuilder.Replace("[OBJECT_ID]", objProductResource.ObjectID);
                    objStringBuilder.Replace("[PAGE_TITLE]", objProductResource.PageTitle);
                    objStringBuilder.Replace("[RESOURCE_TYPE]", objProductResource.ResourceType);
                    objStringBuilder.Replace("[ACTION]", objProductResource.ActionType);
                    objStringBuilder.Replace("[TOKEN]", LoginVM.Instance.Token);
                }
                else //Update the Record
                {
                    // The flag pair used here differs from the ones in the validation and
                    // delete-complete paths, and what each flag does is decided inside
                    // DatabaseManager.
                    DatabaseManager.Instance.DeleteProductResource(LoginVM.Instance.UserName, this._objProductViewModel.ID, objProductResource.ObjectID, objProductResource.ResourceType, false, true);//DELETE FALSE
                }

                #endregion
            }
            else if (objProductResource.ResourceType.Equals("2"))
            {
                #region Audio Teacher Submission Processing
                if (System.IO.File.Exists(objProductResource.FileLocalPath))
                {
                    // The teacher-submission template also takes the hotspot ID and the submission
                    // status.
                    objStringBuilder = new StringBuilder(Config.ProductResourceTeacherSubmissionUploadURL);
                    objStringBuilder.Replace("[PRODUCTID]", objProductResource.ProductID);
                    objStringBuilder.Replace("[OBJECT_ID]", objProductResource.ObjectID);
                    objStringBuilder.Replace("[PAGE_TITLE]", objProductResource.PageTitle);
                    objStringBuilder.Replace("[RESOURCE_TYPE]", objProductResource.ResourceType);
                    objStringBuilder.Replace("[ACTION]", objProductResource.ActionType);
                    objStringBuilder.Replace("[TOKEN]", LoginVM.Instance.Token);
                    objStringBuilder.Replace("[HOT_SPOT_ID]", objProductResource.HotSpotID);
                    objStringBuilder.Replace("[STATUS]", objProductResource.Status);
                }
                else //Update the Record
                {
                    DatabaseManager.Instance.DeleteProductResourceTeacherSubmission(LoginVM.Instance.UserName, this._objProductViewModel.ID, objProductResource.ObjectID, objProductResource.HotSpotID, objProductResource.ResourceType, false, true);//DELETE FALSE
                }
                #endregion
            }
            //Start Uploading
            if (objStringBuilder != null)
            {
                // The upload is sent as "audio/x-wav" from the path with backslashes. The
                // hashtable and key are handed over so that OnUploadComplete can find the resource
                // again.
                FileUploader objFileUploader = new FileUploader(objStringBuilder.ToString(), objProductResource.FileLocalPath.Replace("/", "\\"), "audio/x-wav", objHashTable, strKey);
                objFileUploader.UploadComplete += OnUploadComplete;
                objFileUploader.UploadError += OnUploadError;
                // Handlers are attached before Upload is called, so an upload that finishes at
                // once is still seen.
                objFileUploader.Upload();
            }
            else
            {
                // Nothing to upload (file missing or unknown type): counted as done at once.
                OnProducteResourceDeletedOrUploaded();
            }

        }
		#endregion

		#endregion

		#endregion

		#endregion
    }
}
