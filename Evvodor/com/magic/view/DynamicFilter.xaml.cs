/*
 * Hosts the filter popup. The constructor subscribes to populate and dispose events on the
 * FiltersViewModel singleton. The first Loaded places and sizes the popup and binds its list to
 * Filters on MainViewModel.FiltersVM. A populate event opens the popup, scrolls it to the top and
 * raises the static CloseOpenedPopUps. A dispose event raises the static Dispose and, unless
 * HeaderPanelVM's SyncFlag is set, unsubscribes from the singleton.
 */
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using evranex.com.utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;



namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for DynamicFilter.xaml
    /// </summary>
    public partial class DynamicFilter : UserControl
    {
        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded, because Loaded can fire again whenever
        /// the control re-enters the visual tree.
        /// </summary>
        bool _bLoaded = false;
        List<ChildFilter> _lstChildFilter;

        /// <summary>
        /// Both events are static, so all instances share one subscriber list, and subscribers stay
        /// attached independently of any instance.
        /// </summary>
        public static event EventHandler CloseOpenedPopUps;

        public static event System.EventHandler Dispose;


        public DynamicFilter()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            _lstChildFilter = new List<ChildFilter>();
            // Subscribed once per instance; the only removal is in DisposeView.
            FiltersViewModel.Instance.DisposeFilterView += DisposeView;
            FiltersViewModel.Instance.PopulateFilterView += new EventHandler(PopulateView);            
        }

        void PopulateView(object sender, EventArgs e)
        {
            ShowFilterPopUp();
            // Resets the scroll so a reopened list starts at its first filter.
            GrdScrollViewer.ScrollToTop();
            if (CloseOpenedPopUps != null)
                CloseOpenedPopUps(this, new System.EventArgs());
        }

        void DisposeView(object sender, EventArgs e)
        {
            if (Dispose != null)
                Dispose(this, new System.EventArgs());
            // While SyncFlag is set, the subscriptions stay in place so this instance keeps
            // reacting to later populate and dispose events.
            if (!HeaderPanelVM.Instance.SyncFlag)
            {
                FiltersViewModel.Instance.DisposeFilterView -= DisposeView;
                FiltersViewModel.Instance.PopulateFilterView -= PopulateView;
            }
        }

        /// <summary>
        /// After the current layout cycle has completed and the UserControl's content has been rendered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_bLoaded)
            {
                Point point = new Point();
                Point pointSize = new Point();

                // Rect(Point, Point) encloses both points, (-300,0) and (0,0), which gives a
                // rectangle 300 wide and 0 high that lies to the left of the placement origin.
                point.X = -300;
                pointSize.Y = 0;

                Rect rect = new Rect(point, pointSize);
                DynamicFilterPopUp.PlacementRectangle = rect;
                setBindingToView(GrdViewItemsControl);
                LblNoFilter.Content = Properties.Resources.NO_FILTER_AVAILABLE;

                // This is a static property, so every ChildFilter shares this scroll viewer.
                ChildFilter.ParentScrollContainer = GrdScrollViewer;
                DynamicFilterPopUp.Width = 320;
                DynamicFilterPopUp.MinHeight = 135;
                DynamicFilterPopUp.MaxHeight = 500;
                _bLoaded = true;
            }
        }

        /// <summary>
        /// Set binding for the filters list
        /// </summary>
        /// <param name="objElement">ItemsControl on which binding to use</param>
        private void setBindingToView(ItemsControl objElement)
        {
            FiltersViewModel oFilters = MainViewModel.Instance.FiltersVM;
            Binding objBinding = CommonUtil.GetBinding("Filters", oFilters, PropertyType.OBJECT);
            objElement.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, objBinding);
        }

        public void ShowFilterPopUp()
        {
            DynamicFilterPopUp.IsOpen = true;
        }

    }//end of class
}//end of namespace
