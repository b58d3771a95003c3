/*
 * Keeps one shared list of the user's notifications, its unread count, the popup state and the
 * fields of a detail view. GetNotifications asks ServiceManager for the list, and the response
 * comes back through the event subscribed in the constructor. ProcessNotificationsResponse turns
 * that response into items, and the raw text is then stored with the persistent login data. Every
 * processed response arms a ten-minute DispatcherTimer; when the network is up, its tick stops the
 * timer and starts NotificationsSynchronizer. The action button hands the detail's category,
 * entity ID, entity title and object ID to the object ActionableObjectManager returns for that
 * category.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using evranex.com.magic.commands;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.interfaces;
using evranex.com.magic.model;
using evranex.com.magic.backgroundTasks;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// The learner's notifications: the list, its unread count, the popup that shows them and the
    /// detail of the notification clicked last, whose action opens what the notification is about.
    /// </summary>
    public class NotificationItemsVM : ObservableObject
    {
        #region Fields
        // Singleton
        private static NotificationItemsVM _objInstance;

        /// <summary>
        /// One collection serves the whole life of the instance; it is cleared and refilled rather
        /// than replaced, so views bound to Notifications keep the same list.
        /// </summary>
        private ObservableCollection<NotificationItemVM> _objNotifications = new ObservableCollection<NotificationItemVM>();
        /// <summary>
        /// Recomputed from the items on each response with code 200, and lowered by one when an
        /// unread item is clicked.
        /// </summary>
        private int _iUnreadNotifications;

        // Fetches the notifications again after some time
        private DispatcherTimer _objTaskRepeater;

        /// <summary>
        /// These flags only hold state for binding; each setter stores the value and raises
        /// PropertyChanged under the property's name, with no other effect.
        /// </summary>
        private bool _bNotificationPopUpVisibility;
        private bool _bNotificationPopUpIsOpen;
        private double _dNotificationPopUpMaxHeight;
        private bool _bGridNoNotificationsVisibility;
        private bool _bNotificationDetailedViewVisibility;

        // Details of the clicked notification
        private string _strNotificationSectionTitle;
        /// <summary>
        /// The detail fields follow the same pattern; the name passed to RaisePropertyChanged must
        /// match the property name exactly, letter for letter, or bound views do not update.
        /// </summary>
        private string _strNotificationSectionDescription;
        private string _strMessage;
        private string _strEntitySectionTitle;
        private string _strEntitySectionDescription;
        private string _strEntitySectionAuthor;
        private string _strNotificationThumbnailPath;
        private string _strAction;
        private bool _bNotificationSectionTitleVisibility;
        private bool _bNotificationSectionDescriptionVisibility;
        private bool _bMessageVisibility;
        private bool _bEntityThumbnailVisibility;
        private bool _bEntitySectionAuthorVisibility;
        private bool _bEntitySectionVisibility;
        private bool _bActionalbleSectionVisibillity;

        /// <summary>
        /// Created on the first read of ActionButtonClicked and reused after that.
        /// </summary>
        private ICommand _objActionButtonClicked;
        #endregion

        #region Constructor
        private NotificationItemsVM()
        {
            // A second construction throws, so every caller shares the one instance that Instance
            // returns.
            if (_objInstance != null)
            {
                throw new InvalidOperationException("NotificationItemsVM can be instantiated only once. Please use Instance getter for reference.");
            }
            // Only this constructor subscribes to NotificationsResponseReceived, and it can
            // complete only once, so each response reaches this class through one handler.
            _objInstance = this;

            // Listen to the notifications response
            ServiceManager.Instance.NotificationsResponseReceived += OnNotificationsResponseReceived;
        }
        #endregion

        #region Public Properties
        public static NotificationItemsVM Instance
        {
            get
            {
                // Created on first access; that creation also subscribes to the notifications
                // response.
                if (_objInstance == null)
                {
                    _objInstance = new NotificationItemsVM();
                }
                return _objInstance;
            }
        }

        // Notifications of the logged in user, latest first as the server sends them
        public ObservableCollection<NotificationItemVM> Notifications
        {
            // Returns the collection itself, not a copy, so clearing or adding here is seen by
            // every binding.
            get { return _objNotifications; }
        }

        public int UnreadNotifications
        {
            get { return _iUnreadNotifications; }
            set
            {
                _iUnreadNotifications = value;
                RaisePropertyChanged("UnreadNotifications");
                // The display text has no setter of its own, so the count setter raises its notice
                // too, keeping the icon text in step with the number.
                RaisePropertyChanged("UnreadNoificationsToDisplay");
            }
        }

        // Text of the unread count on the notification icon
        public string UnreadNoificationsToDisplay
        {
            // The text is the plain number with no cap: for example, 0 gives "0" and 12 gives
            // "12".
            get { return _iUnreadNotifications.ToString(); }
        }

        public bool NotificationPopUpVisibility
        {
            get { return _bNotificationPopUpVisibility; }
            set
            {
                _bNotificationPopUpVisibility = value;
                RaisePropertyChanged("NotificationPopUpVisibility");
            }
        }

        public bool NotificationPopUpIsOpen
        {
            get { return _bNotificationPopUpIsOpen; }
            set
            {
                _bNotificationPopUpIsOpen = value;
                RaisePropertyChanged("NotificationPopUpIsOpen");
            }
        }

        public double NotificationPopUpMaxHeight
        {
            get { return _dNotificationPopUpMaxHeight; }
            set
            {
                _dNotificationPopUpMaxHeight = value;
                RaisePropertyChanged("NotificationPopUpMaxHeight");
            }
        }

        public bool GridNoNotificationsVisibility
        {
            get { return _bGridNoNotificationsVisibility; }
            set
            {
                _bGridNoNotificationsVisibility = value;
                RaisePropertyChanged("GridNoNotificationsVisibility");
            }
        }

        public bool NotificationDetailedViewVisibility
        {
            get { return _bNotificationDetailedViewVisibility; }
            set
            {
                _bNotificationDetailedViewVisibility = value;
                RaisePropertyChanged("NotificationDetailedViewVisibility");
            }
        }

        // Set while the list is dragged, so the touch that ends a drag does not open an item
        public bool NotificationManipulation { get; set; }

        /// <summary>
        /// This and the other auto-properties of the detail raise no change notice;
        /// OnActionButtonClicked reads NotificationCategory, EntitySectionID and ObjectID from
        /// them.
        /// </summary>
        public string NotificationSectionID { get; set; }

        public string NotificationSectionTitle
        {
            get { return _strNotificationSectionTitle; }
            set
            {
                _strNotificationSectionTitle = value;
                RaisePropertyChanged("NotificationSectionTitle");
            }
        }

        public bool NotificationSectionTitleVisibility
        {
            get { return _bNotificationSectionTitleVisibility; }
            set
            {
                _bNotificationSectionTitleVisibility = value;
                RaisePropertyChanged("NotificationSectionTitleVisibility");
            }
        }

        public string NotificationSectionDescription
        {
            get { return _strNotificationSectionDescription; }
            set
            {
                _strNotificationSectionDescription = value;
                RaisePropertyChanged("NotificationSectionDescription");
            }
        }

        public bool NotificationSectionDescriptionVisibility
        {
            get { return _bNotificationSectionDescriptionVisibility; }
            set
            {
                _bNotificationSectionDescriptionVisibility = value;
                RaisePropertyChanged("NotificationSectionDescriptionVisibility");
            }
        }

        /// <summary>
        /// A plain auto-property: changing it does not update bound views.
        /// </summary>
        public DateTime NotificationSectionDate { get; set; }

        public string Message
        {
            get { return _strMessage; }
            set
            {
                _strMessage = value;
                RaisePropertyChanged("Message");
            }
        }

        public bool MessageVisibility
        {
            get { return _bMessageVisibility; }
            set
            {
                _bMessageVisibility = value;
                RaisePropertyChanged("MessageVisibility");
            }
        }

        public string NotificationCategory { get; set; }

        public string NotificationType { get; set; }

        public string EntitySectionID { get; set; }

        public string ObjectID { get; set; }

        public string NotificationThumbnailPath
        {
            get { return _strNotificationThumbnailPath; }
            set
            {
                _strNotificationThumbnailPath = value;
                RaisePropertyChanged("NotificationThumbnailPath");
            }
        }

        public bool EntityThumbnailVisibility
        {
            get { return _bEntityThumbnailVisibility; }
            set
            {
                _bEntityThumbnailVisibility = value;
                RaisePropertyChanged("EntityThumbnailVisibility");
            }
        }

        public string EntitySectionTitle
        {
            get { return _strEntitySectionTitle; }
            set
            {
                _strEntitySectionTitle = value;
                RaisePropertyChanged("EntitySectionTitle");
            }
        }

        public string EntitySectionDescription
        {
            get { return _strEntitySectionDescription; }
            set
            {
                _strEntitySectionDescription = value;
                RaisePropertyChanged("EntitySectionDescription");
            }
        }

        public string EntitySectionAuthor
        {
            get { return _strEntitySectionAuthor; }
            set
            {
                _strEntitySectionAuthor = value;
                RaisePropertyChanged("EntitySectionAuthor");
            }
        }

        public bool EntitySectionAuthorVisibility
        {
            get { return _bEntitySectionAuthorVisibility; }
            set
            {
                _bEntitySectionAuthorVisibility = value;
                RaisePropertyChanged("EntitySectionAuthorVisibility");
            }
        }

        public bool EntitySectionVisibility
        {
            get { return _bEntitySectionVisibility; }
            set
            {
                _bEntitySectionVisibility = value;
                RaisePropertyChanged("EntitySectionVisibility");
            }
        }

        // Caption of the action button of the detail view
        public string Action
        {
            get { return _strAction; }
            set
            {
                _strAction = value;
                RaisePropertyChanged("Action");
            }
        }

        public bool ActionalbleSectionVisibillity
        {
            get { return _bActionalbleSectionVisibillity; }
            set
            {
                _bActionalbleSectionVisibillity = value;
                RaisePropertyChanged("ActionalbleSectionVisibillity");
            }
        }

        /// <summary>
        /// Opens what the clicked notification is about (assignment, assessment, product ...)
        /// </summary>
        public ICommand ActionButtonClicked
        {
            get
            {
                // Created once, on the first read, and reused afterwards.
                if (_objActionButtonClicked == null)
                {
                    _objActionButtonClicked = new DelegateCommand(OnActionButtonClicked, null);
                }
                return _objActionButtonClicked;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fetches the notifications of the logged in user from the server
        /// </summary>
        public void GetNotifications()
        {
            // Nothing is returned here; the answer arrives later through
            // NotificationsResponseReceived and OnNotificationsResponseReceived.
            ServiceManager.Instance.GetNotifications(LoginVM.Instance.UserName, LoginVM.Instance.Token);
        }

        /// <summary>
        /// Fills the list and the unread count from a notifications response (or its cached copy)
        /// and arms the next fetch
        /// </summary>
        /// <param name="dynObj">notifications response</param>
        public void ProcessNotificationsResponse(dynamic dynObj)
        {
            try
            {
                int iResponseCode;
                // The code is read as text and parsed, so a numeric or string 200 both pass; a
                // missing or non-numeric code leaves 0, which skips the update and keeps the
                // current list.
                int.TryParse(Convert.ToString(dynObj.code), out iResponseCode);
                if (iResponseCode == 200)
                {
                    // The list is rebuilt from scratch on each response with code 200, so items
                    // the server no longer sends disappear and read states come from the server
                    // again.
                    _objNotifications.Clear();
                    int iUnread = 0;
                    dynamic dynNotifications = dynObj.notifications;
                    if (dynNotifications != null)
                    {
                        // A single notification comes as one object with no Count
                        if (dynNotifications.Count == null)
                        {
                            _objNotifications.Add(new NotificationItemVM(dynNotifications));
                        }
                        else
                        {
                            for (int i = 0; i < dynNotifications.Count; i++)
                            {
                                // If an item's constructor throws, the catch below ends the
                                // rebuild; only the items added before it remain, and the unread
                                // count and empty-list flag keep their old values.
                                _objNotifications.Add(new NotificationItemVM(dynNotifications[i]));
                            }
                        }
                    }
                    // Unread items are counted after the list is built: for example, five items of
                    // which two have isRead "true" give UnreadNotifications 3.
                    foreach (NotificationItemVM objNotification in _objNotifications)
                    {
                        if (!objNotification.Read)
                        {
                            iUnread++;
                        }
                    }
                    UnreadNotifications = iUnread;
                    // The no-notifications grid shows only when the rebuilt list is empty.
                    GridNoNotificationsVisibility = _objNotifications.Count == 0;
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ProcessNotificationsResponse() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

            // The timer is armed after both success and failure, so a failed or non-200 response
            // still leads to the next fetch.
            StartTaskRepeater();
        }

        /// <summary>
        /// Arms the periodic fetch of the notifications (every ten minutes)
        /// </summary>
        public void StartTaskRepeater()
        {
            // The timer and its Tick handler are created only once, so repeated calls never attach
            // the handler twice; later calls only start it again.
            if (_objTaskRepeater == null)
            {
                _objTaskRepeater = new DispatcherTimer();
                // TimeSpan(0, 10, 0) means zero hours, ten minutes and zero seconds.
                _objTaskRepeater.Interval = new TimeSpan(0, 10, 0);
                _objTaskRepeater.Tick += OnTaskRepeaterTick;
            }
            _objTaskRepeater.Start();
        }

        /// <summary>
        /// Clears the notifications of the user that logs out
        /// </summary>
        public void Dispose()
        {
            // Dispose may run before any response has arrived, when the timer does not exist yet.
            if (_objTaskRepeater != null)
            {
                _objTaskRepeater.Stop();
            }
            NotificationPopUpIsOpen = false;
            NotificationPopUpVisibility = false;
            NotificationDetailedViewVisibility = false;
            // The timer object, the response subscription and the instance itself stay, so a later
            // GetNotifications fills this same instance again.
            _objNotifications.Clear();
            UnreadNotifications = 0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handler of the notifications response: shows it and keeps it for the persistent log in
        /// </summary>
        private void OnNotificationsResponseReceived(object sender, RestServiceResponseEventArgs e)
        {
            // The response is shown first and cached after, so a failure while saving does not
            // stop the list from updating.
            ProcessNotificationsResponse(e.Response);

            try
            {
                // The raw response is kept as text whatever its code, and is saved with the
                // persistent login data.
                CommonUtil._strNotificationsResponse = Convert.ToString(e.Response);
                LoginVM.Instance.SavePersistenLogInData();
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnNotificationsResponseReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// The timer is stopped while a fetch runs; its response (or the synchronizer, while the
        /// popup is open) arms it again. Offline the timer keeps running.
        /// </summary>
        private void OnTaskRepeaterTick(object sender, EventArgs e)
        {
            // When offline, the tick does nothing and the timer keeps running, so the next attempt
            // comes ten minutes later.
            if (Network.IsAvailable)
            {
                _objTaskRepeater.Stop();
                NotificationsSynchronizer.Instance.StartTask(null, null);
            }
        }

        /// <summary>
        /// Opens the entity of the clicked notification through the object registered for its category
        /// </summary>
        private void OnActionButtonClicked()
        {
            // The lookup is keyed by the category of the shown notification; a category with no
            // registered object returns null, and the button then does nothing.
            IActionableObject objActionableObject = ActionableObjectManager.Instance.GetActionableObject(NotificationCategory);
            if (objActionableObject != null)
            {
                // Open receives the entity ID, the entity title and the object ID, in that order.
                objActionableObject.Open(EntitySectionID, EntitySectionTitle, ObjectID);
            }
        }
        #endregion
    }
}
