/*
 * Drives the library screen. Once loaded, it sets the visibility of the filter, sort and settings
 * buttons by user type and component flags and places their popups, and after a 100 ms timer it
 * binds the product grid and tells the user manager to prepare the view. Filter rows are bound one
 * per ChildFilter event through a static counter, and the filter scroller appears two seconds
 * after the last one. Tile width and shelf height are recomputed from the panel width when
 * products are added or the size changes, and the resulting tiles per row decide which products
 * ScrollProducts loads as the grid scrolls. Touch gestures scroll both viewers by hand and close
 * open popups, including ones elsewhere reached through static events, and unloading removes the
 * handlers, bindings and references set up here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evranex.com.utils;
using evranex.com.magic.vm;
using evranex.com.magic.config;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using evranex.com.magic.view;
using evranex.com.magic.enums;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Data;
using evranex.com.magic.converter;


namespace evranex.com.magic.view
{
	/// <summary>
	/// Interaction logic for LibrarySection.xaml
	/// </summary>
	public partial class LibrarySection : UserControl
	{
		/// <summary>
		/// Raised by CloseOpenedPopUps with a null sender and null arguments, so subscribers must
		/// not rely on either; being static, one raise reaches subscribers regardless of which
		/// LibrarySection instance raised it.
		/// </summary>
		public static event EventHandler CloseProductMenuPopUp;
		public static event EventHandler CloseUserLogOutPopUp;
		public static event EventHandler CloseNotificationPopUp;
		#region Member Variables

		/// <summary>
		/// Index of the next filter to bind in setScrollableFilterItemBindingToView; static, so all
		/// instances share it, and it is reset to 0 on Loaded, on Unloaded and when HeaderPanelVM
		/// raises ResetFilterViewCount.
		/// </summary>
		private static int iFilterVM = 0;
		private static int iFilterButtonVM = 0;
		private ProductsViewModel _objProductsVM;
		private WrapPanel _objPanel;
		/// <summary>
		/// Tiles that have loaded and not been dropped by OnProductViewGridUnload;
		/// UpdateShelfHeight pushes the computed width to each of them.
		/// </summary>
		private List<ProductViewGrid> _objList;
		/// <summary>
		/// Tiles that fit in one row, set by UpdateShelfHeight; 0 means the panel is too narrow for
		/// one tile and makes the scroll handler return at once.
		/// </summary>
		private int _iNoOfThumbnailsInEachRow;
		/// <summary>
		/// Offsets computed by the latest manipulation delta; they become the stored static offsets
		/// when the gesture completes.
		/// </summary>
		private double dNewVerticalOffset;
		private double dNewHorizontalOffset;
		/// <summary>
		/// Offsets at the end of the last gesture, the base each delta subtracts its cumulative
		/// translation from; static, so shared by all instances.
		/// </summary>
		private static double dVerticalOffSet;
		private static double dHorizontalOffSet;
		private MultiBinding multiBinding;
		#endregion

		#region Constructor
		/// <summary>
		/// Subscribes to static events of other classes; those events hold this instance through
		/// its handlers, so UserControl_Unloaded removes each subscription again.
		/// </summary>
		public LibrarySection()
		{
			this.InitializeComponent();
			_objList = new List<ProductViewGrid>();
			Settings.SettingToggleButtonStyleChanged += new EventHandler(Settings_SettingToggleButtonStyleChanged);
			StudentsAssignmentsSection.CloseOpenedPopUps += new EventHandler(OnCloseOpenedPopUps);
			AssignmentsView.CloseOpenedPopUps += new EventHandler(OnCloseOpenedPopUps);
			DynamicFilter.CloseOpenedPopUps += new EventHandler(OnCloseOpenedPopUps);
			HeaderPanelVM.Instance.ResetFilterViewCount += new EventHandler(Instance_ResetFilterViewCount);
			MultiLanguagePopUp.SetMultiLanguagePopUpMargin += new EventHandler(SetMultiLanguagePopUpMargin);
		}

		/// <summary>
		/// Makes the next ChildFilter event bind from the first ScrollableFilterItemsControl again.
		/// </summary>
		private void Instance_ResetFilterViewCount(object sender, EventArgs e)
		{
			iFilterVM = 0;
		}

		#endregion

		#region Events

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				iFilterVM = 0;
				// Detaching the handler makes the setup below run once per instance even if the
				// control is loaded again.
				this.Loaded -= new RoutedEventHandler(UserControl_Loaded);
				// If the DataContext is not a MainViewModel this throws, and the empty catch skips
				// every later step, so no popups, timer or scroll handling get set up.
				_objProductsVM = (this.DataContext as MainViewModel).ProductsVM;

				BoolToVisibilityConverter visibilityConverter = new BoolToVisibilityConverter();
				visibilityConverter.Value_False = System.Windows.Visibility.Collapsed;
				// The filter and settings buttons follow their ComponentVisibilityManager flags.
				FilterToggleButton.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("FilterVisibility", visibilityConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
				SettingToggleButton.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("SettingVisibility", visibilityConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
				// PUBLISHER hides both Settings and Sort. LEARNER hides Settings and binds Sort
				// to SortingVisibility. Every other type keeps Settings and binds Sort the same
				// way.
				switch (LoginVM.Instance.UserInfo.Type)
				{
					case UserType.PUBLISHER:
						SettingToggleButton.Visibility = System.Windows.Visibility.Collapsed;
						SortToggleButton.Visibility = System.Windows.Visibility.Collapsed;
						break;
					case UserType.LEARNER:
						SettingToggleButton.Visibility = System.Windows.Visibility.Collapsed;
						SortToggleButton.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("SortingVisibility", visibilityConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
						break;
					default:
						SortToggleButton.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("SortingVisibility", visibilityConverter, ComponentVisibilityManager.Instance, PropertyType.VISIBILITY));
						break;
				}

				//For setting the Sort popup open at the right of the toggarbutton
				SortPopUp.Margin = (FilterToggleButton.Visibility == System.Windows.Visibility.Collapsed) ? SortPopUp.Margin = new Thickness(0, SortToggleButton.Height + 10, 0, 0) : new Thickness(0, SortToggleButton.Height + 10, FilterToggleButton.Width, 0);

				#region Setting the Margin for Setting PopUp
				//if both filter and sort button visible
				if (FilterToggleButton.Visibility == System.Windows.Visibility.Visible && SortToggleButton.Visibility == System.Windows.Visibility.Visible)
				{
					// The right margin is the combined width of the visible buttons less a few
					// pixels; with Filter and Sort both 40 wide it is 77. The checks read the
					// visibility the bindings above have just applied.
					SettingsPopUp.Margin = new Thickness(0, SettingToggleButton.Height + 10, (FilterToggleButton.Width + SortToggleButton.Width) - 3, 0);
				}
				//if sort button visible and filter is  collapsed 
				else if (FilterToggleButton.Visibility == System.Windows.Visibility.Collapsed && SortToggleButton.Visibility == System.Windows.Visibility.Visible)
				{
					SettingsPopUp.Margin = new Thickness(0, SettingToggleButton.Height + 10, (SortToggleButton.Width) - 3, 0);
				}
				//if filter button visible and sort button is  collapsed
				else if (FilterToggleButton.Visibility == System.Windows.Visibility.Visible && SortToggleButton.Visibility == System.Windows.Visibility.Collapsed)
				{
					SettingsPopUp.Margin = new Thickness(0, SettingToggleButton.Height + 10, (FilterToggleButton.Width) - 4, 0);
				}
				else
				{
					// Neither button is visible, so the popup keeps only its top offset below the
					// settings button.
					SettingsPopUp.Margin = new Thickness(0, SettingToggleButton.Height + 10, 0, 0);
				}
				#endregion

				// One-shot timer: the grid binding and view preparation run on the dispatcher
				// about 100 ms after this handler returns, in TimerPrepareGridView_Tick.
				DispatcherTimer timer = new DispatcherTimer();
				timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
				timer.Tick += TimerPrepareGridView_Tick;
				timer.Start();

				// Popup Closed events uncheck the matching toggle buttons, keeping them in step
				// with popups that close by themselves or through CloseOpenedPopUps.
				DynamicFilterPopUp.DataContext = MainViewModel.Instance;
				DynamicFilterPopUp.DynamicFilterPopUp.Closed += new EventHandler(FilterPopUp_Closed);
				SortPopUp.SortPopup.Closed += new EventHandler(SortPopup_Closed);
				SettingsPopUp.SettingPopup.Closed += new EventHandler(SettingPopup_Closed);
				FilterToggleButton.Click += new RoutedEventHandler(FilterToggleButton_Click);
				FilterToggleButton.MouseEnter += new MouseEventHandler(FilterToggleButton_MouseEnter);
				FilterToggleButton.MouseLeave += new MouseEventHandler(FilterToggleButton_MouseLeave);

				// Each raise binds one more filter row; see setScrollableFilterItemBindingToView.
				ChildFilter.ScrollableFilterItemBindingToView += new EventHandler(setScrollableFilterItemBindingToView);

				// Static, so every ProductViewGrid refers to the scroll viewer of the most
				// recently loaded LibrarySection.
				ProductViewGrid.ParentScrollContainer = GridScrollViewer;
				// Scrolling loads the tiles of the rows in view (ScrollProducts).
				GridScrollViewer.ScrollChanged += new ScrollChangedEventHandler(GridScrollViewer_ScrollChanged);
				// Each ProductsAdded recomputes tile width and shelf height through
				// UpdateShelfHeight.
				MainViewModel.Instance.BaseUserManager.ProductsAdded += new EventHandler(BaseUserManager_ProductsAdded);
				LblNoContent.Content = Properties.Resources.NO_CONTENT_AVAILABLE;
			}
			catch (Exception)
			{ }
		}

		private void TimerPrepareGridView_Tick(object sender, EventArgs e)
		{
			// Stopping and detaching makes this tick run once; the items source is bound to
			// Products before the user manager prepares the view and reports the library loaded.
			DispatcherTimer objTimer = (DispatcherTimer)sender;
			objTimer.Stop();
			objTimer.Tick -= TimerPrepareGridView_Tick;
			setBindingToView(GridViewItemsControl);
			MainViewModel.Instance.BaseUserManager.PrepareView();
			MainViewModel.Instance.BaseUserManager.LibraryLoaded();
		}

		/// <summary>
		/// Called once per filter: with n filters, n calls bind filters 0 to n-1 to
		/// ScrollableFilterItemsControl1 to n in turn, and further calls return at the check below.
		/// Filters from index 20 on match no branch, but the counter still advances, so the final
		/// timer still starts.
		/// </summary>
		private void setScrollableFilterItemBindingToView(object sender, EventArgs e)
		{
			//Uses ChildFilter to set first epredicates(not end users)
			if (MainViewModel.Instance.FiltersVM.Filters.Count <= iFilterVM)
				return;
			// The branches below test the index of this filter; it is counted after them.
			FilterViewModel objVm = MainViewModel.Instance.FiltersVM.Filters[iFilterVM];
			// Binds to the FilterButtons property of that filter view model.
			Binding objBinding = CommonUtil.GetBinding("FilterButtons", objVm, PropertyType.OBJECT);

			if (iFilterVM == 0)
			{
				// The scroller stays hidden while rows are bound; MakeFilterScrollerVisible shows
				// it after all filters are bound.
				FilterScrollViewer.Visibility = Visibility.Hidden;
				ScrollableFilterItemsControl1.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			}
			else if (iFilterVM == 1)
				ScrollableFilterItemsControl2.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 2)
				ScrollableFilterItemsControl3.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 3)
				ScrollableFilterItemsControl4.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 4)
				ScrollableFilterItemsControl5.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 5)
				ScrollableFilterItemsControl6.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 6)
				ScrollableFilterItemsControl7.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 7)
				ScrollableFilterItemsControl8.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 8)
				ScrollableFilterItemsControl9.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 9)
				ScrollableFilterItemsControl10.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 10)
				ScrollableFilterItemsControl11.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 11)
				ScrollableFilterItemsControl12.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 12)
				ScrollableFilterItemsControl13.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 13)
				ScrollableFilterItemsControl14.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 14)
				ScrollableFilterItemsControl15.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 15)
				ScrollableFilterItemsControl16.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 16)
				ScrollableFilterItemsControl17.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 17)
				ScrollableFilterItemsControl18.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 18)
				ScrollableFilterItemsControl19.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			else if (iFilterVM == 19)
				ScrollableFilterItemsControl20.SetBinding(ItemsControl.ItemsSourceProperty, objBinding);
			iFilterVM++;

			// Only the call that binds the last filter starts the two-second timer; after a
			// counter reset, rebinding the filters starts it again.
			if (iFilterVM == MainViewModel.Instance.FiltersVM.Filters.Count)
			{
				DispatcherTimer timer = new DispatcherTimer();
				timer.Interval = new TimeSpan(0, 0, 2);
				timer.Tick += MakeFilterScrollerVisible;
				timer.Start();
			}
		}

		private void MakeFilterScrollerVisible(object sender, EventArgs e)
		{
			// One-shot: stopped and detached on its first tick.
			DispatcherTimer objTimer = (DispatcherTimer)sender;
			objTimer.Stop();
			objTimer.Tick -= MakeFilterScrollerVisible;
			FilterScrollViewer.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Reads ProductsVM from MainViewModel.Instance rather than from this control's
		/// DataContext.
		/// </summary>
		private void setBindingToView(ItemsControl objElement)
		{
			ProductsViewModel objVm = MainViewModel.Instance.ProductsVM;
			objElement.SetBinding(ItemsControl.ItemsSourceProperty, CommonUtil.GetBinding("Products", objVm, PropertyType.OBJECT));
		}

		/// <summary>
		/// Opens the filter popup and keeps the button checked; FilterPopUp_Closed unchecks it.
		/// </summary>
		private void FilterToggleButton_Click(object sender, EventArgs e)
		{
			DynamicFilterPopUp.ShowFilterPopUp();
			FilterToggleButton.IsChecked = true;
		}
		private void FilterPopUp_Closed(object sender, EventArgs e)
		{
			FilterToggleButton.IsChecked = false;
		}
		/// <summary>
		/// Hover checks the button and leaving unchecks it, even while the popup is open.
		/// </summary>
		private void FilterToggleButton_MouseEnter(object senter, MouseEventArgs e)
		{
			FilterToggleButton.IsChecked = true;
		}
		private void FilterToggleButton_MouseLeave(object senter, MouseEventArgs e)
		{
			FilterToggleButton.IsChecked = false;
		}

		/// <summary>
		/// Keeps the shelf panel so UpdateShelfHeight can measure it; until this runs _objPanel is
		/// null and OnSizeChanged skips the update.
		/// </summary>
		private void WrapPanel_Loaded(object sender, RoutedEventArgs e)
		{
			_objPanel = (WrapPanel)sender;
		}
		private void BaseUserManager_ProductsAdded(object sender, EventArgs e)
		{
			UpdateShelfHeight();
		}
		/// <summary>
		/// Recomputes tile width from the panel width each time, starting again from 200. Example:
		/// ActualWidth 1112 gives 1100 usable, floor(1100/200) = 5 tiles per row, 1000 used, 100 +
		/// 10 = 110 left, 22 extra each, so MIN_WIDTH becomes 222; with 23 products the shelf gets
		/// ceil(23/5) = 5 rows and MaxHeight 5 × HEIGHT.
		/// </summary>
		private void UpdateShelfHeight()
		{
			//Initialy maintains FIXED dimensions
			ProductViewGrid.MIN_WIDTH = 200;
			double panelActualWidth = (_objPanel.ActualWidth - 12);
			double productsRowsLoadCapacity = panelActualWidth / ProductViewGrid.MIN_WIDTH;
			int productsRowsLoadCount = Convert.ToInt32(Math.Floor(productsRowsLoadCapacity));
			// A usable width under 200 fits no tile: the row count becomes 0, which turns off
			// scroll loading, and MaxHeight and tile widths stay as they were, though MIN_WIDTH is
			// already back at 200.
			if (productsRowsLoadCount < 1)
			{
				_iNoOfThumbnailsInEachRow = 0;
				return;
			}
			_iNoOfThumbnailsInEachRow = productsRowsLoadCount;

			double occupiedRemainingWidth = (productsRowsLoadCount * ProductViewGrid.MIN_WIDTH);//Calculating the actual filled remainder of those fixed sizes
			double remainedWidth = (panelActualWidth - occupiedRemainingWidth) + 10;//Calculating the bigger left-overs
			double extraSplitSpacePerContentControl = remainedWidth / productsRowsLoadCount;
			ProductViewGrid.MIN_WIDTH += extraSplitSpacePerContentControl;//Adding left-overs to the fixed dimenstions to maintain the better panel fit
			int totalAvailableCapacityForRows = Convert.ToInt32(Math.Ceiling((double)MainViewModel.Instance.ProductsVM.Products.Count / (double)productsRowsLoadCount));
			_objPanel.MaxHeight = totalAvailableCapacityForRows * ProductViewGrid.HEIGHT;

			// Only tiles already in _objList are updated here.
			foreach (ProductViewGrid item in _objList)
			{
				item.MinWidth = ProductViewGrid.MIN_WIDTH;
			}
			// For accounts that are not PUBLISHER, the persistent-login flag is cleared after
			// the first shelf layout.
			if (!MainViewModel.Instance.LoginManager.UserInfo.Type.Equals(UserType.PUBLISHER) && CommonUtil._bPersistentLogIn)
			{
				CommonUtil._bPersistentLogIn = false;
			}
		}
		/// <summary>
		/// Size changes before WrapPanel_Loaded or after UserControl_Unloaded find _objPanel null
		/// and do nothing.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (_objPanel != null)
			{
				UpdateShelfHeight();
			}
		}
		/// <summary>
		/// Collects each tile once: the Loaded handler is detached so a tile that loads again is
		/// not added twice.
		/// </summary>
		private void ProductViewGrid_Loaded(object sender, RoutedEventArgs e)
		{
			ProductViewGrid objVisualGrid = (ProductViewGrid)sender;
			objVisualGrid.Loaded -= new RoutedEventHandler(ProductViewGrid_Loaded);
			_objList.Add(objVisualGrid);
		}
		/// <summary>
		/// Works out which products to load for the rows in view, from one row above the top
		/// visible row to five rows past the viewport. Example with tile height 300, 4 tiles per
		/// row, offset 1250 and viewport 700: floor(1250/300) = 4 rows, 16 products, less one row
		/// gives start 12; ceil(700/300) + 5 = 8 rows, 32 products, so ScrollProducts(12, 44).
		/// </summary>
		private void GridScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Horizontal-only changes and a panel too narrow for one tile skip loading.
			if (e.VerticalChange == 0 || _iNoOfThumbnailsInEachRow == 0)
				return;

			//height of each ProductViewGrid. This height is FIXED.
			int iCalculatedHeightOfAProduct = Convert.ToInt32(ProductViewGrid.HEIGHT);

			//calculating the number of losded products rows present in scroll viewer
			int iTotalNumberOfLoadedProductRows = (int)(Math.Floor((decimal)Convert.ToInt32(e.VerticalOffset) / iCalculatedHeightOfAProduct)) * _iNoOfThumbnailsInEachRow;

			//taking previous row from the currently loaded row(Giving a limit to TOP).
			iTotalNumberOfLoadedProductRows = iTotalNumberOfLoadedProductRows - _iNoOfThumbnailsInEachRow;

			//setting TOP limit
			iTotalNumberOfLoadedProductRows = iTotalNumberOfLoadedProductRows < 0 ? 0 : iTotalNumberOfLoadedProductRows;

			//setting max index of products to load
			int iMaximumNumberOfProductRowsToLoad = Convert.ToInt32((Math.Ceiling((decimal)Convert.ToInt32(e.ViewportHeight) / iCalculatedHeightOfAProduct) + 5) * _iNoOfThumbnailsInEachRow) + iTotalNumberOfLoadedProductRows;

			// The second argument is start plus count, an end position rather than a count;
			// offsets are rounded to whole pixels by Convert.ToInt32 before division.
			_objProductsVM.ScrollProducts(iTotalNumberOfLoadedProductRows, iMaximumNumberOfProductRowsToLoad);
		}
		/// <summary>
		/// Drops a tile from _objList only when its view model is no longer in
		/// ProductsViewModel.Instance.Products; tiles unloaded while their product is still listed
		/// stay tracked. Any exception, such as a DataContext that is not a ProductViewModel, is
		/// ignored.
		/// </summary>
		private void OnProductViewGridUnload(object sender, RoutedEventArgs e)
		{
			try
			{
				ProductViewGrid objVisualGrid = (ProductViewGrid)sender;
				if (ProductsViewModel.Instance.Products.IndexOf((ProductViewModel)objVisualGrid.DataContext) == -1)
				{
					objVisualGrid.Loaded -= new RoutedEventHandler(ProductViewGrid_Loaded);
					objVisualGrid.Unloaded -= new RoutedEventHandler(OnProductViewGridUnload);
					_objList.Remove(objVisualGrid);
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Undoes the setup: resets the shared filter counter, removes handlers from static and
		/// instance events, clears the bindings set in code, and drops references so the control
		/// and its view models can be released.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			iFilterVM = 0;
			Settings.SettingToggleButtonStyleChanged -= new EventHandler(Settings_SettingToggleButtonStyleChanged);
			StudentsAssignmentsSection.CloseOpenedPopUps -= new EventHandler(OnCloseOpenedPopUps);
			AssignmentsView.CloseOpenedPopUps -= new EventHandler(OnCloseOpenedPopUps);
			DynamicFilter.CloseOpenedPopUps -= new EventHandler(OnCloseOpenedPopUps);
			HeaderPanelVM.Instance.ResetFilterViewCount -= new EventHandler(Instance_ResetFilterViewCount);
			MultiLanguagePopUp.SetMultiLanguagePopUpMargin -= new EventHandler(SetMultiLanguagePopUpMargin);
			this.Loaded -= new RoutedEventHandler(UserControl_Loaded);
			this.SizeChanged -= new SizeChangedEventHandler(OnSizeChanged);
			this.Unloaded -= new RoutedEventHandler(UserControl_Unloaded);
			FilterToggleButton.Click -= new RoutedEventHandler(FilterToggleButton_Click);
			FilterToggleButton.MouseEnter -= new MouseEventHandler(FilterToggleButton_MouseEnter);
			FilterToggleButton.MouseLeave -= new MouseEventHandler(FilterToggleButton_MouseLeave);
			ChildFilter.ScrollableFilterItemBindingToView -= new EventHandler(setScrollableFilterItemBindingToView);
			DynamicFilterPopUp.DynamicFilterPopUp.Closed -= new EventHandler(FilterPopUp_Closed);
			GridScrollViewer.ScrollChanged -= new ScrollChangedEventHandler(GridScrollViewer_ScrollChanged);
			MainViewModel.Instance.BaseUserManager.ProductsAdded -= new EventHandler(BaseUserManager_ProductsAdded);

			BindingOperations.ClearAllBindings(SortToggleButton);
			BindingOperations.ClearAllBindings(LblNoContent);
			BindingOperations.ClearAllBindings(SettingToggleButton);
			BindingOperations.ClearAllBindings(GridScrollViewer);
			BindingOperations.ClearAllBindings(FilterToggleButton);
			BindingOperations.ClearAllBindings(GridViewItemsControl);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl1);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl2);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl3);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl4);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl5);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl6);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl7);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl8);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl9);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl10);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl11);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl12);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl13);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl14);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl15);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl16);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl17);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl18);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl19);
			BindingOperations.ClearAllBindings(ScrollableFilterItemsControl20);


			SortPopUp.DataContext = null;
			this.DataContext = null;
			this._objProductsVM = null;
			_objPanel = null;
			_objList = null;
			this.Resources.Clear();

			ControlsGrid.Children.Remove(DynamicFilterPopUp);
			DynamicFilterPopUp = null;

		}
		/// <summary>
		/// Detaches the panel's own handlers, so a reload of this panel does not run
		/// WrapPanel_Loaded again.
		/// </summary>
		private void WrapPanel_Unloaded(object sender, RoutedEventArgs e)
		{
			WrapPanel objPanel = (WrapPanel)sender;
			objPanel.Loaded -= WrapPanel_Loaded;
			objPanel.Unloaded -= WrapPanel_Unloaded;
		}

		/// <summary>
		/// This function closes all the pop Ups excluding Profile PopUp which closes by itself,by a touch on screen
		/// </summary>
		private void CloseOpenedPopUps()
		{
			try
			{
				DynamicFilterPopUp.DynamicFilterPopUp.IsOpen = false;
				SortPopUp.SortPopup.IsOpen = false;
				SettingsPopUp.SettingPopup.IsOpen = false;
				// The static events are null when nothing subscribes, hence the checks; they let
				// popups owned outside this control be closed from here.
				if (LibrarySection.CloseProductMenuPopUp != null)
				{
					LibrarySection.CloseProductMenuPopUp(null, null);
				}
				if (LibrarySection.CloseUserLogOutPopUp != null)
				{
					LibrarySection.CloseUserLogOutPopUp(null, null);
				}
				if (LibrarySection.CloseNotificationPopUp != null)
				{
					LibrarySection.CloseNotificationPopUp(null, null);
				}
			}
			catch { }
		}

		/// <summary>
		/// This function closes all the pop Ups excluding Profile PopUp which closes by itself,by a touch on screen
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnCloseOpenedPopUps(object sender, EventArgs e)
		{
			// Handler for the CloseOpenedPopUps events of StudentsAssignmentsSection,
			// AssignmentsView and DynamicFilter.
			CloseOpenedPopUps();
		}

		#region Manipulations
		/// <summary>
		/// Setting this control as container makes the translations relative to it; marking the
		/// event handled and closing popups means any touch on the grid dismisses the open popups.
		/// </summary>
		private void GridScrollViewer_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			e.ManipulationContainer = this;
			e.Handled = true;
			CloseOpenedPopUps();
		}
		/// <summary>
		/// Scrolls by hand from the offset stored at the last gesture end: a start of 400 and a
		/// drag up of 150 (Y = -150) gives 550.
		/// </summary>
		private void GridScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			dNewVerticalOffset = dVerticalOffSet - e.CumulativeManipulation.Translation.Y;
			GridScrollViewer.ScrollToVerticalOffset(dNewVerticalOffset);
			ProductsViewModel.Instance.ProductsManipulation = true;
		}
		/// <summary>
		/// Stores the final offset clamped to 0 through ExtentHeight - ViewportHeight, so the next
		/// gesture starts from a reachable position; the early return skips the upper check once
		/// the value is 0.
		/// </summary>
		private void GridScrollViewer_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			dVerticalOffSet = dNewVerticalOffset;
			if (dVerticalOffSet < 0)
			{
				dVerticalOffSet = 0;
				return;
			}
			if (dVerticalOffSet > GridScrollViewer.ExtentHeight - GridScrollViewer.ViewportHeight)
			{
				dVerticalOffSet = GridScrollViewer.ExtentHeight - GridScrollViewer.ViewportHeight;
			}
		}
		/// <summary>
		/// Same handling as the grid viewer, for horizontal drags of the filter row.
		/// </summary>
		private void FilterScrollViewer_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			e.ManipulationContainer = this;
			e.Handled = true;
			CloseOpenedPopUps();
		}
		private void FilterScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			// Same base-minus-translation rule on X: a drag left by 80 from 100 gives 180.
			dNewHorizontalOffset = dHorizontalOffSet - e.CumulativeManipulation.Translation.X;
			FilterScrollViewer.ScrollToHorizontalOffset(dNewHorizontalOffset);
			ProductsViewModel.Instance.ProductsManipulation = true;
		}
		private void FilterScrollViewer_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			// Clamped to 0 through ExtentWidth - ViewportWidth, as in the vertical case.
			dHorizontalOffSet = dNewHorizontalOffset;
			if (dHorizontalOffSet < 0)
			{
				dHorizontalOffSet = 0;
				return;
			}
			if (dHorizontalOffSet > FilterScrollViewer.ExtentWidth - FilterScrollViewer.ViewportWidth)
			{
				dHorizontalOffSet = FilterScrollViewer.ExtentWidth - FilterScrollViewer.ViewportWidth;
			}
		}
		#endregion
		#region Sort PopUP
		/// <summary>
		/// Opens the sort popup and checks the button; SortPopup_Closed unchecks it.
		/// </summary>
		private void SortToggleButton_Click(object sender, RoutedEventArgs e)
		{
			SortPopUp.ShowSortPopUp();
			SortToggleButton.IsChecked = true;
		}
		/// <summary>
		/// Hover checks and leaving unchecks, as for the filter button.
		/// </summary>
		private void SortToggleButton_MouseEnter(object sender, MouseEventArgs e)
		{
			SortToggleButton.IsChecked = true;
		}

		private void SortToggleButton_MouseLeave(object sender, MouseEventArgs e)
		{
			SortToggleButton.IsChecked = false;
		}
		private void SortPopup_Closed(object sender, EventArgs e)
		{
			SortToggleButton.IsChecked = false;
		}
		#endregion
		#region Setting PopUp

		/// <summary>
		/// Checks the button before opening, the reverse order of the filter and sort handlers;
		/// SettingPopup_Closed unchecks it.
		/// </summary>
		private void ShowSettingPopup(object sender, RoutedEventArgs e)
		{
			SettingToggleButton.IsChecked = true;
			SettingsPopUp.ShowSettingPopup();
		}
		private void SettingPopup_Closed(object sender, EventArgs e)
		{
			SettingToggleButton.IsChecked = false;
		}
		/// <summary>
		/// The sender's ToString() is the key into this control's Resources; a missing key gives
		/// null from the as cast, which clears the style.
		/// </summary>
		private void Settings_SettingToggleButtonStyleChanged(object sender, EventArgs e)
		{
			SettingToggleButton.Style = this.Resources[sender.ToString()] as Style;
		}

		#endregion
		#endregion

		void SetMultiLanguagePopUpMargin(object sender, EventArgs e)
		{
		}



	}
}
