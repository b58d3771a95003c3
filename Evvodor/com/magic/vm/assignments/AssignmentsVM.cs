using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using MvvmFoundation.Wpf;
using evranex.com.magic.interfaces;
using evranex.com.magic.events;
using evranex.com.magic.vm.assignments;
using evranex.com.magic.vm.Analytics;
using evranex.com.magic.enums;
using evranex.com.magic.config;
using evranex.com.magic.model;
using evranex.com.utils;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using evranex;
using Newtonsoft.Json;
using System.Data;

namespace evranex.com.magic.vm.assignments
{
	public partial class AssignmentsVM : ObservableObject, IActionableObject
	{
        #region Fields

        int _iAssignmentResponseCode; 
        // Singleton
        private static AssignmentsVM _objInstance;

        // ObservableCollection of AssignmentVM's
        private ObservableCollection<AssignmentVM> _objAssignments;

        // service manager
		private ServiceManager _objserviceManager;

		private bool _bAssignmentViewerVisible;
        private bool _bAssignmentsManipulations;

		private bool _bShowLoadingAnimation;

        private int _iUnreadAssignments;

		private string _strMessage;
		private bool _bMessageVisible;

        public event EventHandler<AssignmentAttachmentDownloadComplete> AttachmentDownloadComplete;

        private DownloadFileAsyncExtended _objDownloadClient;

        private List<KeyValuePair<int, string>> _lstPendingTeacherImagePaths=new List<KeyValuePair<int, string>>();

		#endregion

        /// <summary>
        /// Constructor
        /// </summary>
        private AssignmentsVM()
		{
			// Verify singleIntence
			if(_objInstance != null)
			{
				// This guard makes a second construction fail, so Instance is the only way to
				// reach the object.
				throw new InvalidOperationException("AssignmentsVM can be instantiated only once. Please use Instance getter for reference.");
			}

			// single instance
			_objInstance = this;

			// Init
			Init();
		}


		#region Public Methods & Properties

		public static AssignmentsVM Instance
		{
			get
			{
				// The first access creates the instance. Its constructor sets _objInstance itself
				// and calls Init, which subscribes to the events.
				if(_objInstance == null)
				{
					_objInstance = new AssignmentsVM();
				}
                // instance
                return _objInstance;
			}
		}

        // ObservableCollection of AssignmentVM's
        public ObservableCollection<AssignmentVM> Assignments
        {
            get { return _objAssignments; }
            // Setting this raises no change notice, so bound views keep showing the old
            // collection.
            set {_objAssignments = value;}
        }

        // CheckBox AssignmentsManipulations - Yes or No
        public bool AssignmentsManipulations
        {
            get
            {
                return _bAssignmentsManipulations;
            }
            set
            {
                _bAssignmentsManipulations = value;
                RaisePropertyChanged("AssignmentsManipulations");
            }
        }

        // Assignment Viewer - Open or Close
        public bool AssignmentViewerVisible
        {
            get
            {
                return _bAssignmentViewerVisible;
            }
            set
            {
                _bAssignmentViewerVisible = value;
                RaisePropertyChanged("AssignmentViewerVisible");
            }
        }

		/// <summary>
		/// Property to control visibility of the loading animation
		/// </summary>
		public bool ShowLoadingAnimation
		{
			get { return _bShowLoadingAnimation; }
			// Only this class changes the loader state. Views just read it.
			private set
			{
                _bShowLoadingAnimation = value;
				RaisePropertyChanged("ShowLoadingAnimation");
			}
		}

		/// <summary>
		/// Control visibility of the message
		/// </summary>
		public bool MessageVisible
		{
			get { return _bMessageVisible; }
			// Only this class shows or hides the message, and it always does so together with
			// Message.
			private set
			{
				_bMessageVisible = value;
				RaisePropertyChanged("MessageVisible");
			}
		}

		/// <summary>
		/// Message to be shown on screen
		/// </summary>
		public string Message
		{
			get { return _strMessage; }
			private set
			{
				_strMessage = value;
				RaisePropertyChanged("Message");
			}
        }

        public int UnreadAssignments
        {
            get { return _iUnreadAssignments; }
            set {
                _iUnreadAssignments = value;
                RaisePropertyChanged("UnreadAssignments");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This function is a part from the constructor
        /// responsible to register the actionable objects, create the assignments collection and listen to the events
        /// </summary>
        private void Init()
        {
            //Register IActionableObject to FocusVM
            ActionableObjectManager.Instance.Register("Assignment", this);
            // The same object is registered under three keys, so actions of all three kinds reach
            // this view model.
            ActionableObjectManager.Instance.Register("Question", this);
            ActionableObjectManager.Instance.Register("AssignmentQuestion", this);

            // service manager
            _objserviceManager = ServiceManager.Instance;

            // init assignments collection
            _objAssignments = new ObservableCollection<AssignmentVM>();

            //listen to ComponentViewManager events
            ComponentViewManager.ShowComponentEvent += OnShowComponentEvent;

            // Listen to member's assignments data
            _objserviceManager.AssignmentsDataReveived += OnAssignmentsDataReveived;

            //listen to login
            LoginVM.Instance.LoginSuccess += new EventHandler(Instance_LoginSuccess);

            //listen to synchronization event
            AnalyticsManager.Instance.TransactionSynchronized += OnTransactionSynchronized;
            // Setting through the property raises the change notice, so bound views start at zero.
            UnreadAssignments = 0;
        }

        /// <summary>
        /// Login is successfull, show assignment loader
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Instance_LoginSuccess(object sender, EventArgs e)
        {
            //show the loader
            ShowLoadingAnimation = true;
        }

        /// <summary>
        /// This function called after assignments data successfulley returned.
        /// This function processes complete assignment in thread on a back ground 
        /// </summary>
        /// <param name="dynObj"></param>
        private void OnAssignmentsResponseDataSuccess(dynamic dynObj)
        {
            Thread thrdProcessDetails = null;
            // thread procss of assignemnet on a back ground 
            bool bAssignmentWithUnsynchronizedProduct = false;
            // The parse runs on a separate thread so this handler returns at once; the caller does
            // not wait for the assignments to be built or stored.
            thrdProcessDetails = new Thread(delegate() {
// Lines of another program (its Focus entities and question VMs) stay out of the build; this
// program's own body is ProcessAssignmentList (AssignmentsVM.AssignmentList.cs).
#if OTHER_PROGRAM_CODE
                int iIndex = 0;
                foreach (var objAssignment in dynObj.data.assignments)
                {
                    AssignmentVM objAssignmentVM = new AssignmentVM();
                    objAssignmentVM.LoadData(objAssignment, objAssignment.last_attempt_status);
                    Application.Current.Dispatcher.Invoke(new Action(() => _objAssignments.Add(objAssignmentVM)));

                    if (objAssignmentVM.IsRead == false)
                        //Hide add assignment button if assignment have atleast one unsynchronized product
                        bAssignmentWithUnsynchronizedProduct = !bAssignmentWithUnsynchronizedProduct ? !objAssignmentVM.AssignmentSynced : bAssignmentWithUnsynchronizedProduct;

                    // An assignment with no questions counts as synced. A single question whose
                    // Answer is anything but "SYNC" marks the whole assignment unsynced.
                    bool bSessionSynced = true;
                    foreach (AssignmentQuestionVM objAssignmentQuestionVM in objAssignmentVM.AssignmentQuestions)
                    {
                        // A fresh context is opened and saved for each question, so questions
                        // written before a later failure stay stored.
                        using (FocusEntities ctx = new FocusEntities())
                        {
                            // SingleOrDefault throws if more than one stored row has this id.
                            AssignmentQuestion objAssignmentQuestion = ctx.AssignmentQuestions.Where(item => item.id == objAssignmentQuestionVM.Id).SingleOrDefault();
                            objAssignmentVM.AssignmentQuestion = objAssignmentVM.GetSpecificAssignmentQuestion(objAssignmentQuestionVM.Id);
                            objAssignmentQuestion.assignment_question_cod_session_id = objAssignmentVM.AssignmentQuestion.AssignmentQuestionCodSessionId;
                            objAssignmentQuestion.assignment_question_updated_at = objAssignmentVM.AssignmentQuestion.AssignmentQuestionUpdatedAt;
                            ctx.SaveChanges();
                        }
                        if (objAssignmentQuestionVM.Answer != "SYNC")
                        {
                            bSessionSynced = false;
                        }
                    }
                    //if current visit is not synced, set the assignment status as not synced
                    objAssignmentVM.AssignmentSynced = bSessionSynced;

                    CommonUtil.LogClientActivity("OnAssignmentsResponseDataSuccess: " + " member_assignments at " + iIndex + "=" + objAssignment.ToString(), ClientActivity.MA_ASSIGNMENTS_UPDATE);
                }
                //Update all the assignments to the user
                Application.Current.Dispatcher.Invoke(new Action(() => _objAssignments = new ObservableCollection<AssignmentVM>(_objAssignments.OrderBy(i => iIndex))));
                iIndex = 0;

                //Hide add assignment button if assignment have atleast one unsynchronized product
                if ((HeaderPanelVM.Instance.SyncFlag == false || HeaderPanelVM.Instance.NetworkFlag == 200) && !bAssignmentWithUnsynchronizedProduct)
                    HeaderPanelVM.Instance.SyncFlag = true;
#else
                ProcessAssignmentList(dynObj, bAssignmentWithUnsynchronizedProduct, thrdProcessDetails);
#endif
            }
            );
            thrdProcessDetails.Start();
            return;
        }

        /// <summary>
        /// Handler for data return from service manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAssignmentsDataReveived(object sender, RestServiceResponseEventArgs e)
        {
            // The response is handed to processing before it is saved, so processing runs even
            // when saving is skipped or fails.
            ProcessAssignmentsData(e.Response);

            try
            {
                // Because && binds tighter than ||, this reads as !SyncFlag || (SyncFlag && code
                // == 200). When SyncFlag is false the response is saved whatever its code; when it
                // is true, only a 200 response replaces the offline copy.
                if (!HeaderPanelVM.Instance.SyncFlag || HeaderPanelVM.Instance.SyncFlag && ((dynamic)e.Response).code.Value == 200)
                {
                    // save assignment json response 
                    CommonUtil._strAssignmentsData = Convert.ToString(e.Response);
                    // save assignment json response end
                    LoginVM.Instance.SavePersistenLogInData();
                }
            }
            catch (Exception err)
            {
                // Errors are logged and swallowed, so a failed save does not reach the service
                // manager's event raiser.
                HandleException.ExceptionLogging(Config.LogFile, "OnAssignmentsDataReveived() " + err.Message, err.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// If error occurs then request fails
        /// </summary>
        /// <param name="strMessage"></param>
        private void ShowErrorFetchingAssignmentError(string strMessage)
        {
            // A failed fetch clears the sync flag and stops the loader before the message appears.
            HeaderPanelVM.Instance.SyncFlag = false;

            ShowLoadingAnimation = false;

            // An empty message, or code 0 or 500, always gives the generic COD500 text. That check
            // comes first, so code 5001 with an empty message also lands there. Otherwise code 404
            // with message "x" shows "COD404: x". Code 5001 with a message shows the
            // no-assignments text with no code prefix.
            if (String.IsNullOrEmpty(strMessage) || _iAssignmentResponseCode == 0 || _iAssignmentResponseCode == 500)
                Message = "COD500: " + evranex.Properties.Resources.ERROR_IN_FETCHING_ASSIGNMENT_MSG;
            else if (_iAssignmentResponseCode == 5001)
                Message = evranex.Properties.Resources.NO_ASSIGNMENTS;
            else 
                Message = "COD" + _iAssignmentResponseCode.ToString() + ": " + strMessage;
            MessageVisible = true;
        }

        /// <summary>
        /// Selection of specific assignment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAssignmentSelected(object sender, EventArgs e)
        {
            //deselect all the existing assignments
            DeselectAllAssignments();

            //select the underlying assignment
            AssignmentVM objAssignment = (AssignmentVM)sender;
            // All assignments are cleared before this one is set, so at most one stays selected.
            objAssignment.Selected = true;

            // Notify observers
            if (!AssignmentViewerVisible)
            {
                AssignmentViewerVisible = true;
                ComponentViewManager.ShowComponent(enums.Component.ASSIGNMENT_VIEW);
            }

        }

        /// <summary>
        /// When a product is launched, hide the assignment viewer and show the product viewer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProductLaunching(object sender, EventArgs e)
        {
            // The handler removes itself first, so it runs once for each subscription.
            ProductsViewModel.Instance.ProductLaunching -= OnProductLaunching;
            #region Assignment - hide
            if (AssignmentViewerVisible)
            {
                AssignmentViewerVisible = false;
                DeselectAllAssignments();

                // Only when the assignment viewer was open is the shelf shown (the product then
                // shows its own viewer). Otherwise nothing changes.
                ComponentViewManager.ShowComponent(enums.Component.SHELF);
            }
            #endregion
        }

        /// <summary>
        /// Deselects all elements
        /// </summary>
        private void DeselectAllAssignments()
        {
            //iterate over all the elements and deselect
            foreach (AssignmentVM objAssignemnt in _objAssignments)
            {
                objAssignemnt.Selected = false;
            }
        }


        #endregion
    }
}
