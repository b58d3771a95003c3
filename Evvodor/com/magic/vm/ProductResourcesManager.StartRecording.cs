/*
 * Starts an audio take for a page or a page hotspot, from a JSON request. The request picks the
 * folder and the file-name prefix. The take number comes from the files already in that folder.
 * The file name is checked against the folder before recording begins through
 * OnStartRecordingAudio. Success or failure always goes back to the caller through
 * InvokeReaderMethodWithProductResourceData, with the request's responseFunction.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.IO;

using Newtonsoft.Json;

using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.utils;
using NAudio.Wave;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using System.Diagnostics;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        public void StartRecording(string strData)
        {
            // _iCount is a shared field, so it is reset here; otherwise a number from an earlier
            // call could raise this take's number.
            _iCount = 0;
            int iTakeNumber = 0;
            bool bResult = false;
            dynamic msg = null;
            
            string strProductDataPath = string.Empty;
            string file_extension = string.Empty;
            try
            {
                file_extension = "";
                msg = JsonConvert.DeserializeObject(strData);

                // Read-only mode uses a fixed folder under the shared documents location instead
                // of the configured session path.
                if (Config.ReadOnlyMode)
                {
                    strProductDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\NFR\";
                }
                else
                {
                    strProductDataPath = Config.ProductSessionDataPath;
                }
                // Outside read-only mode takes go to the user's own folder, where stop, sync and
                // delete look for them.
                string strAudioDataPath = strProductDataPath + _objProductViewModel.ID + (Config.ReadOnlyMode ? @"\UserData\AudioRecordings\" : @"\UserData\" + LoginVM.Instance.UserName + @"\AudioRecordings\");

                // Creating the folder first lets a first take get an empty listing rather than an
                // exception.
                if (!Directory.Exists(strAudioDataPath))
                {
                    Directory.CreateDirectory(strAudioDataPath);
                }

                DirectoryInfo objDir = new DirectoryInfo(strAudioDataPath);
                var arrFiles = objDir.GetFiles();
                // Finds the highest existing take number for this prefix. For example,
                // Intro_TempFile_1.wav and Intro_TempFile_3.wav leave _iCount at 3. A name whose
                // remainder isn't a number makes Convert.ToInt32 throw, which ends in the failure
                // reply.
                foreach (FileInfo fInfo in arrFiles)
                {
                    if (msg.resourceType.Value.Equals(1))
                    {
                        if (Path.GetFileNameWithoutExtension(fInfo.FullName).StartsWith(msg.pageTitle.ToString() + "_TempFile_", StringComparison.Ordinal))
                        {
                            file_extension = Path.GetExtension(fInfo.FullName);
                            iTakeNumber = Convert.ToInt32(Path.GetFileNameWithoutExtension(fInfo.FullName).Replace(msg.pageTitle.ToString(), "").Replace("_TempFile_", "").Replace(Path.GetExtension(fInfo.FullName), ""));
                            _iCount = iTakeNumber > _iCount ? iTakeNumber : _iCount;
                        }
                    }
                    else if (msg.resourceType.Value.Equals(2))
                    {
                        // Hotspot takes carry both ids, as in P-7_TempFile_2. This keeps them
                        // apart from the page's own takes, since "P_TempFile_" never matches them.
                        if (Path.GetFileNameWithoutExtension(fInfo.FullName).StartsWith(msg.pageTitle.ToString() + "-" + msg.hotspotId.ToString() + "_TempFile_", StringComparison.Ordinal))
                        {
                            file_extension = Path.GetExtension(fInfo.FullName);
                            iTakeNumber = Convert.ToInt32(Path.GetFileNameWithoutExtension(fInfo.FullName).Replace(msg.pageTitle.ToString() + "-" + msg.hotspotId.ToString(), "").Replace("_TempFile_", "").Replace(Path.GetExtension(fInfo.FullName), ""));
                            _iCount = iTakeNumber > _iCount ? iTakeNumber : _iCount;
                        }
                    }
                }
                // The extension of the last matching file found is reused; with no earlier take
                // the default is .wav.
                file_extension = string.IsNullOrEmpty(file_extension) ? ".wav" : file_extension;

                string strFileName = string.Empty;

                if (msg.resourceType.Value.Equals(1))
                {
                    strFileName = msg.pageTitle.ToString() + "_TempFile_" + (++_iCount) + file_extension;
                }
                else if (msg.resourceType.Value.Equals(2))
                {
                    strFileName = msg.pageTitle.ToString() + "-" + msg.hotspotId.ToString() + "_TempFile_" + (++_iCount) + file_extension;
                }

                // The recorder is only started when the built name resolves inside the audio
                // folder.
                bResult = IsWithinFolder(strAudioDataPath, strFileName) && OnStartRecordingAudio(strAudioDataPath, strFileName);
                               
            }
            catch (Exception ex)
            {
                bResult = false;
                // A message starting with BadDeviceId means no usable microphone, so the user is
                // told before the error is logged.
                if (ex.Message.Split(' ')[0] == "BadDeviceId")
                {
                    CommonUtil.ShowMessage(Properties.Resources.MIC_NOT_DETECTED);
                }
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : SyncProductResources() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            finally
            {
                // This runs in finally, so the caller gets a 200 or 404 reply whether recording
                // started, failed or threw.
                EventHandler<ProductResourceEventArgs> handler = InvokeReaderMethodWithProductResourceData;
                if (handler != null)
                {
                    handler(this, new ProductResourceEventArgs()
                    {
                        Data = bResult == true ? "{\"object\":{\"code\":200,\"diagMessage\":\"Success\"}}" : "{\"object\":{\"code\":404,\"diagMessage\":\"Failure\"}}",
                        ResponseFunction = msg.responseFunction
                    });
                }
            }
        }

        /// <summary>
        /// Compares absolute paths, so a name like "..\x.wav" that resolves outside the folder
        /// returns false.
        /// </summary>
        private static bool IsWithinFolder(string strFolder, string strFileName)
        {
            string strBase = Path.GetFullPath(strFolder);
            // The trailing separator stops a sibling folder whose name merely begins with the same
            // text, such as AudioRecordings2, from passing the prefix test.
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strBase += Path.DirectorySeparatorChar;
            }
            string strFull = Path.GetFullPath(Path.Combine(strBase, strFileName));
            // The comparison ignores case, as Windows paths do.
            return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
