/*
 * Shows a yes/no poll backed by the shared PollVM instance. When loaded, it binds the pie chart,
 * the percentage labels and the visibility of the poll, error and submit areas to that view model,
 * and it subscribes to the view model's static reset event. A click on either choice sends that
 * option's id to the view model, and a reset clears both choices.
 */
using evranex.com.utils;
using evranex.com.magic.converter;
using evranex.com.magic.enums;
using evranex.com.magic.vm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for Poll.xaml
    /// </summary>
    public partial class Poll : UserControl
    {
        private PollVM _objPollVM;
        public Poll()
        {
            InitializeComponent();
            _objPollVM = PollVM.Instance;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MyPie.DataContext = _objPollVM.PollValues;
            SubmitPoll.Content = evranex.Properties.Resources.SUBMIT_BUTTON_TEXT;
            
            // The converter comes from the control's XAML resources, and the as cast gives null if
            // the key is missing or of another type.
            var pollInfoConverter = this.Resources["PollInfoConverter"] as PollInfoConverter;
            YesPercent.SetBinding(ContentProperty, CommonUtil.GetBinding("YesPercent", pollInfoConverter, _objPollVM, PropertyType.STRING));
            NoPercent.SetBinding(ContentProperty, CommonUtil.GetBinding("NoPercent", pollInfoConverter, _objPollVM, PropertyType.STRING));
            // One converter instance serves all four visibility bindings.
            var visibilityConverter = new BoolToVisibilityConverter();
            GrdPollErrorMsg.SetBinding(VisibilityProperty, CommonUtil.GetBinding("PollErrorMsgVisibility", visibilityConverter, _objPollVM, PropertyType.VISIBILITY));
            GrdPoll.SetBinding(VisibilityProperty, CommonUtil.GetBinding("PollVisibility", visibilityConverter, _objPollVM, PropertyType.VISIBILITY));
            PieChart.SetBinding(VisibilityProperty, CommonUtil.GetBinding("PollAttempted", visibilityConverter, _objPollVM, PropertyType.VISIBILITY));
            GridSubmitPoll.SetBinding(VisibilityProperty, CommonUtil.GetBinding("PollQuestionVisibility", visibilityConverter, _objPollVM, PropertyType.VISIBILITY));

            // ResetPollSelection is static, so this subscription keeps the control reachable until
            // UserControl_Unloaded removes it.
            PollVM.ResetPollSelection += PollVM_ResetPollSelection;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Yes and No share one view model call and differ only in the option id passed.
            _objPollVM.OnSelectOptionChoiceId(_objPollVM.YesOptionChoiceId);


        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            _objPollVM.OnSelectOptionChoiceId(_objPollVM.NoOptionChoiceId);
        }

        private void PollVM_ResetPollSelection(object sender, EventArgs e)
        {
            Yes.IsChecked = false;
            No.IsChecked = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PollVM.ResetPollSelection -= PollVM_ResetPollSelection;
        }

    }
}
