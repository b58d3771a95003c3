/*
 * Builds the sort choices from the sort types whose visibility flag is on, keeps the chosen one,
 * and orders product lists by it. SetSorting records the choice and can trigger a
 * ProductsViewModel refresh, which sets OrderChanged. The ref SortList overload reorders the bound
 * collection in place and can clear that flag. If no sort type is visible, the sorting module is
 * hidden and SelectedSortType stays at the default SortType value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using evranex.com.magic.enums;
using evranex.com.magic.vo;
using evranex.com.magic.config;
using evranex.Properties;

namespace evranex.com.magic.vm
{
    public class SortingVM
    {
        private static SortingVM _objInstance;

        private List<SortItemVM> _objItems;
        private SortType _objSelectedSort;
        private bool _bSortOrderChanged;

        /// <summary>
        /// The instance is stored before the list is built, so a second construction throws. The
        /// Instance getter then assigns the same object again.
        /// </summary>
        private SortingVM()
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("SortingVM can be only accessed using Instance static member");
            }
            _objInstance = this;

            CreateSortingList();
        }

        public static SortingVM Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new SortingVM();
                }
                return _objInstance;
            }
        }

        public List<SortItemVM> Items
        {
            get { return _objItems; }
        }

        public SortType SelectedSortType
        {
            get { return _objSelectedSort; }
        }

        public bool OrderChanged
        {
            get { return _bSortOrderChanged; }
        }

        private void CreateSortingList()
        {
            _objItems = new List<SortItemVM>();
            SortItemVO objSortItem;
            SortItemVM objSortItemVM;
            Boolean bIsVisible;
            String strName;

            // Types are visited in enum declaration order, so the first visible one becomes the
            // default. A value with no case here stays invisible and is skipped.
            foreach (SortType objType in Enum.GetValues(typeof(SortType)))
            {
                bIsVisible = false;
                strName = string.Empty;

                switch (objType)
                {
                    case SortType.PRODUCT_ORDER:
                        bIsVisible = ComponentVisibilityManager.Instance.ProductOrderSortVisibility;
                        
                        strName = Resources.SORT_BY_PRODUCT_ORDER_TEXT;
                        break;
                    case SortType.TITLE:
                        bIsVisible = ComponentVisibilityManager.Instance.TitleSortVisible;
                        strName = Resources.SORT_BY_TITLE_TEXT;
                        break;
                    case SortType.RECENT:
                        bIsVisible = ComponentVisibilityManager.Instance.RecentSortVisible;
                        strName = Resources.SORT_BY_RECENT_TEXT;
                        break;
                    case SortType.LEXILE:
                        bIsVisible = ComponentVisibilityManager.Instance.LexileSortVisible;
                        strName = Resources.SORT_BY_LEXILE_LEVEL_TEXT;
                        break;
                }

                if (bIsVisible)
                {
                    objSortItem = new SortItemVO();
                    objSortItem.Name = strName;
                    objSortItem.Selected = false;
                    objSortItem.Type = objType;

                    objSortItemVM = new SortItemVM(objSortItem);
                    _objItems.Add(objSortItemVM);
                }
            }

            // make sure we have atleast one item in the list
            if (_objItems.Count > 0)
            {
                // Passing false means no product refresh runs during construction.
                SetSorting(_objItems[0].Type, false);
            }
            else
            {
                // deactivate the sorting module
                ComponentVisibilityManager.Instance.SortingVisibility = false;
            }
        }

        /// <summary>
        /// All items are deselected before the lookup. A type that is not in the list therefore
        /// leaves none selected, while SelectedSortType keeps its old value and no refresh runs.
        /// </summary>
        public void SetSorting(SortType objSelectedType, Boolean bUpdateView)
        {
            foreach (SortItemVM objItem in _objItems)
            {
                objItem.Selected = false;
            }

            SortItemVM objSelectedItem =  _objItems.Find(objItem => objItem.Type == objSelectedType);
            if (objSelectedItem != null)
            {
                objSelectedItem.Selected = true;

                _objSelectedSort = objSelectedType;
                
                if (bUpdateView)
                {
                    // Stays true until a SortList call passes bResetSortingOrderChanged as true.
                    _bSortOrderChanged = true;
                    ProductsViewModel.Instance.UpdateView(ViewUpdateBeginPoint.SORTING);
                }
            }
        }

        /// <summary>
        /// Returns a new sorted list, and OrderBy keeps the input order among equal keys. Recent
        /// sorts newest first. A sort type with no case returns the list in its input order.
        /// </summary>
        public List<ProductViewModel> SortList(List<ProductViewModel> objList)
        {
            switch (_objSelectedSort)
            {
                case SortType.PRODUCT_ORDER:
                    objList = objList.OrderBy(obj => obj.ProductOrderAsInteger).ToList<ProductViewModel>();
                    break;

                case SortType.TITLE:
                    objList = objList.OrderBy(obj => obj.Name).ToList<ProductViewModel>();
                    break;

                case SortType.RECENT:
                    objList = objList.OrderByDescending(obj => obj.ModifiedDate).ToList<ProductViewModel>();
                    break;

                case SortType.LEXILE:
                    objList = objList.OrderBy(obj => obj.ReadingLevelAsInteger).ToList<ProductViewModel>();

                    break;
            }

            return objList;
        }

        /// <summary>
        /// Reorders the collection in place with Move, so bound views receive move notifications
        /// instead of a new collection. Load ends up true only for visible items inside the load
        /// window.
        /// </summary>
        public void SortList(ref System.Collections.ObjectModel.ObservableCollection<ProductViewModel> objList, bool bResetSortingOrderChanged)
        {
            if (bResetSortingOrderChanged)
            {
                _bSortOrderChanged = false;
            }

            List<ProductViewModel> objSortedList = SortList(objList.ToList<ProductViewModel>());

            Int32 iStartLoadIndexForVisuals = ProductsViewModel.Instance.StartIndex;
            Int32 iEndIndexForVisuals = ProductsViewModel.Instance.EndIndex;


            for (int i = 0; i < objSortedList.Count; i++)
            {
                ProductViewModel objItem = objSortedList[i];
                // Positions before i already match the sorted order, so the item is found at i or
                // later, and Move brings it to i.
                Int32 iIndexInOriginalList = objList.IndexOf(objItem);

                if (iIndexInOriginalList != i)
                {
                    // got to move this element in the index of the position at current native index
                    objList.Move(iIndexInOriginalList, i);
                }

                if (objItem.Visible == System.Windows.Visibility.Visible)
                {
                    if (i >= iStartLoadIndexForVisuals &&
                        i <= iEndIndexForVisuals)
                    {
                        objItem.Load = true;
                    }
                    else
                        objItem.Load = false;
                }
                else
                {
                    // Each hidden item shifts the window by one so that it keeps covering visible
                    // items. For example, with window 0..9 and the item at 3 hidden, items 0 to 2
                    // are already loaded, the window becomes 1..10, and items 4 to 10 load: ten
                    // visible items in all.
                    iStartLoadIndexForVisuals++;
                    iEndIndexForVisuals++;
                }

            }
        }
    }
}
