using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.magic.vm.Analytics;
using evranex.com.magic.vo;
using evranex.com.utils;

using TinCanAPILibrary;
using System.Windows.Threading;

namespace evranex.com.magic.vm.assignments
{
 /// <summary>
 /// This class regularly checks for the unsynchronized attachments for assignment
 /// and uploads them to the server.
 /// 
 /// This class creates an instance of FileUploader for each attachment that is yet to
 /// be uploaded. FileUploader takes care of uploading a single attachment.
 /// 
 /// This class implements a singleton pattern.
 /// </summary>
 public class AssignmentAttachmentManager
 {
  // Instance of this class
  private static AssignmentAttachmentManager _objInstance;

  // Check repeater. Check for unsynchronized attachments periodically.
  private DispatcherTimer _objTaskRepeater;

  // Flag to indicate whether the process has been started or not
  private bool _bProcessStarted;

  // Flag to indicate that the upload process is in progress or not
  private bool _bSynchronizeInProgress;

  // List of FileUploaders
  private List<FileUploader> _objUploaders;

  // List to retain information about all the files in the attachments folder
  private List<FileInfo> _lstAttachments;

  // Private constructor to implement singleton pattern
  private AssignmentAttachmentManager()
  {
   // Blocks a second construction. Instance is the only way to create the object.
   if (_objInstance != null)
   {
    throw new InvalidOperationException("FileUploadManager can be instantiated only once");
   }

   Init();

   _objInstance = this;
  }

  // This property behaves as an interface to this singleton class
  public static AssignmentAttachmentManager Instance
  {
   get
   {
    if (_objInstance == null)
    {
     _objInstance = new AssignmentAttachmentManager();
    }

    return _objInstance;
   }
  }

  /// <summary>
  /// Deletes files under the attachments folder whose full path is not a local AttachmentURL in the
  /// database. Afterwards it removes empty first-level subfolders.
  /// </summary>
  public void DeleteUnwantedAttachments()
  {
   DirectoryInfo objAttachmentsDirectory = new DirectoryInfo(Config.AttachmentsFolder);

   if (!objAttachmentsDirectory.Exists)
   {
    return;
   }

   _lstAttachments = new List<FileInfo>();
   TraverseDirectory(Config.AttachmentsFolder);

   DataSet objAttachmentsData = DatabaseManager.Instance.FetchAllAttachmentsDetails();

   DataRowCollection objAttachments = objAttachmentsData.Tables["AttachmentDetails"].Rows;
   List<string> lstAttachments = new List<string>();
   string strAttachmentUrl;

   foreach (DataRow objAttachment in objAttachments)
   {
    strAttachmentUrl = objAttachment["AttachmentURL"].ToString();
    // Remote URLs are skipped. Only local paths can match files on disk.
    if (strAttachmentUrl.IndexOf("http://") == -1 && strAttachmentUrl.IndexOf("https://") == -1)
    {
     lstAttachments.Add(strAttachmentUrl);
    }
   }

   foreach (FileInfo objAttachmentInfo in _lstAttachments)
   {
    // Case-sensitive exact path match, so a path stored with a different case or form is deleted.
    if (lstAttachments.IndexOf(objAttachmentInfo.FullName) == -1)
    {
     objAttachmentInfo.Delete();
    }
   }

   foreach (DirectoryInfo objDir in objAttachmentsDirectory.GetDirectories())
   {
    // Only direct subfolders are checked, for files at any depth. A folder with no files is
    // deleted together with its empty subfolders.
    if (objDir.GetFiles("*", SearchOption.AllDirectories).Length == 0)
    {
     objDir.Delete(true);
    }
   }

   _lstAttachments = null;
  }

  public void StartUploadProcess()
  {
   // Nothing is started while ShowLoginScreen is false. Init skips setup under the same condition.
   if (!ComponentVisibilityManager.Instance.ShowLoginScreen)
   {
    return;
   }
   // Already running and idle, so it syncs now instead of creating a second timer.
   if (_bProcessStarted && !_bSynchronizeInProgress)
   {
    Synchronize(null, null);
    return;
   }

   _bProcessStarted = true;

   _objTaskRepeater = new DispatcherTimer();
   // One-minute interval. The timer is stopped during each sync and restarted once all uploads
   // end.
   _objTaskRepeater.Interval = new TimeSpan(0, 1 , 0);
   _objTaskRepeater.Tick += Synchronize;

   Synchronize(null, null);
  }

  // Initializes AssignmentAttachmentManager
  private void Init()
  {
   if (!ComponentVisibilityManager.Instance.ShowLoginScreen)
   {
    return;
   }

   _objUploaders = new List<FileUploader>();

   DataSet objAttachmentsData = DatabaseManager.Instance.FetchAllAttachmentsDetails();

   if (objAttachmentsData != null)
   {
    DataRowCollection objAttachments = objAttachmentsData.Tables["AttachmentDetails"].Rows;
    foreach (DataRow objAttachment in objAttachments)
    {
     // Dirty rows are dropped at start-up, along with their local file. "true".ToLower() is simply
     // "true".
     if (objAttachment["isDirty"].ToString() == "true".ToLower())
     {
      // Check for attachment; if it resides on local file system then delete it
      string strAttachmentUrl = objAttachment["AttachmentURL"].ToString();
      // new Uri throws on a relative or malformed path, which ends Init and leaves the remaining
      // rows unprocessed.
      Uri objAttachmentUrl = new Uri(strAttachmentUrl);

      if (objAttachmentUrl.Scheme == Uri.UriSchemeFile && File.Exists(strAttachmentUrl))
      {
       File.Delete(strAttachmentUrl);
      }

      string strUserName = objAttachment["LoginID"].ToString();
      string strAssignmentId = objAttachment["AssignmentID"].ToString();

      DatabaseManager.Instance.DeteleAttachment(strUserName, strAssignmentId, strAttachmentUrl);
     }
    }
   }
  }

  // Iterate through the Database to find whether any unsynchronized attachment
  // is present. If found, then start an upload process.
  private void Synchronize(object sender, EventArgs e)
  {
   if (_bSynchronizeInProgress)
   {
    return;
   }

   // Synchronize can be entered before any timer exists. StartUploadProcess creates one, or
   // returns early without creating it.
   if (_objTaskRepeater == null)
   {
    StartUploadProcess();
   }

   _objTaskRepeater.Stop();

   if (Network.IsAvailable)
   {
    DataSet objAssignmentsData = DatabaseManager.Instance.FetchAssignmentsInfo(null);

    DataRowCollection objAssignments = objAssignmentsData.Tables["AssignmentDetails"].Rows;
    foreach (DataRow objAssignmentData in objAssignments)
    {
     if (objAssignmentData["hasAttachment"].ToString() == "true".ToLower())
     {
      string strUserName = objAssignmentData["LoginID"].ToString();
      string strAssignmentID = objAssignmentData["AssignmentID"].ToString();

      DataSet objAttachmentsData = DatabaseManager.Instance.FetchAttachmentDetails(strUserName, strAssignmentID);
      DataRowCollection objAttachments = objAttachmentsData.Tables["AttachmentDetails"].Rows;

      foreach (DataRow objAttachment in objAttachments)
      {
       // Only attachments with isDirty "false" are uploaded. On success they are set to "true".
       if (objAttachment["isDirty"].ToString() == "false".ToLower())
       {
        // Set before each upload so the timer stays stopped until every uploader has finished.
        _bSynchronizeInProgress = true;

        UploadFile(strUserName, strAssignmentID, objAttachment["AttachmentURL"].ToString());
       }
      }
     }
    }
   }

   if (!_bSynchronizeInProgress)
   {
    _objTaskRepeater.Start();
   }
  }

  // Uploads the file.
  // Creates a new Uploader for the file and adds to the list
  private void UploadFile(string strUserName, string strAssignmentID, string strFilePath)
  {
   StringBuilder strUploadAssignmentsUrl = new StringBuilder(Config.UploadAssignmentsURL);

   strUploadAssignmentsUrl.Replace("[USERNAME]", strUserName);
   strUploadAssignmentsUrl.Replace("[TENANT]", Config.Tenant);
   strUploadAssignmentsUrl.Replace("[ASSIGNMENT_ID]", strAssignmentID);

   Hashtable objData = new Hashtable();
   objData["AssignmentID"] = strAssignmentID;
   objData["UserName"] = strUserName;

   FileUploader objUploader = new FileUploader(strUploadAssignmentsUrl.ToString(), strFilePath,
                                              CommonUtil.GetMimeType(strFilePath), objData, "");
   objUploader.UploadComplete += OnUploadComplete;
   objUploader.UploadError += OnUploadError;

   // Uploader is added after Upload starts. A completion raised synchronously inside Upload would
   // find it missing from the list.
   objUploader.Upload();

   _objUploaders.Add(objUploader);
  }

  // Handle various upload events.
  // Delete the uploader from the list on completion or error 
  private void OnUploadComplete(object sender, EventArgs e)
  {
   FileUploader objFileUploader = (FileUploader)sender;
   objFileUploader.UploadComplete -= OnUploadComplete;
   objFileUploader.UploadError -= OnUploadError;

   _objUploaders.Remove(objFileUploader);

   string strUserName = objFileUploader.Data["UserName"].ToString();
   string strAssignmentId = objFileUploader.Data["AssignmentID"].ToString();

   // Marks the attachment as uploaded. Init later deletes rows marked this way, along with their
   // local files.
   DatabaseManager.Instance.UpdateAttachmentInfo(strUserName, strAssignmentId, objFileUploader.FilePath,
                                                "true".ToLower());

   DataSet objAssignmentsData = DatabaseManager.Instance.FetchAssignmentInfo(strUserName, strAssignmentId, true);
   DataRowCollection objAssignments = objAssignmentsData.Tables["AssignmentDetails"].Rows;

   // The analytics record is queued only when exactly one assignment row matches. Its TinCan
   // object is then cleared in the database.
   if (objAssignments.Count == 1)
   {
    DataRow objAssignmentData = objAssignments[0];

    TinCanTransaction objTinCanTransaction = new TinCanTransaction();
    objTinCanTransaction.ID = objAssignmentData["TransactionID"].ToString();
    objTinCanTransaction.Data = objAssignmentData["TinCanObject"].ToString();
    objTinCanTransaction.AdditionalInfo = "assignment".ToLower();

    AnalyticsManager.Instance.AddTransactionData(objTinCanTransaction);
    DatabaseManager.Instance.SetTinCanInfoForAssignment(strUserName, strAssignmentId, objTinCanTransaction.ID, string.Empty);
   }

   // The last finished uploader restarts the timer and ends the sync. Completion and error paths
   // both do this.
   if (_objUploaders.Count == 0)
   {
    _objTaskRepeater.Start();
    _bSynchronizeInProgress = false;
   }
  }

  private void OnUploadError(object sender, EventArgs e)
  {
   FileUploader objFileUploader = (FileUploader)sender;
   objFileUploader.UploadComplete -= OnUploadComplete;
   objFileUploader.UploadError -= OnUploadError;

   _objUploaders.Remove(objFileUploader);

   // A failed upload leaves the row unchanged, so the next timer tick retries it.
   if (_objUploaders.Count == 0)
   {
    _objTaskRepeater.Start();
    _bSynchronizeInProgress = false;
   }
  }

  /// <summary>
  /// Depth-first. Files in nested folders are collected before the files of their parent.
  /// </summary>
  private void TraverseDirectory(string strDirectory)
  {
   DirectoryInfo objDiretory = new DirectoryInfo(strDirectory);
   foreach (DirectoryInfo objDir in objDiretory.GetDirectories())
   {
    TraverseDirectory(objDir.FullName);
   }

   foreach (FileInfo objFileInfo in objDiretory.GetFiles())
   {
    _lstAttachments.Add(objFileInfo);
   }
  }
 }
}
