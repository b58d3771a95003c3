/*
 * Shows a notification's details. On Loaded it binds five text blocks to properties of the
 * NotificationItemsVM held in DataContext, and caps the heights of the two entity text blocks at
 * their first size change. The action button runs the ActionButtonClicked command of the
 * NotificationItemsVM singleton and then raises ActionTriggered.
 */
using evranex.com.magic.vm;
using System;
using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.enums;
using evranex.com.utils;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for NotificationDetailedView.xaml
    /// </summary>
    public partial class NotificationDetailedView : UserControl
    {

        public event EventHandler ActionTriggered;

        public NotificationDetailedView()
        {
            InitializeComponent();
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be a NotificationItemsVM; the detail fields follow its changes.
            NotificationItemsVM viewModel = (NotificationItemsVM)this.DataContext;
            txtTitle.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("NotificationSectionTitle", viewModel, PropertyType.STRING));
            txtMessage.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("Message", viewModel, PropertyType.STRING));
            txtDiscription.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("NotificationSectionDescription", viewModel, PropertyType.STRING));
            txtEntityTitle.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("EntitySectionTitle", viewModel, PropertyType.STRING));
            // These handlers are added again on each Loaded, but each one removes itself after it
            // runs.
            txtEntityTitle.SizeChanged += new SizeChangedEventHandler(txtEntityTitle_SizeChanged);
            txtEntityDescription.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("EntitySectionDescription", viewModel, PropertyType.STRING));
            txtEntityDescription.SizeChanged += new SizeChangedEventHandler(txtEntityDescription_SizeChanged);
        }

        private void Action_Click(object sender, RoutedEventArgs e)
        {
            // Uses the singleton's command rather than the DataContext instance; listeners to
            // ActionTriggered are notified only after the command has executed.
            NotificationItemsVM.Instance.ActionButtonClicked.Execute(null);
            if (ActionTriggered != null)
                ActionTriggered(this, new EventArgs());
        }

        void txtEntityTitle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the entity title at 18 pixels.
            if (txtEntityTitle.ActualHeight > 18)
                txtEntityTitle.Height = 18;
            // Removing with a new delegate works because delegates compare equal by target and
            // method. The handler runs once per subscription, so later growth is not clamped.
            txtEntityTitle.SizeChanged -= new SizeChangedEventHandler(txtEntityTitle_SizeChanged);
        }        

        void txtEntityDescription_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the entity description at 60 pixels; like the title handler, it runs once per
            // Loaded subscription.
            if (txtEntityDescription.ActualHeight > 60)
                txtEntityDescription.Height = 60;
            txtEntityDescription.SizeChanged -= new SizeChangedEventHandler(txtEntityDescription_SizeChanged);
        }
    }
}
