/*
 * Exposes one language entry for data binding. Name, Selected and Language read and write the
 * wrapped LanguageItemVO directly and raise change notifications. The ItemSelect command switches
 * the shared MultiLanguageViewModel instance to this entry's language.
 */
using evranex.com.magic.config;
using MvvmFoundation.Wpf;
using System.Windows.Input;
using evranex.com.magic.commands;
using evranex.com.magic.enums;
using evranex.com.magic.vo;

namespace evranex.com.magic.vm
{
    public class MultiLanguageItemViewModel:ObservableObject
    {
        private ICommand _objItemSelect;
        /// <summary>
        /// Holds the values behind every property, so a change made to this object elsewhere shows
        /// up on the next read but raises no notification here.
        /// </summary>
        private LanguageItemVO _objLanguageItemVO;

        public MultiLanguageItemViewModel(LanguageItemVO objLanguageItemVO)
        {
            _objLanguageItemVO = objLanguageItemVO;
        }

        public string Name
        {
            set
            {
                _objLanguageItemVO.Name = value;
                RaisePropertyChanged("Name");
            }
            get
            {
                return _objLanguageItemVO.Name;
            }
        }

        public bool Selected
        {
            set
            {
                _objLanguageItemVO.Selected = value;
                RaisePropertyChanged("Selected");
            }
            get
            {
                return _objLanguageItemVO.Selected;
            }
        }

        public Languages Language
        {
            set
            {
                _objLanguageItemVO.Language = value;
                RaisePropertyChanged("Language");
            }
            get
            {
                return _objLanguageItemVO.Language;
            }
        }

        public ICommand ItemSelect
        {
            get
            {
                // Builds the command on first access and reuses it afterwards, and its can-execute
                // check always returns true.
                if (_objItemSelect == null)
                {
                    _objItemSelect = new DelegateCommand(OnItemSelected, () => true);
                }

                return _objItemSelect;
            }
        }

        private void OnItemSelected()
        {
            // Passes the enum member's name as text, not its numeric value.
            MultiLanguageViewModel.Instance.SetLanguage(Language.ToString(), true);
        }
    }
}
