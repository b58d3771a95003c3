/*
 * A single shared view model drives a two-choice poll. It asks ServiceManager for poll data, and
 * the matching response event is parsed from a dynamic payload into the question text, the two
 * option labels, their percentages, the PollValues items and the visibility flags. Submitting
 * sends the chosen option id, and a 200 reply to the submission starts a fresh fetch so the
 * updated results are shown. A 403 reply expires the session through LoginVM. While HeaderPanelVM
 * reports SyncFlag, most error paths leave the current display as it is. Dispose resets the bound
 * state but keeps the instance and its event subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmFoundation.Wpf;

using evranex.Properties;
using evranex.com.magic.model;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.commands;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    public class PollVM : ObservableObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PollVM class.
        /// </summary>
        private PollVM()
        {
            
            // The field is set directly, so no PropertyChanged is raised; until a successful
            // response arrives, PollAttempted reports true.
            _bPollAttempted = true;
            _objServiceManager = ServiceManager.Instance;

            // These subscriptions are never removed, not even by Dispose, so the instance keeps
            // handling responses for its whole lifetime.
            _objServiceManager.PollGetDataResponseReceived += new EventHandler<RestServiceResponseEventArgs>(OnPollGetDataResponseReceived);
            _objServiceManager.SubmitPollDataResponseReceived += new EventHandler<RestServiceResponseEventArgs>(OnSubmitPollDataResponseReceived);

            // The collection is created only here; later code clears it and adds to it but never
            // replaces it, so views bound to it stay attached.
            PollValues = new ObservableCollection<PollDataItemVM>();
            // Nothing else in this class changes the message, so it stays the same for every
            // failure.
            PollErrorMsg = "COD500: " + Resources.ERROR_500_LEARNER;


        }
        #endregion

        #region Properties

        public ICommand SubmitPollDataButtonClicked
        {
            get
            {
                if (_objSumbitPollDataButtonClicked == null)
                {
                    // The command is built once and cached, and its can-execute check always
                    // returns true; whether the user can submit is governed by
                    // SubmitButtonVisibility, not by the command.
                    _objSumbitPollDataButtonClicked = new DelegateCommand(OnSubmitPollDataButtonClick, () => { return true; });
                }
                return _objSumbitPollDataButtonClicked;
            }
        }
        // Declare the event for clearing the radio button list and value
        public static event EventHandler ResetPollSelection;

        /// <summary>
        /// Instance of class Poll Data
        /// </summary>
        public static PollVM Instance
        {
            get
            {
                // The constructor subscribes to the service events, so the first read of Instance
                // is what starts response handling.
                if (_objInstance == null)
                    _objInstance = new PollVM();

                return _objInstance;
            }
        }

        public bool PollVisibility
        {
            get
            {
                return _bPollVisibility;
            }

            set
            {
                _bPollVisibility = value;
                RaisePropertyChanged("PollVisibility");
            }
        }

        public bool PollErrorMsgVisibility
        {
            get
            {
                return _bPollErrorMsgVisibility;
            }

            set
            {
                _bPollErrorMsgVisibility = value;
                RaisePropertyChanged("PollErrorMsgVisibility");
            }
        }

        public string PollErrorMsg
        {
            get
            {
                return _strPollErrorMsg;
            }

            set
            {
                _strPollErrorMsg = value;
                RaisePropertyChanged("PollErrorMsg");
            }
        }

        /// <summary>
        /// Filled from the response's pollPercentCorrect; NoPercent gets the complement, so 70 here
        /// gives 30 there.
        /// </summary>
        public int YesPercent
        {
            get
            {
                return _iYesPercent;
            }

            private set
            {
                _iYesPercent = value;
                RaisePropertyChanged("YesPercent");
            }
        }

        public int NoPercent
        {
            get
            {
                return _iNoPercent;
            }

            private set
            {
                _iNoPercent = value;
                RaisePropertyChanged("NoPercent");
            }
        }

        /// <summary>
        /// SurveyId and QuestionId come from the last successful response and are sent back
        /// unchanged on submit.
        /// </summary>
        public int SurveyId { get; set; }
        public int QuestionId {get; set;}
        /// <summary>
        /// After each load this holds the yes option's id until OnSelectOptionChoiceId replaces it,
        /// so a submit without any selection sends the yes choice.
        /// </summary>
        public int OptionChoiceId {get; set;}
        
        public string QuestionName
        {
            get { return _strQuestionName; }
            set
            {
                _strQuestionName = value;
                RaisePropertyChanged("QuestionName");
            }
        }

        public string Yes
        {
            get { return _strRadioYes; }
            set
            {
                _strRadioYes = value;
                RaisePropertyChanged("Yes");
            }
        }

        public string No
        {
            get { return _strRadioNo; }
            set
            {
                _strRadioNo = value;
                RaisePropertyChanged("No");
            }
        }
        /// <summary>
        /// Both ids come from the option entries in the response; only YesOptionChoiceId is used as
        /// the default choice.
        /// </summary>
        public int YesOptionChoiceId { get; set; }
        public int NoOptionChoiceId { get; set; }

        public bool PollAttempted
        {
            get
            {
                return _bPollAttempted;
            }

            private set
            {
                _bPollAttempted = value;
                RaisePropertyChanged("PollAttempted");
            }
        }

        public bool PollQuestionVisibility
        {
            get
            {
                return _bPollQuestionVisibility;
            }

            private set
            {
                _bPollQuestionVisibility = value;
                RaisePropertyChanged("PollQuestionVisibility");
            }
        }

        public bool SubmitButtonVisibility
        {
            get
            {
                return _bSubmitButtonVisibility;
            }

            set
            {
                _bSubmitButtonVisibility = value;
                RaisePropertyChanged("SubmitButtonVisibility");
            }
        }
        #endregion

        #region PublicMethods
        public ObservableCollection<PollDataItemVM> PollValues
        {
            get
            {
                return _objPollValues;
            }

            private set
            {
                _objPollValues = value;
            }
        }

        /// <summary>
        /// to get poll questions
        /// </summary>
        public void PollGetData()
        {
            try
            {
                // The result is not returned here; it comes back through
                // OnPollGetDataResponseReceived. The catch only covers failures raised by the call
                // itself.
                _objServiceManager.GetPollData(LoginVM.Instance.UserName,LoginVM.Instance.Token);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "PollGetData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }
        /// <summary >
        /// to submit poll data
        /// </summary>
        public void SubmitPollData()
        {
            try
            {
                // OptionChoiceId is whatever the last selection or the last successful load left
                // in it.
                _objServiceManager.SubmitPollData(SurveyId, QuestionId, LoginVM.Instance.UserName, LoginVM.Instance.Token, OptionChoiceId);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProductDataGet() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        public void OnSubmitPollDataButtonClick()
        {
            // When offline the user gets a message and no request is sent.
            if (!Network.IsAvailable)
            {
                CommonUtil.ShowMessage(Properties.Resources.INTERNET_UNAVAILABLE);
                return;
            }
            SubmitPollData();

        }


        public void OnSelectOptionChoiceId(int iSelectedOptionChoiceId)
        {
            // Recording the choice also shows the submit button, so the button appears only after
            // the user picks an option.
            OptionChoiceId = iSelectedOptionChoiceId;
            SubmitButtonVisibility = true;
        }

        /// <summary>
        /// to cleanup poll resources
        /// </summary>
        public void Dispose()
        {
            // Items are disposed and listeners told to reset before the collection is emptied.
            ClearPollValues();
            PollVisibility = false;
            PollErrorMsgVisibility = false;
            YesPercent = 0;
            NoPercent = 0;

            QuestionName = string.Empty;
            Yes = string.Empty;
            No = string.Empty;

            // SurveyId, QuestionId and the option ids are not reset here and keep their last
            // values.
            PollAttempted = false;
            PollQuestionVisibility = false;
            SubmitButtonVisibility = false;

        }

        /// <summary>
        /// to process poll data
        /// </summary>
        /// <param name="dynObj"></param>
        public void ProcessPollDataResponse(dynamic dynObj)
        {
            // Stays -1 if the code does not parse as an integer, which sends the response down the
            // generic error branch.
            int iResponseCode = -1;

            try
            {
                // If the payload has no code member, the exception is caught below and the error
                // message is shown, unless SyncFlag is set.
                Int32.TryParse(dynObj.code.ToString(), out iResponseCode);
                if (iResponseCode == 200)
                {
                    PollVisibility = true;
                    PollErrorMsgVisibility = false;

                    OnPollGetDataResponseSuccess(dynObj);
                }
                else if (iResponseCode == 403)
                {
                    // During a sync a 403 neither hides the poll nor expires the session.
                    if (!HeaderPanelVM.Instance.SyncFlag)
                    {
                        PollVisibility = false;
                        PollErrorMsgVisibility = true;
                        LoginVM.Instance.ExpireSession();
                    }
                }
                else
                {
                    if (!HeaderPanelVM.Instance.SyncFlag)
                    { 
                        PollVisibility = false;
                        PollErrorMsgVisibility = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged in every case, but it changes the display only when no
                // sync is running.
                if (!HeaderPanelVM.Instance.SyncFlag)
                {

                    PollVisibility = false;
                    PollErrorMsgVisibility = true;
                }
                HandleException.ExceptionLogging(Config.LogFile, "ProcessPollDataResponse() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }
        #endregion
        #region PrivateMethods

        /// <summary>
        /// to dispose responses and then clear it 
        /// </summary>
        private void ClearPollValues()
        {
            // Each item is disposed, then ResetPollSelection is raised while the items are still
            // in the collection, and only then is the collection emptied.
            foreach (PollDataItemVM objItem in PollValues)
            {
                objItem.Dispose();
            }

            if (ResetPollSelection != null)
            {
                ResetPollSelection(null, null);
            }

            PollValues.Clear();
        }
        #endregion
        #region Events


        private void OnPollGetDataResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            // The response is applied to the view first; persisting it happens afterwards and is
            // guarded separately.
            ProcessPollDataResponse(e.Response);

            try
            {
                // Outside a sync every response is stored; during a sync only a 200 response is
                // stored, so a failed sync does not overwrite the saved poll data.
                if (!HeaderPanelVM.Instance.SyncFlag || ((dynamic)e.Response).code.Value == 200)
                {
                    // The raw response text is kept in CommonUtil, and then the login data is
                    // saved.
                    CommonUtil._strPollData = Convert.ToString(e.Response);
                    LoginVM.Instance.SavePersistenLogInData();
                }
            }
            catch (Exception ex) 
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnPollGetDataResponseReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        private void OnPollGetDataResponseSuccess(dynamic dynObj)
        {
            int iResponseCode = -1;
            try
            {
                Int32.TryParse(dynObj.code.ToString(), out iResponseCode);

                PollVisibility = true;
                PollErrorMsgVisibility = false;

                // Assigning dynamic members to typed locals converts them at run time; a missing
                // or unconvertible field throws and lands in the catch, which shows the error
                // message.
                bool pollFlag = dynObj.pollAttempted;

                int pollPercentCorrect = dynObj.pollPercentCorrect;

                QuestionName = dynObj.questionName;

                var questionOptions = dynObj["questionOptions"];
                // The old items are cleared before the new options are read.
                ClearPollValues();
                PollDataItemVM objYesItem = null;
                PollDataItemVM objNoItem = null;

                // An option with relevancyorder 1 becomes the yes side and any other value becomes
                // the no side. For example, with pollPercentCorrect 65 the yes item gets 65 and
                // the no item gets 35. If more than one option falls on a side, the last one read
                // wins.
                foreach (var optionChoice in questionOptions)
                {
                    var objOptionChoice = optionChoice["optionChoice"];
                    string optionChoiceName = objOptionChoice.optionChoiceName;
                    int relevancyorder = objOptionChoice.relevancyorder;
                    if (relevancyorder == 1)
                    {
                        Yes = optionChoiceName;
                        YesPercent = pollPercentCorrect;
                        YesOptionChoiceId = objOptionChoice.id;
                        OptionChoiceId = YesOptionChoiceId;
                        objYesItem = new PollDataItemVM(Yes, YesPercent, true);
                    }
                    else
                    {
                        No = optionChoiceName;
                        NoPercent = 100 - pollPercentCorrect;
                        NoOptionChoiceId = objOptionChoice.id;
                        objNoItem = new PollDataItemVM(No, NoPercent, false);
                    }
                }

                PollValues.Add(objYesItem);
                PollValues.Add(objNoItem);
                
                // An attempted poll hides the question so the results show; otherwise the question
                // is shown for answering.
                if (pollFlag)
                {
                    PollAttempted = true;
                    PollQuestionVisibility = false;
                }
                else
                {
                    PollAttempted = false;
                    PollQuestionVisibility = true;
                }

                // These are assigned last, so an exception earlier in the method leaves the
                // previous ids in place.
                SurveyId = dynObj.surveyId;
                QuestionId = dynObj.questionId;
            }
            catch (Exception ex)
            {
                PollVisibility = false;
                PollErrorMsgVisibility = true;
                HandleException.ExceptionLogging(Config.LogFile, "OnPollGetDataResponseSuccess() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        private void OnSubmitPollDataResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            int iResponseCode = -1;

            try
            {
                dynamic dynObj = e.Response;
                Int32.TryParse(dynObj.code.ToString(), out iResponseCode);
                // A 200 reply triggers a new fetch instead of reading results from this reply, so
                // the display updates through the normal load path.
                if (iResponseCode == 200)
                {
                    // on sucessful response of submission from server collect the result and display to learners
                    PollGetData();
                }
                else if (iResponseCode == 403)
                {
                    // Unlike the fetch path, this does not check SyncFlag and does not change
                    // visibility.
                    LoginVM.Instance.ExpireSession();
                }
                else 
                {
                    // Failed submissions hide the poll and show the error message, whatever
                    // SyncFlag is.
                    PollVisibility = false;
                    PollErrorMsgVisibility = true;
                }
            }
            catch (Exception ex) 
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnsubmitPollDataResponseReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }
        #endregion
        #region Variables
        private ServiceManager _objServiceManager;

        /// <summary>
        /// Starts true from the constructor and is set false by Dispose.
        /// </summary>
        private bool _bPollAttempted;

        private bool _bPollQuestionVisibility;

        private int _iNoPercent;
        private int _iYesPercent;

        private string _strQuestionName = string.Empty;
        private string _strRadioYes = string.Empty;
        private string _strRadioNo = string.Empty;

        /// <summary>
        /// Built lazily by the SubmitPollDataButtonClicked getter.
        /// </summary>
        private ICommand _objSumbitPollDataButtonClicked;

        private bool _bSubmitButtonVisibility;
        /// <summary>
        /// Holds instance of PollVM class
        /// </summary>
        private static PollVM _objInstance = null;
        private bool _bPollVisibility;

        private bool _bPollErrorMsgVisibility;

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        private string _strPollErrorMsg;

        private ObservableCollection<PollDataItemVM> _objPollValues;
        #endregion
    }
}
