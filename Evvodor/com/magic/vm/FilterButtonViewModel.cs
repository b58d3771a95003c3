using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using evranex.com.magic.commands;
using MvvmFoundation.Wpf;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// One button of a filter group, built from a filterList item with name and range. Setting
    /// Selected only changes the state; a click through FilterClick also raises
    /// FilterSelectionChanged, so the group can set many buttons and filter once.
    /// </summary>
    public class FilterButtonViewModel : ObservableObject, IDisposable
    {
        public event EventHandler FilterSelectionChanged;

        private ICommand _cmdFilterClick;
        private bool _bSelected;
        private List<string> _lstFilterRange = new List<string>();

        public FilterButtonViewModel(dynamic objFilterItem)
        {
            Name = objFilterItem.name.ToString();

            // The range is a comma list such as "1,2,3"; each value is matched against the
            // product's own range for the group.
            string strRange = objFilterItem.range.ToString();
            _lstFilterRange = strRange.Split(',').Select(strValue => strValue.Trim()).ToList();
        }

        public string Name { get; private set; }

        public bool Selected
        {
            get { return _bSelected; }
            set
            {
                _bSelected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public List<string> ListFilterRange
        {
            get { return _lstFilterRange; }
        }

        /// <summary>
        /// Toggles the button and asks the group to filter again.
        /// </summary>
        public ICommand FilterClick
        {
            get
            {
                if (_cmdFilterClick == null)
                {
                    _cmdFilterClick = new DelegateCommand(new Action(OnFilterClick), () => true);
                }
                return _cmdFilterClick;
            }
        }

        private void OnFilterClick()
        {
            Selected = !Selected;

            if (FilterSelectionChanged != null)
            {
                FilterSelectionChanged(this, new EventArgs());
            }
        }

        public void Dispose()
        {
            FilterSelectionChanged = null;
        }
    }
}
