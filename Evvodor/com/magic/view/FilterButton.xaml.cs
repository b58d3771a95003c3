#region Namespaces


using System;
using System.Windows.Controls;
using evranex.com.interfaces;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
#endregion Namespaces

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for FilterButton
    /// </summary>
    public partial class FilterButton : UserControl, IDisposableFilterButton
    {

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public FilterButton()
        {
            InitializeComponent();
            // Each instance subscribes to this static event, so one raise reaches every filter
            // button created so far. The static event keeps a reference to each subscribed
            // instance.
            ChildFilter.DisposeFilterButtons += this.DisposeFilterButtons;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Extended Scrollbar
        /// </summary>
        public static ExtendedScrollViewer ParentScrollContainer { get; set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Dispose filter buttons binding
        /// </summary>
        private void DisposeFilterButtons(object sender, EventArgs e)
        {
            // Sender and args are ignored; each subscribed button disposes itself.
            this.Dispose();
        }

        /// <summary>
        /// Disposing buttons created on filter
        /// </summary>
        public void Dispose()
        {
            // Bindings are cleared before DataContext is nulled, so the toggle's bindings are not
            // re-evaluated against a null context.
            BindingOperations.ClearAllBindings(this.FilterTglButton);
            this.DataContext = null;           
        }
        #endregion Events
    }
}
