/*
 * Tracks how many assessments are pending for the signed-in user and opens the assessment module
 * in the internal browser. One instance is created on first access to Instance. It subscribes to
 * the ServiceManager count response and registers with ActionableObjectManager under "Assessment",
 * so dispatched Open actions reach OpenAssessment. GetCount sends the count request. The reply
 * arrives through the event handler, which writes the assessment count here and the assignment
 * count into the assignments manager, then caches the raw response and saves login data. dispose
 * resets both bound properties and unsubscribes the handler.
 */
using System;
using System.Linq;
using System.Text;
using MvvmFoundation.Wpf;
using evranex.com.magic.model;
using evranex.com.utils;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.interfaces;
using evranex.com.magic.vm.externalComponents;

namespace evranex.com.magic.vm
{
    public class AssessmentManager : ObservableObject, IActionableObject
    {
        /// <summary>
        /// Holds the single instance; the constructor throws if this field is already set.
        /// </summary>
        public static AssessmentManager _objInstance;
        private int _iUnreadAssessments;
        private bool _bAssessmentViewerVisible;

        #region constructors, etc.

        /// <summary>
        /// Subscribes in the constructor so that count replies reach this object from the moment it
        /// exists.
        /// </summary>
        private AssessmentManager()
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("AssessmentManager can only be instatiated once.");
            }

            UnreadAssessments = 0;
            AssessmentViewerVisible = false;

            #region ServiceManager events

            ServiceManager.Instance.GetAssessmentAssignmentCountResponseReceived += new EventHandler<RestServiceResponseEventArgs>(Instance_GetAssessmentAssignmentCountResponseReceived);

            #endregion
        }

        public static AssessmentManager Instance
        {
            get
            {
                // Registration runs only right after the first construction, so the object is
                // registered once.
                if (_objInstance == null)
                {
                    _objInstance = new AssessmentManager();

                    //register with ActionableObjectManager so actions can be dispatched.
                    ActionableObjectManager.Instance.Register("Assessment", _objInstance);
                }

                return _objInstance;
            }
        }

        public int UnreadAssessments
        {
            get
            {
                return _iUnreadAssessments;
            }

            set
            {
                // A change notification is raised on every set, even when the value is unchanged.
                _iUnreadAssessments = value;
                RaisePropertyChanged("UnreadAssessments");
            }
        }

        public bool AssessmentViewerVisible
        {
            get
            {
                return _bAssessmentViewerVisible;
            }
            set
            {
                _bAssessmentViewerVisible = value;
                RaisePropertyChanged("AssessmentViewerVisible");
            }
        }
        #endregion

        /// <summary>
        /// Returns nothing; the counts arrive later through the response event.
        /// </summary>
        public void GetCount()
        {
            ServiceManager.Instance.GetAssessmentAssignmentCount(LoginVM.Instance.Token);
        }

        public void OpenAssessment()
        {
            // Shows the viewer first, then opens the module without a specific assessment.
            AssessmentViewerVisible = true;
            OpenAssessment(null);
        }
        /// <summary>
        /// An ID of "42" makes the post data end in "#assessment?42", while a null or empty ID
        /// leaves it ending in "#assessment".
        /// </summary>
        public void OpenAssessment(string strAssessmentID)
        {
            StringBuilder sbPostData = new StringBuilder();
            sbPostData.Append("j_username=");
            // Escaping keeps characters such as & and = from splitting the form fields, and a null
            // name becomes an empty value.
            sbPostData.Append(Uri.EscapeDataString(LoginVM.Instance.UserName ?? string.Empty));
            sbPostData.Append("&j_password=");
            sbPostData.Append(Uri.EscapeDataString(LoginVM.Instance.Password ?? string.Empty));
            sbPostData.Append("&hideHeaderFooter=true&landingPage=launchpad/index.html&landingPageParam=");
            sbPostData.Append("|isNative=true");
            sbPostData.Append("|tenant=");
            sbPostData.Append(Config.Tenant);
            sbPostData.Append("#assessment"); //bring up assessments module on launch

            if (!string.IsNullOrEmpty(strAssessmentID))
            {
                sbPostData.Append("?");
                sbPostData.Append(strAssessmentID);
            }

            InternalBrowserManager.Instance.NavigateToURL(Config.AdminURL, sbPostData.ToString());
        }

        #region IActionableObject Members

        public void Open(string strID, string strTitle, string strObjectID)
        {
            // Only the first ID is used; the title and object ID are ignored.
            OpenAssessment(strID);
        }

        public void Delete(string strID)
        {
        }

        public void HandleUniqueCase(string strID, string strAction, string strEntityID, string strTitle)
        {
        }
        #endregion

        /// <summary>
        /// Each count is converted through its string form, so 3 becomes "3" and then 3. A missing
        /// member or non-numeric text throws. Because the assessment count is set first, a failure
        /// on the assignment count leaves the new assessment count in place.
        /// </summary>
        public void ProcessGetAssessmentAssignmentCountResponse(dynamic dynObj)
        {
            string strCount;
            strCount = dynObj.pendingAssessmentCount.ToString();
            UnreadAssessments = Convert.ToInt32(strCount);


            strCount = dynObj.pendingAssignmentCount.ToString();

            MainViewModel.Instance.AssignmentsManager.UnreadAssignments = Convert.ToInt32(strCount);
        }

        public void dispose()
        {
            UnreadAssessments = 0;
            AssessmentViewerVisible = false;
            // Removing a new delegate for the same method and instance detaches the one added in
            // the constructor, because delegates compare by target and method.
            ServiceManager.Instance.GetAssessmentAssignmentCountResponseReceived -= new EventHandler<RestServiceResponseEventArgs>(Instance_GetAssessmentAssignmentCountResponseReceived);
        }

        /// <summary>
        /// Processing runs outside the try block, so only failures in caching and saving are caught
        /// and logged.
        /// </summary>
        private void Instance_GetAssessmentAssignmentCountResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            //get Assignment and Assessment count while you are in there.
            ProcessGetAssessmentAssignmentCountResponse(e.Response);

            try
            {
                // The raw response is stored as text in a static field before the persistent login
                // data is saved.
                CommonUtil._strAssessmentAssignmentCountResponse = Convert.ToString(e.Response);
                LoginVM.Instance.SavePersistenLogInData();
            }
            catch( Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "Instance_GetAssessmentAssignmentCountResponseReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }
    }
}
