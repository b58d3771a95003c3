using System;
using evranex.com.magic.vm.externalComponents;
using System.Text;



namespace evranex.com.magic.vm
{
    /// <summary>
    /// Singleton that opens the web admin panel already signed in with the current user's
    /// credentials.
    /// </summary>
    public class AdminPanelManager
    {
        private static AdminPanelManager _objInstance;
        private AdminPanelManager()
        {
            if (_objInstance != null)
            {
                throw new System.InvalidOperationException("AdminPanelManager can only be instantiated once");
            }
        }

        public static AdminPanelManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new AdminPanelManager();
                }
                return _objInstance;
            }
        }

        public bool IsAdminPanelOpen { get; set; }

        /// <summary>
        /// Sends j_username and j_password as form data plus hideHeaderFooter=true so the page is
        /// embedded without its own header and footer; the values are URL encoded before they
        /// are appended.
        /// </summary>
        public void OpenAdminPanel()
        {
            IsAdminPanelOpen = true;
            StringBuilder sbPostData = new StringBuilder();
            sbPostData.Append("j_username=");
            sbPostData.Append(Uri.EscapeDataString(LoginVM.Instance.UserName ?? string.Empty));
            sbPostData.Append("&j_password=");
            sbPostData.Append(Uri.EscapeDataString(LoginVM.Instance.Password ?? string.Empty));
            sbPostData.Append("&hideHeaderFooter=true");
            InternalBrowserManager.Instance.NavigateToURL(evranex.com.magic.config.Config.AdminURL, sbPostData.ToString());
        }
    }
}
