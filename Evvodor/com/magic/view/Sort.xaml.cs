/*
 * Code-behind for a sort control that, on load, places a pointer and a popup listing the shared
 * sorting items; ShowSortPopUp opens that popup.
 */
using evranex.com.magic.config;
using evranex.com.magic.vm;
using System.Windows;
namespace evranex.com.magic.view
{
    public partial class Sort
    {
        public Sort()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Point offset = new Point();
            Point point = new Point();

            // The pointer's right margin is 44 when the filter is visible, else 25.
            double dPointerMargin = 44;
            if (!ComponentVisibilityManager.Instance.FilterVisibility)
            {
                dPointerMargin = 25;
            }
            pointer.Margin = new Thickness(0, 0, dPointerMargin, 0);
            // The rectangle runs from one popup width left of the control to its bottom edge, so a
            // 200-wide popup spans x = -200 to 0.
            offset.X = SortPopup.Width * -1;
            point.Y = this.ActualHeight;
            Rect rect = new Rect(offset, point);
            SortPopup.PlacementRectangle = rect;
            NotificationsItemsControl.ItemsSource = SortingVM.Instance.Items;
        }

        public void ShowSortPopUp()
        {
            SortPopup.IsOpen = true;
        }
    }
}
