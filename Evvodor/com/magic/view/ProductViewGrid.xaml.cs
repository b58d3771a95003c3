/*
 * Hosts one product tile and adds or removes its inner Product view as the bound
 * ProductViewModel's Load flag changes. The first load fixes the tile size, subscribes to the view
 * model and binds visibility to its Visible property. Unload tears everything down, but only once
 * the view model has left ProductsViewModel.Instance.Products. A static scroll container is shared
 * by every tile and by ProductMenu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using MvvmFoundation.Wpf;
using evranex.com.magic.vm;
using evranex.com.magic.enums;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    public partial class ProductViewGrid : UserControl
    {
        #region members
        /// <summary>
        /// Set to null when the product list is empty and no sync is running.
        /// </summary>
        public static ExtendedScrollViewer ParentScrollContainer { get; set; }
		private ProductViewModel _objProductVM;
		private Product _objProductView;
        #endregion

        #region static members
        public static double MIN_WIDTH = 200;
        public static double HEIGHT = 290;
        #endregion

        #region constructor
        public ProductViewGrid()
        {
			InitializeComponent();
        }
        #endregion

        #region addon events
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unsubscribing first makes this setup run only once per control.
            this.Loaded -= UserControl_Loaded;
            MinWidth = MIN_WIDTH;
            Height = HEIGHT;

            // DataContext must already be a ProductViewModel here, or the cast throws.
            _objProductVM = (ProductViewModel)this.DataContext;
            _objProductVM.PropertyChanged += objProduct_PropertyChanged;

            if (_objProductVM.Load)
            {
                LoadProduct();
            }

            this.SetBinding(VisibilityProperty, CommonUtil.GetBinding("Visible", _objProductVM, PropertyType.VISIBILITY));
        }
        #endregion

        #region functions
        private void objProduct_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are lowered before matching, so only Load, in any casing, triggers work.
            switch (e.PropertyName.ToLower())
            {
                case "load":
                    if (_objProductVM.Load)
                    {
                        LoadProduct();
                    }
                    else
                    {
                        RemoveProduct();
                    }
                    break;
            }
        }

		private void LoadProduct()
		{
			// The Product view is created once and reused. The Parent check keeps it from being
			// added to the container twice.
			if (_objProductView == null)
			{
				_objProductView = new Product();
				_objProductView.DataContext = this.DataContext;
			}

			if (_objProductView.Parent == null)
			{
				GridViewContainer.Children.Add(_objProductView);	
			}		
		}

		private void RemoveProduct()
		{
			if (_objProductView != null && _objProductView.Parent != null)
			{
				GridViewContainer.Children.Remove(_objProductView);
			}		
		}

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            int intPosition = ProductsViewModel.Instance.Products.IndexOf(_objProductVM); 

            // -1 means the view model is no longer in the product list, so teardown runs.
            // Otherwise nothing is released.
            if(intPosition == -1)
            {
                _objProductVM.PropertyChanged -= objProduct_PropertyChanged;

                if (_objProductView != null)
                {
                    try
                    { 
                        // Errors from removing the view are ignored so disposal still happens.
                        GridViewContainer.Children.Remove(_objProductView); 
                    }
                    catch { }

                    _objProductView.Dispose();
                    _objProductView = null;
                }

                BindingOperations.ClearAllBindings(this);
                this.DataContext = null;
                this.Loaded -= UserControl_Loaded;
                this.Unloaded -= OnUnloaded;

                // For example, when the last product is removed while SyncFlag is false, the
                // shared container is released.
                if (ProductsViewModel.Instance.Products.Count == 0 && !HeaderPanelVM.Instance.SyncFlag)
                {
                    ParentScrollContainer = null;
                }

                _objProductVM = null;
            }
        }
        #endregion
    }
}
