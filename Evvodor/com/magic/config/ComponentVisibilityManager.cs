/*
 * Holds one shared set of on/off flags that views bind to in order to show or hide login options,
 * language choices, filter and sort controls, and window buttons. Callers reach the flags through
 * the lazily created Instance and set a property. The setter stores the value and raises a
 * property-change notification named after that property, so bound controls refresh. Every flag
 * starts out true, so every control these flags govern is shown until some code switches it off.
 * No property reads another flag, so each one is independent.
 */
using System;
using MvvmFoundation.Wpf;

namespace evranex.com.magic.config
{
    /// <summary>
    /// Derives from ObservableObject for its RaisePropertyChanged helper, which is how the setters
    /// below notify bindings. No constructor is declared, so the class has an implicit public one.
    /// An instance made with new keeps its own flags, and controls bound to Instance never see
    /// changes made to it.
    /// </summary>
    public class ComponentVisibilityManager: ObservableObject
    {
        /// <summary>
        /// Backing store for Instance. It stays null until the first read of Instance creates the
        /// object, and the same object is returned after that.
        /// </summary>
        private static ComponentVisibilityManager _objInstance;
        /// <summary>
        /// Global access point: every caller that goes through this property shares one set of
        /// flags, which lets a change made in one place update controls bound elsewhere.
        /// </summary>
        public static ComponentVisibilityManager Instance
        {
            get
            {
                // Created on first access rather than when the type loads, so nothing is allocated
                // until some view or caller asks for the flags.
                if (_objInstance == null)
                {
                    _objInstance = new ComponentVisibilityManager();
                }
                return _objInstance;
            }
        }

        /// <summary>
        /// Every setter in this class stores the new value and notifies each time, even when the
        /// value equals the old one, so assigning the same value still makes bindings re-read the
        /// property.
        /// </summary>
        public Boolean CleverLogInVisibility
        {
            get
            {
                return _bCleverLogInVisibility;
            }
            set
            {
                _bCleverLogInVisibility = value;
                // The string passed here must match the property name exactly, including spelling
                // and case. With a different name, bindings to this property would keep showing
                // stale values.
                base.RaisePropertyChanged("CleverLogInVisibility");
            }
        }
        public Boolean MultiLanguageVisibility
        {
            get
            {
                return _bMultiLanguageVisibility;
            }
            set
            {
                _bMultiLanguageVisibility = value;
                base.RaisePropertyChanged("MultiLanguageVisibility");
            }
        }
        public Boolean EnglishUsLanguageVisibility
        {
            get
            {
                return _bEnglishUsLanguageVisibility;
            }
            set
            {
                _bEnglishUsLanguageVisibility = value;
                base.RaisePropertyChanged("EnglishUsLanguageVisibility");
            }
        }
        /// <summary>
        /// The property and its notification string share this spelling, so bindings must use
        /// FrechLanguageVisibility as written.
        /// </summary>
        public Boolean FrechLanguageVisibility
        {
            get
            {
                return _bFrechLanguageVisibility;
            }
            set
            {
                _bFrechLanguageVisibility = value;
                base.RaisePropertyChanged("FrechLanguageVisibility");
            }
        }
        public Boolean FilterVisibility
        {
            get
            {
                return _bFilterVisibility;
            }
            set
            {
                _bFilterVisibility = value;
                base.RaisePropertyChanged("FilterVisibility");
            }
        }
        public Boolean SortingVisibility
        {
            get
            {
                return _bSortingVisibility;
            }
            set
            {
                _bSortingVisibility = value;
                base.RaisePropertyChanged("SortingVisibility");
            }
        }
        /// <summary>
        /// The individual sort flags here and below sit alongside SortingVisibility but are not
        /// tied to it. Hiding the whole sort area does not change RecentSortVisible,
        /// TitleSortVisible, LexileSortVisible or ProductOrderSortVisibility.
        /// </summary>
        public Boolean RecentSortVisible
        {
            get
            {
                return _bRecentSortVisible;
            }
            set
            {
                _bRecentSortVisible = value;
                base.RaisePropertyChanged("RecentSortVisible");
            }
        }
        public Boolean TitleSortVisible
        {
            get
            {
                return _bTitleSortVisible;
            }
            set
            {
                _bTitleSortVisible = value;
                base.RaisePropertyChanged("TitleSortVisible");
            }
        }
        public Boolean LexileSortVisible
        {
            get
            {
                return _bLexileSortVisible;
            }
            set
            {
                _bLexileSortVisible = value;
                base.RaisePropertyChanged("LexileSortVisible");
            }
        }
        public Boolean ProductOrderSortVisibility
        {
            get
            {
                return _bProductOrderSortVisibility;
            }
            set
            {
                _bProductOrderSortVisibility = value;
                base.RaisePropertyChanged("ProductOrderSortVisibility");
            }
        }
        /// <summary>
        /// Exposed as SyncVisibility but stored in _bSyncButtonVisibility. The notification uses
        /// the public name, which is what bindings listen for.
        /// </summary>
        public Boolean SyncVisibility
        {
            get
            {
                return _bSyncButtonVisibility;
            }
            set
            {
                _bSyncButtonVisibility = value;
                base.RaisePropertyChanged("SyncVisibility");
            }
        }
        public Boolean AssignmentButtonVisibility
        {
            get
            {
                return _bAssignmentButtonVisibility;
            }
            set
            {
                _bAssignmentButtonVisibility = value;
                base.RaisePropertyChanged("AssignmentButtonVisibility");
            }
        }
        public Boolean AssessmentButtonVisibility
        {
            get
            {
                return _bAssessmentButtonVisibility;
            }
            set
            {
                _bAssessmentButtonVisibility = value;
                base.RaisePropertyChanged("AssessmentButtonVisibility");
            }
        }
        public Boolean ShowRegisterNewUser
        {
            get
            {
                return _bShowRegisterNewUser;
            }
            set
            {
                _bShowRegisterNewUser = value;
                base.RaisePropertyChanged("ShowRegisterNewUser");
            }
        }
        public Boolean ShowForgotPassword
        {
            get
            {
                return _bShowForgotPassword;
            }
            set
            {
                _bShowForgotPassword = value;
                base.RaisePropertyChanged("ShowForgotPassword");
            }
        }
        public Boolean ShowExternalResources
        {
            get
            {
                return _bShowExternalResources;
            }
            set
            {
                _bShowExternalResources = value;
                base.RaisePropertyChanged("ShowExternalResources");
            }
        }
        public Boolean SettingVisibility
        {
            get
            {
                return _bSettingVisibility;
            }
            set
            {
                _bSettingVisibility = value;
                base.RaisePropertyChanged("SettingVisibility");
            }
        }
        /// <summary>
        /// The per-filter flags are likewise independent of FilterVisibility: each keeps its own
        /// value whatever the overall filter flag holds.
        /// </summary>
        public Boolean GradeFilterVisibility
        {
            get
            {
                return _bGradeFilterVisibility;
            }
            set
            {
                _bGradeFilterVisibility = value;
                base.RaisePropertyChanged("GradeFilterVisibility");
            }
        }
        public Boolean SubjectFilterVisibility
        {
            get
            {
                return _bSubjectFilterVisibility;
            }
            set
            {
                _bSubjectFilterVisibility = value;
                base.RaisePropertyChanged("SubjectFilterVisibility");
            }
        }
        public Boolean ProductTypeFilterVisibility
        {
            get
            {
                return _bProductTypeFilterVisibility;
            }
            set
            {
                _bProductTypeFilterVisibility = value;
                base.RaisePropertyChanged("ProductTypeFilterVisibility");
            }
        }
        public Boolean DownloadFilterVisibility
        {
            get
            {
                return _bDownloadFilterVisibility;
            }
            set
            {
                _bDownloadFilterVisibility = value;
                base.RaisePropertyChanged("DownloadFilterVisibility");
            }
        }
        public Boolean NotificationVisibility
        {
            get
            {
                return _bNotificationVisibility;
            }
            set
            {
                _bNotificationVisibility = value;
                base.RaisePropertyChanged("NotificationVisibility");
            }
        }
        public Boolean LeftPanelAvailable
        {
            get
            {
                return _bLeftPanelAvailable;
            }
            set
            {
                _bLeftPanelAvailable = value;
                base.RaisePropertyChanged("LeftPanelAvailable");
            }
        }
        /// <summary>
        /// The public name and the field differ here too: ShowLoginScreen reads and writes
        /// _bShowLogin and notifies under ShowLoginScreen.
        /// </summary>
        public Boolean ShowLoginScreen
        {
            get
            {
                return _bShowLogin;
            }
            set
            {
                _bShowLogin = value;
                base.RaisePropertyChanged("ShowLoginScreen");
            }
        }
        public Boolean SearchVisible
        {
            get
            {
                return _bSearchVisible;
            }
            set
            {
                _bSearchVisible = value;
                base.RaisePropertyChanged("SearchVisible");
            }
        }
        public Boolean AdminButtonVisible
        {
            get
            {
                return _bAdminButtonVisible;
            }
            set
            {
                _bAdminButtonVisible = value;
                base.RaisePropertyChanged("AdminButtonVisible");
            }
        }
        public Boolean InkPadButtonVisible
        {
            get
            {
                return _bInkPadButtonVisible;
            }
            set
            {
                _bInkPadButtonVisible = value;
                base.RaisePropertyChanged("InkPadButtonVisible");
            }
        }

        /// <summary>
        /// Follows the same store-then-notify pattern, backed by _bPollVisibility in the win
        /// properties region.
        /// </summary>
        public Boolean PollVisibility
        {
            get
            {
                return _bPollVisibility;
            }
            set
            {
                _bPollVisibility = value;
                base.RaisePropertyChanged("PollVisibility");
            }
        }

        #region Banner Properties
        /// <summary>
        /// Every backing field starts as true, and that is the state bindings see before any
        /// configuration runs. To switch a control off, assign false through its property so the
        /// change is announced.
        /// </summary>
        private Boolean _bEnglishUsLanguageVisibility = true;
        private Boolean _bFrechLanguageVisibility = true;
        private Boolean _bMultiLanguageVisibility = true;
        private Boolean _bFilterVisibility = true;
        private Boolean _bSortingVisibility = true;
        private Boolean _bRecentSortVisible = true;
        private Boolean _bTitleSortVisible = true;
        private Boolean _bLexileSortVisible = true;
        private Boolean _bProductOrderSortVisibility = true;

        private Boolean _bSettingVisibility = true;
        private Boolean _bGradeFilterVisibility = true;
        private Boolean _bSubjectFilterVisibility = true;
        private Boolean _bProductTypeFilterVisibility = true;
        private Boolean _bDownloadFilterVisibility = true;
        private Boolean _bNotificationVisibility = true;
        #endregion
        
        #region win properties
        /// <summary>
        /// The regions only group fields for reading. They change nothing at run time, and fields
        /// outside them behave the same way.
        /// </summary>
        private Boolean _bLeftPanelAvailable = true;
        private Boolean _bShowLogin = true;
        private Boolean _bSearchVisible = true;
        private Boolean _bAdminButtonVisible = true;
        private Boolean _bInkPadButtonVisible = true;
        private Boolean _bSyncButtonVisibility = true;
        private Boolean _bShowRegisterNewUser = true;
        private Boolean _bShowForgotPassword = true;
        private Boolean _bShowExternalResources = true;
        private Boolean _bPollVisibility = true;
        #endregion

        /// <summary>
        /// These three fields sit outside the regions but follow the same rule: they default to
        /// true and change only through their properties.
        /// </summary>
        private Boolean _bAssignmentButtonVisibility = true;
        private Boolean _bAssessmentButtonVisibility = true;
        private Boolean _bCleverLogInVisibility = true;
    }
}
