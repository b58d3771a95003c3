/*
 * Handles a product's user resources and its audio recording and playback in a reader.
 * SyncProductResources is the entry point. Depending on read-only mode, the user type and the
 * config flags, it blocks the reader UI and collects pending resource rows from the database into
 * a hashtable keyed "1".."n". It then either uploads or deletes those rows on the server, requests
 * resource info from the service, or prepares JSON and unblocks the UI. SendProductResourcesData
 * later hands the buffered resource and teacher-submission payloads to the reader through
 * InvokeReaderMethodWithProductResourceData, guarded by _bProductResourcesDataSent. Recording
 * captures microphone input into a WAV file with NAudio, and playback drives a WPF MediaPlayer on
 * the UI dispatcher and reports each action's status as JSON to a response function.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Data;
using System.IO;

using Ionic.Zip;
using NAudio.Wave;

using evranex.com.utils;
using evranex.com.magic.vo;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vm.externalComponents;
using System.Windows.Threading;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Class to manage handling of product resources
    /// </summary>
    public partial class ProductResourcesManager
    {
        /// <summary>
        /// Send product resources data to flash
        ///
        ///</summary>
        private void SendProductResourcesData()
        {
            // Once a send has happened in the current sync, any payload arriving later is dropped
            // rather than sent, so the reader gets data at most once until SyncProductResources
            // resets the flag.
            if (_bProductResourcesDataSent == true)
            {
                ProductResourcesDataResponseMethod = string.Empty;
                _strProductResourcesData = string.Empty;

                ProductResourcesTeacherSubmissionDataResponseMethod = string.Empty;
                _strProductResourcesTecherSubmissionData = string.Empty;

                return;
            }

            // bSyncData is true only for the three learner user types and only outside read-only
            // mode; it decides whether the reader must wait for the resource JSON before anything
            // is sent.
            Boolean bSyncData = false;

            if (Config.ReadOnlyMode == false)
            {
                bSyncData = LoginVM.Instance.UserTypeInJSON.Equals("LEARNER") || LoginVM.Instance.UserTypeInJSON.Equals("IND_LEARNER") || LoginVM.Instance.UserTypeInJSON.Equals("IND_USER");
            }
            //Both JSON and Teacher submission data are present
            if (string.IsNullOrEmpty(ProductResourcesDataResponseMethod) == false &&
                !string.IsNullOrEmpty(_strProductResourcesData) &&
                !string.IsNullOrEmpty(ProductResourcesTeacherSubmissionDataResponseMethod) &&
                !string.IsNullOrEmpty(_strProductResourcesTecherSubmissionData))
            {
                // Both payloads go through one event args object, resource data first, then
                // teacher-submission data, and each pair of fields is cleared right after its own
                // send; with no handler attached nothing is sent and the flag stays false, but the
                // UI is still unblocked.
                if (null != InvokeReaderMethodWithProductResourceData)
                {
                    ProductResourceEventArgs objProductResourceEventArgs = new ProductResourceEventArgs();

                    objProductResourceEventArgs.Data = _strProductResourcesData;
                    objProductResourceEventArgs.ResponseFunction = ProductResourcesDataResponseMethod;

                    InvokeReaderMethodWithProductResourceData(this, objProductResourceEventArgs);

                    ProductResourcesDataResponseMethod = string.Empty;
                    _strProductResourcesData = string.Empty;

                    objProductResourceEventArgs.Data = _strProductResourcesTecherSubmissionData;
                    objProductResourceEventArgs.ResponseFunction = ProductResourcesTeacherSubmissionDataResponseMethod;

                    InvokeReaderMethodWithProductResourceData(this, objProductResourceEventArgs);

                    ProductResourcesTeacherSubmissionDataResponseMethod = string.Empty;
                    _strProductResourcesTecherSubmissionData = string.Empty;

                    _bProductResourcesDataSent = true;

                }

                // The false argument is the variant used while a product stays open; the true
                // variant appears only on paths where objProductVM is null.
                UnblockReaderUI(false);
            }
            //Teacher Submission data is present and user is not a LEARNER or "SyncProductResources" is false
            else if ((bSyncData == false || Config.SyncProductResources == false) &&
                string.IsNullOrEmpty(ProductResourcesTeacherSubmissionDataResponseMethod) == false &&
                !string.IsNullOrEmpty(_strProductResourcesTecherSubmissionData))
            {
                // Here the resource JSON is not expected, because the user is not a learner type
                // or resource sync is off, so the teacher-submission data is sent on its own.
                if (null != InvokeReaderMethodWithProductResourceData)
                {
                    ProductResourceEventArgs objProductResourceEventArgs = new ProductResourceEventArgs();

                    objProductResourceEventArgs.Data = _strProductResourcesTecherSubmissionData;
                    objProductResourceEventArgs.ResponseFunction = ProductResourcesTeacherSubmissionDataResponseMethod;

                    InvokeReaderMethodWithProductResourceData(this, objProductResourceEventArgs);

                    ProductResourcesTeacherSubmissionDataResponseMethod = string.Empty;
                    _strProductResourcesTecherSubmissionData = string.Empty;

                    _bProductResourcesDataSent = true;

                }

                UnblockReaderUI(false);
            }
            //JSON data is present and "SyncProductResourcesTeacherSubmission" is false
            else if (string.IsNullOrEmpty(ProductResourcesDataResponseMethod) == false &&
                !string.IsNullOrEmpty(_strProductResourcesData) &&
                Config.SyncProductResourcesTeacherSubmission == false)
            {
                // This is the mirror case: teacher-submission sync is off, so the resource JSON is
                // sent without waiting for teacher data.
                if (null != InvokeReaderMethodWithProductResourceData)
                {
                    ProductResourceEventArgs objProductResourceEventArgs = new ProductResourceEventArgs();

                    objProductResourceEventArgs.Data = _strProductResourcesData;
                    objProductResourceEventArgs.ResponseFunction = ProductResourcesDataResponseMethod;

                    InvokeReaderMethodWithProductResourceData(this, objProductResourceEventArgs);

                    ProductResourcesDataResponseMethod = string.Empty;
                    _strProductResourcesData = string.Empty;

                    _bProductResourcesDataSent = true;
                }

                UnblockReaderUI(false);
            }
            //user is not a LEARNER or "SyncProductResources" is false, and "SyncProductResourcesTeacherSubmission" is false
            else if ((bSyncData == false || Config.SyncProductResources == false) &&
                Config.SyncProductResourcesTeacherSubmission == false)
            {
                // Neither payload is expected, so the UI is simply unblocked. Example: a learner
                // with both syncs on who has so far received only the resource JSON fails all four
                // tests and returns with the UI still blocked, until a later call brings the
                // teacher data.
                UnblockReaderUI(false);
            }

        }

        /// <summary>
        /// Returns true only if the writer was created and capture started; strFilePath is joined
        /// to strFileName without a separator, so it must already end with one.
        /// </summary>
        private Boolean OnStartRecordingAudio(string strFilePath, string strFileName)
        {
            Boolean bResult = false;

            try
            {
                _objWaveInSource = new WaveIn();
                // The format is 44100 Hz mono, and this NAudio constructor uses 16-bit samples;
                // the writer below copies the same format so its header matches the captured
                // bytes.
                _objWaveInSource.WaveFormat = new WaveFormat(44100, 1);
                // The handler must be attached before StartRecording, since every captured buffer
                // reaches the file only through waveSource_DataAvailable.
                _objWaveInSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);

                if (!string.IsNullOrEmpty(strFilePath))
                {
                    // The directory is created only when a path is given; with an empty path, the
                    // file name resolves against the process's current directory.
                    CommonUtil.createDirectory(strFilePath);
                }

                // The writer is created before capture starts, so the first DataAvailable callback
                // already finds a non-null _objWaveFile.
                _objWaveFile = new WaveFileWriter(strFilePath + strFileName, _objWaveInSource.WaveFormat);
                _objWaveInSource.StartRecording();

                bResult = true;
            }
            catch (Exception ex)
            {
                // On any failure, capture is stopped and released, the error is logged, and false
                // is returned.
                OnStopRecordingAudio();

                HandleException.ExceptionLogging(Config.LogFile, "OnStartRecordingAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

            return bResult;
        }

        private void OnStopRecordingAudio()
        {
            try
            {
                // Only the capture source is released here; the writer _objWaveFile is disposed in
                // waveSource_RecordingStopped.
                _objWaveInSource.StopRecording();
                _objWaveInSource.Dispose();

                _objWaveInSource = null;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnStopRecordingAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (_objWaveFile != null)
            {
                // Only BytesRecorded bytes are valid in the buffer; flushing after each write
                // keeps the file and its WAV header current on disk while recording goes on.
                _objWaveFile.Write(e.Buffer, 0, e.BytesRecorded);
                _objWaveFile.Flush();
            }
        }

        void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            // OnStopRecordingAudio normally disposes and clears the source already, so the null
            // check below acts only if that call failed before clearing the field; disposing the
            // writer finalizes the WAV file.
            OnStopRecordingAudio();

            if (_objWaveInSource != null)
            {
                _objWaveInSource.Dispose();
                _objWaveInSource = null;
            }

            if (_objWaveFile != null)
            {
                _objWaveFile.Dispose();
                _objWaveFile = null;
            }
        }

        /// <summary>
        /// For each recording that is not itself a temp copy, makes a copy named
        /// name_TempFile_N.wav, where N is one past the counter taken from a matching temp copy.
        /// </summary>
        private void CreateTempFiles(String strProductID)
        {
            string strProductSessionPath = string.Empty;

            if (Config.ReadOnlyMode == true)
            {
                // In read-only mode, recordings live under the common documents NFR folder, the
                // same folder DeleteAudioFolder removes.
                strProductSessionPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)+@"\NFR\";
            }
            else
            {
                strProductSessionPath = Config.ProductSessionDataPath;
            }

            if (Directory.Exists(strProductSessionPath + strProductID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\") == false)
            {
                //If it doesn't exists, create
                Directory.CreateDirectory(strProductSessionPath + strProductID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\");
            }

            DirectoryInfo objDirectoryInfoProductSession = new DirectoryInfo(strProductSessionPath + strProductID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\");
            // The file list is captured once, so copies made during the loop are never copied
            // again and never affect the counters.
            FileInfo[] objFileInfoArray = objDirectoryInfoProductSession.GetFiles();

            foreach (FileInfo objFileInfo in objFileInfoArray)
            {
                if (Path.GetFileNameWithoutExtension(objFileInfo.FullName).Contains("_TempFile_") == false)
                {
                    try
                    {
                        int iCount = 0;
                        foreach (FileInfo objTempFileInfo in objFileInfoArray)
                        {
                            // Matching is by substring of the name without extension, so any temp
                            // file whose name contains the recording's name counts as a match.
                            bool bNameMatches = Path.GetFileNameWithoutExtension(objTempFileInfo.FullName).Contains(Path.GetFileNameWithoutExtension(objFileInfo.FullName));
                            if (Path.GetFileNameWithoutExtension(objTempFileInfo.FullName).Contains("_TempFile_"))
                            {
                                if (bNameMatches)
                                {
                                    // Example: for rec.wav and rec_TempFile_2.wav, removing "rec"
                                    // and then "_TempFile_" leaves "2", so iCount is 2. With
                                    // several matches, the last one in the enumeration wins, and a
                                    // non-numeric remainder throws, which skips this file.
                                    iCount = Convert.ToInt32(Path.GetFileNameWithoutExtension(objTempFileInfo.FullName).Replace(Path.GetFileNameWithoutExtension(objFileInfo.FullName), "").Replace("_TempFile_", "").Replace("wav", ""));
                                }
                            }
                        }
                        // The counter is incremented inline, so the example above copies to
                        // rec_TempFile_3.wav. If the path has no lowercase ".wav", the destination
                        // equals the source, File.Copy throws, and the empty catch skips the file.
                        File.Copy(objFileInfo.FullName, objFileInfo.FullName.Replace(".wav", "_TempFile_" + (iCount = iCount + 1) + ".wav"));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Removes every file whose name contains "_TempFile_" from the user's AudioRecordings
        /// folder under Config.ProductSessionDataPath; the per-file catch lets one locked file not
        /// stop the rest.
        /// </summary>
        private void DeleteTempFiles(String strProductID)
        {
            try
            {

                if (Directory.Exists(Config.ProductSessionDataPath + strProductID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\"))
                {
                    DirectoryInfo objDirectoryInfoProductSession = new DirectoryInfo(Config.ProductSessionDataPath + strProductID + @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\");
                    FileInfo[] objFileInfoArray = objDirectoryInfoProductSession.GetFiles();

                    foreach (FileInfo objFileInfo in objFileInfoArray)
                    {
                        if (Path.GetFileNameWithoutExtension(objFileInfo.FullName).Contains("_TempFile_") == true)
                        {
                            try
                            {
                                File.Delete(objFileInfo.FullName);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : DeleteTempFiles() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Check product reources, which needs to send to server from databsae
        /// </summary>
        private void CheckProductResources()
        {
            try
            {
                // The rows are kept in the shared field _objDataRowCollection, which
                // CheckProductResourcesTeacherSubmission later overwrites with its own rows.
                DataSet ds = DatabaseManager.Instance.FetchProductResourceData(_strProductID, LoginVM.Instance.UserName, "false");

                _objDataRowCollection = ds.Tables["AnnotationFilesData"].Rows;

                // Rows are queued only when the network is available; offline, the hashtable stays
                // empty and CheckForUplaodProcess takes one of its other branches.
                if (Network.IsAvailable == true)
                {
                    DataRow objDataRow;
                    ProductResource objProductResource;

                    String strIndex;

                    for (int iIndex = 0; iIndex < _objDataRowCollection.Count; iIndex++)
                    {
                        objDataRow = _objDataRowCollection[iIndex];

                        objProductResource = new ProductResource();

                        objProductResource.UserID = objDataRow["userID"].ToString().Trim();
                        objProductResource.ProductID = objDataRow["productID"].ToString().Trim();
                        objProductResource.PageTitle = objDataRow["pageTitle"].ToString().Trim();
                        objProductResource.ActionType = objDataRow["actionType"].ToString().Trim();
                        objProductResource.ResourceType = objDataRow["resourceType"].ToString().Trim();
                        objProductResource.FileLocalPath = objDataRow["fileLocalPath"].ToString().Trim();
                        objProductResource.ObjectID = objDataRow["objectID"].ToString().Trim();

                        // Keys are the strings "1".."n" because UploadProductResources looks
                        // entries up by the same sequence; Hashtable.Add throws on a duplicate
                        // key, so this numbering needs the empty table that SyncProductResources
                        // creates.
                        strIndex = (iIndex + 1).ToString();

                        _objHashtableToUploadResources.Add(strIndex, objProductResource);                        
                    }
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : CheckProductResources() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Check product reources, which needs to send to server from databsae
        /// </summary>
        private void CheckProductResourcesTeacherSubmission()
        {
            try
            {
                DataSet ds = DatabaseManager.Instance.FetchProductResourceTeacherSubmissionData(_strProductID, LoginVM.Instance.UserName, "false");

                _objDataRowCollection = ds.Tables["AnnotationFilesDataTeacherSubmission"].Rows;

                if (Network.IsAvailable == true)
                {
                    DataRow objDataRow;
                    ProductResource objProductResource;

                    String strIndex;

                    for (int iIndex = 0; iIndex < _objDataRowCollection.Count; iIndex++)
                    {
                        objDataRow = _objDataRowCollection[iIndex];

                        objProductResource = new ProductResource();

                        objProductResource.UserID = objDataRow["userID"].ToString().Trim();
                        objProductResource.ProductID = objDataRow["productID"].ToString().Trim();
                        objProductResource.PageTitle = objDataRow["pageTitle"].ToString().Trim();
                        objProductResource.ActionType = objDataRow["actionType"].ToString().Trim();
                        objProductResource.ResourceType = objDataRow["resourceType"].ToString().Trim();
                        objProductResource.FileLocalPath = objDataRow["fileLocalPath"].ToString().Trim();
                        objProductResource.ObjectID = objDataRow["objectID"].ToString().Trim();
                        // Teacher-submission rows also carry HotSpotID and resourceStatus, which
                        // the plain resource rows do not set.
                        objProductResource.HotSpotID = objDataRow["HotSpotID"].ToString().Trim();
                        objProductResource.Status = objDataRow["resourceStatus"].ToString().Trim();

                        // Keys continue from the current count, so teacher rows follow any
                        // resource rows: three resource rows take "1" to "3", and the first
                        // teacher row gets "4".
                        strIndex = (_objHashtableToUploadResources.Count + 1).ToString();

                        _objHashtableToUploadResources.Add(strIndex, objProductResource);
                    }
                }
            }
            catch (Exception e)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : CheckProductResources() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Upload product reources on the server
        /// </summary>
        private void UploadProductResources()
        {
            // Both counters are reset before any request is made, with the total fixed at the
            // number of queued entries.
            _iTotalProductResourcesUploaded = 0;

            ProductResource objProductResource = null;

            _iTotalProductResourcesToUpload = _objHashtableToUploadResources.Count;

            String strIndex;

            // The walk relies on keys running contiguously from "1"; a missing key would yield
            // null and fail on ActionType.
            for (int iIndex = 0; iIndex < _iTotalProductResourcesToUpload; iIndex++)
            {
                strIndex = (iIndex + 1).ToString();

                objProductResource = (ProductResource)_objHashtableToUploadResources[strIndex];

                // A case-insensitive "DELETE" action removes the resource from the server, and any
                // other action uploads it; both calls get the whole table plus the key.
                if (objProductResource.ActionType.ToUpper().Equals("DELETE"))
                {
                    DeleteProductResourceFromServer(_objHashtableToUploadResources, strIndex);
                }
                else
                {
                    UploadProductResourceOnServer(_objHashtableToUploadResources, strIndex);
                }

            }
        }   
     
        /// <summary>
        /// Branch order: queued items with network are uploaded; otherwise an open product with
        /// network requests the learner resource info or the teacher-submission info; a closed
        /// product deletes temp copies and unblocks with true; an open product offline prepares
        /// JSON and unblocks with false.
        /// </summary>
        private void CheckForUplaodProcess(ProductViewModel objProductVM,Boolean bGetProductResources)
        {
            if (_objHashtableToUploadResources.Count > 0 && Network.IsAvailable == true)
            {
                UploadProductResources();
            }
            else if (objProductVM != null && Network.IsAvailable == true)
            {
                if (bGetProductResources == true)
                {
                    // This uses the _objProductViewModel field rather than the parameter;
                    // SyncProductResources sets the field to the same object just before calling.
                    ServiceManager.Instance.GetProductResourcesInfo(_objProductViewModel.ID, LoginVM.Instance.Token);
                }
                else
                {
                    ServiceManager.Instance.GetProductResourcesSubmitToTeacherInfo(_objProductViewModel.ID, LoginVM.Instance.Token, LoginVM.Instance.UserName);
                }
            }
            else if (objProductVM == null)
            {
                DeleteTempFiles(_strProductID);

                UnblockReaderUI(true);
            }
            else
            {
                PrepareJSON();

                UnblockReaderUI(false);
            }
        }

        /// <summary>
        /// Maps an action name, case-insensitively, to the word reported in diagMessage; "Pause"
        /// gives "paused", and an unknown action gives an empty string.
        /// </summary>
        private String ResponseMessage(String strAction)
        {
            String strDiagMessage = string.Empty;

            if (strAction.ToLower().Equals("play") == true)
            {
                strDiagMessage = "playing";
            }
            else if (strAction.ToLower().Equals("pause") == true)
            {
                strDiagMessage = "paused";
            }
            else if (strAction.ToLower().Equals("replay") == true)
            {
                strDiagMessage = "replaying";
            }
            else if (strAction.ToLower().Equals("stop") == true)
            {
                strDiagMessage = "stopped";
            }
            else if (strAction.ToLower().Equals("end") == true)
            {
                strDiagMessage = "ended";
            }
            else if (strAction.ToLower().Equals("reset") == true)
            {
                strDiagMessage = "reset";
            }
            else if (strAction.ToLower().Equals("stopcurrent") == true)
            {
                strDiagMessage = "stopcurrent";
            }

            return strDiagMessage;
        }

        private void PlayPauseAudio(String strFile, String strAction, String strResponseFunction)
        {
            Boolean bSuccess = true;
            String strDiagMessage = string.Empty;
            try
            {
                strDiagMessage = ResponseMessage(strAction);
                // MediaPlayer is bound to the thread that creates it, so all player work runs
                // synchronously on the UI dispatcher; exceptions thrown there come back through
                // Invoke to the catch below.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    switch (strAction.ToLower())
                    {
                        case "play":
                        case "reset":
                            // Play and reset always close any current player before starting a new
                            // one, so with an empty file name they just stop playback.
                            if (objMediaPlayer != null)
                            {
                                objMediaPlayer.MediaEnded -= new EventHandler(background_MediaEnded);
                                objMediaPlayer.Close();
                                objMediaPlayer = null;
                            }
                            if (string.IsNullOrEmpty(strFile) == false)
                            {
                                objMediaPlayer = new MediaPlayer();
                                // new Uri needs an absolute path or URI; a relative path throws,
                                // which turns into the 404 response.
                                objMediaPlayer.Open(new Uri(strFile));
                                objMediaPlayer.Play();
                                objMediaPlayer.MediaEnded += new EventHandler(background_MediaEnded);
                            }
                            break;
                        case "replay":
                            if (objMediaPlayer != null)
                            {
                                objMediaPlayer.Play();
                                // Replay resumes the existing player and re-attaches the end
                                // handler that pause removed.
                                objMediaPlayer.MediaEnded += new EventHandler(background_MediaEnded);
                            }
                            break;

                        case "pause":
                            if (objMediaPlayer != null)
                            {
                                objMediaPlayer.Pause();
                                // Removing a newly constructed delegate works because delegates
                                // compare equal by target and method.
                                objMediaPlayer.MediaEnded -= new EventHandler(background_MediaEnded);
                            }
                            break;
                        case "stopcurrent":
                        case "end":
                        case "stop":
                            if (objMediaPlayer != null)
                            {
                                // Resetting the resource type to 0 makes OnPlayComplete ignore any
                                // later end notification.
                                _iPlayAudioResourceType = 0;
                                objMediaPlayer.Stop();
                                objMediaPlayer.MediaEnded -= new EventHandler(background_MediaEnded);
                                objMediaPlayer.Close();
                                objMediaPlayer = null;
                            }
                            break;
                    }
                });                  
            }
            catch (Exception)
            {
                bSuccess = false;
            }
            finally
            {
                // The response is sent in finally, so a caller that named a response function
                // always gets a reply: code 200 with the diag word, or 404 "Failure" if anything
                // threw.
                if (string.IsNullOrEmpty(strResponseFunction) == false)
                {                    
                    if (InvokeReaderMethodWithProductResourceData != null)
                    {
                        evranex.com.magic.events.ProductResourceEventArgs objProductResourceEventArgs = new evranex.com.magic.events.ProductResourceEventArgs();
                        if (bSuccess)
                        {
                            // Example: the action "stop" produces
                            // {"object":{"code":200,"diagMessage":"stopped"}}.
                            objProductResourceEventArgs.Data = "{\"object\":{\"code\":200,\"diagMessage\":\"" + strDiagMessage + "\"}}";
                        }
                        else
                        {
                            objProductResourceEventArgs.Data = "{\"object\":{\"code\":404,\"diagMessage\":\"Failure\"}}";
                        }
                        objProductResourceEventArgs.ResponseFunction = strResponseFunction;
                        InvokeReaderMethodWithProductResourceData(this, objProductResourceEventArgs);
                    }
                }

            }
        }

        void background_MediaEnded(object sender, EventArgs e)
        {
            // Fires when playback reaches the end of the file; the handler is attached only after
            // play or replay and removed on pause or stop.
            OnPlayComplete();
        }

        private void OnPlayComplete()
        {
            // Resource type 1 or 2 selects which response function is told about the end; sending
            // "end" stops and closes the player and resets the type to 0, and any other type does
            // nothing.
            if (_iPlayAudioResourceType.Equals(1))
            {
                PlayPauseAudio(string.Empty, "end".ToLower(), "sapphirePageLevelManipulateRecording");
            }
            else if (_iPlayAudioResourceType.Equals(2))
            {
                PlayPauseAudio(string.Empty, "end".ToLower(), "sapphireSubmittedManipulateRecording");
            }
        }

        private void DeleteAudioFolder()
        {
            try
            {
                // Recursively deletes the whole read-only recording folder; errors are ignored, so
                // a locked file leaves the folder partly in place.
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\NFR"))
                {
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\NFR", true);
                }
            }
            catch { }
        }

        public void SyncProductResources(String strProductID, ProductViewModel objProductVM)
        {
            try
            {               
                //Don't send product resources, from reader when opened in read only mode, just close and return
                if (Config.ReadOnlyMode == true || Config.ReadOnlyModeDebug)
                {
                    if (objProductVM == null)
                    {
                        UnblockReaderUI(true);                        
                        DeleteAudioFolder();
                        return;
                    }
                }

                if (Config.ReadOnlyMode == true || Config.ReadOnlyModeDebug)
                {
                    if (objProductVM != null)
                    {
                        _strProductID = strProductID;
                        _objProductViewModel = objProductVM;
                        DeleteAudioFolder();
                        return;
                    }
                }

                // This resets the once-per-sync guard so SendProductResourcesData can deliver this
                // sync's payloads.
                _bProductResourcesDataSent = false;

                // Infform MReader to hide the UI 
                MReadManager.Instance.BlockReaderUI();
                               
                // A fresh table for each sync lets the key numbering start at "1" again.
                _objHashtableToUploadResources = new Hashtable();

                // These are the same user types as bSyncData; no read-only check is needed here
                // because read-only mode returned above.
                Boolean bGetProductResources = LoginVM.Instance.UserTypeInJSON.Equals("LEARNER") || LoginVM.Instance.UserTypeInJSON.Equals("IND_LEARNER") || LoginVM.Instance.UserTypeInJSON.Equals("IND_USER");

                if (bGetProductResources == true && Config.SyncProductResources == true)
                {
                    _strProductID = strProductID;
                    _objProductViewModel = objProductVM;

                    CheckProductResources();
                    
                    if (Config.SyncProductResourcesTeacherSubmission == true)
                    {
                        CheckProductResourcesTeacherSubmission();
                    }

                    // True selects the learner resource-info request in CheckForUplaodProcess, and
                    // false selects the teacher-submission request.
                    CheckForUplaodProcess(objProductVM,true);
                }
                else if (Config.SyncProductResourcesTeacherSubmission == true)
                {
                    _strProductID = strProductID;
                    _objProductViewModel = objProductVM;

                    CheckProductResourcesTeacherSubmission();   
                
    
                    CheckForUplaodProcess(objProductVM,false);
                }
                else
                {                    
                    if (objProductVM == null)
                    {                        
                        // strProductID is not stored in this branch, so the temp files deleted
                        // belong to the _strProductID kept from an earlier call.
                        DeleteTempFiles(_strProductID);

                        UnblockReaderUI(true);                        
                    }
                    else if(objProductVM != null)
                    {
                        _strProductID = strProductID;
                        _objProductViewModel = objProductVM;                        

                        PrepareJSON();

                        UnblockReaderUI(false);
                    }
                }

                // The table is released once the calls above return; UploadProductResources
                // already passed it to the per-entry calls as an argument.
                _objHashtableToUploadResources = null;
            }           
            catch (Exception e)
            {
                // On error, the UI is unblocked only outside read-only mode, with true for a
                // closing product and false for an open one, and the exception is then logged.
                if (objProductVM == null && Config.ReadOnlyMode == false)
                {
                    DeleteTempFiles(_strProductID);
                    UnblockReaderUI(true);
                }
                else if (objProductVM != null && Config.ReadOnlyMode == false)
                {
                    UnblockReaderUI(false);
                }            

                HandleException.ExceptionLogging(evranex.com.magic.config.Config.LogFile, "ProductResourcesManager : SyncProductResources() " + e.Message, e.StackTrace, Config.WriteLog);
            }
        }
    }
}
