/*
 * Notification bell control: when loaded, it binds an unread-count label and an icon image to its
 * DataContext, and a click fills the shared NotificationItemsVM singleton so the notification
 * popup opens. The constructor subscribes to LibrarySection's static CloseNotificationPopUp event,
 * whose handler resets the same singleton flags to close the popup, and unloading removes that
 * subscription.
 */
using evranex.com.magic.converter;
using evranex.com.magic.vm;
using evranex.com.utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evranex.com.magic.view
{
    public partial class NotificationIcon : UserControl
    {
        /// <summary>
        /// Static, so one value is shared by every instance of the control.
        /// </summary>
        public static bool bManipulationFlag = false;

        public NotificationIcon()
        {
            InitializeComponent();
            LibrarySection.CloseNotificationPopUp += new EventHandler(LibrarySection_CloseNotificationPopUp);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Any exception, including a resource key that is missing and leaves a converter null,
            // is swallowed, so the control still loads but without these bindings.
            try
            {
                // Both converters are looked up in this control's own resources by key.
                UnreadNotificationCountToIconConverter converterInstance = Resources["UnreadNotificationCountToIconConverter"] as UnreadNotificationCountToIconConverter;

                IntValueToVisibilityConverter intValueToVisibilityConverter = Resources["IntValueToVisibilityConverter"] as IntValueToVisibilityConverter;
                intValueToVisibilityConverter.SetValues("0", false);

                // The text comes from UnreadNoificationsToDisplay, while the label's visibility
                // and the icon image both derive from UnreadNotifications through different
                // converters.
                this.lblUnreadCount.SetBinding(Label.ContentProperty, CommonUtil.GetBinding("UnreadNoificationsToDisplay", null, this.DataContext, enums.PropertyType.STRING));
                this.lblUnreadCount.SetBinding(Label.VisibilityProperty, CommonUtil.GetBinding("UnreadNotifications", intValueToVisibilityConverter, this.DataContext, enums.PropertyType.VISIBILITY));
                this.imgNotificationIcon.SetBinding(Image.SourceProperty, CommonUtil.GetBinding("UnreadNotifications", converterInstance, this.DataContext, enums.PropertyType.OBJECT));

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Method for popping up the notification
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowNotificationPopup(object sender, MouseButtonEventArgs e)
        {
            // The empty-state grid is shown only when the notification list has no items.
            if (NotificationItemsVM.Instance.Notifications.Count > 0)
            {
                NotificationItemsVM.Instance.GridNoNotificationsVisibility = false;
            }
            else
            {
                NotificationItemsVM.Instance.GridNoNotificationsVisibility = true;
            }
            // The popup always opens in list view, with the detailed view hidden.
            NotificationItemsVM.Instance.NotificationDetailedViewVisibility = false;
            // This caps the popup height to fit below the icon with a fixed 38-unit allowance; for
            // example, an 800-high window and a 32-high icon give 730.
            NotificationItemsVM.Instance.NotificationPopUpMaxHeight = Application.Current.MainWindow.ActualHeight - imgNotificationIcon.ActualHeight - 38;
            NotificationItemsVM.Instance.NotificationPopUpIsOpen = true;
            NotificationItemsVM.Instance.NotificationPopUpVisibility = true;
        }

        private void LibrarySection_CloseNotificationPopUp(object sender, EventArgs e)
        {
            //Close Notification here
            NotificationItemsVM.Instance.NotificationDetailedViewVisibility = false;
            NotificationItemsVM.Instance.NotificationPopUpIsOpen = false;
            NotificationItemsVM.Instance.NotificationPopUpVisibility = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            LibrarySection.CloseNotificationPopUp -= new EventHandler(LibrarySection_CloseNotificationPopUp);
        }
    }
}
