using System.Text;
using evranex.com.magic.vm.externalComponents;
using evranex.com.magic.config;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// This class handles the account panel.
    /// </summary>
    public class AccountPanelManager : BaseUserVM
    {
        /// <summary>
        /// To manage singleton instance
        /// </summary>
        private static AccountPanelManager _objInstance;
        private bool _bAccountVisibility;

        /// <summary>
        /// Constructor
        /// </summary>
        private AccountPanelManager()
        {
            // The constructor is private and _objInstance is set only by Instance after this runs,
            // so this check only trips if a second instance is created by reflection or from
            // inside this class.
            if (_objInstance != null)
                throw new System.InvalidOperationException("AccountPanelManager can only be instantiated once");
        }

        /// <summary>
        /// To get singleton object of the current class
        /// </summary>
        public static AccountPanelManager Instance
        {
            get
            {
                if (_objInstance == null)
                    _objInstance = new AccountPanelManager();

                return AccountPanelManager._objInstance;
            }
        }

        /// <summary>
        /// Represents the account panel visibility
        /// </summary>
        public bool AccountVisibility
        {
            get { return _bAccountVisibility; }
            set
            {
                _bAccountVisibility = value;
                RaisePropertyChanged("AccountVisibility");
            }
        }


        /// <summary>
        /// This property return true if account pannel is open else false
        /// </summary>
        public bool IsAccountPanelOpen { get; set; }

        public void OpenAccountPanel()
        {
            IsAccountPanelOpen = true;
            StringBuilder sbPostData = new StringBuilder();
            sbPostData.Append("j_username=");
            // The credentials are escaped so that "&", "=" and spaces cannot break the query
            // string; a missing name or password is sent as empty.
            sbPostData.Append(System.Uri.EscapeDataString(LoginVM.Instance.UserName ?? string.Empty));
            sbPostData.Append("&j_password=");
            sbPostData.Append(System.Uri.EscapeDataString(LoginVM.Instance.Password ?? string.Empty));
            sbPostData.Append("&hideHeaderFooter=true&landingPage=accountdetail.htm");
            InternalBrowserManager.Instance.NavigateToURL(Config.AdminURL, sbPostData.ToString());
        }

        /// <summary>
        /// To dispose the object
        /// </summary>
        public new void Dispose()
        {
            // This hides the base Dispose and does not remove the service event handlers that a
            // call through a BaseUserVM reference would remove.
            AccountVisibility = false;
            IsAccountPanelOpen = false;
        }
    }
}
