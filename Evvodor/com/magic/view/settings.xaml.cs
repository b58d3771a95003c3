/*
 * Drives the settings popup of the product list. Loaded places the pointer and the popup,
 * ShowSettingPopup picks rows from the current product mode and user type, and row clicks switch
 * modes, select or deselect products, or archive them. Leaving select mode goes through
 * ClosePopup, which sets the mode on the shared ProductsViewModel, raises a static event naming
 * the toggle-button style, and closes the popup. The _bSelectAll flag and the select-all label are
 * updated together by clicks and by selection changes.
 */
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Static, so listeners hear changes from any Settings instance; the sender passed is the
        /// style name string, not the control.
        /// </summary>
        public static event EventHandler SettingToggleButtonStyleChanged;
        /// <summary>
        /// Whether the select-all row currently offers deselection; change it only through
        /// SetSelectDelectAllButtonState so the label stays in step.
        /// </summary>
        bool _bSelectAll = false;

        public Settings()
        {
            InitializeComponent();
            // Each construction overwrites Instance, so it refers to the most recently created
            // Settings.
            Instance = this;

            // These event sources keep this control reachable until UserControl_Unloaded detaches
            // the handlers.
            ProductViewModel.ProductSelectionChanged += ProductSelectionChanged;
            MainViewModel.Instance.LoginManager.OnLogout += OnLogout;
        }

        public static Settings Instance { get; private set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Point objSettingPopupHorizontalOffset = new Point();
            Point objSettingPopupVerticalOffset = new Point();

            // Right margin of the pointer: 67 when filter and sorting are both visible, 48 when
            // exactly one is, and 25 when neither is.
            double dPointerMargin = 67;

            bool bFilterOrSortVisible = ComponentVisibilityManager.Instance.FilterVisibility || ComponentVisibilityManager.Instance.SortingVisibility;

            if(!ComponentVisibilityManager.Instance.FilterVisibility || !ComponentVisibilityManager.Instance.SortingVisibility)
            {
                if(bFilterOrSortVisible)
                {
                    dPointerMargin = 48;
                }
                else if(!bFilterOrSortVisible)
                {
                    dPointerMargin = 25;
                }
            }

            pointer.Margin = new Thickness(0, 0, dPointerMargin, 0);

            // The two points span a rectangle from (-Width, 0) to (0, ActualHeight); with a popup
            // width of 200 and a height of 30, it sits at (-200, 0) with size 200 x 30.
            objSettingPopupHorizontalOffset.X = SettingPopup.Width * -1;
            objSettingPopupVerticalOffset.Y = ActualHeight;
            
            Rect objSettingPopupPosition = new Rect(objSettingPopupHorizontalOffset, objSettingPopupVerticalOffset);
            SettingPopup.PlacementRectangle = objSettingPopupPosition;
        }

        public void ShowSettingPopup()
        {
            ProductsViewModel viewModel = ProductsViewModel.Instance;
            bool bSelect = false;

            if(viewModel.Mode == ProductMode.SELECT)
            {
               bSelect = true;
            }

            SelectMultipleRow.Visible = !bSelect;
            SelectAllRow.Visible = bSelect;
            // Archiving is offered only in select mode and never to anonymous users.
            ArchiveRow.Visible = LoginVM.Instance.UserInfo.Type != UserType.ANONYMOUS ? bSelect : false;
            
            MoveToCollectionsRow.Visible = false;
            BackToSettingsRow.Visible = bSelect;

            SettingPopup.IsOpen = true;
        }

        void SetToSelectMode(object sender, MouseButtonEventArgs e)
        {
            ClosePopup(ProductMode.SELECT, "ToggleButtonBackToSelect");            
        }

        void RemoveSelectMode(object sender, MouseButtonEventArgs e)
        {
            ResetAndClosePopup();
            ProductsViewModel.Instance.DeselectAll();
        }

        void ArchiveSelectedProducts(object sender, MouseButtonEventArgs e)
        {
            ResetAndClosePopup();
            ArchiveVM.Instance.ArchiveClick.Execute(null);
        }

        void SelectDeselectAllClicked(object sender, MouseButtonEventArgs e)
        {
            // The flag is flipped first, so its new value decides whether every product is
            // selected or deselected.
            SetSelectDelectAllButtonState(!_bSelectAll);
            
            if (_bSelectAll)
            {
                ProductsViewModel.Instance.SelectAll();
                return;
            }

            ProductsViewModel.Instance.DeselectAll();
        }

        void MoveToCollectionClicked(object sender, MouseButtonEventArgs e)
        {            
        }

        void ProductSelectionChanged(object sender, EventArgs e)
        {  
            // The count is redone on every change, and the label switches to deselect when it
            // equals the product total; an empty list counts as all selected, since zero equals
            // zero.
            int iSelectedCount = 0;
            foreach (ProductViewModel product in ProductsViewModel.Instance.Products)
            {
                if (product.Selected)
                {
                    iSelectedCount++;
                }
            }

            SetSelectDelectAllButtonState(iSelectedCount == ProductsViewModel.Instance.Products.Count);
        }
        
        void ResetAndClosePopup()
        {
            // Returns to download-and-launch mode with the select toggle style and clears the
            // select-all state.
            ClosePopup(ProductMode.DOWNLOAD_AND_LAUNCH, "ToggleButtonSelect");
            SetSelectDelectAllButtonState(false);
        }

        void ClosePopup(ProductMode objMode, string strToggleButtonStyle)
        {
            // The mode is set before the event is raised, so listeners that read it get the new
            // mode.
            ProductsViewModel.Instance.SetToMode(objMode);

            EventHandler handler = SettingToggleButtonStyleChanged;

            if (handler != null)
            {
                handler(strToggleButtonStyle, null);
            }

            SettingPopup.IsOpen = false;
        }

        public void SetSelectDelectAllButtonState(bool bAllItemsSelected)
        {
            _bSelectAll = bAllItemsSelected;
            
            if (_bSelectAll)
            {
                SelectDeselectAll.Text = Properties.Resources.DESELECT_ALL_TEXT;
                return;
            }

            SelectDeselectAll.Text = Properties.Resources.SELECT_ALL_TEXT;
        }

        void OnLogout(object sender, EventArgs e)
        {
            ResetAndClosePopup();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.LoginManager.OnLogout -= OnLogout;
            ProductViewModel.ProductSelectionChanged -= ProductSelectionChanged;
            this.Loaded -= new RoutedEventHandler(UserControl_Loaded);
            this.Unloaded -= new RoutedEventHandler(UserControl_Unloaded);
            SelectMultipleGrid.MouseUp -= new MouseButtonEventHandler(SetToSelectMode);
            SelectDeselectAllGrid.MouseUp -= new MouseButtonEventHandler(SelectDeselectAllClicked);
            ArchiveGrid.MouseUp -= new MouseButtonEventHandler(ArchiveSelectedProducts);
            MoveToCollGrid.MouseUp -= new MouseButtonEventHandler(MoveToCollectionClicked);
            RemoveSelectionModeGrid.MouseUp -= new MouseButtonEventHandler(RemoveSelectMode);

            this.Resources.Clear();
            BindingOperations.ClearAllBindings(this);
            DataContext = null;
        }
    }
}
