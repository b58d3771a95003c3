/*
 * Records the submit status of a product resource sent as JSON and answers through the
 * InvokeReaderMethodWithProductResourceData event when a handler is attached. For audio resources
 * (resourceType 2), it finds the hotspot's newest temporary recording in the user's
 * AudioRecordings folder and updates the database. It then replies with code 200, giving the
 * file's MD5 checksum and a file URL. Parse errors, file errors, a false database result or any
 * other resource type produce a 202 reply. The reply is built in the finally block, so the caller
 * hears back even after an exception.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using System.Windows;

using System.IO;
using evranex.com.utils;
using evranex.com.magic.config;

using evranex.com.magic.model;
using evranex.com.magic.events;
using evranex.com.magic.vm;
using Newtonsoft.Json;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        public void UpdateResourceSubmitStatus(string strData)
        {
            // parsedData stays null if deserialization throws, and the finally block depends on
            // that when it picks the reply and the response function.
            dynamic parsedData = null;
            bool blnStatus = false;
            string strAudioFileName = string.Empty, strAudioRecordingPath = string.Empty;
            try
            {                
                parsedData = JsonConvert.DeserializeObject(strData);
                // The folder is the session data path, then the product ID, then UserData, the
                // user name and AudioRecordings, with a trailing backslash so a file name can be
                // appended directly.
                strAudioRecordingPath = Config.ProductSessionDataPath + _objProductViewModel.ID + "\\UserData\\"+ LoginVM.Instance.UserName+ "\\AudioRecordings\\";
                //if audio resource, find the number of the hotspot's temporary recording
                if (parsedData.resourceType.Value.Equals(2))
                {
                    DirectoryInfo dir = new DirectoryInfo(strAudioRecordingPath);

                    // Get the files in the directory
                    FileInfo[] files = dir.GetFiles();
                    string strPrefix = parsedData.pageTitle.ToString() + "-" + parsedData.hotspotId.ToString() + "_TempFile_";
                    // Nullable, so that finding no match is told apart from a take numbered 0.
                    int? iLatest = null;

                    foreach (FileInfo file in files)
                    {
                        // Names follow "<pageTitle>-<hotspotId>_TempFile_<n>". Stripping the
                        // prefix and marker leaves n, so "Intro-3_TempFile_2.wav" gives 2. The
                        // highest n among matches wins. If nothing matches, _iCount keeps
                        // its earlier value. A non-numeric remainder throws, which leads to the
                        // 202 reply.
                        string strName = Path.GetFileNameWithoutExtension(file.FullName);
                        if (strName.StartsWith(strPrefix, StringComparison.Ordinal))
                        {
                            int iTake = Convert.ToInt32(strName.Substring(strPrefix.Length));
                            if (!iLatest.HasValue || iTake > iLatest.Value)
                                iLatest = iTake;
                        }
                    }
                    if (iLatest.HasValue)
                        _iCount = iLatest.Value;

                    // With _iCount 2, page title Intro and hotspot 3, this gives
                    // Intro-3_TempFile_2.wav, the name later hashed and sent back.
                    strAudioFileName = parsedData.pageTitle.ToString() + "-" + parsedData.hotspotId.ToString() + "_TempFile_" + _iCount + "." + "wav";
                } 

                if (parsedData.resourceType.Value.Equals(2))
                {
                    // Only audio resources reach the database, and the returned flag decides
                    // between the 200 and 202 replies.
                    blnStatus = DatabaseManager.Instance.UpdateResourceSubmitStatus(LoginVM.Instance.UserName, _objProductViewModel.ID, parsedData.objectID.ToString(),
                        parsedData.hotspotId.ToString(), parsedData.status.ToString());
                }
            }
            catch (Exception ex)
            {
                blnStatus = false;
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : DeleteResourceFile() " + ex.Message, ex.StackTrace, Config.WriteLog);                

            }
            finally
            {
                if (InvokeReaderMethodWithProductResourceData != null)
                {
                    ProductResourceEventArgs eventArgs = new ProductResourceEventArgs();

                    // blnStatus is tested first, so parsedData is not dereferenced when parsing
                    // failed and it is still null.
                    if (blnStatus && parsedData.resourceType.Value.Equals(2))
                    {
                        // Backslashes are doubled so the Windows path stays a valid JSON string,
                        // and the checksum is computed over the same path and name sent as
                        // audioPath.
                        eventArgs.Data = "{\"object\":{\"code\":200,\"diagMessage\":\"Success\",\"pageLevelResponseSOList\":[{\"userName\":\"" + LoginVM.Instance.UserName + "\",\"checksum\":\"" + CommonUtil.CalculateMd5OfFile(strAudioRecordingPath + strAudioFileName) + "\",\"object_id\":" + parsedData.objectID.ToString() + ",\"hotspotId\":" + parsedData.hotspotId.ToString() + ",\"audioPath\":\"" + @"file:///" + strAudioRecordingPath.Replace(@"\",@"\\") + strAudioFileName + "\",\"page_title\":\"" + parsedData.pageTitle.ToString() + "\",\"product_id\":" + _objProductViewModel.ID + "}]}}";
                        // Parsing the assembled text throws if a concatenated value broke the JSON
                        // syntax.
                        JsonConvert.DeserializeObject(eventArgs.Data);
                    }
                    else if (!blnStatus)
                    {
                        eventArgs.Data = "{\"object\":{\"code\":202,\"diagMessage\":\"Unsaved\"}}";
                    }
                    else
                    {
                        eventArgs.Data = "{\"object\":{\"code\":404,\"diagMessage\":\"Failure\"}}";
                    }
               // Only the ResponseFunction assignment is guarded, so the event still fires when
               // parsedData is null, with ResponseFunction left unset.
               if (parsedData != null)
                   eventArgs.ResponseFunction = parsedData.responseFunction;
                   InvokeReaderMethodWithProductResourceData(this, eventArgs);
                }
            }
        }
    }
}
