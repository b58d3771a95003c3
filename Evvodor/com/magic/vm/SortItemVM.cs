/*
 * Wraps a SortItemVO for binding, and every property reads and writes straight through to the
 * wrapped object. Name and Selected raise change notifications, while Type does not. ItemSelect
 * calls SortingVM.Instance.SetSorting with the item's type, so choosing an item in the list
 * changes the active sort.
 */
using System;


using System.Windows.Input;
using evranex.com.magic.commands;
using evranex.com.magic.enums;
using evranex.com.magic.vo;
using MvvmFoundation.Wpf;

namespace evranex.com.magic.vm
{
    public class SortItemVM : ObservableObject
    {
        #region Fields
        private SortItemVO _objSortItem;
        /// <summary>
        /// Built lazily on the first read of ItemSelect and reused after that.
        /// </summary>
        private ICommand _objItemSelect;
        #endregion

        #region Constructors
        public SortItemVM(SortItemVO objSortItem)
        {
           _objSortItem = objSortItem;
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return _objSortItem.Name;
            }
            set
            {
                _objSortItem.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public bool Selected
        {
            get
            {
                return _objSortItem.Selected;
            }
            set
            {
                _objSortItem.Selected = value;
                RaisePropertyChanged("Selected");
            }
        }
        /// <summary>
        /// Because no change notification is raised, bound views are not told when Type is
        /// reassigned.
        /// </summary>
        public SortType Type
        {
            get
            {
                return _objSortItem.Type;
            }
            set
            {

                _objSortItem.Type = value;
            }
        }

        public ICommand ItemSelect
        {
            get
            {
                if (_objItemSelect == null)
                {
                    // The can-execute delegate always returns true, so the command is never
                    // disabled.
                    _objItemSelect = new DelegateCommand(OnItemSelected, () => true);
                }
                return _objItemSelect;
            }
        }

        #endregion

        #region Events Definitions
        void OnItemSelected()
        {
            SortingVM.Instance.SetSorting(Type, true);
        }

        #endregion
    }
}
