/*
 * A WPF user control that, on its first load, binds its title label and its select-all and
 * deselect-all buttons to the FilterViewModel in its DataContext. It then binds its items control
 * to the FilterButtons of the next entry in MainViewModel.Instance.FiltersVM.Filters. A static
 * counter is shared by every instance, so controls take filters in the order they load. Dispose
 * resets that counter, clears the bindings and raises DisposeFilterButtons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using evranex.com.utils;


namespace evranex.com.magic.view
{
	/// <summary>
	/// Interaction logic for ChildFilter.xaml
	/// </summary>
	public partial class ChildFilter
	{
		#region Member variables

		/// <summary>
		/// Index in the shared Filters list that the next loading control binds to; it is advanced
		/// in setBindingToView and reset to 0 by Dispose.
		/// </summary>
		private static int iIndex;
		private FilterViewModel _objFilterViewModel;
		private List<FilterButton> _objFilterButtons;
		private List<ScrollableFilterItem> _objScrollableFilterItem;
		/// <summary>
		/// Stops setup from running again when Loaded fires a second time for the same instance.
		/// </summary>
		private bool _bLoaded;

		#endregion

		#region Events

		public static event EventHandler ScrollableFilterItemBindingToView;

		public static event EventHandler DisposeFilterButtons;

		#endregion

		#region Constructor

		public ChildFilter()
		{
			InitializeComponent();
			_objFilterButtons = new List<FilterButton>();
			_objScrollableFilterItem = new List<ScrollableFilterItem>();
		}
		#endregion

		public static ExtendedScrollViewer ParentScrollContainer { get; set; }

		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// With 3 filters, a fourth control to load sees iIndex 3 and is left unbound rather
			// than indexing past the list.
			if (!_bLoaded && MainViewModel.Instance.FiltersVM.Filters.Count > ChildFilter.iIndex)
			{
				_objFilterViewModel = (FilterViewModel)DataContext;
				evranex.com.magic.converter.BoolToVisibilityConverter converter = new evranex.com.magic.converter.BoolToVisibilityConverter();
				converter.Value_False = System.Windows.Visibility.Collapsed;
				converter.Value_True = System.Windows.Visibility.Visible;

				// Select-all goes through the inverse converter on the same
				// DeselectAllFilterVisibility property that deselect-all uses.
				evranex.com.magic.converter.InverseBoolToVisibilityConverter converterInverse = new evranex.com.magic.converter.InverseBoolToVisibilityConverter();
				converterInverse.Value_False = System.Windows.Visibility.Collapsed;
				converterInverse.Value_True = System.Windows.Visibility.Visible;

				BtnSelectAllFilter.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("DeselectAllFilterVisibility", converterInverse, _objFilterViewModel, PropertyType.VISIBILITY));
				BtnDeselectAllFilter.SetBinding(Button.VisibilityProperty, CommonUtil.GetBinding("DeselectAllFilterVisibility", converter, _objFilterViewModel, PropertyType.VISIBILITY));

				LblFilterTitle.SetBinding(Label.ContentProperty, CommonUtil.GetBinding("FilterBy", null, _objFilterViewModel, PropertyType.STRING));
				BtnSelectAllFilter.SetBinding(Button.ContentProperty, CommonUtil.GetBinding("SelectAllFilterType", null, _objFilterViewModel, PropertyType.STRING));
				BtnDeselectAllFilter.SetBinding(Button.ContentProperty, CommonUtil.GetBinding("DeselectAllFilterType", null, _objFilterViewModel, PropertyType.STRING));

				// Static event, so this handler runs whenever any code raises
				// DynamicFilter.Dispose.
				DynamicFilter.Dispose += Dispose;
				setBindingToView(FilterButtonItemsControl);

				_bLoaded = true;
			}

		}

		private void setBindingToView(System.Windows.Controls.ItemsControl objElement)
		{
			// Post-increment: the first control reads index 0 and leaves 1 for the next; this
			// entry may differ from the DataContext used above.
			FilterViewModel objFilterView = MainViewModel.Instance.FiltersVM.Filters[iIndex++];
			// The null check guards ToLower; an ID such as "FinalGrade" selects
			// GradeButtonTemplate.
			if (objFilterView.ID != null && objFilterView.ID.ToLower().Contains("grade"))
				objElement.ItemTemplate = (System.Windows.DataTemplate)Resources["GradeButtonTemplate"];

			System.Windows.Data.Binding objBindingView = CommonUtil.GetBinding("FilterButtons", objFilterView, PropertyType.OBJECT);

			objElement.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, objBindingView);

			if (ScrollableFilterItemBindingToView != null)
				ScrollableFilterItemBindingToView(this, new EventArgs());
		}

		private void BtnSelectAllFilter_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_objFilterViewModel.OnSelectAllClick();
		}

		private void BtnDeselectAllFilter_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_objFilterViewModel.OnDeselectAllClick();
		}

		/// <summary>
		/// _bLoaded is not cleared here, so this instance skips setup on any later Loaded event.
		/// </summary>
		public void Dispose(object sender, EventArgs e)
		{
			ChildFilter.iIndex = 0;

			System.Windows.Data.BindingOperations.ClearAllBindings(BtnSelectAllFilter);
			System.Windows.Data.BindingOperations.ClearAllBindings(BtnDeselectAllFilter);
			System.Windows.Data.BindingOperations.ClearAllBindings(LblFilterTitle);
			System.Windows.Data.BindingOperations.ClearAllBindings(FilterButtonItemsControl);

			if (DisposeFilterButtons != null)
				DisposeFilterButtons(this, new EventArgs());
		}
	}
}
