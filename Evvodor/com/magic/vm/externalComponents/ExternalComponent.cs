/*
 * Base for viewer components that share visibility, a fixed component type and the product ID,
 * title and type reported to analytics. Its constructor subscribes the subclass's
 * OnShowComponentEvent to the static ComponentViewManager.ShowComponentEvent, so each component
 * hears every show request and decides for itself whether to hide. SetAttempted and SetTimeSpent
 * build a statement through StatementGenerator and queue its JSON with AnalyticsManager, only when
 * analytics is enabled and the user is not anonymous.
 */
using evranex.com.magic.enums;
using MvvmFoundation.Wpf;
using System.Windows;
using evranex.com.magic.events;
using System;
using evranex.com.magic.config;
using evranex.com.magic.vm.Analytics;
using RusticiSoftware.TinCanAPILibrary.Model;

namespace evranex.com.magic.vm.externalComponents
{
    public abstract class ExternalComponent : ObservableObject
    {
        protected bool _bVisible;

        //Properties
        public bool Visible
        {
            get
            {
                return _bVisible;
            }
            set
            {
                _bVisible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        public Component Type { get; private set; }

        internal string ID { get; set; }
        internal string Title { get; set; }
        internal ProductType PType { get; set; }

        internal abstract void OnShowComponentEvent(object sender, ShowComponentEventArgs e);

        internal ExternalComponent(Component componentType)
        {
            this.Type = componentType;
            // Because the event is static, each instance receives show requests for every
            // component type; subclasses filter on e.Type.
            ComponentViewManager.ShowComponentEvent += this.OnShowComponentEvent;
        }

        internal void SetAttempted(string strFunction)
        {
            if(Config.AnalyticsEnabled && LoginVM.Instance.UserInfo.Type != UserType.ANONYMOUS)
            {            
                // The endpoint is the activation URL cut just before "?username=", dropping that
                // query and everything after it; if the marker is missing, IndexOf gives -1 and
                // Substring throws.
                StatementGenerator objStmtGenerator = new StatementGenerator(LoginVM.Instance.UserName, Config.TeacherProductActivationURL.Substring(0, Config.TeacherProductActivationURL.IndexOf("?username=")), Config.Tenant, PType);
                String strTransactionData = objStmtGenerator.CreateAttemptedJSON(ID, Title);

                AnalyticsManager.Instance.AddTransactionData(strTransactionData, strFunction);
            }
        }

        internal void SetTimeSpent(String strTimeSpent, StatementVerb objVerb, String strFunction)
        {
            if (Config.AnalyticsEnabled && LoginVM.Instance.UserInfo.Type != UserType.ANONYMOUS)
            {
                StatementGenerator objStmtGenerator = new StatementGenerator(LoginVM.Instance.UserName, Config.TeacherProductActivationURL.Substring(0, Config.TeacherProductActivationURL.IndexOf("?username=")), Config.Tenant, PType);
                // Unlike the attempt statement, this one also carries the seconds string and the
                // verb chosen by the caller.
                String strTransactionData = objStmtGenerator.CreateTimeSpentJSON(ID, Title, strTimeSpent, objVerb);

                AnalyticsManager.Instance.AddTransactionData(strTransactionData, strFunction);
            }
        }
    }
}
