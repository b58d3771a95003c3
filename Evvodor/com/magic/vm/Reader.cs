/*
 * Keeps a local reader folder in step with the server, and rebuilds that folder from a kept
 * archive when it is missing or fails its checksum. Update reads version.xml and hashes the
 * sapphire reader's web subfolder. It then either asks the server for a newer build or re-extracts
 * reader.zip from the parent folder. A reply with code 200 and isDownloadable true downloads into
 * that same reader.zip; when the byte counts match, the archive is extracted over the reader
 * folder and checked again. Progress and messages go to the shared popup view models, and a run
 * ends by raising ReaderUpdateProcessComplete whether or not a new reader was installed.
 */
using System;
using System.IO;
using System.Threading;
using Ionic.Zip;
using evranex.Properties;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.magic.vo;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.utils;
using evranex.com.magic.events;
using System.Xml;
namespace evranex.com.magic.vm
{
    internal class Reader
    {
        /// <summary>
        /// Carries no result: subscribers only learn that checking, downloading and extracting have
        /// stopped, and must look at Version or the folder to know the outcome.
        /// </summary>
        public event EventHandler ReaderUpdateProcessComplete;
        /// <summary>
        /// One client serves every download of this Reader; its handlers are attached in
        /// StartDownload and detached in DownloadCompleted.
        /// </summary>
        private DownloadFileAsyncExtended _objDownloadClient = new DownloadFileAsyncExtended();
        private string _strUpdatedVersion;
        private string _strLocalRootContainer;
        private int _iReaderDownloadPercentage;
        public Reader()
        { }
        public Reader(string strReaderName, string strReaderLocalRootPath)
        {
            Name = strReaderName;
            LocalRootPath = strReaderLocalRootPath;
            // Appending "//.." makes the path resolve to the folder that holds the reader folder,
            // e.g. readers\sapphire gives readers; reader.zip is stored and extracted there.
            _strLocalRootContainer = LocalRootPath + "//..";
        }

        #region Properties
        public string Name { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// Set from the md5 element of version.xml and left null when that element is absent, so a
        /// later comparison then counts as a mismatch.
        /// </summary>
        public string MD5CheckSum { get; private set; }

        public string LocalRootPath { get; private set; }

        public string ServerPath { get; private set; }

        /// <summary>
        /// Holds no value of its own: reads and writes go straight to the shared popup progress
        /// bar.
        /// </summary>
        public int ReaderDownloadPercentage
        {
            get { return PopupViewModel.Instance.ProgressBarValue; }
            set { PopupViewModel.Instance.ProgressBarValue = value; }
        }
        #endregion

        /// <summary>
        /// Only the reader named sapphire, compared trimmed and case-insensitively, has its web
        /// subfolder hashed before the server check; other readers go to the server as soon as
        /// version.xml exists.
        /// </summary>
        public void Update()
        {
            MainViewModel.Instance.PopupManager.PopupMessage = Resources.READER_VERSION_CHECKING_MSG;
            MainViewModel.Instance.PopupManager.DisplayMessagePopup = true;
            try
            {
                string versionXMLFilePath = LocalRootPath + "\\version.xml";
                if (File.Exists(versionXMLFilePath))
                {
                    Version = ReadVersionInfoFromXML();
                    if (Name.Trim().ToLower().Equals("sapphire"))
                    {
                        // A mismatch means the installed files differ from what version.xml
                        // declares, so the folder is rebuilt from the kept archive with a server
                        // check forced afterwards.
                        string md5CheckSum = CommonUtil.CalculateMd5ForFolder(LocalRootPath + "\\web");
                        if (md5CheckSum.Equals(MD5CheckSum))
                        {
                            CheckForUpdate();
                        }
                        else
                        {
                            Unzip(true);
                        }
                    }
                    else
                    {
                        CheckForUpdate();
                    }
                }
                else
                {
                    // With no version.xml there is no usable local reader; passing true makes
                    // extraction, or a missing archive, end in a server check.
                    Unzip(true);
                }
            }
            catch (Exception error)
            {
                // Exceptions still raise the completion event so listeners are not left waiting.
                OnUpdateComplete();
                HandleException.ExceptionLogging(Config.LogFile,
                    "Update() " + error.Message, error.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Returns the version element's text, or "0" when there is none, and sets MD5CheckSum as a
        /// side effect. It expects one root element whose direct children are read as name and
        /// value pairs, with names matched trimmed and case-insensitively; other children are read
        /// and ignored.
        /// </summary>
        private string ReadVersionInfoFromXML()
        {
            string version = "0";

            string versionXMLFilePath = LocalRootPath + "\\version.xml";

            XmlTextReader textReader = new XmlTextReader(versionXMLFilePath);
            // With no resolver, external references in the file are not fetched.
            textReader.XmlResolver = null;
            textReader.WhitespaceHandling = WhitespaceHandling.None;
            textReader.Read();
            while (!textReader.EOF)
            {
                // After the children the reader sits on the root's end tag, which is not a start
                // element, so the outer loop stops here.
                if (!textReader.IsStartElement()) break;
                textReader.Read();
                while (textReader.NodeType == XmlNodeType.Element &&
                    textReader.NodeType != XmlNodeType.EndElement)
                {
                    string key = textReader.Name;
                    string value = textReader.ReadElementString(key);
                    switch (key.Trim().ToLower())
                    {
                        case "version":
                            version = value;
                            break;
                        case "md5":
                            MD5CheckSum = value;
                            break;
                    }
                }
            }
            textReader.Close();

            return version;
        }

        /// <summary>
        /// Offline, the local reader is kept as is and the run ends; otherwise the server gets the
        /// current Version, possibly the forced 0.1, and its reply comes back through
        /// ProcessResponse.
        /// </summary>
        private void CheckForUpdate()
        {
            if (!Network.IsAvailable)
            {
                OnUpdateComplete();
                return;
            }
            ServiceManager.Instance.DownloadLatestReader(Name, Version, (dynObj) =>
            {
                ProcessResponse(dynObj);
            });
        }

        private void ProcessResponse(dynamic dynObj)
        {
            try
            {
                dynObj = dynObj["downloadServiceResponse"];
                int iResponseCode;
                // A missing or non-numeric code leaves iResponseCode at 0, which falls to the
                // default branch.
                Int32.TryParse(dynObj.code.ToString(), out iResponseCode);
                switch (iResponseCode)
                {
                    case 200:
                        OnReaderUpdateResponseSuccess(dynObj);
                        break;
                    case 500:
                    case 6001:
                    case 6002:
                    case 6003:
                    case 6004:
                    // The listed codes get no handling of their own: like any code other than 200
                    // they end the run with the local reader unchanged.
                    default:
                        OnUpdateComplete();
                        //update failed, use local book
                        break;
                }
            }
            catch (Exception error)
            {
                OnUpdateComplete();
                HandleException.ExceptionLogging(Config.LogFile,
                    "ProcessResponse() " + error.Message, error.StackTrace, Config.WriteLog);
            }
        }

        private void OnReaderUpdateResponseSuccess(dynamic dynObj)
        {
            try
            {
                // The reply must carry isDownloadable, readerPath and readerVersion; a missing
                // member throws and is caught below, ending the run.
                string strIsDownloadable = dynObj.isDownloadable.ToString();
                ServerPath = dynObj.readerPath.ToString();
                _strUpdatedVersion = dynObj.readerVersion.ToString();
                // Comparing upper-cased text accepts true in any casing; anything else ends the
                // run without downloading.
                if (strIsDownloadable.ToUpper() == "true".ToUpper())
                    Download();
                else
                    OnUpdateComplete();
            }
            catch (Exception error)
            {
                OnUpdateComplete();
                HandleException.ExceptionLogging(Config.LogFile,
                    "OnReaderUpdateResponseSuccess() " + error.Message, error.StackTrace, Config.WriteLog);
            }
        }

        private void OnUpdateComplete()
        {
            if (ReaderUpdateProcessComplete != null)
                ReaderUpdateProcessComplete(this, new EventArgs());
        }

        #region Download
        private void Download()
        {
            if (!Network.IsAvailable)
            {
                OnUpdateComplete();
                return;
            }
            StartDownload(false);
        }

        private void StartDownload(bool bResume)
        {
            MainViewModel.Instance.PopupManager.PopupMessage = Resources.READER_DOWNLOADING_MSG;
            PopupViewModel.Instance.ShowAnimation = false;
            PopupViewModel.Instance.ProgressBarVisibility = true;
            try
            {
                // Handlers are added per download and removed only in DownloadCompleted, so each
                // download has to complete before the next one starts.
                _objDownloadClient.DownloadProgressChanged += DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted += DownloadCompleted;
                _objDownloadClient.ProgressUpdateFrequency = DownloadFileAsyncExtended.UpdateFrequency.Low;
                // The same path Unzip reads, so a downloaded archive becomes the extraction source
                // and stays there for later rebuilds.
                string strTempFilePath = _strLocalRootContainer + "\\reader.zip";
                DownloadParams objDownloadParams = new DownloadParams();
                objDownloadParams.Uri = new Uri(ServerPath);
                objDownloadParams.Path = strTempFilePath;
                objDownloadParams.ExtraInfo = Name;
                _objDownloadClient.DowloadFileAsync(ServerPath, strTempFilePath, objDownloadParams, bResume);
            }
            catch (Exception error)
            {
                OnUpdateComplete();
                HandleException.ExceptionLogging(Config.LogFile,
                    "StartDownload() " + error.Message, error.StackTrace, Config.WriteLog);
            }
        }

        private void DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e)
        {
            try
            {
                // Byte counts are kept on the token because DownloadCompleted compares them once
                // the transfer ends.
                DownloadParams objDownloadParams = (DownloadParams)e.userToken;
                objDownloadParams.TotalByte = e.TotalBytesToReceive;
                objDownloadParams.ReceivedByte = e.BytesReceived;
                // For example 512 of 2048 bytes gives 25; Math.Floor keeps 99.9 at 99, so 100
                // shows only when all bytes are in. With a total of 0 the ratio is not a finite
                // number, Convert.ToInt32 throws and the catch only logs it.
                double dPercentage = ((double)objDownloadParams.ReceivedByte / (double)objDownloadParams.TotalByte) * 100;
                ReaderDownloadPercentage = Convert.ToInt32(Math.Floor(dPercentage));
            }
            catch (Exception error)
            {
                HandleException.ExceptionLogging(Config.LogFile,
                    "DownloadProgressChanged() " + error.Message, error.StackTrace, Config.WriteLog);
            }
        }

        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            DownloadParams objDownloadParams = (DownloadParams)e.userToken;
            try
            {
                Thread.Sleep(100);
                // Detaching here lets the next StartDownload attach the handlers again without
                // duplicates.
                _objDownloadClient.DownloadProgressChanged -= DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted -= DownloadCompleted;
                //validate downloaded file
                if ((objDownloadParams.ReceivedByte == objDownloadParams.TotalByte) &&
                    objDownloadParams.TotalByte != 0)
                {
                    // Reached only when the last received count equals a non-zero total, e.g. 2048
                    // of 2048; 1024 of 2048, or 0 of 0, ends the run with the current reader in
                    // place. False means a fresh download leads back to the server only if its
                    // checksum fails.
                    Unzip(false);
                }
                else
                {
                    // Offline failures are also shown on the login screen; other failures end
                    // without a message.
                    if (!Network.IsAvailable)
                    {
                        LoginVM.Instance.LogInErrorVisibililty = true;
                        LoginVM.Instance.LogInErrorMsg = Resources.INTERNET_UNAVAILABLE;
                    }
                    OnUpdateComplete();
                }
            }
            catch (Exception error)
            {
                OnUpdateComplete();
                HandleException.ExceptionLogging(Config.LogFile,
                    "DownloadCompleted() " + error.Message, error.StackTrace, Config.WriteLog);
            }
        }
        #endregion

        /// <summary>
        /// The flag decides whether a server check follows even when the extracted files pass their
        /// checksum: Update passes true, a finished download passes false.
        /// </summary>
        private void Unzip(bool bCheckForUpdateAfterUnzip)
        {
            string strMD5 = string.Empty;
            PopupViewModel.Instance.ProgressBarVisibility = false;
            PopupViewModel.Instance.ShowAnimation = true;
            PopupViewModel.Instance.PopupMessage = Resources.READER_UNZIPPING_MSG;
            string strTempFilePath = _strLocalRootContainer + "\\reader.zip";
            FileInfo objFileInfo = new FileInfo(strTempFilePath);
            if (objFileInfo.Exists)
            {
                try
                {
                    bool isZipValid = ZipFile.CheckZip(strTempFilePath);
                    if (isZipValid)
                    {
                        if (Directory.Exists(LocalRootPath))
                        {
                            // The old folder is removed whole, so files absent from the new
                            // archive do not survive; the archive must recreate the folder at
                            // LocalRootPath, since the checks below read version.xml there.
                            Directory.Delete(LocalRootPath, true);
                        }

                        UnzipTaskVO unzipTaskVO = new UnzipTaskVO();
                        unzipTaskVO.ZipFilePath = strTempFilePath;
                        unzipTaskVO.UnzipPath = _strLocalRootContainer;
                        // Keeping the archive in the parent folder lets a later Update rebuild a
                        // damaged reader without downloading again.
                        unzipTaskVO.DeleteZipAfterExtraction = false;

                        Unzip objExtractor = new Unzip();
                        objExtractor.StartTask(unzipTaskVO, new Action(() =>
                        {
                            string versionXMLFilePath = LocalRootPath + "\\version.xml";
                            if (File.Exists(versionXMLFilePath))
                            {
                                Version = ReadVersionInfoFromXML();
                                if (Name.Trim().ToLower().Equals("sapphire"))
                                {
                                    // Sapphire is hashed on its web subfolder as in Update; any
                                    // other reader is hashed over its whole folder.
                                    strMD5 = CommonUtil.CalculateMd5ForFolder(LocalRootPath + "\\web");
                                }
                                else
                                {
                                    strMD5 = CommonUtil.CalculateMd5ForFolder(LocalRootPath);
                                }
                            }
                            // strMD5 stays empty when version.xml is missing, and a missing md5
                            // element leaves MD5CheckSum null, so both count as a failed check.
                            if (string.IsNullOrEmpty(strMD5) || !strMD5.Equals(MD5CheckSum))
                            {
                                // This name test is exact and case-sensitive, unlike the sapphire
                                // test; for Classic a failed check is tolerated and only the flag
                                // decides what follows.
                                if (!Name.Equals("Classic"))
                                {
                                    // The server is sent 0.1 rather than the version read from
                                    // files that failed the check, e.g. a reader whose version.xml
                                    // says 3.2 but whose hash differs is queried as 0.1.
                                    Version = "0.1";
                                    bCheckForUpdateAfterUnzip = true;
                                }
                            }
                            if (bCheckForUpdateAfterUnzip)
                            {
                                CheckForUpdate();
                                return;
                            }
                            else
                            {
                                OnUpdateComplete();
                            }
                        }));
                    }
                    else
                    {
                        // A corrupt archive is handled the same way as a missing one.
                        OnNoValidZip(bCheckForUpdateAfterUnzip);
                    }
                }//try
                catch (Exception error)
                {
                    OnUpdateComplete();
                    HandleException.ExceptionLogging(Config.LogFile,
                        "Unzip() " + error.Message, error.StackTrace, Config.WriteLog);
                }
            }//if (objFileInfo.Exists)
            else
            {
                OnNoValidZip(bCheckForUpdateAfterUnzip);
            }
        }

        /// <summary>
        /// No usable reader.zip: with no valid local reader the server is asked for one (as after a
        /// failed checksum), otherwise the update ends here.
        /// </summary>
        private void OnNoValidZip(bool bCheckForUpdate)
        {
            // Version is overwritten before the request, so a value read from a reader that could
            // not be restored is not sent.
            if (bCheckForUpdate)
            {
                Version = "0.1";
                CheckForUpdate();
            }
            else
            {
                OnUpdateComplete();
            }
        }
    }
}
