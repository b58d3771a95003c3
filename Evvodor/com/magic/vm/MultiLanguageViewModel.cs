using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.Properties;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// MultiLanguageViewModel class for players to switch language
    /// </summary>
    public class MultiLanguageViewModel
    {
        #region Member variables

        private List<MultiLanguageItemViewModel> _objMultiLanguageItems;
        private static MultiLanguageViewModel _objMultiLanguageViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Description : Constructor for MultiLanguageViewModel
        /// </summary>
        public MultiLanguageViewModel()
        {
            // A second construction throws, so other code must use Instance; the field is set
            // before the list is built so Instance returns this object during that build.
            if (_objMultiLanguageViewModel != null)
            {
                // If the instance is already created
                throw new InvalidOperationException("MultiLanguageViewModel can be only accessed using Instance static member");
            }

            // Set the instance to current instance
            _objMultiLanguageViewModel = this;
            CreateLanguagesList();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Description : Property to return only one instance of  MultiLanguageViewModel class
        /// </summary>
        public static MultiLanguageViewModel Instance
        {
            get
            {
                if (_objMultiLanguageViewModel == null)
                {
                    _objMultiLanguageViewModel = new MultiLanguageViewModel();
                }

                return _objMultiLanguageViewModel;
            }
        }

        /// <summary>
        /// Description : Property to return line items from  a list of MultiLanguageItemViewModel objects
        /// </summary>
        public List<MultiLanguageItemViewModel> MultiLanguageItems
        {
            get
            {
                return _objMultiLanguageItems;
            }
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Description : Method is to create languages list based on the visibility flag
        /// </summary>
        private void CreateLanguagesList()
        {
            _objMultiLanguageItems = new List<MultiLanguageItemViewModel>();

            // Only languages handled in the switch and enabled in ComponentVisibilityManager are
            // listed; any other enum value leaves the flag false and is skipped.
            foreach (Languages enumLanguage in Enum.GetValues(typeof(Languages)))
            {
                bool bFlag = false;
                string strLanguageName = string.Empty;
                switch (enumLanguage)
                {
                    case Languages.EnglishUS:
                        bFlag = ComponentVisibilityManager.Instance.EnglishUsLanguageVisibility;
                        strLanguageName = Resources.ENGLISH_US_LANGUAGE_TEXT;
                        break;

                    case Languages.French:
                        bFlag = ComponentVisibilityManager.Instance.FrechLanguageVisibility;
                        strLanguageName = Resources.FRENCH_LANGUAGE_TEXT;
                        break;

                    default:
                        break;
                }
                if (bFlag)
                {
                    LanguageItemVO objLanguageVO = new LanguageItemVO();
                    objLanguageVO.Name = strLanguageName;
                    objLanguageVO.Selected = false;
                    objLanguageVO.Language = enumLanguage;

                    MultiLanguageItemViewModel objMultiItem = new MultiLanguageItemViewModel(objLanguageVO);
                    _objMultiLanguageItems.Add(objMultiItem);
                }
            }

            // ApplyLanguage indexes the first item, so it runs only when at least one language is
            // listed; with none the whole option is hidden.
            if (_objMultiLanguageItems.Count > 0)
            {
                ApplyLanguage();
            }
            else
            {
                // Set the option as false so that the option will not be visible in the UI
                ComponentVisibilityManager.Instance.MultiLanguageVisibility = false;
            }
        }

        /// <summary>
        /// Description : Method to fetch the initial language from database, If it is not available, the option as per the config will be set
        /// </summary>
        private void ApplyLanguage()
        {
            // With a null data set nothing is selected and no default is applied.
            DataSet objSet = DatabaseManager.Instance.FetchAppliedLanguage();
            if (objSet != null)
            {
                string strLanguageName = string.Empty;
                string strLanguageCode = string.Empty;
                DataRowCollection objRowCollection = objSet.Tables["LanguageApplied"].Rows;
                // If several rows are stored, the last one wins.
                foreach (DataRow objDataRow in objRowCollection)
                {
                    strLanguageName = objDataRow["Language"].ToString();
                    strLanguageCode = objDataRow["Name"].ToString();
                }

                if (!string.IsNullOrEmpty(strLanguageName))
                {
                    MultiLanguageItemViewModel objItemVM = MultiLanguageItems.Find(objItem =>
                        {
                            // The stored value is compared with the enum name, which is what
                            // UpdateSelectedLanguage stores as its second argument.
                            return objItem.Language.ToString() == strLanguageName;
                        });

                    if (objItemVM == null)
                    {
                        // A saved language that is no longer enabled falls back to the first
                        // listed language.
                        objItemVM = MultiLanguageItems[0];
                    }
                    else
                    {
                        // The saved language's culture code is applied over the config locale.
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(strLanguageCode);
                    }

                    SetLanguage(objItemVM.Language.ToString(), false);
                }
                else
                {
                    // Set the default option as per the first language in the list
                    SetLanguage(MultiLanguageItems[0].Language.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Description : Method to update the selected language to database
        /// </summary>
        private void UpdateSelectedLanguage(string strLanguages)
        {
            // The old row is deleted first so only one applied language stays stored.
            DatabaseManager.Instance.DeleteLanguage();

            string strLanguageCode;
            // The match is on the lowercased name, so "EnglishUS" and "French" map here; any other
            // name is stored as en-US.
            switch (strLanguages.ToLower())
            {
                case "englishus":
                    strLanguageCode = "en-US";
                    break;

                case "french":
                    strLanguageCode = "fr-fr";
                    break;

                default:
                    strLanguageCode = "en-US";
                    break;
            }

            DatabaseManager.Instance.InsertLanguage(strLanguageCode, strLanguages);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Description : Method to set the language
        /// </summary>
        public void SetLanguage(string strSelectedLanguage, bool bRestartApp)
        {
            // Deselect everything
            foreach (MultiLanguageItemViewModel objItem in MultiLanguageItems)
            {
                // Everything is cleared first so at most one item is selected even when the name
                // matches nothing.
                objItem.Selected = false;
            }
            
            //check if LanguageCode is valid
            MultiLanguageItemViewModel objSelectedLanguage = MultiLanguageItems.Find(objItem =>
            {
                return objItem.Language.ToString().Equals(strSelectedLanguage.ToString());
            });

            if (objSelectedLanguage != null)
            {
                objSelectedLanguage.Selected = true;
            }

            if (bRestartApp)
            {
                // The stored value is the enum name of the item, which ApplyLanguage finds again.
                UpdateSelectedLanguage(objSelectedLanguage.Language.ToString());
                // The running program's own file is started again (its name need not be ApplicationName).
                Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                // The new process is started before exiting so the app comes back up and reads the
                // stored language on load.
                System.Environment.Exit(0);
            }
        }
        #endregion
    }
}
