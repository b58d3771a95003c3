/*
 * Constructing a publisher view model runs the base user setup, then opens the admin panel through
 * AdminPanelManager's shared instance.
 */
using System.Windows.Threading;
using System.Windows;

using evranex.com.magic.config;
using evranex.com.magic.enums;

namespace evranex.com.magic.vm
{
    public class PublisherVM : BaseUserVM
    {
       
        public PublisherVM()
            : base()
        {
            Init();
        }

        private void Init()
        {
            AdminPanelManager.Instance.OpenAdminPanel();
        }
    }
}
