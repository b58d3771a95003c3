/*
 * WPF user control whose code-behind builds the component from its markup and, when unloaded,
 * detaches its filter grid, label and button from their bindings and drops its resources and data
 * context.
 */
namespace evranex.com.magic.view {
    
    
    /// <summary>
    /// ScrollableFilterItem
    /// </summary>
    public partial class ScrollableFilterItem : System.Windows.Controls.UserControl {

        public ScrollableFilterItem() {
            // Creates the named elements that the unload handler later clears, so it must run
            // first.
            this.InitializeComponent();
        }

        /// <summary>
        /// Unsubscribes itself after the cleanup, so if the control is loaded again, a later unload
        /// skips these steps.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Data.BindingOperations.ClearAllBindings(GridFilterButton);
            System.Windows.Data.BindingOperations.ClearAllBindings(LblFilterButton);
            System.Windows.Data.BindingOperations.ClearAllBindings(BtnFilterButton);
            this.Unloaded -= new System.Windows.RoutedEventHandler(this.UserControl_Unloaded);
            this.Resources.Clear();
            this.DataContext = null;
        }

        #region methods

        private void BtnFilterButton_StylusButtonUp(object sender, System.Windows.Input.StylusButtonEventArgs e) {
            
        }
        
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
        }
        #endregion
    }
}
