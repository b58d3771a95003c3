// --Desc----------------------Don't remove or add blank lines above Desc---------
#region Description
// Description: a) creates list of all assignments
// b) loads selected assignment
#endregion

namespace evranex.com.magic.vm.assignments {
  using System;
  using System.Collections.Generic;
  using MvvmFoundation.Wpf;
  using evranex.com.magic.backgroundTasks;
  using evranex.com.magic.config;
  using evranex.com.magic.controls.assignments;
  using evranex.com.magic.interfaces;
  using evranex.com.magic.vo;
  using evranex.com.utils;

  using evranex.com.magic.evals;
  using evranex.com.magic.vo.evals;
  using System.Collections.ObjectModel;

  /// <summary>
  /// Instance lazily creates one shared object, but the public constructor also allows separate
  /// instances with their own tab list.
  /// </summary>
  public class AssignmentsVM : ObservableObject, IActionableObject {
   private static AssignmentsVM _objInstance;
   public static AssignmentsVM Instance {
    get {
      if(_objInstance == null) {
       _objInstance = new AssignmentsVM();
      }
      return _objInstance;
    }
   }     
   public double TabHeaderWidth {get;set;}  
   public ObservableCollection<AssignmentTeacherResponse> AssignmentTeacherResponses {get;set;}
   /// <summary>
   /// Restores the view's attachment export count and editor maximum height to fixed values.
   /// </summary>
   public void ResetMaxHeight(){
     AssignmentsView.Instance.Noof_Attachments_To_Export = 5;
     AssignmentsView.Instance.AssignmentTextEditorMaxHeight = 269;
   }
   /// <summary>
   /// Repairs the shared response before returning it, so its student attachment list is non-empty;
   /// returns null when no response is set.
   /// </summary>
   public AssignmentTeacherResponse AssignmentTeacherResponse {
     get{
      ValidateAssignmentTeacherResponse();
      return CollectionsViewModel.Instance.AssignmentTeacherResponse;
     }
   }
   /// <summary>
   /// Uses SelectedTeacherAttachmentIndex without a range check, so the index must fit the teacher
   /// attachment list.
   /// </summary>
   public AssignmentAttachment SelectedTeacherAttachment{
     get{
       return AssignmentTeacherResponse.AssignmentAttachments[SelectedTeacherAttachmentIndex];
     }
   }
   /// <summary>
   /// Goes through AssignmentTeacherResponse, which guarantees at least one student attachment, so
   /// index 0 resolves whenever a response is set.
   /// </summary>
   public AssignmentAttachment SelectedStudentAttachment{
     get{
       return AssignmentTeacherResponse.StudentAssignmentResponse.StudentAssignmentAttachments[SelectedStudentAttachmentIndex];
     }
   }
   /// <summary>
   /// Resets both indexes to the first attachment and ensures that first student attachment exists.
   /// </summary>
   public void onAssignmentLoaded(){
     SelectedTeacherAttachmentIndex = 0;
     SelectedStudentAttachmentIndex = 0;
     ValidateAssignmentTeacherResponse();
   }
   public AssignmentsVM () {
     TabHeaderWidth = 300;
     // Must exist here because LoadAssignmentsList clears it without a null check.
     TabHeaderVMs = new ObservableCollection<TabHeaderVM>();
   }  
   public void LoadAssignmentView() {
     LoadAssignmentsList();
   }
   public void LoadBaseView() {
   }
   public bool SynchronizeBaseUser() {
     return Assignments.Instance.ValidateAndSynchronizeAssignmentsCache();
   }
   /// <summary>
   /// Ignores bSynchSuccessful and returns the assignments view either way.
   /// </summary>
   public IActionableObject GetNextView(bool bSynchSuccessful) {
     return AssignmentsView.Instance;
   }
   public void Activate() {
     // Focus is saved first so Deactivate can restore it; this object is then registered with the
     // navigation handler.
     PageNavigationHandler.Instance.SaveCurrentFocusedElement();
     PageNavigationHandler.Instance.SetActionableObject(this);
     PageNavigationHandler.Instance.FocusRestorable = false;
     PageNavigationHandler.Instance.ShowFocusRectangle = false;
     AssignmentsView.Instance.DisplayFirstAttachment();
   }
   public void Deactivate() {
     PageNavigationHandler.Instance.RestoreFocus();
   }
   public void WriteLog (string strLogMsg) {
     // Logs only when VM debugging is enabled, stamping the current local time.
     if (Config.EnableVMDebug) {
       CommonUtil.WriteLog(strLogMsg + " Date : '"+DateTime.Now+"'");
     }
   }
   public bool EnterKeyAction() {
     return false;
   }
   public bool EscapeKeyAction() {
     return false;
   }
   public object CustomAction() {
     return null;
   }
   /// <summary>
   /// Clears the existing tabs, then builds the new ones in a temporary list before adding them;
   /// null assignments are skipped, so three assignments with one null give two tabs.
   /// </summary>
   private void LoadAssignmentsList() {
     List<TabHeaderVM> tabHeaderVMs = new List<TabHeaderVM>();
     TabHeaderVMs.Clear();
     foreach(Assignment assignment in Assignments.Instance.AssignmentList) {
       AssignmentVM assignmentVM = AddAssignmentToList(assignment);
       if(assignmentVM == null) continue;
       tabHeaderVMs.Add(assignmentVM);
     }
     foreach(TabHeaderVM tabHeaderVM in tabHeaderVMs) {
       TabHeaderVMs.Add(tabHeaderVM);
     }
   }
   private AssignmentVM AddAssignmentToList(Assignment assignment) {
     // A null assignment yields no tab; any other gets a new AssignmentVM wrapper.
     if(assignment == null) return null;
     
     AssignmentVM tabHeaderVM = new AssignmentVM(assignment);
     
     return tabHeaderVM;
   }

   
    public ObservableCollection<TabHeaderVM> TabHeaderVMs{get;set;}
    public TabHeaderVM SelectedTab {
     get {return _selectedTab;}
     // Acts only on a changed value; selecting an assignment tab publishes its first teacher
     // response as the shared response, while other tabs leave it unchanged. No change
     // notification is raised.
     set{if(value != _selectedTab){
         _selectedTab = value;
         AssignmentVM assignmentVM = _selectedTab as AssignmentVM;
         if(assignmentVM != null) {
           CollectionsViewModel.Instance.AssignmentTeacherResponse =  assignmentVM.Assignment.AssignmentTeacherResponses[0];
         }
        }
     }
    }
    private TabHeaderVM _selectedTab;

    /// <summary>
    /// Requires SelectedTab to be an AssignmentVM with at least one teacher response; its first
    /// response fills the shared value only when that is null, so an existing shared response wins.
    /// </summary>
    public AssignmentTeacherResponse SelectedAssignmentTeacherResponse {
      get{
        AssignmentVM av = SelectedTab as AssignmentVM;
        AssignmentTeacherResponse atr = av.Assignment.AssignmentTeacherResponses[0];
        if(CollectionsViewModel.Instance.AssignmentTeacherResponse ==  null){
          CollectionsViewModel.Instance.AssignmentTeacherResponse = atr; 
        }
        return CollectionsViewModel.Instance.AssignmentTeacherResponse;
      }
      set{
        CollectionsViewModel.Instance.AssignmentTeacherResponse = value; 
      }
    }

    public int SelectedStudentAttachmentIndex {get;set;}
    public int SelectedTeacherAttachmentIndex {get;set;}
    /// <summary>
    /// With no shared response nothing changes. Otherwise a missing student response is created,
    /// and a null or empty attachment list becomes a new list holding one blank
    /// StudentAssignmentAttachment; a list with two attachments is left as is.
    /// </summary>
    public void ValidateAssignmentTeacherResponse() {
      
      if(CollectionsViewModel.Instance.AssignmentTeacherResponse != null){
        if(CollectionsViewModel.Instance.AssignmentTeacherResponse.StudentAssignmentResponse == null){
          CollectionsViewModel.Instance.AssignmentTeacherResponse.StudentAssignmentResponse = new StudentAssignmentResponse();
        }
          if(CollectionsViewModel.Instance.AssignmentTeacherResponse.StudentAssignmentResponse.StudentAssignmentAttachments == null || CollectionsViewModel.Instance.AssignmentTeacherResponse.StudentAssignmentResponse.StudentAssignmentAttachments.Count == 0){
           
            CollectionsViewModel.Instance.AssignmentTeacherResponse.StudentAssignmentResponse.StudentAssignmentAttachments = new List<AssignmentAttachment>();
            CollectionsViewModel.Instance.AssignmentTeacherResponse.StudentAssignmentResponse.StudentAssignmentAttachments.Add(new StudentAssignmentAttachment());
          }
      }
      // prepare blank student attachment
    }   

  }
}
