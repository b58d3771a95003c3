/*
 * Ends an audio recording for a page or a hotspot and answers the caller through an event.
 * StopRecording parses the JSON request and picks a recordings folder by read-only mode. It builds
 * a temp and a target file name from the page title, the hotspot id and the counter _iCount. It
 * then updates or inserts the database record, checks both paths with IsRecordingFileInFolder, and
 * swaps the temp clip into the target name. Its finally block always raises
 * InvokeReaderMethodWithProductResourceData with a status string, as long as parsing succeeded.
 */
using System;
using System.Data;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.utils;
using Newtonsoft.Json;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
/// <summary>
/// Finishes a recording: stops capture, copies the numbered temp clip over the page or hotspot
/// clip, records it in the database unless read-only, and always raises InvokeReaderMethodWithProductResourceData
/// with a JSON status for responseFunction.
/// </summary>
public void StopRecording(string strData)
        {
            string strTempAudioFileName = string.Empty;
            string strAudioFilePath = string.Empty;
            string strSourceAudioFileName = string.Empty;
            // Together with bIsSaved, this picks the status in the finally block: 200 needs both
            // true, false here gives 202, and any other mix gives 404.
            bool bSaveRequested = false;
            bool bIsSaved = false;
            string strPath = string.Empty;


            // This parse runs before the try block, so a malformed strData throws to the caller
            // and no event is raised.
            dynamic jsonObjData = JsonConvert.DeserializeObject(strData);

            try
            {
                if (Config.ReadOnlyMode)
                {
                    // The read-only folder is shared under Common Documents and has no user name
                    // segment, so every user of a product ID resolves to the same folder.
                    strPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\NFR\\";
                    strAudioFilePath = strPath + _objProductViewModel.ID + "\\UserData\\AudioRecordings\\";
                }
                else
                {
                    strPath = Config.ProductSessionDataPath;
                    strAudioFilePath = strPath + _objProductViewModel.ID + "\\UserData\\" + LoginVM.Instance.UserName + "\\AudioRecordings\\";
                }
                // This is called with no sender or event args, ahead of any file work below.
                waveSource_RecordingStopped(null, null);
                bSaveRequested = jsonObjData.save;
                // A resourceType of 1 names a page clip, and 2 names a hotspot clip. Any other
                // value leaves both names empty, so no file matches and nothing is written.
                if (jsonObjData.resourceType.Value.Equals(1))
                {
                    // For example, pageTitle "Intro" with _iCount 3 gives the temp name
                    // "Intro_TempFile_3.wav" and the target name "Intro.wav".
                    strTempAudioFileName = jsonObjData.pageTitle + "_TempFile_" + _iCount + "." + "wav";
                    strSourceAudioFileName = jsonObjData.pageTitle + "." + "wav";
                    if (Config.ReadOnlyMode == true)
                    {
                        // Read-only mode marks the clip as saved without touching the database, so
                        // the insert block below is skipped.
                        bIsSaved = true;
                    }
                    else
                    {
                        DataSet loadDataSet = DatabaseManager.Instance.FetchProductResources(LoginVM.Instance.UserName, _objProductViewModel.ID, jsonObjData.objectID.ToString(), jsonObjData.pageTitle.ToString(), jsonObjData.resourceType.ToString());
                        // Each fetched row repeats the same update call, so bIsSaved ends up with
                        // the result of the last call. With zero rows it stays false, which lets
                        // the insert below run.
                        for (int iCount = 0; iCount < loadDataSet.Tables["AnnotationFilesData"].Rows.Count; iCount++)
                        {
                            string action = loadDataSet.Tables["AnnotationFilesData"].Rows[iCount]["actionType"].ToString().Trim().ToUpper();
                            string dirtyFlag = loadDataSet.Tables["AnnotationFilesData"].Rows[iCount]["isDirty"].ToString().Trim().ToLower();
                            bIsSaved = DatabaseManager.Instance.UpdateProductResource(LoginVM.Instance.UserName, _objProductViewModel.ID, jsonObjData.objectID.ToString(), jsonObjData.pageTitle.ToString(), jsonObjData.resourceType.ToString(),
                                jsonObjData.actionType.ToString().Trim().ToUpper());
                        }
                    }
                }
                else if (jsonObjData.resourceType.Value.Equals(2))
                {
                    // For a hotspot, the hotspot id is added after a dash. For example, "Intro",
                    // hotspot 7 and _iCount 3 give "Intro-7_TempFile_3.wav" and "Intro-7.wav".
                    strTempAudioFileName = jsonObjData.pageTitle.ToString() + "-" + jsonObjData.hotspotId.ToString() + "_TempFile_" + _iCount + "." + "wav";
                    strSourceAudioFileName = jsonObjData.pageTitle.ToString() + "-" + jsonObjData.hotspotId.ToString() + "." + "wav";
                    if (Config.ReadOnlyMode == true)
                    {
                        bIsSaved = true;
                    }
                    else
                    {
                        // Hotspot clips are looked up and updated through the teacher-submission
                        // table and methods rather than the page ones.
                        DataSet loadDataSet = DatabaseManager.Instance.FetchProductResourcesTeacherSubmission(LoginVM.Instance.UserName, _objProductViewModel.ID, jsonObjData.objectID.ToString(), jsonObjData.hotspotId.ToString(), jsonObjData.pageTitle.ToString(), jsonObjData.resourceType.ToString());
                        for (int iCount = 0; iCount < loadDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows.Count; iCount++)
                        {
                            string action = loadDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCount]["actionType"].ToString().Trim().ToUpper();
                            string dirtyFlag = loadDataSet.Tables["AnnotationFilesDataTeacherSubmission"].Rows[iCount]["isDirty"].ToString().Trim().ToLower();
                            bIsSaved = DatabaseManager.Instance.UpdateProductResourceTeacherSubmission(LoginVM.Instance.UserName, _objProductViewModel.ID, jsonObjData.objectID.ToString(), jsonObjData.hotspotId.ToString(), jsonObjData.resourceType.ToString(),
                                jsonObjData.actionType.ToString().Trim().ToUpper());
                        }
                    }
                }

                // Page titles and hotspot ids come from the request. A title such as "..\x"
                // resolves outside the folder and is rejected here, before any delete or copy. The
                // catch block then reports it as a failure.
                if (!IsRecordingFileInFolder(strAudioFilePath, strAudioFilePath + strSourceAudioFileName)
                    || !IsRecordingFileInFolder(strAudioFilePath, strAudioFilePath + strTempAudioFileName))
                {
                    throw new InvalidOperationException("Recording file name does not resolve to the recordings folder.");
                }

                // File.Copy without overwrite throws if the destination exists, so the old target
                // is deleted first. If the temp clip is missing, the target is still deleted and
                // not replaced.
                if (System.IO.File.Exists(strAudioFilePath + strSourceAudioFileName))
                {
                    System.IO.File.Delete(strAudioFilePath + strSourceAudioFileName);
                }
                if (System.IO.File.Exists(strAudioFilePath + strTempAudioFileName))
                {
                    System.IO.File.Copy(strAudioFilePath + strTempAudioFileName, strAudioFilePath + strSourceAudioFileName);
                }

                if (System.IO.File.Exists(strAudioFilePath + strTempAudioFileName))
                {
                    // An insert happens only when a save was asked for, the update loop or
                    // read-only mode did not already mark it saved, and writing is allowed.
                    if (bSaveRequested == true && bIsSaved == false && Config.ReadOnlyMode == false)
                    {
                        if (jsonObjData.resourceType.Value.Equals(1))
                        {
                            // The stored checksum is the MD5 of the target copy, not of the temp
                            // clip.
                            DatabaseManager.Instance.InsertProductResourcesData(
                                LoginVM.Instance.UserName, _objProductViewModel.ID, jsonObjData.objectID.ToString(),
                                "",
                                jsonObjData.pageTitle.ToString(),
                                "",
                                strAudioFilePath + strSourceAudioFileName,
                                CommonUtil.CalculateMd5OfFile(strAudioFilePath + strSourceAudioFileName),
                                jsonObjData.actionType.ToString(),
                                jsonObjData.resourceType.ToString(), "false");
                        }
                        else if (jsonObjData.resourceType.Value.Equals(2))
                        {
                            // New hotspot records start with the STR_STATUS_NOT_SUBMIT status.
                            DatabaseManager.Instance.InsertProductResourcesTeacherSubmissionData(
                                LoginVM.Instance.UserName, _objProductViewModel.ID, jsonObjData.objectID.ToString(),
                                jsonObjData.hotspotId.ToString(),
                                "",
                                jsonObjData.pageTitle.ToString(),
                                "",
                                strAudioFilePath + strSourceAudioFileName,
                                CommonUtil.CalculateMd5OfFile(strAudioFilePath + strSourceAudioFileName),
                                jsonObjData.actionType.ToString(),
                                jsonObjData.resourceType.ToString(),
                                STR_STATUS_NOT_SUBMIT, "false");
                        }
                        // This is set only when the insert call above returns without throwing.
                        bIsSaved = true;
                    }
                }
            }
            catch (Exception objException)
            {
                // Any failure, including the folder check, ends as a 404 response if a save was
                // requested, or 202 if not.
                bIsSaved = false;
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : StopRecording() " + objException.Message, objException.StackTrace, Config.WriteLog);
            }
            finally
            {
                // Copying the event to a local means the null check and the call use the same
                // delegate list.
                EventHandler<ProductResourceEventArgs> handler = InvokeReaderMethodWithProductResourceData;
                if (handler != null)
                    {
                    ProductResourceEventArgs objProductResourceEventArgs = new ProductResourceEventArgs();
                    string ownerName = string.Empty;
                    // In read-only mode the owner is the literal text "null", written inside
                    // quotes in the JSON.
                    ownerName = Config.ReadOnlyMode ? "null" : LoginVM.Instance.UserName;
                    if (bSaveRequested && bIsSaved && jsonObjData.resourceType.Value.Equals(1))
                        {

                            objProductResourceEventArgs.Data = "{\"audio\":{\"code\":200,\"diagMessage\":\"Success\",\"pageLevelResponseSOList\":[{\"userName\":\""
                                + ownerName + "\",\"checksum\":\""
                                + CommonUtil.CalculateMd5OfFile(strAudioFilePath + strTempAudioFileName) + "\",\"object_id\":"
                                + jsonObjData.objectID + ",\"audioPath\":\"" + @"file:///"
                                + strAudioFilePath.Replace(@"\", @"\\")
                                + strTempAudioFileName + "\",\"page_title\":\"" + jsonObjData.pageTitle + "\",\"product_id\":"
                                + _objProductViewModel.ID + "}]}}";
                        }
                    else if (bSaveRequested && bIsSaved && jsonObjData.resourceType.Value.Equals(2))
                        {

                            objProductResourceEventArgs.Data = "{\"audio\":{\"code\":200,\"diagMessage\":\"Success\",\"pageLevelResponseSOList\":[{\"userName\":\""
                              + ownerName + "\",\"checksum\":\""
                              + CommonUtil.CalculateMd5OfFile(strAudioFilePath + strTempAudioFileName) + "\",\"object_id\":"
                              + jsonObjData.objectID + ",\"hotspotId\":" + jsonObjData.hotspotId + ",\"audioPath\":\"" + @"file:///"
                              + strAudioFilePath.Replace(@"\", @"\\")
                              + strTempAudioFileName + "\",\"page_title\":\"" + jsonObjData.pageTitle + "\",\"product_id\":"
                              + _objProductViewModel.ID + "}]}}";
                            // The result of this parse is discarded. A malformed string throws
                            // here, inside finally, before the handler is raised.
                            JsonConvert.DeserializeObject(objProductResourceEventArgs.Data);
                        }
                        else if (bSaveRequested == false)
                        {
                            // Without a save request the response is 202 "Unsaved", whether or not
                            // the file work succeeded.
                            objProductResourceEventArgs.Data = "{\"audio\":{\"code\":202,\"diagMessage\":\"Unsaved\"}}";
                        }
                        else
                        {
                            // A requested save that did not end with bIsSaved true, for example
                            // after an exception, gets 404 "Failure".
                            objProductResourceEventArgs.Data = "{\"audio\":{\"code\":404,\"diagMessage\":\"Failure\"}}";
                        }
                    // responseFunction is passed through unchanged so the handler can route the
                    // reply back to the caller's function.
                    objProductResourceEventArgs.ResponseFunction = jsonObjData.responseFunction;
                    handler(this, objProductResourceEventArgs);

                }
            }
        }

        /// <summary>
        /// Resolves both paths to full form and checks that the file path begins with the folder
        /// path, ignoring case.
        /// </summary>
        private static bool IsRecordingFileInFolder(string strFolder, string strFilePath)
        {
            string strBase = System.IO.Path.GetFullPath(strFolder);
            // Without a trailing separator, a folder "C:\R\Audio" would also match the sibling
            // path "C:\R\Audio2\x.wav".
            if (!strBase.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                strBase += System.IO.Path.DirectorySeparatorChar;
            }
            return System.IO.Path.GetFullPath(strFilePath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
