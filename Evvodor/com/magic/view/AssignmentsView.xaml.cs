/*
 * Shows the selected assignment or book prompt as a local HTML page in a Gecko browser hosted
 * inside this WPF control, and connects that page's scripts to the assignment view models. When a
 * list item raises AssignmentSelected, the sender becomes the current AssignmentVM. Its fields are
 * copied into a dynamic JSON object, and a launcher page that redirects to assignment.html or
 * prompt.html is written to disk and loaded. The page then pulls data and pushes changes through
 * named message listeners. Link navigation away from the viewer's own pages is cancelled and sent
 * to dialogs, external applications or downloads. An audio recorder or player can be docked in
 * RecorderContainer; UnloadRecorder tears it down on clicks, on selection changes and when another
 * component is shown.
 */
using System;
using System.Text;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using evranex.com.magic.vm.assignments;
using evranex.com.magic.WindowFormAndBrowser;
using evranex.com.utils;
using System.ComponentModel;
using evranex.com.magic.vo;
using System.Diagnostics;
using evranex.com.magic.events;
using evranex.com.magic.enums;
using System.Windows.Input;
using evranex.com.magic.vm;
using evranex.Properties;
using evranex.com.magic.view.externalComponents;
using System.Drawing;
using System.Windows.Forms.Integration;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Windows.Forms;
using evranex.com.magic.vm.externalComponents;
using evranex.com.magic.config;
using MessageBoxButton = System.Windows.MessageBoxButton;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using evranex.com.magic.vm.Analytics;

using Button = System.Windows.Controls.Button;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Orientation = System.Windows.Controls.Orientation;
using Point = System.Windows.Point;
using Label = System.Windows.Controls.Label;
using ProgressBar = System.Windows.Controls.ProgressBar;
using Component = evranex.com.magic.enums.Component;
using System.Collections.Generic;
using Gecko;

namespace evranex.com.magic.view
{
    public partial class AssignmentsView : UserControl
    {
        #region Private Variables
        /// <summary>
        /// Raised with null sender and null args when a touch scroll starts on the list. Because
        /// the event is static, its subscribers are shared by every instance of this view.
        /// </summary>
        public static event EventHandler CloseOpenedPopUps; //Gmail like scrolling (close popup when something is touched on main app screen)
        /// <summary>
        /// Host of the docked recorder or player. UnloadRecorder treats a non-null value as meaning
        /// that a control is docked and must be stopped and disposed.
        /// </summary>
        WindowsFormsHost _objControlContainer = null;
        /// <summary>
        /// The assignment currently shown. It is null until the first selection, and its
        /// HideSyncStatus subscription is moved to the new assignment whenever the selection
        /// changes.
        /// </summary>
        AssignmentVM _objAssignmentInfo;
        /// <summary>
        /// A JObject rebuilt on every selection; its JSON text is inserted as a literal argument
        /// when the page asks for getAssignmentData.
        /// </summary>
        dynamic _dynSelectedAssignmentJson = null;
        /// <summary>
        /// A JArray of teacher responses, reset to null on each selection. It is rebuilt only when
        /// the assignment has a TeacherResponse list, so otherwise the script callback receives no
        /// argument, because "cb(" + null + ");" yields "cb();".
        /// </summary>
        dynamic _dynSelectedAssignmentTeacherResponseJson = null;
        ExtendedGeckoWebBrowser _objBrowser = null;
        RecorderControl _objRecorderControl;
        private WindowsFormsHost objHost;
        private ShelfView _objShelfView;
        /// <summary>
        /// The scroll offset committed at the end of each touch manipulation. It is static, so all
        /// instances of this view share the same base offset.
        /// </summary>
        private static double dVerticalOffSet = 0;
        /// <summary>
        /// The offset computed during the current drag; it is only copied into dVerticalOffSet when
        /// the manipulation completes.
        /// </summary>
        private double dNewVerticalOffset = 0;
        /// <summary>
        /// Non-null only while the sending popup is on screen. ShowSendingMessage tests it to
        /// decide between creating the popup and restarting the timer.
        /// </summary>
        private DispatcherTimer _objSendingMsgDisplayTimer = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AssignmentsView class.
        /// </summary>
        public AssignmentsView()
        {
            InitializeComponent();
            // Shown while AssignmentsVM's viewer is open. Hidden (not collapsed) otherwise, so the
            // list items are laid out and loaded before the first assignment is selected.
            SetBinding(VisibilityProperty, CommonUtil.GetBinding("AssignmentViewerVisible", new evranex.com.magic.converter.BoolToVisibilityConverter(), AssignmentsVM.Instance, PropertyType.VISIBILITY));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Hide the assignment details when another component replaces the assignment view
        /// (AssignmentsVM has already hidden the view by then, so its Visibility is not tested).
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">Event arguments</param>
        private void ComponentViewManager_ShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            // Switching to any other component drops the per-assignment state: the shelf hook, any
            // pending video download, a docked recorder and the loaded page.
            if (e.Type != Component.ASSIGNMENT_VIEW)
            {
                // Removes the hook that ShowAssignmentDetail adds, so clicks on the shelf no
                // longer reach UnloadRecorder once the view has been replaced.
                if (_objShelfView != null)
                    _objShelfView.MouseDown -= UnloadRecorder;
                // Cancels the pending download through AssignmentsVM with a null argument, the
                // same call OnAssignmentSelected makes and the one the page's videoPopupClosed
                // message is bound to.
                AssignmentsVM.Instance.CancelDownload(null);
                UnloadRecorder();
                
                // Loading the blank page unloads the viewer page and its scripts;
                // _objBrowser_Navigating lets about:blank through unchanged.
                if (_objBrowser != null)
                    _objBrowser.Navigate("about:blank");
            }
        }

        /// <summary>
        /// Load gecko browser when user control is loaded.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">Event arguments</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer no browser is created; every later use of _objBrowser assumes Loaded
            // has run outside design mode.
            if (CommonUtil.DesignMode)
                return;

            // The Gecko browser is a WinForms control, so it is wrapped in a WindowsFormsHost
            // before it can sit in the WPF GeckoHolder panel.
            objHost = new WindowsFormsHost();

            _objBrowser = new ExtendedGeckoWebBrowser();
            _objBrowser.Dock = DockStyle.Fill;
            _objBrowser.NoDefaultContextMenu = true;
            objHost.Child = _objBrowser;
            GeckoHolder.Children.Add(objHost);
            // Listeners are registered before any navigation, so the first page that loads can
            // already post messages.
            SetGeckoEventListeners();
            // Subscribes to app-wide component switches and to the recorder's attach event, which
            // adds a finished recording to the current assignment.
            ComponentViewManager.ShowComponentEvent += new EventHandler<ShowComponentEventArgs>(ComponentViewManager_ShowComponentEvent);
            RecordAudioVM.Instance.AttachAudio += new EventHandler<AttachAudioEventArgs>(AttachAudio);

            // Walks up the logical Parent chain to the first element whose exact type is
            // ShelfView; a subclass does not match. _objShelfView stays null when no such ancestor
            // exists.
            DependencyObject objParent = Parent;
            while (objParent != null)
            {
                if (objParent.GetType() == typeof(ShelfView))
                {
                    _objShelfView = (ShelfView)objParent;
                    break;
                }
                // This cast assumes every logical ancestor visited is a FrameworkElement.
                objParent = ((FrameworkElement)objParent).Parent;
            }
            // A mouse press anywhere on this control closes a docked recorder, and the handler
            // marks the event handled.
            MouseDown += UnloadRecorder;
        }

        /// <summary>
        /// set the gecko browser event listeners for assignment.
        /// </summary>
        private void SetGeckoEventListeners()
        {
            #region Assignment events
            #region getAssignmentData
            // For the "get" style messages the page sends the name of a JavaScript function, and
            // the data is returned by executing a call to it. For example,
            // getAssignmentData("render") runs render({...}); with the current assignment JSON.
            Action<string> getAssignmentDataCallBack = strCallBackFunctionName =>
                {
                    // ToString of the JObject gives JSON text, which is inserted unquoted and so
                    // arrives in the page as an object literal.
                    var strData = strCallBackFunctionName + "(" + _dynSelectedAssignmentJson + ");";
                    _objBrowser.ExecuteScript(strData);
                };
            #endregion
            #region getIsAnyAttachmentDirty
            Action<string> getIsAnyAttachmentDirtyCallBack = strCallBackFunctionName =>
                {
                    // The result is wrapped in single quotes, so the page receives a string rather
                    // than a JavaScript boolean.
                    var strDirty = _objAssignmentInfo.IsAnyAttachmentDirty();
                    var strData = strCallBackFunctionName + "('" + strDirty + "');";
                    _objBrowser.ExecuteScript(strData);
                };
            #endregion
            #region getAttachmentsData
            Action<string> getAttachmentsDataCallBack = strCallBackFunctionName =>
                {
                    // The returned details are inserted unquoted, so GetAttachmentDetails must
                    // produce text that is a valid script expression.
                    var strData = strCallBackFunctionName + "(" + _objAssignmentInfo.GetAttachmentDetails() + ");";
                    _objBrowser.ExecuteScript(strData);
                };
            #endregion
            #region updateAssignmentDetails
            Action<string> updateAssignmentDetailsCallBack = strData =>
                {
                    // The sending popup appears only when Update reports a change. Further changes
                    // within three seconds just restart its timer.
                    bool isChanged = _objAssignmentInfo.Update(strData);
                    if (isChanged)
                    {
                        ShowSendingMessage();
                    }
                };
            #endregion
            #region setAnalyticsData
            Action<string> setAnalyticsDataCallBack = strData =>
            {
                // The page sends a JSON object with transactionID and data fields. A null result,
                // for example from the text "null", is ignored.
                dynamic objData = JsonConvert.DeserializeObject(strData);

                if (objData == null)
                    return;
                else
                {
                    TinCanTransaction objTransaction = new TinCanTransaction();
                    objTransaction.ID = objData.transactionID;
                    // The data node is serialized back to text, so the transaction carries it as a
                    // JSON string.
                    objTransaction.Data = JsonConvert.SerializeObject(objData.data);
                    // AssignmentsVM.OnTransactionSynchronized handles only transactions tagged "assignment".
                    objTransaction.AdditionalInfo = "assignment".ToLower();
                    AnalyticsManager.Instance.AddTransactionData(objTransaction);

                    //Save start transaction ID to AssignmentVM class
                    _objAssignmentInfo.SetTincanTransactionID(objTransaction.ID);
                }
            };
            #endregion
            #region setAnalyticsDataOutsideTincanTable
            Action<string> setAnalyticsDataOutsideTincanTableCallBack = strData =>
            {
                // The page's raw string goes straight to AssignmentVM, without passing through
                // AnalyticsManager.
                _objAssignmentInfo.AddTransactionData(strData);
            };
            #endregion

            #region getTeacherResponseDetails Added teacher response to gechko
            Action<string> getTeacherResponseDetailsCallBack = strCallBackFunctionName =>
            {
                // When no teacher responses were built the field is null and the page's callback
                // is invoked with no argument.
                var strData = strCallBackFunctionName + "(" + _dynSelectedAssignmentTeacherResponseJson + ");";
                _objBrowser.ExecuteScript(strData);
            };
            #endregion

            #region browseForAttachment
            Action<string> browseForAttachmentCallBack = strAttachmentType =>
            {
                // The page's string picks the file filter, or the record-or-browse prompt, in
                // BrowseForAttachment.
                BrowseForAttachment(strAttachmentType);
            };
            #endregion
            #region removeAttachment
            Action<string> removeAttachmentCallBack = strName =>
                {
                    // The attachment name is passed exactly as the page sent it.
                    _objAssignmentInfo.RemoveAttachment(strName);
                };
            #endregion
            #endregion

            #region alert
            Action<string> alert_Callback;
            alert_Callback = (string strMessge) =>
                {
                    // The message is first looked up as a resource key, so the page can send key
                    // names and get localized text. Unknown keys and empty lookups show the raw
                    // message instead.
                    string strResouceMessage = Properties.Resources.ResourceManager.GetString(strMessge);

                    if (string.IsNullOrEmpty(strResouceMessage))
                        strResouceMessage = strMessge;

                    CommonUtil.ShowMessage(strResouceMessage);
                };
            #endregion

            #region software_required 
            // Popup alert for missing softwares
            Action<string> software_required = strData =>
            {
                // The only action passed to the Yes/No prompt below; it opens the media player's
                // download page in the system's default handler.
                Action callback = () =>
                {
                    System.Diagnostics.Process.Start("http://www.videolan.org/vlc/download-windows.html");
                };

                string strMessage = Properties.Resources.SOFTWARE_REQUIRED;
                // Fills the placeholder tokens in both resource strings. The first gets the
                // "latest version of" text plus the player's name, the second gets the player's
                // name and the application name, and the two are joined with a newline.
                strMessage = strMessage.Replace("{@missing_software}", Properties.Resources.LATEST_VERSION_OF_TXT + "VLC Media Player");
                string launchMessage = Properties.Resources.RELAUNCH_AFTER_SOFTWARE_INSTALLED_MSG;
                launchMessage = launchMessage.Replace("{@missing_software}", "VLC Media Player");
                launchMessage = launchMessage.Replace("{@app_name}", Config.ApplicationName);
                strMessage = strMessage + Environment.NewLine + launchMessage;
                CommonUtil.ShowMessage(strMessage, MessageBoxButton.YesNo, callback);
            };
            #endregion

            #region OpenPrompt 
            Action<string> OpenPrompt = strProductID =>
            {
                // The product ID from the page is passed unchanged to AssignmentsVM.OpenPrompt.
                AssignmentsVM.Instance.OpenPrompt(strProductID);
            };
            #endregion

            // Method groups are converted to Action<string> so they can be registered like the
            // lambdas. videoPopupClosed maps to CancelDownload, with the page's string as its
            // argument.
            Action<string> playAudio = PlayAudio;
            Action<string> downloadVideo = DownloadVideo;
            Action<string> stopDownload = AssignmentsVM.Instance.CancelDownload;
            // Each message name must match the name the viewer pages post; a message with no
            // registered name has no effect here.
            _objBrowser.AddMessageEventListener("alert", alert_Callback);

            _objBrowser.AddMessageEventListener("getAssignmentData", getAssignmentDataCallBack);
            _objBrowser.AddMessageEventListener("isAnyAttachmentDirty", getIsAnyAttachmentDirtyCallBack);
            _objBrowser.AddMessageEventListener("getAttachmentsData", getAttachmentsDataCallBack);
            _objBrowser.AddMessageEventListener("updateAssignmentDetails", updateAssignmentDetailsCallBack);
            _objBrowser.AddMessageEventListener("setAnalyticsData", setAnalyticsDataCallBack);
            _objBrowser.AddMessageEventListener("setAnalyticsDataOutsideTincanTable", setAnalyticsDataOutsideTincanTableCallBack);

            _objBrowser.AddMessageEventListener("getTeacherResponseDetails", getTeacherResponseDetailsCallBack);
            _objBrowser.AddMessageEventListener("browseForAttachment", browseForAttachmentCallBack);
            _objBrowser.AddMessageEventListener("removeAttachment", removeAttachmentCallBack);


            _objBrowser.AddMessageEventListener("playAudio", playAudio);
            _objBrowser.AddMessageEventListener("downloadVideo", downloadVideo);
            _objBrowser.AddMessageEventListener("videoPopupClosed", stopDownload);
            _objBrowser.AddMessageEventListener("software_required", software_required);
            _objBrowser.AddMessageEventListener("OpenPrompt", OpenPrompt);

            // Navigating reroutes links, DocumentCompleted reapplies the alert override for every
            // loaded page, and DomClick focuses the browser.
            _objBrowser.Navigating += new EventHandler<Gecko.Events.GeckoNavigatingEventArgs>(_objBrowser_Navigating);
            //OverrideAlert is added to override alert messages which is set through JS
            _objBrowser.DocumentCompleted += OverrideAlert;
            _objBrowser.DomClick += new EventHandler<DomMouseEventArgs>(GeckoBrowserDomClick);
        }

        /// <summary>
        /// To download video from server and play it in embedded player
        /// </summary>
        /// <param name="strPath">Path of the video</param>
        private void DownloadVideo(string strPath)
        {
            // Builds the local path from the attachments folder, the user name and the last '/'
            // segment of the server path, with backslashes turned into slashes. For example,
            // "a/b/clip.mp4" gives "<AttachmentsFolder><user>/clip.mp4".
            var strLocalFolderPath = Config.AttachmentsFolder + LoginVM.Instance.UserName;
            var arrPathContents = strPath.Split('/');
            StringBuilder strVideoPath = new StringBuilder();
            strVideoPath.Append(strLocalFolderPath);
            strVideoPath.Append("/");
            strVideoPath.Append(arrPathContents[arrPathContents.Length - 1]);
            var strLocalFilePath = strVideoPath.Replace("\\", "/").ToString();
            
            //Don't download if the same file already exist.
            if (!File.Exists(strLocalFilePath))
            {
                if (!Directory.Exists(strLocalFolderPath))
                    CommonUtil.createDirectory(strLocalFolderPath);
                // The handler is attached for this download and removes itself when it fires, so
                // each completed download calls PlayVideo once.
                AssignmentsVM.Instance.AttachmentDownloadComplete += OnAttachmentDownloadComplete;
                AssignmentsVM.Instance.DownloadAttachment(strPath, strLocalFilePath);
            }
            else
                PlayVideo(strLocalFilePath);        //direct play file from local system.
        }

        /// <summary>
        /// To call play video method once download is complete.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All event arguments</param>
        private void OnAttachmentDownloadComplete(object sender, AssignmentAttachmentDownloadComplete e)
        {
            // Unsubscribing before playing keeps later downloads from reaching this handler a
            // second time.
            AssignmentsVM.Instance.AttachmentDownloadComplete -= OnAttachmentDownloadComplete;
            PlayVideo(e.DownloadPath);
        }

        /// <summary>
        /// play video into embedded player.
        /// </summary>
        /// <param name="strLocalFilePath">Local path of the video file</param>
        private void PlayVideo(string strLocalFilePath)
        {
            _objBrowser.ExecuteScript("ShowVideo('file:///" + strLocalFilePath.Replace("\\", "\\\\").Replace("'", "\\'") + "');");
        }

        /// <summary>
        /// To show 'sending' message whenever teacher information is sent to db for ipad to pickup.
        /// </summary>
        private void ShowSendingMessage()
        {
            // The first call creates the popup and a three-second timer. Calls made while it is
            // showing restart the timer, so the popup stays until three seconds after the last
            // change.
            if (_objSendingMsgDisplayTimer == null)
            {
                SendingPopup objSendingPopup = new SendingPopup();
                WindowsFormsHost objPopupHost = new WindowsFormsHost();
                objPopupHost.Child = objSendingPopup;

                // The popup is a WinForms control, hosted so it can overlay the WPF SendingMsg
                // panel.
                SendingMsg.Children.Add(objPopupHost);

                _objSendingMsgDisplayTimer = new DispatcherTimer();
                _objSendingMsgDisplayTimer.Interval = new TimeSpan(0, 0, 3);
                _objSendingMsgDisplayTimer.Tick += HideSendingPopup;
                _objSendingMsgDisplayTimer.Start();
            }
            else
            {
                _objSendingMsgDisplayTimer.Stop();
                _objSendingMsgDisplayTimer.Start();
            }
        }

        /// <summary>
        /// To hide sending message.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">Event arguments</param>
        private void HideSendingPopup(object sender, EventArgs e)
        {
            // Unsubscribing and dropping the timer makes the next ShowSendingMessage build a fresh
            // popup and timer.
            _objSendingMsgDisplayTimer.Tick -= HideSendingPopup;
            _objSendingMsgDisplayTimer.Stop();
            _objSendingMsgDisplayTimer = null;

            //remove only the last item from overlay
            SendingMsg.Children.RemoveAt(0);
        }

        /// <summary>
        /// To log javascript errors.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All event arguments</param>
        private void _objBrowser_JavascriptError(object sender, Gecko.JavascriptErrorEventArgs e)
        {
            Console.WriteLine(e.Line + ":\t" + e.Message);
            HandleException.ExceptionLogging(Config.LogFile, "AssignmentsView _objBrowser_JavascriptError:" + Environment.NewLine + e.Line + ":\t" + e.Message, "", Config.WriteLog);
        }

        /// <summary>
        /// Sets up alert
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All event arguments</param>
        private void OverrideAlert(object sender, EventArgs e)
        {
            // Hooked to DocumentCompleted, so it runs once for every document the browser finishes
            // loading.
            _objBrowser.OverrideAlert();
        }

        /// <summary>
        /// To open any link in default browser that is opened within js code.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All event arguments</param>
        private void _objBrowser_Navigating(object sender, Gecko.Events.GeckoNavigatingEventArgs e)
        {
            // Pages under the viewer's resource path, and about:blank, load normally. All other
            // navigations are cancelled and reopened outside the browser.
            var strURL = e.Uri.ToString();

            // This is a substring test, so the resource path may appear anywhere in the URL.
            if (strURL.IndexOf("resources/managers/assignments/") > -1 || strURL == "about:blank")
            {
                return;
            }
            e.Cancel = true;
            var strTitle = string.Empty;
            BaseDialog objBaseDialog = null;
            Uri objURI = new Uri(strURL);
            bool launchExternalApplication = false;

            // Remote URLs need a network. Their type comes from the text after the last '.' of the
            // whole URL.
            if (objURI.Scheme != Uri.UriSchemeFile)
            {
                if (!Network.IsAvailable)
                {
                    CommonUtil.ShowMessage(Properties.Resources.INTERNET_UNAVAILABLE);
                    return;
                }

                // Any query string is not stripped. ".../report.pdf" gives "pdf", but
                // ".../page.aspx?id=1" gives "aspx?id=1", which falls to the default
                // BrowserDialog.
                var arrURLParts = strURL.Split('.');
                var extension = arrURLParts[arrURLParts.Length - 1].ToLower();

                switch (extension)
                {
                    case "pdf":
                        // Without a PDF reader the user is asked to download one and nothing is
                        // opened.
                        if (!PDFManager.Instance.IsAdobeReaderInstalled())
                        {
                            PDFManager.Instance.AskForReaderDownload();
                            return;
                        }

                        strTitle = Config.ApplicationName;
                        objBaseDialog = new PDFDialog();
                        break;
                    // Remote Office files are not shown in a dialog; they go to
                    // DownloadAndOpenAttachment further down.
                    case "doc":
                    case "docx":
                    case "xls":
                    case "xlsx":
                        launchExternalApplication = true;
                        break;
                    default:
                        // Any other remote URL opens in a maximized BrowserDialog titled with the
                        // application name.
                        objBaseDialog = new BrowserDialog();
                        strTitle = Config.ApplicationName;
                        break;

                }
            }
            else
            {
                // For local files, anything after '?' is dropped before the extension is read.
                FileInfo fileInfo = new FileInfo(objURI.LocalPath.Split('?')[0]);
                var strFileExt = fileInfo.Extension.ToLower().Replace(".", string.Empty);

                // Local HTML opens in BrowserDialog and local PDF in PDFDialog titled with the
                // file name. The listed media and Office types fall through to Process.Start, and
                // any other extension is cancelled with nothing opened.
                switch (strFileExt)
                {
                    case "pdf":
                        if (!PDFManager.Instance.IsAdobeReaderInstalled())
                        {
                            PDFManager.Instance.AskForReaderDownload();
                            return;
                        }

                        strTitle = fileInfo.Name;
                        objBaseDialog = new PDFDialog();
                        break;
                    case "htm":
                    case "html":
                        strTitle = Config.ApplicationName;
                        objBaseDialog = new BrowserDialog();
                        break;
                    case "jpg":
                    case "jpeg":
                    case "png":
                    case "bmp":
                    case "mp3":
                    case "wav":
                    case "mp4":
                    case "mov":
                    case "doc":
                    case "docx":
                    case "rtf":
                    case "xls":
                    case "xlsx":
                        break;
                    default:
                        return;
                }
            }

            // Open receives the URL before the window is shown; ShowDialog is modal and blocks
            // until the dialog closes.
            if (objBaseDialog != null)
            {
                objBaseDialog.Icon = new Icon(CommonUtil.GetImageStreamFromAppResources(Config.FavIcon));
                objBaseDialog.Open(strURL);
                objBaseDialog.StartPosition = FormStartPosition.CenterScreen;
                objBaseDialog.Text = strTitle;
                objBaseDialog.ShowInTaskbar = false;
                objBaseDialog.WindowState = FormWindowState.Maximized;
                objBaseDialog.ShowDialog();
            }
            else
            {
                if (!launchExternalApplication)
                {
                    try
                    {
                        // The local path is unescaped (so %20 becomes a space) and handed to the
                        // shell, which opens it in the associated application.
                        Process.Start(Uri.UnescapeDataString(objURI.LocalPath));
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        // Only this one native error code shows the exception message. Other Win32
                        // errors and all other exceptions are swallowed with no message.
                        if (ex.NativeErrorCode == 1155)
                        {

                            CommonUtil.ShowMessage(ex.Message);
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Remote Office documents are downloaded and opened through the current
                    // AssignmentVM.
                    _objAssignmentInfo.DownloadAndOpenAttachment(objURI);
                }

            }


        }

        /// <summary>
        /// open file dialog to browse for attachment
        /// </summary>
        /// <param name="strAttachmentType">Type of the attachment</param>
        private void BrowseForAttachment(string strAttachmentType)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            //If there is no 'Learner Response' in the assignment, don't allow user to record audio.
            bool bShowFileDialog = true;

            // image, video and document set their filters, and audio asks record-or-browse first.
            // Any other type string shows the file dialog with no filter.
            switch (strAttachmentType)
            {
                case "image":
                    dlg.DefaultExt = CommonUtil.ConcatenateString(".", "jpg");
                    dlg.Filter = "JPG Files (*.jpg)|*.jpg|JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|Bitmap Files (*.bmp)|*.bmp";
                    break;
                case "audio":
                    // The Yes and No buttons are relabelled Record and Browse only between
                    // Register and Unregister, so just this prompt uses those labels.
                    MessageBoxManager.Yes = Properties.Resources.RECORD_BUTTON_TEXT;
                    MessageBoxManager.No = Properties.Resources.BROWSE_BUTTON_TEXT;
                    MessageBoxManager.Register();

                    // bShowFileDialog is read after ShowMessage returns, so the Record and Cancel
                    // choices only skip the file dialog if their callbacks run before that return.
                    Action callBackRecord = () =>
                    {
                        RecorderContainer1.Visibility = Visibility.Visible;
                        bShowFileDialog = false;
                        ShowRecorder();
                    };

                    Action callBackBrowse = () =>
                    {
                        dlg.Filter = "Windows Audio File (*.mp3, *.wav)|*.mp3;*.wav";
                    };

                    Action callBackCancel = () =>
                    {
                        bShowFileDialog = false;
                    };

                    CommonUtil.ShowMessage(Properties.Resources.RECORD_OR_BROWSE, MessageBoxButton.YesNoCancel, callBackRecord, callBackBrowse, callBackCancel);

                    MessageBoxManager.Unregister();
                    break;
                case "video":
                    dlg.DefaultExt = CommonUtil.ConcatenateString(".", "mp4");
                    dlg.Filter = "MPEG-4 Video File (*.mp4)|*.mp4|QuickTime Movie (*.mov)|*.mov";
                    break;
                case "document":
                    dlg.Filter = "PDF Document (*.pdf)|*.pdf|Word Document|*.doc;*.docx;*.rtf|Excel Sheet|*.xls;*.xlsx";
                    break;
            }
            if (bShowFileDialog)
            {
                // Display OpenFileDialog by calling ShowDialog method  
                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    FileInfo objInfo = new FileInfo(dlg.FileName);
                    // Converts bytes to megabytes; 15,728,640 bytes gives 15.0. The limits are
                    // audio over 10, video over 30 and images over 4, while documents have no
                    // limit.
                    double nDocFileSize = Convert.ToDouble(objInfo.Length) / (1024 * 1024);

                    //Attachment size limitation
                    bool bToolong = false;
                    string strFileExt = objInfo.Extension.ToLower();

                    // For example, a 12 MB .wav is rejected but a 12 MB .mp4 is accepted.
                    // Extensions are compared in lower case, so .WAV is treated the same as .wav.
                    if (nDocFileSize > 10)
                    {
                        if ((strFileExt == CommonUtil.ConcatenateString(".", "mp3")) || (strFileExt == CommonUtil.ConcatenateString(".", "wav")))
                            bToolong = true;
                    }
                    if (nDocFileSize > 30)
                    {
                        if ((strFileExt == CommonUtil.ConcatenateString(".", "mp4")) || (strFileExt == CommonUtil.ConcatenateString(".", "mov")))
                            bToolong = true;
                    }
                    if (nDocFileSize > 4)
                    {
                        if ((strFileExt == CommonUtil.ConcatenateString(".", "jpg")) || (strFileExt == CommonUtil.ConcatenateString(".", "jpeg")) || (strFileExt == CommonUtil.ConcatenateString(".", "png")) || (strFileExt == CommonUtil.ConcatenateString(".", "bmp")))
                            bToolong = true;
                    }

                    if (bToolong)
                    {
                        CommonUtil.ShowMessage(Properties.Resources.ATTACHMENT_SIZE_EXEEDED_MESSAGE);
                        return;
                    }
                    // Passes true for browsed files, whereas recordings added in AttachAudio pass
                    // false.
                    _objAssignmentInfo.AddAttachment(dlg.FileName, true);
                }
            }
        }

        /// <summary>
        /// open audio recorder for recording learner response
        /// </summary>
        private void ShowRecorder()
        {
            // The fields keep only the latest host and control, which is why UnloadRecorder is
            // called on selection changes before a new one is docked.
            _objControlContainer = new WindowsFormsHost();
            _objRecorderControl = new RecorderControl();
            // Under pop up dock style getting error since the get attribute return NONE value. so hardcoded it to Fill
            _objRecorderControl.Dock = DockStyle.Fill;
            _objControlContainer.Child = _objRecorderControl;
            RecorderContainer.Children.Add(_objControlContainer);
            // The recorder is bound to the current assignment's ID.
            RecordAudioVM.Instance.ShowRecorder(_objAssignmentInfo.ID);
        }

        /// <summary>
        /// play selected audio
        /// </summary>
        /// <param name="strPath">Path of the audio</param>
        private void PlayAudio(string strPath)
        {
            // Same docking as ShowRecorder, but the control is put in player mode rather than
            // record mode.
            RecorderContainer1.Visibility = Visibility.Visible;
            _objControlContainer = new WindowsFormsHost();
            _objRecorderControl = new RecorderControl();
            _objRecorderControl.Dock = DockStyle.Fill;
            _objControlContainer.Child = _objRecorderControl;
            RecorderContainer.Children.Add(_objControlContainer);
            RecordAudioVM.Instance.ShowPlayer();
            strPath = strPath.Replace("file:///", "");
            RecordAudioVM.Instance.PlayAttachedAudio(strPath);
        }

        /// <summary>
        /// dock audio player
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">Stop audio player events event arguments</param>
        private void AttachAudio(object sender, AttachAudioEventArgs e)
        {
            // The host is removed from the panel but _objControlContainer stays set, so a later
            // UnloadRecorder still stops and disposes the control.
            _objRecorderControl.Dock = DockStyle.None;
            RecorderContainer.Children.Remove(_objControlContainer);
            _objAssignmentInfo.AddAttachment(e.AudioPath, false);
        }
        #region Event Handlers
        /// <summary>
        /// To set focus when gecko is clicked.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All event arguments</param>
        void GeckoBrowserDomClick(object sender, DomEventArgs e)
        {
            // Any click inside the page gives the browser focus and closes a docked recorder.
            _objBrowser.WebBrowserFocus.Activate();
            UnloadRecorder();
        }

        /// <summary>
        /// Hook events of selectable assingment grid.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All events</param>
        private void SelectableAssignmentItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are hooked as they load and unhooked as they unload, so removed items stop
            // delivering selections to this view.
            SelectableAssignmentItem objSelectableAssignmentItem = (SelectableAssignmentItem)sender;
            objSelectableAssignmentItem.AssignmentSelected += OnAssignmentSelected;
        }

        /// <summary>
        /// On unload, remove listener
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All event arguments</param>
        private void SelectableAssignmentItem_Unloaded(object sender, RoutedEventArgs e)
        {
            SelectableAssignmentItem objSelectableAssignmentItem = (SelectableAssignmentItem)sender;
            objSelectableAssignmentItem.AssignmentSelected -= OnAssignmentSelected;

            // Unloading any item also detaches the current assignment's HideSyncStatus handler.
            if (_objAssignmentInfo != null)
                _objAssignmentInfo.HideSyncStatus -= _objAssignmentInfo_HideSyncStatus; ;
        }

        /// <summary>
        /// Event for assingment selection. Populate assingment details in gecko browser.
        /// </summary>
        /// <param name="sender">Object fo object class</param>
        /// <param name="e">All event arguments</param>
        private void OnAssignmentSelected(object sender, EventArgs e)
        {
            // The old assignment's download and recorder are cleared before _objAssignmentInfo is
            // swapped, while the old selection is still current.
            AssignmentsVM.Instance.CancelDownload(null);
            UnloadRecorder();
           
            _dynSelectedAssignmentTeacherResponseJson = null; // added teacher response

            // Moves the HideSyncStatus subscription from the previous assignment to the new one,
            // so only the displayed assignment pushes status to the page.
            if (_objAssignmentInfo != null) {
                _objAssignmentInfo.HideSyncStatus -= _objAssignmentInfo_HideSyncStatus;
            }
            // The event's sender must be an AssignmentVM; any other sender makes this cast throw.
            _objAssignmentInfo = (AssignmentVM)sender;
            _objAssignmentInfo.HideSyncStatus += _objAssignmentInfo_HideSyncStatus;
            // A fresh empty JObject keeps fields from the previous assignment, such as DueDate,
            // from carrying over when the new one lacks them.
            _dynSelectedAssignmentJson = JsonConvert.DeserializeObject("{}");

            // Book prompts load prompt.html with only product, title and description. Assignments
            // load assignment.html with the full detail set.
            if (_objAssignmentInfo.IsBookPrompt)
                ShowPromptDetail();
            else
                ShowAssignmentDetail();
        }
        #endregion

        private void _objAssignmentInfo_HideSyncStatus(object sender, AssignmentSubmitStatus e)
        {
            // Refreshes the assignment count before telling the page. e.objStatus is inserted raw
            // as the script argument.
            AssessmentManager.Instance.GetCount();      //update the total count of assignements
            _objBrowser.ExecuteScript("hideSyncStatus(" + e.objStatus + ");");
        }

        /// <summary>
        /// Populates the details of the selected assignment.
        /// </summary>
        private void ShowAssignmentDetail()
        {
            // While an assignment is shown, clicks on the enclosing shelf also close the recorder;
            // the hook is removed when another component is shown.
            if (_objShelfView != null)
                _objShelfView.MouseDown += UnloadRecorder;

            _dynSelectedAssignmentJson.AssignmentID = _objAssignmentInfo.ID;
            _dynSelectedAssignmentJson.LoginID = LoginVM.Instance.UserName;
            _dynSelectedAssignmentJson.ProductID = _objAssignmentInfo.ProductID;
            _dynSelectedAssignmentJson.Title = _objAssignmentInfo.Title;
            _dynSelectedAssignmentJson.Description = _objAssignmentInfo.Description;
            _dynSelectedAssignmentJson.Score = _objAssignmentInfo.Score;
            _dynSelectedAssignmentJson.SyncStatus = _objAssignmentInfo.Status;
            _dynSelectedAssignmentJson.DueStatus = _objAssignmentInfo.DueStatus;
            // Dates are added only when present and are converted from month-day-year to
            // yyyy-MM-dd.
            if (!string.IsNullOrEmpty(_objAssignmentInfo.DueOn))
                _dynSelectedAssignmentJson.DueDate = ConvertToyyyyMMddDate(_objAssignmentInfo.DueOn);
            if (!string.IsNullOrEmpty(_objAssignmentInfo.Response.SubmittedDate))
                _dynSelectedAssignmentJson.SubmittedDate = ConvertToyyyyMMddDate(_objAssignmentInfo.Response.SubmittedDate);
            _dynSelectedAssignmentJson.Status = _objAssignmentInfo.Response.Status;
            _dynSelectedAssignmentJson.LearnerResponseText = _objAssignmentInfo.Response.ResponseText == null ? string.Empty : _objAssignmentInfo.Response.ResponseText;
            _dynSelectedAssignmentJson.CreatedDate = _objAssignmentInfo.CreatedDate;
            _dynSelectedAssignmentJson.ModifiedDate = _objAssignmentInfo.Response.ModifiedDate;
            // hasAttachment is sent as the string "true" or "false", not as a JSON boolean.
            _dynSelectedAssignmentJson.hasAttachment = _objAssignmentInfo.Response.Attachments.Count == 0 ? "false".ToLower() : "true".ToLower();
            // Tin Can fields are included only when a transaction has been recorded for this
            // assignment.
            if (_objAssignmentInfo.TinCanTransactionInfo != null)
            {
                _dynSelectedAssignmentJson.TransactionID = _objAssignmentInfo.TinCanTransactionInfo.ID;
                _dynSelectedAssignmentJson.TinCanObject = _objAssignmentInfo.TinCanTransactionInfo.Data;
            }

            //If assignment is given by default profile image path is empty
            _dynSelectedAssignmentJson.TeacherProfileImagePath = _objAssignmentInfo.TeacherProfileImagePath == null ? "" : _objAssignmentInfo.TeacherProfileImagePath;            
            _dynSelectedAssignmentJson.TeacherProfileImageAdded = _objAssignmentInfo.TeacherProfileImageAdded;
            _dynSelectedAssignmentJson.TeacherFirstName = _objAssignmentInfo.TeacherFirstName == null ? "" : _objAssignmentInfo.TeacherFirstName;
            _dynSelectedAssignmentJson.TeacherUserName = _objAssignmentInfo.TeacherUserName == null ? "" : _objAssignmentInfo.TeacherUserName;

            // Teacher responses are built before navigation, so they are ready when the page asks
            // for getTeacherResponseDetails.
            CreateTeacherResponseDetails(); //added teacher response

            // Query parameters read by assignment.html. The thumbnail path is GridThumbnailPath +
            // ProductID + ".png".
            StringBuilder sb = new StringBuilder();
            sb.Append("file:///");
            sb.Append(Config.AssignmentViewerPath);
            sb.Append("assignment.html?assignmentID=");
            sb.Append(_objAssignmentInfo.ID);
            sb.Append("&userName=");
            sb.Append(LoginVM.Instance.UserName);
            sb.Append("&url=");
            sb.Append(Config.GetTokenURL);
            sb.Append("&tenant=");
            sb.Append(Config.Tenant);
            sb.Append("&thumbnailImagePath=");
            sb.Append(Config.GridThumbnailPath + _objAssignmentInfo.ProductID + CommonUtil.ConcatenateString(".", "png"));
            sb.Append("&learnerGUID=");
            sb.Append(LoginVM.Instance.UserInfo.GUID);
            sb.Append("&assignmentURL=");
            sb.Append(Config.AssignmentsImageURL);
            sb.Append("&WindowsName=");
            sb.Append(CommonUtil.GetWindowsName());
            ShowDetail(sb.ToString());
        }

        /// <summary>
        /// Populates the details of the selected assignment promts.
        /// </summary>
        private void ShowPromptDetail()
        {
            _dynSelectedAssignmentJson.ProductID = _objAssignmentInfo.ProductID;
            _dynSelectedAssignmentJson.Title = _objAssignmentInfo.Title;
            _dynSelectedAssignmentJson.Description = _objAssignmentInfo.Description;

            StringBuilder sb = new StringBuilder();
            sb.Append("file:///");
            sb.Append(Config.AssignmentViewerPath);
            // Both branches load prompt.html; the thumbnail parameter is added only when a product
            // ID exists.
            if (string.IsNullOrEmpty(_objAssignmentInfo.ProductID))
            {
                sb.Append("prompt.html");
            }
            else
            {
                sb.Append("prompt.html");
                sb.Append("?thumbnailImagePath=");
                sb.Append(Config.GridThumbnailPath + _objAssignmentInfo.ProductID + CommonUtil.ConcatenateString(".", "png"));
            }

           

            ShowDetail(sb.ToString());
        }

        /// <summary>
        /// To create teacher response details.
        /// </summary>
        private void CreateTeacherResponseDetails()
        {
            // When TeacherResponse is null, the field stays null as set in OnAssignmentSelected.
            if (_objAssignmentInfo.TeacherResponse != null)
            {
                // A JArray, so each Add appends one object per teacher response, in list order.
                _dynSelectedAssignmentTeacherResponseJson = JsonConvert.DeserializeObject("[]");
                dynamic dynJsonTemp;
                foreach (AssignmentTeacherResponse objTeacherResponse in _objAssignmentInfo.TeacherResponse)
                {
                    dynJsonTemp = JsonConvert.DeserializeObject("{}");
                    dynJsonTemp.AssignmentID = _objAssignmentInfo.ID;
                    dynJsonTemp.LoginID = LoginVM.Instance.UserName;
                    dynJsonTemp.Response = objTeacherResponse.ResponseText;
                    dynJsonTemp.TimeStampData = objTeacherResponse.TimeSpamp;
                    dynJsonTemp.Score = objTeacherResponse.Score;
                    dynJsonTemp.Grade = objTeacherResponse.Grade;
                    dynJsonTemp.HighScore = objTeacherResponse.HighScore;
                    _dynSelectedAssignmentTeacherResponseJson.Add(dynJsonTemp);
                }
            }
        }

        /// <summary>
        /// to convert to date in 'yyyy-MM-dd' format.
        /// </summary>
        /// <param name="strDate">Date</param>
        /// <returns>string datre in 'yyyy-MM-dd' format</returns>
        private string ConvertToyyyyMMddDate(string strDate)
        {
            // Expects three '-'-separated numbers: [0] month, [1] day, [2] year. Month 3 and day 7
            // come out as ...-03-07. Fewer than three parts, or non-numeric parts, make this
            // throw.
            var arrConvertSubmittedDate = strDate.Split('-');
            DateTime objDate = new DateTime(int.Parse(arrConvertSubmittedDate[2]),
                int.Parse(arrConvertSubmittedDate[0]),
                int.Parse(arrConvertSubmittedDate[1]));
            return objDate.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// To show the html file in gecko browser.
        /// </summary>
        /// <param name="strFilePath">Path of the file to show</param>
        private void ShowDetail(string strFilePath)
        {
            // Builds a page that holds only a script redirect, so the browser loads the launcher
            // file and the script then moves it to the real page with its query string.
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><head><script>window.location='");
            sb.Append(strFilePath.Replace('\\', '/'));
            sb.Append("';</script></head></html>");



            string strFile = Config.AssignmentViewerPath + "launcher.html";

            // In read-only mode the launcher is written to the temp folder instead of the viewer
            // folder.
            if (Config.ReadOnlyMode)
            {
                CommonUtil.createDirectory(Path.GetTempPath());
                strFile = Path.GetTempPath() + "launcher.html";
            }

            // The old launcher is deleted first, so it is always rewritten for the current
            // selection.
            if (File.Exists(strFile))
            {
                File.Delete(strFile);
            }
            StreamWriter swLauncher = null;
            try
            {
                swLauncher = new StreamWriter(strFile);
                swLauncher.WriteLine(sb.ToString());
                swLauncher.Close();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "AssignmentView ShowAssignment() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            finally
            {
                // Dispose in finally also releases the writer when WriteLine or Close throws;
                // after a successful Close it adds nothing.
                if (swLauncher != null)
                {
                    swLauncher.Dispose();
                }
            }
            _objBrowser.Navigate("file:///" + strFile);
        }


        /// <summary>
        /// To stop Recording if user clicks anywhere in the gecko browser.
        /// </summary>
        /// <param name="sender">Object of object class</param>
        /// <param name="e">All events</param>
        private void UnloadRecorder(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it bubbling on to ShelfView, whose handler is a
            // plain += subscription and so skips handled events.
            UnloadRecorder();
            e.Handled = true;
        }

        /// <summary>
        /// to unload recorder dock
        /// </summary>
        private void UnloadRecorder()
        {
            // A null container means nothing is docked, so repeated calls do nothing. Otherwise
            // the control is stopped before it is disposed, then detached and removed.
            if (_objControlContainer != null)
            {
                _objRecorderControl.StopCurrentProcess();
                _objRecorderControl.Dispose();
                _objControlContainer.Child = null;
                RecorderContainer.Children.Remove(_objControlContainer);
                _objControlContainer = null;
            }
        }
        #endregion


        #region Hanldling Assignments Gmail like Scrolling

        //On Manipulation starting
        private void AssignmentsScroller_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Using this control as the container makes the translations relative to the view, not
            // to the moving scroller content.
            e.ManipulationContainer = this;
            e.Handled = true;

            //Close the opened popup, if scrolling starts
            EventHandler handler = CloseOpenedPopUps;
            // Copies the event to a local before the null check, so an unsubscribe between the
            // check and the call cannot null it.
            if (handler != null)
            {
                handler(null, null);
            }
        }

        //On Manipulation Delta
        private void AssignmentsScroller_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // The cumulative translation is measured from the start of the drag and subtracted
            // from the committed offset. Starting at 200 and dragging up 50 (Y = -50) scrolls to
            // 250.
            dNewVerticalOffset = dVerticalOffSet - e.CumulativeManipulation.Translation.Y;
            AssignmentsScroller.ScrollToVerticalOffset(dNewVerticalOffset);
            // Set on every delta and never reset in this view.
            AssignmentsVM.Instance.AssignmentsManipulations = true;
        }

        //On Manipulation Complete
        private void AssignmentsScroller_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Clamps the committed offset to [0, ExtentHeight - ViewportHeight] so the next drag
            // starts from a reachable position. With extent 1000 and viewport 400 the maximum is
            // 600, so 650 is stored as 600.
            dVerticalOffSet = dNewVerticalOffset;
            if (dVerticalOffSet < 0)
            {
                dVerticalOffSet = 0;
            }
            else if (dVerticalOffSet > AssignmentsScroller.ExtentHeight - AssignmentsScroller.ViewportHeight)
            {
                dVerticalOffSet = AssignmentsScroller.ExtentHeight - AssignmentsScroller.ViewportHeight;
            }
        }
        #endregion

    }
}
