/*
 * Deletes a stored audio recording: it parses a JSON request, picks the data root by read-only
 * mode, and builds the wav path for resource type 1 (keyed by page title) or type 2 (keyed by page
 * title and hotspot id). It then reconciles the matching database rows and removes the file if it
 * resolves inside its recordings folder. The finally block raises
 * InvokeReaderMethodWithProductResourceData with a 200 or 404 JSON reply and the request's
 * responseFunction, so the caller gets an answer even after an exception.
 */
using System;
using System.Linq;
using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.utils;
using System.IO;
using System.Data;
using Newtonsoft.Json;
using evranex.com.magic.events;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        /// <summary>
        /// This function would delete resource file from hd and data table from the database.
        /// </summary>
        /// <param name="strData"></param>
        public void DeleteResourceFile(String strData)
        {
            String strPath = String.Empty;
            String strFolder = String.Empty;
            // Stays false unless read-only mode or a database call returns true, so a request with
            // no matching rows reports failure even when the file is deleted.
            Boolean blnResult = false;
            // Declared outside the try so the finally block can read responseFunction; it stays
            // null if deserialization throws.
            dynamic data = null;

            try
            {
                // Untyped JSON; members such as resourceType, pageTitle, objectID, actionType and
                // hotspotId are bound at run time, and any failure here is caught below and
                // reported as 404.
                data = JsonConvert.DeserializeObject(strData);

                String strUserDataPath = String.Empty;

                if (Config.ReadOnlyMode)
                {
                    // Read-only mode reads from a fixed folder under the shared documents
                    // directory instead of the session data path.
                    strUserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\NFR\\";
                }
                else
                {
                    strUserDataPath = Config.ProductSessionDataPath;
                }


                if(data.resourceType.Value.Equals(1))
                {
                    // With no user name, type 1 recordings sit directly under UserData with no
                    // per-user folder.
                    if(String.IsNullOrEmpty(LoginVM.Instance.UserName))
                    {
                        strFolder = strUserDataPath + _objProductViewModel.ID + "\\UserData\\AudioRecordings\\";
                    }
                    else
                    {
                        strFolder = strUserDataPath + _objProductViewModel.ID + "\\UserData\\" + LoginVM.Instance.UserName + "\\AudioRecordings\\";
                    }
                    // Example: product ID 42, no user name and pageTitle "p3" give root +
                    // "42\UserData\AudioRecordings\p3.wav".
                    strPath = strFolder + data.pageTitle + "." + "wav";

                    if (Config.ReadOnlyMode) 
                    {
                        // Read-only mode skips the database and counts as success, but the file
                        // deletion below is still attempted.
                        blnResult = true;
                    }
                    else
                    {
                        DataSet response = DatabaseManager.Instance.FetchProductResources(LoginVM.Instance.UserName, _objProductViewModel.ID, (data.objectID).ToString(), (data.pageTitle).ToString(), (data.resourceType).ToString());

                        for (int i = 0; i < response.Tables["AnnotationFilesData"].Rows.Count; i++)
                        {
                            var actionType = response.Tables["AnnotationFilesData"].Rows[i]["actionType"].ToString().Trim().ToUpper();
                            var isDirty = response.Tables["AnnotationFilesData"].Rows[i]["isDirty"].ToString().Trim().ToLower();

                            // Rows already holding the requested action are left alone; differing
                            // dirty rows are updated to it and differing clean rows are deleted.
                            // blnResult keeps only the result of the last row acted on.
                            if (!actionType.Equals((data.actionType).ToString().Trim().ToUpper()) && isDirty.Equals("true"))
                            {
                                blnResult = DatabaseManager.Instance.UpdateProductResource(LoginVM.Instance.UserName, _objProductViewModel.ID, (data.objectID).ToString(), (data.pageTitle).ToString(), (data.resourceType).ToString(), (data.actionType).ToString().Trim().ToUpper());
                            }
                            else if (!actionType.Equals((data.actionType).ToString().Trim().ToUpper()) && isDirty.Equals("false"))
                            {
                                blnResult = DatabaseManager.Instance.DeleteProductResource(LoginVM.Instance.UserName, _objProductViewModel.ID, (data.objectID).ToString(), (data.resourceType).ToString(), false);
                            }
                        }
                    }
                }
                else if (data.resourceType.Value.Equals(2))
                {
                    // Unlike type 1, the user name segment is always inserted here.
                    strFolder = strUserDataPath + _objProductViewModel.ID + "\\UserData\\" + LoginVM.Instance.UserName + "\\AudioRecordings\\";
                    // Example: pageTitle "p3" and hotspotId 7 give "p3-7.wav".
                    strPath = strFolder + data.pageTitle + "-" + (data.hotspotId).ToString() + "." + "wav";


                    // This branch has no read-only check and always queries the database.
                    DataSet response = DatabaseManager.Instance.FetchProductResourcesTeacherSubmission(LoginVM.Instance.UserName, _objProductViewModel.ID, (data.objectID).ToString(), (data.hotspotId).ToString(), (data.pageTitle).ToString(), (data.resourceType).ToString());

                    for (int i = 0; i < response.Tables["AnnotationFilesDataTeacherSubmission"].Rows.Count; i++)
                    {
                        var actionType = response.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["actionType"].ToString().Trim().ToUpper();
                        var isDirty = response.Tables["AnnotationFilesDataTeacherSubmission"].Rows[i]["isDirty"].ToString().Trim().ToLower();

                        if (!actionType.Equals((data.actionType).ToString().Trim().ToUpper()) && isDirty.Equals("true"))
                        {
                            blnResult = DatabaseManager.Instance.UpdateProductResourceTeacherSubmission(LoginVM.Instance.UserName, _objProductViewModel.ID, (data.objectID).ToString(), (data.hotspotId).ToString(), (data.resourceType).ToString(), (data.actionType).ToString().Trim().ToUpper());
                        }
                        else if (!actionType.Equals((data.actionType).ToString().Trim().ToUpper()) && isDirty.Equals("false"))
                        {
                            blnResult = DatabaseManager.Instance.DeleteProductResourceTeacherSubmission(LoginVM.Instance.UserName, _objProductViewModel.ID, (data.objectID).ToString(), (data.hotspotId).ToString(), (data.resourceType).ToString(), false);
                        }
                    }
                }

                // For any other resourceType strPath stays empty, so File.Exists fails and nothing
                // is deleted. The folder check keeps a title such as "..\x" from resolving above
                // the recordings folder.
                if(File.Exists(strPath) && IsFileInFolder(strFolder, strPath))
                {
                    File.Delete(strPath);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one after a successful database call, turns the reply
                // into failure.
                blnResult = false;
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : DeleteResourceFile() " + e.Message, e.StackTrace, Config.WriteLog);
            }
            finally
            {
                if (InvokeReaderMethodWithProductResourceData != null)
                {
                    // When data is null the reply goes out without a response function.
                    InvokeReaderMethodWithProductResourceData(this, new ProductResourceEventArgs { Data = blnResult ? "{\"object\":{\"code\":200,\"diagMessage\":\"Success\"}}" : "{\"object\":{\"code\":404,\"diagMessage\":\"Failure\"}}", ResponseFunction = data != null ? data.responseFunction : null });
                }
            }
        }

        /// <summary>
        /// Resolves both paths with GetFullPath and compares case-insensitively. The trailing
        /// separator stops folder "C:\a\Audio" from matching "C:\a\AudioX\f.wav".
        /// </summary>
        private static Boolean IsFileInFolder(String strFolder, String strPath)
        {
            String strFullFolder = Path.GetFullPath(strFolder);
            if (!strFullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strFullFolder += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(strPath).StartsWith(strFullFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
