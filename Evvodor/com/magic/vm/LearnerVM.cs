/*
 * Runs the learner's startup after login, in one of two ways. On a persistent login, responses
 * cached in CommonUtil strings are parsed and handed to each manager. Otherwise, the same data is
 * requested from the services. Assignments are loaded at most once, through FetchAssignmentsInfo,
 * which waits until product info has arrived and, on a fresh login, until analytics have synched.
 * A static flag records that assignments were loaded, and Dispose or FetchAssignmentOnSync clears
 * it.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

using FocusVMLib;

using MvvmFoundation.Wpf;

using Newtonsoft.Json;

using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vm.Analytics;
using evranex.com.magic.vm.assignments;
using evranex.com.utils;
using Properties = evranex.Properties;

using TinCanAPILibrary;

namespace evranex.com.magic.vm
{
 public class LearnerVM : BaseUserVM
 {
  private bool _bAnalyticsDataSynched;
  private bool _bProductsInfoReceived;

  /// <summary>
  /// Static, so it is shared by every LearnerVM instance; clearing it in Dispose lets the next
  /// instance load assignments again.
  /// </summary>
  private static bool _bFetchAssignmentCalled;
  private bool _bViewPrepared;

  public LearnerVM()
  {
   Init();

   // The handler removes itself when it runs, so this only ever fires once per instance.
   AnalyticsManager.Instance.AnalyticsDataSynched += Instance_AnalyticsDataSynched;
  }

  void Init()
  {
   SetEvents();

   NotificationsManager = NotificationItemsVM.Instance;
   // Only a fresh login sends these requests; a persistent login replays the cached responses in
   // OnKeySyncProcessComplete instead.
   if (!CommonUtil._bPersistentLogIn)
   {
    NotificationsManager.GetNotifications();
    AssessmentManager.Instance.GetCount();
    WebCamManager.Instance.FetchProfileImage();
   }
  }

  private void OnLearnerProductsResponseReceived(object sender, RestServiceResponseEventArgs e)
  {
   // Handled once per subscription; SetEvents, called from Init on construction and on each Sync,
   // subscribes again.
   _objServiceManager.LearnerProductsResponseReceived -= OnLearnerProductsResponseReceived;

   try
   {
    dynamic dynObj = e.Response;

    OnLearnerProductsResponseSuccess(dynObj);
   }
   catch (Exception exception)
   {
    // The error path still marks products as received, so the assignment load is not blocked for
    // good by a failed products response.
    OnLearnerProductsResponseError();

    CommonUtil.ShowMessage(Properties.Resources.UNEXPECTED_ERROR_LEARNER);

    HandleException.ExceptionLogging(Config.LogFile,
     "LearnerVM ==> OnLearnerProductsResponseReceived() " + exception.Message, exception.StackTrace, Config.WriteLog);
   }
  }

  private void OnLearnerProductsResponseSuccess(dynamic dynObj)
  {
   _objServiceManager.ActivateLearnerProducts(dynObj, LoginVM.Instance.UserName);
  }

  private void OnLearnerProductsResponseError()
  {
   if (ReaderUpdater.Instance.ReaderUpdateProcessCompleted && FiltersViewModel.Instance.FilterViewLoaded)
   {
    PopupViewModel.Instance.DisplayMessagePopup = false;
   }

   _bProductsInfoReceived = true;

   DispatchProductsAddedEvent();

   FetchAssignmentsInfo();
  }

  private void Instance_AnalyticsDataSynched(object sender, EventArgs e)
  {
   AnalyticsManager.Instance.AnalyticsDataSynched -= Instance_AnalyticsDataSynched;

   _bAnalyticsDataSynched = true;

   FetchAssignmentsInfo();
  }

  private void FetchAssignmentsInfo()
  {
   // Persistent branch: needs products received and no header sync running, then parses the cached
   // assignments JSON. Fresh branch: needs both analytics synched and products received. Each
   // handler sets its flag before calling here, so whichever event comes last triggers the single
   // load.
   if (CommonUtil._bPersistentLogIn && !_bFetchAssignmentCalled && !HeaderPanelVM.Instance.SyncFlag &&
       _bProductsInfoReceived)
   {
    _bFetchAssignmentCalled = true;

    AssignmentsVM.Instance.ProcessAssignmentsData(JsonConvert.DeserializeObject(CommonUtil._strAssignmentsData));
   }
   else if (!CommonUtil._bPersistentLogIn && !_bFetchAssignmentCalled && _bAnalyticsDataSynched &&
            _bProductsInfoReceived)
   {
    _bFetchAssignmentCalled = true;

    AssignmentsVM.Instance.FetchAssignmentsInfo();
   }
  }

  private string GetProductsList(dynamic dynObj)
  {
   // An integer token is returned as its text; anything else is enumerated and joined with commas,
   // e.g. [3,7,9] gives "3,7,9".
   if (dynObj.Type.ToString() == "Integer")
   {
    return (string)dynObj.ToString();
   }

   StringBuilder strLearnerProducts = new StringBuilder();
   foreach (dynamic dynProductObj in dynObj)
   {
    // The first element goes in without a leading comma.
    if (strLearnerProducts.ToString() == String.Empty)
    {
     strLearnerProducts.Append(dynProductObj);
    }
    else
    {
     strLearnerProducts.Append(",");
     strLearnerProducts.Append(dynProductObj);
    }
   }
   return strLearnerProducts.ToString();
  }

  private void LoadLearnerProducts(string strProductsList)
  {
   try
   {
    DataSet objDsProductsInformation = DatabaseManager.Instance.GetProductInfo(strProductsList);

    ProcessProductsInfoFromDatabase(objDsProductsInformation);
   }
   catch (Exception exception)
   {
    HandleException.ExceptionLogging(Config.LogFile,
     "LoadLearnerProducts() " + exception.Message, exception.StackTrace, Config.WriteLog);
   }
   // Raised even when the database load threw, so listeners are still told the products step has
   // ended.
   DispatchProductsAddedEvent();

   if (FiltersViewModel.Instance.FilterViewLoaded && FiltersViewModel.Instance.FilterViewLoaded)
   {
    PopupViewModel.Instance.DisplayMessagePopup = false;
   }
  }

  public override void Sync()
  {
   base.Sync();
   Init();

   SecurityVM.Instance.GetMasterKey();
  }

  public override void PrepareView()
  {
   // Repeated calls do nothing until Dispose clears the flag.
   if (!_bViewPrepared)
   {
    _bViewPrepared = true;
    base.PrepareView();

    SecurityVM.Instance.GetMasterKey();
   }
  }

  public override void Dispose()
  {
   _bAnalyticsDataSynched = false;
   _bProductsInfoReceived = false;

   _bFetchAssignmentCalled = false;
   _bViewPrepared = false;

   NotificationItemsVM.Instance.Dispose();
   AssignmentsVM.Instance.Dispose();
   PollVM.Instance.Dispose();

   base.Dispose();
  }

  public override void FetchAssignmentOnSync()
  {
   _bFetchAssignmentCalled = false;
  }

  public override void LibraryLoaded()
  {
   base.LibraryLoaded();
   if (CommonUtil._bPersistentLogIn)
   {
    // A persistent login gets no synchronize-complete event, so the handler is called directly to
    // load filters, themes and assignments.
    OnSynchronizeComplete(null, null);
   }
  }

  protected override void SetEvents()
  {
   _objServiceManager.LearnerProductsResponseReceived += OnLearnerProductsResponseReceived;

   base.SetEvents();
  }

  protected override void OnSynchronizeComplete(object sender, EventArgs e)
  {
   base.OnSynchronizeComplete(sender, e);
   // Marks products ready, so on a fresh login assignments load here at once if analytics have
   // already synched.
   _bProductsInfoReceived = true;
   FiltersViewModel.Instance.LoadFilterView();

   ProductsViewModel.Instance.DownloadReaderThemes();
   FetchAssignmentsInfo();
  }

  protected override void OnKeySyncProcessComplete(object sender, EventArgs e)
  {
   try
   {
    base.OnKeySyncProcessComplete(sender, e);

    if (CommonUtil._bPersistentLogIn && !HeaderPanelVM.Instance.SyncFlag)
    {
     LoadDownloadedThumbnails();
     DispatchProductsAddedEvent();
     WebCamManager.Instance.ProfileImageFlag = true;
     WebCamManager.Instance.LoadDownloadedProfileImage();
     NotificationsManager.ProcessNotificationsResponse(JsonConvert.DeserializeObject(CommonUtil._strNotificationsResponse));
     AssessmentManager.Instance.ProcessGetAssessmentAssignmentCountResponse(JsonConvert.DeserializeObject(CommonUtil._strAssessmentAssignmentCountResponse));
     // When no poll data is cached, a minimal object with code 0 is parsed instead, so the poll
     // handler still receives a JSON object.
     PollVM.Instance.ProcessPollDataResponse(JsonConvert.DeserializeObject(String.IsNullOrEmpty(CommonUtil._strPollData) ? "{\"code\": 0}" : CommonUtil._strPollData));
    }
    else
    {
     // The products response returns through OnLearnerProductsResponseReceived, which was
     // subscribed in SetEvents.
     _objServiceManager.GetLearnerProducts(LoginVM.Instance.UserName, LoginVM.Instance.Token);
	 PollVM.Instance.PollGetData();
    }
   }
   catch (Exception exception)
   {
    HandleException.ExceptionLogging(Config.LogFile,
     "LearnerVM :: OnKeySyncProcessComplete() " + exception.Message, exception.StackTrace, Config.WriteLog);
   }
  }
 }
}
