/*
 * Holds one filter group built from a dynamic description and recomputes product visibility across
 * every group in FiltersViewModel.Instance.Filters. A button's FilterSelectionChanged leads to
 * ApplyFilter, and the select-all and deselect-all commands lead to
 * SelectDeselectAllFilterVisibility. Both paths call FilterList, then redraw
 * ProductsViewModel.Instance and re-run its search when a search filter is applied. FilterList
 * combines groups with AND and the values inside a group with OR, writing each ProductViewModel's
 * Visible directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using evranex.com.magic.commands;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vo;
using MvvmFoundation.Wpf;

namespace evranex.com.magic.vm
{
    public class FilterViewModel : ObservableObject, IDisposable
    {
        private ICommand _cmdSelectAll;
        private ICommand _cmdDeselectAll;

        /// <summary>
        /// Holds the same buttons as FilterButtons, in the same order. FilterList and
        /// SelectDeselectAllFilterVisibility read this list, so replacing FilterButtons through its
        /// setter does not change what they act on.
        /// </summary>
        private List<FilterButtonViewModel> _lstAllFilterButton = new List<FilterButtonViewModel>();
        private ObservableCollection<FilterButtonViewModel> _objAllFilterButton = new ObservableCollection<FilterButtonViewModel>();
        private bool _bDeselectAllFilterVisibility;

        /// <summary>
        /// objDynamic needs id, title and filterList members. Any exception, such as a missing
        /// member, is swallowed, which leaves the group with whatever labels and buttons were set
        /// before the failure.
        /// </summary>
        public FilterViewModel(dynamic objDynamic, bool bFilterGroupSeparatorVisibility)
        {
            try
            {
                ID = objDynamic.id.ToString();
                Title = objDynamic.title.ToString();
                FilterBy = "Filter By " + Title;
                SelectAllFilterType = "Select All " + Title;
                DeselectAllFilterType = "Deselect All " + Title;
                DeselectAllFilterVisibility = false;
                FilterGroupSeparatorVisibility = bFilterGroupSeparatorVisibility;
                UpdateView = true;

                objDynamic = objDynamic.filterList;
                int iCnt = 0;

                // Inserting at the running count appends, so buttons keep the order of filterList.
                // Each button is wired to ApplyFilter, so a change to a single button refilters
                // everything.
                foreach (dynamic objFilter in objDynamic)
                {
                    FilterButtonViewModel objFilterButton = new FilterButtonViewModel(objFilter);
                    _objAllFilterButton.Insert(iCnt++, objFilterButton);
                    objFilterButton.FilterSelectionChanged += ApplyFilter;
                    _lstAllFilterButton.Add(objFilterButton);
                }
            }
            catch (Exception)
            {
            }
        }

        public string ID { get; private set; }
        public string Title { get; set; }
        public string FilterBy { get; set; }

        public bool FilterGroupSeparatorVisibility { get; set; }

        public string SelectAllFilterType { get; set; }

        public bool UpdateView { get; set; }

        public string DeselectAllFilterType { get; set; }

        /// <summary>
        /// Doubles as the group's all-selected state. FilterList sets it true only when every
        /// button is selected, and SelectDeselectAllFilterVisibility copies it into every button.
        /// It is the only property here that raises change notification.
        /// </summary>
        public bool DeselectAllFilterVisibility
        {
            get { return _bDeselectAllFilterVisibility; }
            set
            {
                _bDeselectAllFilterVisibility = value;
                RaisePropertyChanged("DeselectAllFilterVisibility");
            }
        }

        /// <summary>
        /// Gets the Select All command.
        /// </summary>
        public ICommand SelectAll
        {
            get
            {
                if (_cmdSelectAll == null)
                {

                    // Created on first read and always executable.
                    _cmdSelectAll = new DelegateCommand(new Action(OnSelectAllClick), () => true);
                }
                return _cmdSelectAll;
            }
        }

        /// <summary>
        /// Gets the Deselect All command.
        /// </summary>
        public ICommand DeselectAll
        {
            get
            {
                if (_cmdDeselectAll == null)
                {
                    _cmdDeselectAll = new DelegateCommand(new Action(OnDeselectAllClick), () => true);
                }
                return _cmdDeselectAll;
            }
        }

        public ObservableCollection<FilterButtonViewModel> FilterButtons
        {
            get { return _objAllFilterButton; }
            set { _objAllFilterButton = value; }
        }

        /// <summary>
        /// Applies one group to one product. iSelectedFilterGroups is the count of groups with a
        /// selection processed before this one. At 0 the product's visibility is decided afresh;
        /// otherwise only a still-visible product can be narrowed to collapsed, which gives AND
        /// across groups. A product with no filters is collapsed in either case.
        /// </summary>
        private void FilterContents(ProductViewModel objProduct, FilterViewModel objFilterViewModel, List<string> lstFilterType, int iSelectedFilterGroups)
        {
            bool bFilterDependancyStatusFound = false;

            if (objProduct.ListProductFilters.Count == 0)
            {
                objProduct.Visible = Visibility.Collapsed;
                return;
            }

            if (iSelectedFilterGroups == 0)
            {
                foreach (ProductFilters objProductFilters in objProduct.ListProductFilters)
                {
                    // The DownloadStatus group ignores the product's filter names and tests
                    // IsDownloaded, repeating the same test for each filter entry. The first
                    // button tests downloaded and the last tests undownloaded; when both are
                    // selected, the last assignment wins.
                    if (objFilterViewModel.ID.Equals("DownloadStatus"))
                    {
                        bFilterDependancyStatusFound = true;
                        if (objFilterViewModel.FilterButtons.First().Selected)
                        {
                            objProduct.Visible = FilterDownload(objProduct);
                        }
                        if (objFilterViewModel.FilterButtons.Last().Selected)
                        {
                            objProduct.Visible = FilterUndownload(objProduct, (FiltersViewModel.Instance.Filters.Last().FilterButtons).First().Selected);
                        }
                    }
                    else
                    {
                        // A product matches when any of its filters named after the group ID
                        // shares a value with the selection. Example: selection {"5","6"} and a
                        // product range {"6","7"} intersect in {"6"}, so the product becomes
                        // visible and the loop stops.
                        if (objProductFilters.Name.Equals(objFilterViewModel.ID))
                        {
                            bFilterDependancyStatusFound = true;
                            IEnumerable<string> enumIntersectedFilterDependancy = objProductFilters.ListRange.Intersect(lstFilterType);

                            if (enumIntersectedFilterDependancy.Count() > 0)
                            {
                                objProduct.Visible = Visibility.Visible;
                                break;
                            }
                            else
                            {
                                objProduct.Visible = Visibility.Collapsed;
                            }
                        }
                    }
                }

                // No filter of this product belongs to the group, so it cannot match.
                if (!bFilterDependancyStatusFound)
                {
                    objProduct.Visible = Visibility.Collapsed;
                    return;
                }
            }
            else
            {
                // Products already collapsed by an earlier group stay collapsed.
                if (objProduct.Visible == Visibility.Visible)
                {
                    foreach (ProductFilters objProductFilters in objProduct.ListProductFilters)
                    {
                        if (objFilterViewModel.ID.Equals("DownloadStatus"))
                        {
                            bFilterDependancyStatusFound = true;
                            if (objFilterViewModel.FilterButtons.First().Selected)
                            {
                                objProduct.Visible = FilterDownload(objProduct);
                            }
                            if (objFilterViewModel.FilterButtons.Last().Selected)
                            {
                                objProduct.Visible = FilterUndownload(objProduct, (FiltersViewModel.Instance.Filters.Last().FilterButtons).First().Selected);
                            }
                        }
                        else
                        {
                            if (objProductFilters.Name.Equals(objFilterViewModel.ID))
                            {
                                bFilterDependancyStatusFound = true;
                                IEnumerable<string> enumIntersectedFilterDependancy = objProductFilters.ListRange.Intersect(lstFilterType);

                                if (enumIntersectedFilterDependancy.Count() > 0)
                                {
                                    objProduct.Visible = Visibility.Visible;
                                    break;
                                }
                                else
                                {
                                    objProduct.Visible = Visibility.Collapsed;
                                }
                            }
                        }
                    }

                    if (!bFilterDependancyStatusFound)
                    {
                        objProduct.Visible = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Visible exactly when the product is downloaded.
        /// </summary>
        private Visibility FilterDownload(ProductViewModel objProduct)
        {
            Visibility objDownloadFilterType = Visibility.Collapsed;
            if (objProduct.IsDownloaded)
            {
                objDownloadFilterType = Visibility.Visible;
            }
            else
            {
                objDownloadFilterType = Visibility.Collapsed;
            }

            return objDownloadFilterType;
        }

        /// <summary>
        /// An undownloaded product is always visible. A downloaded one is visible only when
        /// bDownloadFilterApplied is true, which the callers take from the first button of the last
        /// group in FiltersViewModel.Instance.Filters.
        /// </summary>
        private Visibility FilterUndownload(ProductViewModel objProduct, bool bDownloadFilterApplied)
        {
            Visibility objUndownloadFilterType = Visibility.Collapsed;

            if (!objProduct.IsDownloaded)
            {
                objUndownloadFilterType = Visibility.Visible;
            }
            else
            {
                if (!bDownloadFilterApplied)
                {
                    objUndownloadFilterType = Visibility.Collapsed;
                }
                else
                {
                    objUndownloadFilterType = Visibility.Visible;
                }
            }

            return objUndownloadFilterType;
        }


        /// <summary>
        /// Selects all filter buttons
        /// </summary>
        public void OnSelectAllClick()
        {
            // The flag must be set first, because SelectDeselectAllFilterVisibility copies it into
            // every button.
            DeselectAllFilterVisibility = true;
            SelectDeselectAllFilterVisibility();
        }

        /// <summary>
        /// Deselects all filter buttons
        /// </summary>
        public void OnDeselectAllClick()
        {
            DeselectAllFilterVisibility = false;
            SelectDeselectAllFilterVisibility();
        }

        /// <summary>
        /// Handler for each button's FilterSelectionChanged; it recomputes every group, not only
        /// this one, before redrawing.
        /// </summary>
        public void ApplyFilter(object sender, EventArgs e)
        {
            FilterList();
            
            
            ProductsViewModel.Instance.UpdateView(ViewUpdateBeginPoint.VIEW_FILTER);
            if (ProductsViewModel.Instance.SearchFilterApplied)
            {
                ProductsViewModel.Instance.SearchClick.Execute(null);
            }
        }

        public void SelectDeselectAllFilterVisibility()
        {
            foreach(FilterButtonViewModel objItem in _lstAllFilterButton)
            {
                objItem.Selected = DeselectAllFilterVisibility;
            }

            // FilterList runs even when the redraw below is skipped, so each product's Visible
            // value is still recomputed.
            FilterList();

            // Cleared by CollectionsViewModel.CollectionSelected, which redraws once itself.
            if (!UpdateView)
            {
                // The suppression lasts for one call only; the flag is restored before returning.
                UpdateView = true;
                return;
            }

            ProductsViewModel.Instance.UpdateView(ViewUpdateBeginPoint.VIEW_FILTER);
            if (ProductsViewModel.Instance.SearchFilterApplied)
            {
                ProductsViewModel.Instance.SearchClick.Execute(null);
            }
        }

        /// <summary>
        /// Walks every group, not just this one. Each group's selected buttons contribute their
        /// ListFilterRange values, concatenated with duplicates kept. A group with no values is
        /// skipped and counted; the others are applied in order, with iCount telling FilterContents
        /// whether it is the first active group. Example: groups A (nothing selected), B and C
        /// (both with values) give calls with 0 for B and 1 for C, and iZeroFilterifactionCnt ends
        /// at 1.
        /// </summary>
        public void FilterList()
        {
            List<string> lstFilterType;
            int iCount = 0;
            int iZeroFilterifactionCnt = 0;

            foreach (FilterViewModel objFilterViewModel in FiltersViewModel.Instance.Filters)
            {
                List<FilterButtonViewModel> lstFilterButtonsSelected = objFilterViewModel._lstAllFilterButton.FindAll(objItem => objItem.Selected == true);

                // A group with no buttons counts as fully selected, since 0 equals 0.
                if (lstFilterButtonsSelected.Count == objFilterViewModel._lstAllFilterButton.Count)
                {
                    objFilterViewModel.DeselectAllFilterVisibility = true;
                }
                else
                {
                    objFilterViewModel.DeselectAllFilterVisibility = false;
                }
                lstFilterType = new List<string>();

                foreach (FilterButtonViewModel objItem in lstFilterButtonsSelected)
                {   
                    lstFilterType = lstFilterType.Concat(objItem.ListFilterRange).ToList();
                }

                if (lstFilterType.Count == 0)
                {
                    iZeroFilterifactionCnt++;
                }
                else
                {
                    foreach (ProductViewModel objProduct in ProductsViewModel.Instance.Products)
                    {
                        FilterContents(objProduct, objFilterViewModel, lstFilterType, iCount);
                    }

                    iCount++;
                }
            }

            // With no selection in any group, filtering is off and every product is shown. With no
            // groups at all, 0 equals 0 and the same happens.
            if (FiltersViewModel.Instance.Filters.Count == iZeroFilterifactionCnt)
            {
                foreach (ProductViewModel objProduct in ProductsViewModel.Instance.Products)
                {
                    objProduct.Visible = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Unsubscribes each button from ApplyFilter before disposing it, then empties both lists.
        /// </summary>
        public void Dispose()
        {
            foreach (FilterButtonViewModel objFilterButton in FilterButtons)
            {
                objFilterButton.FilterSelectionChanged -= ApplyFilter;
                objFilterButton.Dispose();
            }

            FilterButtons.Clear();
            _lstAllFilterButton.Clear();
            _objAllFilterButton.Clear();
        }
    }
}
