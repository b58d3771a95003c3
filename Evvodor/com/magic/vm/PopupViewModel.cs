/*
 * Holds the state that popup, splash-screen and progress-bar views bind to, through one shared
 * instance that is created lazily by the static Instance property. Each property setter stores its
 * value and then raises PropertyChanged with the property's name, so bound views refresh. Setters
 * do not compare against the old value, so assigning the same value still raises a notification.
 * The CollectionClick command is the only action here, and it only opens the collection popup by
 * setting ShowHideCollectionPopup to true.
 */
namespace evranex.com.magic.vm
{
    using evranex.com.magic.commands;
    using evranex.com.magic.model;
    using MvvmFoundation.Wpf;
    using System;
    using System.Windows.Input;

    /// <summary>
    /// ViewModel for Popups View.
    /// </summary>
    public class PopupViewModel : ObservableObject
    {
        #region Constructors
        /// <summary>
        /// The constructor is private, so the instance can only be reached through Instance. It
        /// throws InvalidOperationException when an instance already exists, so a second
        /// construction fails instead of silently replacing the shared object.
        /// </summary>
        private PopupViewModel()
        {
            if (_objInstance != null)
                throw new System.InvalidOperationException("ProductsViewModel can only be instantiated once");
            // Keeps a reference to the shared ServiceManager, taken when this instance is first
            // built.
            _objServiceManager = ServiceManager.Instance;
            // Registers this object as the singleton before the constructor returns, so Instance
            // hands out this same object from then on.
            _objInstance = this;
        } 
        #endregion 

        #region Public Properties
        /// <summary>
        /// Returns the singleton instance.
        /// </summary>
        public static PopupViewModel Instance
        {
            get
            {
                // The instance is created on first access only. The constructor has already
                // assigned _objInstance, so this assignment stores the same object again.
                if (_objInstance == null)
                    _objInstance = new PopupViewModel();
                return _objInstance;
            }
        }

        /// <summary>
        /// Property to show/hide Message popup.
        /// </summary>
        public bool DisplayMessagePopup
        {
            get
            {
                return _bDisplayMessagePopup;
            }
            set
            {
                _bDisplayMessagePopup = value;
                // The name string must match the property name exactly, or bound views will not
                // refresh. The same applies to every setter below.
                RaisePropertyChanged("DisplayMessagePopup");
            }
        }

        /// <summary>
        /// Property to show/hide Splash screen Message popup.
        /// </summary>
        public bool DisplaySplashScreenMessagePopup
        {
            get
            {
                return _bDisplaySplashScreenMessagePopup;
            }
            set
            {
                _bDisplaySplashScreenMessagePopup = value;
                RaisePropertyChanged("DisplaySplashScreenMessagePopup");
            }
        }

        /// <summary>
        /// Property to get/set PopupMessage.
        /// </summary>
        public string PopupMessage
        {
            get
            {
                return _strPopUpMessage;
            }
            set
            {
                _strPopUpMessage = value;
                RaisePropertyChanged("PopupMessage");
            }
        }

        /// <summary>
        /// Property to get/set Splash screen PopupMessage.
        /// </summary>
        public string SplashScreenPopupMessage
        {
            get
            {
                return _strSplashScreenPopUpMessage;
            }
            set
            {
                _strSplashScreenPopUpMessage = value;
                RaisePropertyChanged("SplashScreenPopupMessage");
            }
        }

        /// <summary>
        /// Opacity for the background
        /// </summary>
        public double PopupOpacity
        {
            get
            {
                // Returns 0.0 until a value is assigned, because the field has no initializer.
                return _dPopupBgOpacity;
            }
            set
            {
                _dPopupBgOpacity = value;
                RaisePropertyChanged("PopupOpacity");
            }
        }

        /// <summary>
        /// Should popup be visible?
        /// </summary>
        public bool DisplayLoadingPopup
        {
            get
            {
                return _bDisplayLoadingPopup;
            }
            set
            {
                _bDisplayLoadingPopup = value;
                RaisePropertyChanged("DisplayLoadingPopup");
            }
        }

        public bool ShowAnimation
        {
            get
            {
                return _bShowAnimation;
            }
            set
            {
                // Store and notify, the same as the other properties. The value is not read
                // anywhere else in this class.
                _bShowAnimation = value;
                RaisePropertyChanged("ShowAnimation");
            }
        }

        /// <summary>
        /// Progress bar visibility
        /// </summary>
        public bool ProgressBarVisibility
        {
            get
            {
                return _bProgressBarVisibility;
            }
            set
            {
                _bProgressBarVisibility = value;
                RaisePropertyChanged("ProgressBarVisibility");
            }
        }

        /// <summary>
        /// Progress bar Value.
        /// </summary>
        public int ProgressBarValue
        {
            get
            {
                return _iProgressBarValue;
            }
            set
            {
                // No clamping is done here, so any int, including negatives, reaches the bound
                // progress bar. Any range limit comes from the control's own Minimum and Maximum.
                _iProgressBarValue = value;
                RaisePropertyChanged("ProgressBarValue");
            }
        }

        /// <summary>
        /// Used to bind the visibility property of the SplashScreenProgressBar with the viewmodel property
        /// </summary>
        public bool SplashScreenProgressBarVisibility
        {
            get
            {
                return _bSplashScreenProgressBarVisibility;
            }
            set
            {
                _bSplashScreenProgressBarVisibility = value;
                RaisePropertyChanged("SplashScreenProgressBarVisibility");
            }
        }

        /// <summary>
        /// The value to be displayed in the SplashScreenProgressBar
        /// </summary>
        public int SplashScreenProgressBarValue
        {
            get 
            {
                return _iSplashScreenProgressBarValue; 
            }
            set 
            { 
                // Works like ProgressBarValue but feeds the splash-screen bar. The two values are
                // independent, so updating one leaves the other unchanged.
                _iSplashScreenProgressBarValue = value;
                RaisePropertyChanged("SplashScreenProgressBarValue"); 
            }
        }

        /// <summary>
        /// Command to open the collection
        /// </summary>
        public ICommand CollectionClick
        {
            get
            {
                // The command is built once and then reused on later reads. Its can-execute
                // delegate always returns true, so the command is always enabled.
                if (null == _cmdCollection)
                    _cmdCollection = new DelegateCommand(OnCollectionClick, () => true);
                return _cmdCollection;
            }
        }
        #endregion Public Properties

        #region Command functions
        /// <summary>
        /// This method shows the collection popup
        /// </summary>
        private void OnCollectionClick()
        {
            // Only opens the popup. Nothing in this class sets the flag back to false, so closing
            // the popup means writing false to ShowHideCollectionPopup.
            ShowHideCollectionPopup = true;
        }
        #endregion Command functions

        #region Public data
        /// <summary>
        /// Backed by _bDisplayCollectionPopup, whose name differs from the property name; the
        /// notification string uses the property name.
        /// </summary>
        public bool ShowHideCollectionPopup
        {
            get
            {
                return _bDisplayCollectionPopup;
            }
            set
            {
                _bDisplayCollectionPopup = value;
                RaisePropertyChanged("ShowHideCollectionPopup");
            }
        }
        #endregion Public data

        #region Private Data
        /// <summary>
        /// A static field shared by the whole process, which holds the single instance handed out
        /// by Instance.
        /// </summary>
        private static PopupViewModel _objInstance;
        private ServiceManager _objServiceManager;
        private string _strPopUpMessage;
        private string _strSplashScreenPopUpMessage;
        private bool _bDisplayMessagePopup;
        private bool _bDisplaySplashScreenMessagePopup;
        private double _dPopupBgOpacity;
        private bool _bDisplayLoadingPopup;
        /// <summary>
        /// The explicit 0 matches the default int value, so the progress bar starts empty until a
        /// value is set.
        /// </summary>
        private int _iProgressBarValue = 0;
        private bool _bProgressBarVisibility;
        private int _iSplashScreenProgressBarValue = 0;
        private bool _bSplashScreenProgressBarVisibility;
        private bool _bShowAnimation;
        private bool _bDisplayCollectionPopup;
        private ICommand _cmdCollection;


        #endregion Private Data
    }
}
