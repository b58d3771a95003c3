/*
 * Code-behind for one entry in a notification list, driven by a NotificationItemVM in its
 * DataContext. On load it binds the title, message and description, styles them bold in the unread
 * color or plain in the read color, and hooks mouse and stylus handlers on ClickableArea. A click
 * marks an unread item through its Clicked command, restyles it as read and copies the item's
 * fields into the shared NotificationItemsVM singleton, which then shows the detailed view with an
 * action label chosen from category and type. A logout from LoginVM detaches the input handlers,
 * and the first unload detaches the load handlers.
 */
namespace evranex.com.magic.view {
    using evranex.com.magic.enums;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.IO;
    using System;
    using System.Windows.Media.Animation;
    using evranex.com.magic.vm;
    using evranex.com.utils;
    using evranex.com.magic.config;

    public partial class NotificationItem : UserControl {

        /// <summary>
        /// Holds the cursor ClickableArea had before load switched it to a hand; a click puts it
        /// back, and unload sets it to null.
        /// </summary>
        private Cursor _objCursor = null;
        /// <summary>
        /// These are color strings read from the ReadNotification and UnreadNotification
        /// application resources in Init; each use turns them into a new brush through
        /// CommonUtil.ConvertColorToBrush.
        /// </summary>
        private string READ_COLOR;
        private string UNREAD_COLOR;

        public NotificationItem() {
            InitializeComponent();
            this.Init();
        }

        private void Init() {
            // Subscribing to the LoginVM singleton ties this control to it until Instance_OnLogout
            // unsubscribes.
            LoginVM.Instance.OnLogout += Instance_OnLogout;
            // FindResource throws if the key is missing, and the cast requires the resource to be
            // a string rather than a brush or color.
            READ_COLOR = (string)Application.Current.FindResource("ReadNotification");
            UNREAD_COLOR = (string)Application.Current.FindResource("UnreadNotification");
        }

        /// <summary>
        /// A stylus lift counts as a click only while NotificationManipulation is still false,
        /// meaning nothing raised the flag after the stylus touched down.
        /// </summary>
        private void ClickableArea_StylusUp(object sender, StylusEventArgs e) {
            if (!NotificationItemsVM.Instance.NotificationManipulation) {
                this.OnItemClick(null, null);
            }
        }

        /// <summary>
        /// Clears the shared flag at touch-down, so each stylus gesture starts out as a possible
        /// click.
        /// </summary>
        private void ClickableArea_StylusDown(object sender, StylusEventArgs e) {
            NotificationItemsVM.Instance.NotificationManipulation = false;
        }

        /// <summary>
        /// Runs for mouse-up and for stylus clicks; the stylus path passes a null sender and null
        /// args, and neither is used.
        /// </summary>
        private void OnItemClick(object sender, MouseButtonEventArgs e) {
            NotificationItemVM objNotificationItemVM = (NotificationItemVM)this.DataContext;
            // Only unread items execute Clicked, with a null parameter, so reopening a read entry
            // does not repeat it; the restyling below runs either way.
            if (!objNotificationItemVM.Read) {
                objNotificationItemVM.Clicked.Execute(null);
            }

            //update UI effect
            txtTitle.FontWeight = FontWeights.Normal;
            txtTitle.Foreground = CommonUtil.ConvertColorToBrush(READ_COLOR);

            txtMessage.FontWeight = FontWeights.Normal;
            txtMessage.Foreground = CommonUtil.ConvertColorToBrush(READ_COLOR);

            txtDescription.FontWeight = FontWeights.Normal;
            txtDescription.Foreground = CommonUtil.ConvertColorToBrush(READ_COLOR);

            //Update cursor of item
            ClickableArea.Cursor = _objCursor;

            // From here the clicked item's data is copied field by field into the
            // NotificationItemsVM singleton, which holds a single detailed view for the whole
            // list; each click overwrites what the previous click wrote.
            NotificationItemsVM.Instance.NotificationSectionID = objNotificationItemVM.NotificationSectionID;
            NotificationItemsVM.Instance.NotificationSectionTitle = objNotificationItemVM.NotificationSectionTitle;
            NotificationItemsVM.Instance.NotificationSectionTitleVisibility = objNotificationItemVM.NotificationSectionTitleVisibility;
            NotificationItemsVM.Instance.NotificationSectionDescription = objNotificationItemVM.NotificationSectionDescription;
            // This flag is derived from the description just copied, so a null or empty
            // description hides the section; for example, "" gives false.
            NotificationItemsVM.Instance.NotificationSectionDescriptionVisibility = string.IsNullOrEmpty(NotificationItemsVM.Instance.NotificationSectionDescription) ? false : true;
            NotificationItemsVM.Instance.Message = objNotificationItemVM.Message;
            NotificationItemsVM.Instance.MessageVisibility = objNotificationItemVM.MessageVisibility;
            NotificationItemsVM.Instance.NotificationSectionDate = objNotificationItemVM.Created;
            NotificationItemsVM.Instance.NotificationCategory = objNotificationItemVM.NotificationCategory;
            NotificationItemsVM.Instance.NotificationType = objNotificationItemVM.NotificationType;

            NotificationItemsVM.Instance.EntitySectionID = objNotificationItemVM.EntityID;
            // The thumbnail file name is the entity ID under Config.GridThumbnailPath plus the
            // suffix from ConcatenateString, and visibility follows whether that file exists at
            // this moment.
            String sThumbnailPath = Config.GridThumbnailPath + NotificationItemsVM.Instance.EntitySectionID + CommonUtil.ConcatenateString(".", "png");
            if (File.Exists(sThumbnailPath))
            {
                NotificationItemsVM.Instance.EntityThumbnailVisibility = true;
            }
            else
            {
                NotificationItemsVM.Instance.EntityThumbnailVisibility = false;
            }
            // The path is rebuilt the same way and stored even when the file was missing; only the
            // visibility flag tells the view not to show it.
            NotificationItemsVM.Instance.NotificationThumbnailPath = Config.GridThumbnailPath + NotificationItemsVM.Instance.EntitySectionID + CommonUtil.ConcatenateString(".", "png");
            NotificationItemsVM.Instance.EntitySectionTitle = objNotificationItemVM.EntityTitle;
            NotificationItemsVM.Instance.EntitySectionDescription = objNotificationItemVM.EntityDescription;
            // The author line always gets the BY_AUTHOR prefix, so visibility is decided from the
            // raw EntityAuthor instead; a null author yields the prefix and a space, but a hidden
            // section.
            NotificationItemsVM.Instance.EntitySectionAuthor = Properties.Resources.BY_AUTHOR + " " + objNotificationItemVM.EntityAuthor;
            NotificationItemsVM.Instance.EntitySectionAuthorVisibility = string.IsNullOrEmpty(objNotificationItemVM.EntityAuthor) ? false : true;
            NotificationItemsVM.Instance.EntitySectionVisibility = objNotificationItemVM.EntitySectionVisibility;
            NotificationItemsVM.Instance.ObjectID = objNotificationItemVM.ObjectID;

            // The detailed view is shown only after all fields are set, and NameActionButton then
            // fills Action from the NotificationCategory and NotificationType copied above.
            NotificationItemsVM.Instance.NotificationDetailedViewVisibility = true;

            NameActionButton();
        }

        /// <summary>
        /// Assumes DataContext is already a NotificationItemVM when Loaded fires; any other value
        /// makes the cast throw.
        /// </summary>
        private void OnUserControlLoaded(object sender, RoutedEventArgs e) {
            NotificationItemVM objData = (NotificationItemVM)this.DataContext;

            this.txtTitle.SizeChanged += this.txtTitle_SizeChanged;
            this.txtTitle.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("Title", objData, PropertyType.STRING));
            // Text is read right after binding, so an empty or null Title collapses the title,
            // which in turn loosens the description cap in txtDescription_SizeChanged.
            if (string.IsNullOrEmpty(txtTitle.Text)) {
                this.txtTitle.Visibility = Visibility.Collapsed;
            }

            this.txtDescription.SizeChanged += this.txtDescription_SizeChanged;
            this.txtMessage.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("Message", objData, PropertyType.STRING));
            this.txtDescription.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("Description", objData, PropertyType.STRING));


            NotificationItemVM objNotificationItemVM = (NotificationItemVM)this.DataContext;
            // Saved before the unread branch swaps in the hand cursor, so a click can restore the
            // original.
            _objCursor = ClickableArea.Cursor;
            // Both branches attach the same three input handlers, so read items also open the
            // detailed view; only unread items get the hand cursor and bold text in UNREAD_COLOR.
            if (!objNotificationItemVM.Read) {
                ClickableArea.MouseUp += OnItemClick;
                ClickableArea.StylusUp += ClickableArea_StylusUp;
                ClickableArea.StylusDown += ClickableArea_StylusDown;
                ClickableArea.Cursor = Cursors.Hand;
                txtTitle.FontWeight = FontWeights.Bold;
                txtTitle.Foreground = CommonUtil.ConvertColorToBrush(UNREAD_COLOR);

                txtMessage.FontWeight = FontWeights.Bold;
                txtMessage.Foreground = CommonUtil.ConvertColorToBrush(UNREAD_COLOR);

                txtDescription.FontWeight = FontWeights.Bold;
                txtDescription.Foreground = CommonUtil.ConvertColorToBrush(UNREAD_COLOR);
            } else {
                ClickableArea.MouseUp += OnItemClick;
                ClickableArea.StylusUp += ClickableArea_StylusUp;
                ClickableArea.StylusDown += ClickableArea_StylusDown; ;
                txtTitle.Foreground = CommonUtil.ConvertColorToBrush(READ_COLOR);
                txtMessage.Foreground = CommonUtil.ConvertColorToBrush(READ_COLOR);
                txtDescription.Foreground = CommonUtil.ConvertColorToBrush(READ_COLOR);
            }
        }

        private void Instance_OnLogout(object sender, System.EventArgs e) {
            // Detaching the input handlers stops this item from writing into the shared view model
            // after logout; any exception from the removals is swallowed and does not reach the
            // code that raised OnLogout.
            try {
                LoginVM.Instance.OnLogout -= Instance_OnLogout;
                ClickableArea.MouseUp -= OnItemClick;
                ClickableArea.StylusDown -= ClickableArea_StylusDown;
                ClickableArea.StylusUp -= ClickableArea_StylusUp;
            } catch (Exception) { }
        }

        /// <summary>
        /// Detaches OnUserControlLoaded and this handler itself, so this instance runs its load
        /// setup for one load and unload cycle only; the input handlers stay attached until logout.
        /// </summary>
        private void OnUserControlUnloaded(object sender, RoutedEventArgs e) {
            Loaded -= this.OnUserControlLoaded;
            this.Unloaded -= this.OnUserControlUnloaded;
            _objCursor = null;
        }

        /// <summary>
        /// Picks the action label from category and type. Action and its visibility are reset
        /// first, so any category or type not matched below leaves no action; for example,
        /// assessment with "Assign-Assessment" lowercases to a match and gets
        /// NOTIFICATION_VIEW_ASSESSMENT.
        /// </summary>
        private void NameActionButton() {

            NotificationItemsVM.Instance.Action = string.Empty;
            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = false;
            // The category is matched case-insensitively, and ToLower on a null
            // NotificationCategory throws here.
            switch (NotificationItemsVM.Instance.NotificationCategory.ToLower()) {
                case "assessment":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "assign-assessment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_ASSESSMENT;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        case "evaluate-assessment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_SCORE;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        case "feedback-assessment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_FEEDBACK;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case "assignment":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "create-assignment":
                        case "edit-assignment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_ASSIGNMENT;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        case "evaluate-assignment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_SCORE;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        case "feedback-assignment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_FEEDBACK;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case "question":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "evaluate-prompt":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_SCORE;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        case "feedback-prompt":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_FEEDBACK;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case "product":
                    // Unlike most branches, this one compares NotificationType without
                    // lowercasing, so only the exact text "product-assign" matches.
                    switch (NotificationItemsVM.Instance.NotificationType)
                    {
                        case "product-assign":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_PRODUCT;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case "assignmentquestion":
                    // Also compared without lowercasing, so "Create-Assignment" would fall to
                    // default and leave no action.
                    switch (NotificationItemsVM.Instance.NotificationType) {
                        case "edit-assignment":
                        case "create-assignment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_ASSIGNMENT;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            break;
                        default:
                            break;
                    }
                    break;
                // The classes, group and post cases set the same empty action and hidden flag as
                // the reset at the top.
                case "classes":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "general":
                            NotificationItemsVM.Instance.Action = string.Empty;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = false;
                            break;
                        default:
                            break;
                    }
                    break;
                case "group":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "general":
                            NotificationItemsVM.Instance.Action = string.Empty;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = false;
                            break;
                        default:
                            break;
                    }
                    break;
                case "post":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "post-reject":
                        case "post-delete":
                            NotificationItemsVM.Instance.Action = string.Empty;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = false;
                            break;
                        default:
                            break;
                    }
                    break;
                case "collaboration":
                    switch (NotificationItemsVM.Instance.NotificationType.ToLower()) {
                        case "created_collaboration":
                        case "updated_collaboration":
                        case "share_collaboration":
                        case "shared_collaboration":
                        case "deleted_comment":
                        case "updated_comment":
                        case "added_comment":
                            NotificationItemsVM.Instance.Action = Properties.Resources.NOTIFICATION_VIEW_COLLABORATION;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = true;
                            // For these collaboration types, message visibility is recomputed from
                            // the copied Message, replacing the value taken from the item's
                            // MessageVisibility.
                            NotificationItemsVM.Instance.MessageVisibility = string.IsNullOrEmpty(NotificationItemsVM.Instance.Message) ? false : true;
                            break;
                        case "deleted_collaboration":
                            NotificationItemsVM.Instance.Action = string.Empty;
                            NotificationItemsVM.Instance.ActionalbleSectionVisibillity = false;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    NotificationItemsVM.Instance.Action = string.Empty;
                    NotificationItemsVM.Instance.ActionalbleSectionVisibillity = false;
                    break;
            }
        }

        /// <summary>
        /// Caps the title at 16 units on its first size change and then unsubscribes, so later text
        /// changes keep the fixed height; for example, an ActualHeight of 32 becomes a Height of
        /// 16, while 14 leaves Height unset.
        /// </summary>
        private void txtTitle_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (this.txtTitle.ActualHeight > 16) {
                this.txtTitle.Height = 16;
            }
            this.txtTitle.SizeChanged -= this.txtTitle_SizeChanged;
        }

        private void txtDescription_SizeChanged(object sender, SizeChangedEventArgs e) {
            // The description cap depends on the title: with a visible title anything over 30 is
            // capped to 30, and with a collapsed title up to 40 is allowed before capping to 30;
            // for example, 36 stays when there is no title but becomes 30 when there is one.
            if (this.txtTitle.Visibility == Visibility.Visible) {
                if (this.txtDescription.ActualHeight > 30) {
                    this.txtDescription.Height = 30;
                }
            } else {
                if (this.txtDescription.ActualHeight > 40) {
                    this.txtDescription.Height = 30;
                }
            }
            // Removed after the first call, like the title handler, so the check runs only on the
            // first size change.
            this.txtDescription.SizeChanged -= this.txtDescription_SizeChanged;
        }
    }
}
