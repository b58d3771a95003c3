/*
 * Holds one notification from a server response as fixed text, a creation time and a read flag.
 * The visibility getters hide sections whose text is empty. The Clicked command marks an unread
 * item as read in three places: on the server, on the item, and in the shared unread count of
 * NotificationItemsVM.
 */
using System;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using evranex.com.magic.commands;
using evranex.com.magic.model;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// One notification of the notifications list (an item of NotificationItemsVM.Notifications)
    /// </summary>
    public class NotificationItemVM : ObservableObject
    {
        #region Fields
        /// <summary>
        /// The constructor sets this without a change notice; after that it changes only through
        /// Read, which raises one.
        /// </summary>
        private bool _bRead;
        private ICommand _objClicked;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the item from one notification of the notifications response
        /// </summary>
        /// <param name="dynNotification">notification object of the response</param>
        public NotificationItemVM(dynamic dynNotification)
        {
            // Each field goes through Convert.ToString, so the item keeps text whatever JSON type
            // the response used for it.
            NotificationSectionID = Convert.ToString(dynNotification.notificationId);
            Title = Convert.ToString(dynNotification.title);
            Message = Convert.ToString(dynNotification.message);
            Description = Convert.ToString(dynNotification.description);
            // A missing creation time becomes DateTime.MinValue; a present one must convert to
            // DateTime, or the constructor throws.
            Created = dynNotification.created != null ? (DateTime)dynNotification.created : DateTime.MinValue;
            NotificationCategory = Convert.ToString(dynNotification.notificationCategory);
            NotificationType = Convert.ToString(dynNotification.notificationType);
            EntityID = Convert.ToString(dynNotification.entityId);
            EntityTitle = Convert.ToString(dynNotification.entityTitle);
            EntityDescription = Convert.ToString(dynNotification.entityDescription);
            EntityAuthor = Convert.ToString(dynNotification.entityAuthor);
            ObjectID = Convert.ToString(dynNotification.objectId);
            // Only a value whose text is "true" in any letter case counts as read: "True" and
            // "true" mark the item read, while a missing, "false" or other value leaves it unread.
            _bRead = dynNotification.isRead != null && Convert.ToString(dynNotification.isRead).ToLower() == "true";
        }
        #endregion

        #region Public Properties
        public string NotificationSectionID { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Description { get; private set; }
        public DateTime Created { get; private set; }
        public string NotificationCategory { get; private set; }
        public string NotificationType { get; private set; }
        public string EntityID { get; private set; }
        public string EntityTitle { get; private set; }
        public string EntityDescription { get; private set; }
        public string EntityAuthor { get; private set; }
        public string ObjectID { get; private set; }

        // The detail view shows the title and description of the notification
        public string NotificationSectionTitle
        {
            get { return Title; }
        }

        public string NotificationSectionDescription
        {
            get { return Description; }
        }

        public bool NotificationSectionTitleVisibility
        {
            // A null or empty title hides the title section; the other visibility getters apply
            // the same rule to their own text.
            get { return !string.IsNullOrEmpty(Title); }
        }

        public bool MessageVisibility
        {
            get { return !string.IsNullOrEmpty(Message); }
        }

        // The entity (assignment, product ...) the notification is about
        public bool EntitySectionVisibility
        {
            get { return !string.IsNullOrEmpty(EntityTitle); }
        }

        /// <summary>
        /// True once the notification has been read
        /// </summary>
        public bool Read
        {
            get { return _bRead; }
            private set
            {
                _bRead = value;
                RaisePropertyChanged("Read");
            }
        }

        /// <summary>
        /// Command run when an unread notification is clicked: marks it read on the server and here
        /// </summary>
        public ICommand Clicked
        {
            get
            {
                if (_objClicked == null)
                {
                    // The command can run only while the item is unread, so it cannot mark a read
                    // notification a second time.
                    _objClicked = new DelegateCommand(OnClicked, () => !Read);
                }
                return _objClicked;
            }
        }
        #endregion

        #region Private Methods
        private void OnClicked()
        {
            // The request is sent and the item is marked read at once, without waiting for the
            // server's answer.
            ServiceManager.Instance.UpdateNotificationItemReadStatus(LoginVM.Instance.UserName, LoginVM.Instance.Token, NotificationSectionID, true);
            Read = true;
            // Lowering the count through the setter raises both count notices, so the icon text
            // follows; for example 3 unread becomes 2.
            NotificationItemsVM.Instance.UnreadNotifications = NotificationItemsVM.Instance.UnreadNotifications - 1;
        }
        #endregion
    }
}
