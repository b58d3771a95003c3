/*
 * Opens a product URL in the internal browser and reports viewing to analytics as the WEB
 * component. Open stores the product details and verb, stamps the start time, records an attempt,
 * navigates and shows itself. When a component of another type is shown while this one is visible,
 * the elapsed whole seconds are reported with the stored verb and the component hides. Open must
 * run before that hide path, since the start time and verb come from it.
 */
using System;
using System.Windows;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using RusticiSoftware.TinCanAPILibrary.Model;
using evranex.com.magic.model;

namespace evranex.com.magic.vm.externalComponents
{
    public class AnalyticsEnabledInternalBrowserManager : ExternalComponent
    {
        private static AnalyticsEnabledInternalBrowserManager _objInstance;
        private DateTime _objStartDateTime;
        private StatementVerb _objVerb;

        public static AnalyticsEnabledInternalBrowserManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new AnalyticsEnabledInternalBrowserManager();
                }

                return _objInstance;
            }
        }

        /// <summary>
        /// The constructor is private and stores itself in _objInstance, so any second construction
        /// throws; the base constructor subscribes it to ShowComponentEvent.
        /// </summary>
        private AnalyticsEnabledInternalBrowserManager() : base(Component.WEB)
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("AnalyticsEnabledInternalBrowserManager can be instantiated only once");
            }

            _objInstance = this;
        }

        public void Open(string strURL, string strProductID, string strProductTitle, ProductType objProductype, StatementVerb objVerb)
        {
            this.ID = strProductID;
            this.Title = strProductTitle;
            this.PType = objProductype;
            this._objVerb = objVerb;

            // Read back in OnShowComponentEvent to measure viewing time.
            this._objStartDateTime = DateTime.Now;
            this.SetAttempted("product");

            InternalBrowserManager.Instance.NavigateToURL(strURL);
            this.Visible = true;
        }

        internal override void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            //When a component loads we set the set visibility to false in components which are visible
            //To hide the inactive ones. Activation of components is now handled using "focus change" via
            //the ShowComponent event.
            if (e.Type != this.Type && this.Visible)
            {
                // Opened at 10:00:00 and left at 10:01:05.7 gives 65.7 seconds, which Floor turns
                // into "65".
                TimeSpan objViewingTime = DateTime.Now.Subtract(this._objStartDateTime);
                this.SetTimeSpent(Math.Floor(objViewingTime.TotalSeconds).ToString(), this._objVerb, "product");
                this.Visible = false;
            }
        }
    }
}
