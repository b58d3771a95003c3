/*
 * Code-behind for the notification popup: it turns back, action and close events into flag changes
 * on the shared NotificationItemsVM singleton, and scrolls the list by hand from touch drags. A
 * drag records its starting offset, each delta scrolls to that start minus the drag's total
 * vertical movement, and completion clamps the stored offset into the scrollable range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using evranex.com.magic.vm;
using System.Windows.Controls.Primitives;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for NotificationPopUp.xaml
    /// </summary>
    public partial class NotificationPopUp : UserControl
    {
        public static bool bManipulationFlag = false;
        /// <summary>
        /// Static, so every popup instance shares it; it holds the offset a drag starts from.
        /// </summary>
        private static double dVerticalOffSet = 0;
        private double dNewVerticalOffset;

        public NotificationPopUp() 
        {
            InitializeComponent();
            TxtNoNotifications.Text = evranex.Properties.Resources.NO_NOTIFICATION_MSG;
        }

        /// <summary>
        /// Back from a notification's detail to the list.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            NotificationItemsVM.Instance.NotificationDetailedViewVisibility = false;
        }

        private void OnActionTriggered(object sender, EventArgs e)
        {
            NotificationItemsVM.Instance.NotificationPopUpIsOpen = false;         
        }

        private void NotificationPopup_Closed(object sender, EventArgs e)
        {
            NotificationItemsVM.Instance.NotificationPopUpVisibility = false;
        }

        private void ScrollViewerNotifications_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Makes manipulation coordinates relative to this popup.
            e.ManipulationContainer = this;
            dVerticalOffSet = ScrollViewerNotifications.VerticalOffset;
            e.Handled = true;
        }

        private void ScrollViewerNotifications_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Starting at offset 100 and dragging down by 30 gives Translation.Y 30, so the list
            // scrolls to 70 and the content follows the finger.
            dNewVerticalOffset = dVerticalOffSet - e.CumulativeManipulation.Translation.Y;
            ScrollViewerNotifications.ScrollToVerticalOffset(dNewVerticalOffset);

            NotificationItemsVM.Instance.NotificationManipulation = true;    
        }

        private void ScrollViewerNotifications_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {           
            dVerticalOffSet = dNewVerticalOffset;

            // Clamps to 0 through ExtentHeight minus ViewportHeight; with extent 500 and viewport
            // 300, the cap is 200.
            if (dVerticalOffSet < 0)
            {
                dVerticalOffSet = 0;
            }
            else if (dVerticalOffSet > ScrollViewerNotifications.ExtentHeight - ScrollViewerNotifications.ViewportHeight)
            {
                dVerticalOffSet = ScrollViewerNotifications.ExtentHeight - ScrollViewerNotifications.ViewportHeight;
            }
        }
    }
}
