/*
 * Hosts a Gecko page for one item, loads and saves a single line of session data per item ID, and
 * passes messages from the page on to the host application. Open stores the item fields and calls
 * the overridable OpenFile, which picks a path and calls OpenFile(path, base, flag) or
 * OpenFileWithQueryString to load any saved data and navigate. Message listeners are registered
 * only when Load first fires, so page messages such as "saveData" and "closeBrowser" reach
 * SaveData and CloseBrowser only after that. ForcefullySaveData, SaveData and
 * SendDataSavedForceFullyEvent share _bExitAfterSaving, which tells OnDataSavedForcefully
 * listeners whether a save was requested before exit.
 */
using Gecko;
using Gecko.Events;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vm.Analytics;
using evranex.com.magic.vm.externalComponents;
using evranex.com.utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

namespace evranex.com.magic.WindowFormAndBrowser
{
    public class BaseBrowser : ExtendedGeckoWebBrowser
    {
        #region Declarations

        /// <summary>
        /// Stored under &lt;session base path&gt;\&lt;item ID&gt;\, and both GetData and SaveData
        /// build that path the same way.
        /// </summary>
        protected const string SESSION_FILE_NAME = "SessionData.txt";

        public event EventHandler OnClose;
        /// <summary>
        /// Raised by SendDataSavedForceFullyEvent, with DataSavingWasRequired copied from
        /// _bExitAfterSaving.
        /// </summary>
        public event EventHandler<DataSavedForceFullyEventArgs> OnDataSavedForcefully;
        public event EventHandler CheckForProblematicProcessesPropertyChanged;
        public event EventHandler AllowDataSavingChanged;

        private string _strBaseSessionDataPath;

        protected bool _bReaderResize;

        private bool _bAllowDataSavingForcefully;
        private bool _bCheckForProblematicProcesses;
        /// <summary>
        /// Key is a file path and Value a process file description; FindProblematicProcesses
        /// matches running processes on the Value and then tests the Key file for exclusive access.
        /// </summary>
        protected List<KeyValuePair<string, string>> _lstProcess = new List<KeyValuePair<string, string>>();

        protected bool _bLoaded;
        protected bool _bSynced;
        protected string _strID;
        protected string _strTitle;
        protected string _strType;
        protected string _strKey;
        protected bool _bReadSessionData;
        protected string _strReaderThemeID;
        protected object _objData;
        /// <summary>
        /// Set only by ForcefullySaveData and never set back to false here, so once true every
        /// later SaveData call also raises OnDataSavedForcefully.
        /// </summary>
        protected bool _bExitAfterSaving;
        /// <summary>
        /// When true, OnDocumentComplete deletes launcher.html after each completed document whose
        /// path differs from the launcher path.
        /// </summary>
        protected bool _bDeleteLauncherAfterLaunching;

        #endregion

        #region Properties

        /// <summary>
        /// Set from the page through the "allowSessionDataSavingForcefully" message; the setter
        /// raises AllowDataSavingChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool AllowDataSavingForcefully
        {
            get { return _bAllowDataSavingForcefully; }
            protected set
            {
                _bAllowDataSavingForcefully = value;
                if (AllowDataSavingChanged != null)
                {
                    AllowDataSavingChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Like AllowDataSavingForcefully, the setter raises its event on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool CheckForProblematicProcesses
        {
            get { return _bCheckForProblematicProcesses; }
            protected set
            {
                _bCheckForProblematicProcesses = value;
                if (CheckForProblematicProcessesPropertyChanged != null)
                {
                    CheckForProblematicProcessesPropertyChanged(this, new EventArgs());
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Listener wiring waits for the first Load, which BaseBrowser_Load handles.
        /// </summary>
        public BaseBrowser()
        {
            NoDefaultContextMenu = true;
            this.Load += BaseBrowser_Load;
        }

        #endregion

        #region Public method

        /// <summary>
        /// This overload takes the key before the type and hands them to the other overload in
        /// swapped order, always without reading session data.
        /// </summary>
        public virtual void Open(string strID, string strTitle, string strKey, string strType, string strReaderThemeID)
        {
            Open(strID, strTitle, strType, strKey, false, strReaderThemeID);
        }

        /// <summary>
        /// The fields are stored before OpenFile runs because GetData and SaveData build the
        /// session folder from _strID.
        /// </summary>
        public virtual void Open(string strID, string strTitle, string strType, string strKey, bool bReadSessionData, string strReaderThemeID)
        {
            _strID = strID;
            _strTitle = strTitle;
            _strType = strType;
            _strKey = strKey;
            _bReadSessionData = bReadSessionData;
            _strReaderThemeID = strReaderThemeID;
            OpenFile(bReadSessionData);
        }

        /// <summary>
        /// When the page has allowed forced saving, the flag is cleared so a second call cannot
        /// start another save, and the event is left to SaveData once the save arrives. Otherwise
        /// the event fires at once, with DataSavingWasRequired equal to whatever _bExitAfterSaving
        /// already holds.
        /// </summary>
        public void ForcefullySaveData()
        {
            if (AllowDataSavingForcefully)
            {
                _bExitAfterSaving = true;
                AllowDataSavingForcefully = false;
                SaveDataForcefully();
            }
            else
            {
                SendDataSavedForceFullyEvent();
            }
        }

        /// <summary>
        /// Returns the descriptions of listed processes that are running and whose paired file
        /// cannot be opened exclusively, with no duplicates.
        /// </summary>
        public List<string> FindProblematicProcesses()
        {
            Process[] objProcessList = Process.GetProcesses();
            List<string> strProcessList = new List<string>();
            foreach (Process objProcess in objProcessList)
            {
                // Processes whose main module cannot be read throw, and they are skipped.
                try
                {
                    if (!string.IsNullOrEmpty(objProcess.MainModule.FileVersionInfo.FileDescription))
                        strProcessList.Add(objProcess.MainModule.FileVersionInfo.FileDescription);
                }
                catch (Exception) { }
            }

            List<string> strconflictProcesses = new List<string>();
            foreach (KeyValuePair<string, string> objDict in _lstProcess)
            {
                string strDescription = objDict.Value;
                // Only entries whose description matches a running process get the file test.
                if (strProcessList.IndexOf(strDescription) > -1)
                {
                    FileStream fileStream = null;
                    try
                    {
                        // FileShare.None fails with IOException while another process holds the
                        // file open. FileNotFoundException derives from IOException, so a missing
                        // file is reported as a conflict too.
                        fileStream = File.Open(objDict.Key, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException)
                    {
                        if (strconflictProcesses.IndexOf(strDescription) == -1)
                            strconflictProcesses.Add(strDescription);
                    }
                    finally
                    {
                        if (fileStream != null)
                            fileStream.Close();
                    }
                }
            }
            return strconflictProcesses;
        }
        #endregion

        #region Protected method

        /// <summary>
        /// Each listener maps a message name sent by the page to a host action; the string argument
        /// is the message data.
        /// </summary>
        protected virtual void SetGeckoEventListeners()
        {
            Action<string> SaveData = s =>
            {
                this.SaveData(s);
            };

            Action<string> CloseBrowser = s =>
            {
                this.CloseBrowser();
            };

            Action<string> SetSaveDataFlag = str =>
            {
                // The compare ignores case, so "TRUE" enables forced saving and any other text,
                // such as "yes", disables it.
                AllowDataSavingForcefully = (str.ToLower() == "true".ToLower());
            };

            Action<string> AddAnalyticsData = strTransaction =>
            {
                AnalyticsManager.Instance.AddTransactionData(strTransaction, "product".ToLower());
            };
            Action<string> ShowMessageBox = strMessge =>
            {
                CommonUtil.ShowMessage(strMessge);
            };

            this.AddMessageEventListener("alert", ShowMessageBox);
            this.AddMessageEventListener("saveData", SaveData);
            this.AddMessageEventListener("closeBrowser", CloseBrowser);
            this.AddMessageEventListener("allowSessionDataSavingForcefully", SetSaveDataFlag);
            // Checked once, at registration, so enabling analytics later does not add this
            // listener.
            if (Config.AnalyticsEnabled)
            {
                this.AddMessageEventListener("AddAnalyticsData", AddAnalyticsData);
            }
            // OnDocumentComplete runs on every page load and injects the alert override again.
            this.DocumentCompleted += new EventHandler<GeckoDocumentCompletedEventArgs>(OnDocumentComplete);
        }

        /// <summary>
        /// Clearing the flag means a later ForcefullySaveData call reports at once instead of
        /// waiting for a save. OnClose fires only after navigation to a blank page has been
        /// requested.
        /// </summary>
        protected virtual void CloseBrowser()
        {
            AllowDataSavingForcefully = false;
            _objData = string.Empty;
            this.Navigate("about:blank");
            if (OnClose != null)
            {
                OnClose(this, new EventArgs());
            }
        }

        protected virtual void SaveDataForcefully()
        {
        }

        protected virtual void OpenFile(bool bReadSessionData)
        {
        }

        /// <summary>
        /// The base path must be stored before GetData, which builds the file path from it. The
        /// loaded data stays in _objData and is not passed to the page here.
        /// </summary>
        protected virtual void OpenFile(string strFilePath, string strDataBasePath, bool bReadSessionData)
        {
            _strBaseSessionDataPath = strDataBasePath;
            if (bReadSessionData)
            {
                _objData = GetData();
            }
            this.Navigate(strFilePath);
        }

        protected virtual void OpenFileWithQueryString(string strFilePath, string strDataBasePath, bool bReadSessionData)
        {
            _strBaseSessionDataPath = strDataBasePath;
            if (bReadSessionData)
            {
                _objData = GetData();
                // The "&" expects strFilePath to already carry a query string. For example, data
                // "a b" adds "&productData=a%20b". Replacing apostrophes keeps the URL from ending
                // the single-quoted script string written below.
                strFilePath += "&productData=" + Uri.EscapeDataString(Convert.ToString(_objData)).Replace("'", "%27");
            }

            StringBuilder strTemp = new StringBuilder();
            strTemp.Append("<html>");
            strTemp.Append("<head>");
            strTemp.Append("<script>");
            // The generated page sends the browser to the real URL through window.location;
            // backslashes become forward slashes so the path is read as a URL.
            strTemp.Append("window.location='" + strFilePath.Replace('\\', '/') + "';");
            strTemp.Append("</script>");
            strTemp.Append("</head>");
            strTemp.Append("</html>");

            string strLauncherPath = GetLauncherPath();
            if (File.Exists(strLauncherPath))
            {
                File.Delete(strLauncherPath);
            }

            StreamWriter objWriter = null;
            try
            {
                // For an empty ID or "help", no launcher is written, but the navigation below
                // still goes to the launcher path.
                if (!string.IsNullOrEmpty(_strID) && _strID != "help")
                {

                    if (File.Exists(strLauncherPath))
                    {
                        File.Delete(strLauncherPath);
                    }
                    objWriter = new StreamWriter(strLauncherPath);
                    objWriter.WriteLine(strTemp.ToString());
                    objWriter.Close();
                }
            }
            catch (Exception objException)
            {
                // A write failure is logged and not rethrown, so navigation still goes ahead.
                HandleException.ExceptionLogging(Config.LogFile, "BaseLauncher OpenLauncherWithQueryString() " + objException.Message, objException.StackTrace, Config.WriteLog);
            }
            finally
            {
                if (objWriter != null)
                {
                    objWriter.Dispose();
                }
            }
            // The flag is false because the session data is already in the query string.
            OpenFile(strLauncherPath, strDataBasePath, false);
        }

        /// <summary>
        /// In read-only mode the launcher is written to the user temp folder. Path.GetTempPath ends
        /// with a separator, so plain concatenation gives a valid path.
        /// </summary>
        protected string GetLauncherPath()
        {
            string strLauncherPath = Config.ProductLocalFilePath + "launcher.html";
            if (Config.ReadOnlyMode)
            {
                CommonUtil.createDirectory(Path.GetTempPath());
                strLauncherPath = Path.GetTempPath() + "launcher.html";
            }
            return strLauncherPath;
        }

        /// <summary>
        /// For example, base "D:\s" and ID "42" read "D:\s\42\SessionData.txt". Only the first line
        /// is returned; a missing file or a read error (which is logged) gives an empty string.
        /// </summary>
        protected virtual object GetData()
        {
            string strData = string.Empty;
            StreamReader objReader = null;
            try
            {
                string strSPath = _strBaseSessionDataPath + "\\" + _strID + "\\" + SESSION_FILE_NAME;
                if (File.Exists(strSPath))
                {
                    objReader = new StreamReader(strSPath);
                    strData = objReader.ReadLine();
                    objReader.Close();
                }
            }
            catch (Exception objException)
            {
                HandleException.ExceptionLogging(Config.LogFile, "getData() " + objException.Message, objException.StackTrace, Config.WriteLog);
            }
            finally
            {
                if (objReader != null)
                {
                    objReader.Dispose();
                }
            }
            return strData;
        }

        /// <summary>
        /// Nothing is written in read-only mode or for an empty or "help" ID. The file is replaced
        /// whole, and _objData is updated only after the write succeeds.
        /// </summary>
        protected virtual void SaveData(object objData)
        {
            if (!Config.ReadOnlyMode)
            {
                StreamWriter objWriter = null;
                try
                {
                    if (!string.IsNullOrEmpty(_strID) && _strID != "help")
                    {

                        if (!Directory.Exists(_strBaseSessionDataPath + "\\" + _strID))
                        {
                            Directory.CreateDirectory(_strBaseSessionDataPath + "\\" + _strID);
                        }

                        string strSPath = _strBaseSessionDataPath + "\\" + _strID + "\\" + SESSION_FILE_NAME;

                        if (File.Exists(strSPath))
                        {
                            File.Delete(strSPath);
                        }

                        objWriter = new StreamWriter(strSPath);
                        objWriter.WriteLine(objData);
                        objWriter.Close();
                        _objData = objData;
                    }
                }
                catch (Exception objException)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "saveData() " + objException.Message, objException.StackTrace, Config.WriteLog);
                }
                finally
                {
                    if (objWriter != null)
                    {
                        objWriter.Dispose();
                    }
                }
            }
            // This runs whether or not the write happened or failed, so a forced exit is never
            // left waiting.
            if (_bExitAfterSaving)
            {
                SendDataSavedForceFullyEvent();
            }
        }

        /// <summary>
        /// The session base path is null here, so this only navigates and does not read stored
        /// data.
        /// </summary>
        protected void OpenLauncherHTML()
        {
            string strLauncherPath = GetLauncherPath();
            OpenFile(strLauncherPath, null, false);
        }

        /// <summary>
        /// Both flags must be true; neither is set in this class.
        /// </summary>
        protected void UnblockReaderUI()
        {
            if (_bLoaded && _bSynced)
            {
                MReadManager.Instance.UnblockReaderUI();
            }
        }

        /// <summary>
        /// If nothing is subscribed, no event is raised.
        /// </summary>
        protected void SendDataSavedForceFullyEvent()
        {
            if (OnDataSavedForcefully != null)
            {
                DataSavedForceFullyEventArgs objArgs = new DataSavedForceFullyEventArgs();
                objArgs.DataSavingWasRequired = _bExitAfterSaving;
                OnDataSavedForcefully(this, objArgs);
            }
        }

        /// <summary>
        /// Switching the check off raises its change event before the list is emptied; after this,
        /// FindProblematicProcesses returns an empty list.
        /// </summary>
        protected void ClearProcessList()
        {
            CheckForProblematicProcesses = false;
            _lstProcess = new List<KeyValuePair<string, string>>();
        }

        #endregion

        #region Private method

        /// <summary>
        /// This was the latest event fired when the browser has been initialized
        /// Because of this, we need to do a lot of stuff here. There is no alternative way to 
        /// register listeners, make initial calls etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BaseBrowser_Load(object sender, DomEventArgs e)
        {
            // Unsubscribing first ensures later Load events do not register every listener a
            // second time.
            this.Load -= BaseBrowser_Load;
            SetGeckoEventListeners();
        }

        /// <summary>
        /// Each new document loses the scripts injected into the previous one, so the alert
        /// override is added again here.
        /// </summary>
        protected virtual void OnDocumentComplete(object sender, EventArgs e)
        {
            if (_bDeleteLauncherAfterLaunching)
            {
                string strLauncherPath = GetLauncherPath();
                if ((this.Url.AbsolutePath != strLauncherPath) && File.Exists(strLauncherPath))
                {
                    File.Delete(strLauncherPath);
                }
            }

            OverrideAlert();
        }

        #endregion
    }
}
