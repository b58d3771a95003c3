namespace evranex.com.magic.vm.externalComponents
{
    using evranex.com.magic.events;
    using evranex.com.magic.enums;
    using evranex.com.utils;
    using evranex.Properties;
    using System;

    /// <summary>
    /// Just a single instance class. Cannot be instantiated more than once.
    /// </summary>
    public class InternalBrowserManager : ExternalComponent
    {
        #region Member Variables
        private static InternalBrowserManager _objInstance;
        #endregion 

        #region Events
        /// <summary>
        /// Event dispatched by this class to indicate that a URL navigation is required.
        /// </summary>
        public event EventHandler<NavigationInfoEventArgs> NavigateToURLEvent;
        #endregion Events

        #region Constructor
        private InternalBrowserManager()
            : base(Component.WEB)
        {            
            if (_objInstance != null)
                throw new System.InvalidOperationException("InternalBrowserManager can be instantiated only once");
            _objInstance = this;
        } 

        public const string ABOUT_BLANK = "about:blank";
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// Returns a sinlgeton instance of this class. 
        /// </summary>
        public static InternalBrowserManager Instance
        {
            get
            {
                if (_objInstance == null)
                    _objInstance = new InternalBrowserManager();
                return _objInstance;
            }
        }
        #endregion 
        
        #region Public Methods
        /// <summary>
        /// Open the URL in the internal browser.
        /// </summary>
        /// <param name="strURL">The URL to be navigatged to.</param>
        public void NavigateToURL(string strURL)
        {
            NavigateToURL(strURL, null);
        }

        public void NavigateToURL(string strURL, string strPostData)
        {
            Uri uriURL;
            // A string that is not a valid absolute or relative URI throws ArgumentException
            // before any component is shown.
            if (!Uri.TryCreate(strURL, UriKind.RelativeOrAbsolute, out uriURL))
                throw new ArgumentException("Invalid URL");
            // Navigation goes ahead when the network is available, when the target is the blank
            // page, or when it is an absolute file URI; any other address while offline only shows
            // the unavailable message.
            if (Network.IsAvailable || strURL == ABOUT_BLANK || (uriURL.IsAbsoluteUri && uriURL.Scheme == Uri.UriSchemeFile))
            {
                // The browser is shown first so other components receive the show event and hide
                // themselves before navigation starts.
                ComponentViewManager.ShowComponent(this.Type);
                DispatchNavigateToURLEvent(strURL, strPostData);
                Visible = true;
            }
            else 
                CommonUtil.ShowMessage(Resources.INTERNET_UNAVAILABLE);
        }
        #endregion Public Methods
      
        #region Private Methods
        /// <summary>
        /// Dispatch NavigateToURL event. Pass a Wrapper object which tells the intended URL 
        /// </summary>
        /// <param name="strURL">The URL to navigate to.</param>
        private void DispatchNavigateToURLEvent(string strURL, string strData)
        {
            // The delegate is copied to a local so a subscriber removed between the null check and
            // the call cannot cause a null reference.
            EventHandler<NavigationInfoEventArgs> handler = NavigateToURLEvent;
            if (handler != null)
            {
                NavigationInfoEventArgs objEventArgs = new NavigationInfoEventArgs();
                objEventArgs.Source = strURL;
                objEventArgs.Data = strData;
                handler(this, objEventArgs);
            }
        }

        #region Event Handlers
        internal override void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            // The page is cleared only when a different component is shown while this browser is
            // visible; the Visible check also stops recursion, because NavigateToURL below shows
            // this component again.
            if (e.Type != this.Type && Visible)
            {            
                // Navigating to the blank page clears the current content even offline, since the
                // blank page is always allowed.
                NavigateToURL(ABOUT_BLANK);
                // This must come after NavigateToURL, which sets Visible back to true.
                Visible = false;
            }           
        }
        #endregion Event Handlers

        #endregion Private Methods
    }
}
