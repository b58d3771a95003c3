/*
 * Broadcasts requests to show a UI component through a static event and remembers the last
 * component requested, after adjusting the shared visibility sync flag.
 */
#region USINGS

using System;

using evranex.com.magic.enums;
using evranex.com.magic.config;
using System.Windows;
using System.Windows.Automation.Peers;

#endregion

namespace evranex.com.magic.events
{
    public class ComponentViewManager
    {
        public static event EventHandler<ShowComponentEventArgs> ShowComponentEvent;

        #region Public Methods

        public static void ShowComponent(Component Type)
        {
            // Any component but the shelf turns off visibility syncing; the shelf leaves it unchanged.
            if (Type != Component.SHELF)
            {
                ComponentVisibilityManager.Instance.SyncVisibility = false;
            }

            if (ShowComponentEvent != null)
            {
                ShowComponentEventArgs objEventArgs = new ShowComponentEventArgs();
                objEventArgs.Type = Type;
                // ComponentType is updated only inside this branch, so it keeps its old value when
                // no handler is subscribed; the sender is null because the class is static.
                ComponentType = Type;
                ShowComponentEvent(null, objEventArgs);
            }
        }

        #endregion
        #region Properties

        public static Component ComponentType { get; private set; }

        #endregion
    }
}
