using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evranex.com.magic.vm;

namespace evranex.com.magic.view
{
    /// <summary>
    /// The learner's header: assignments, assessments, notifications, sync, profile picture and user menu.
    /// ShelfView places it for the learner role.
    /// </summary>
    public partial class LearnerHeaderPanel : UserControl
    {
        public LearnerHeaderPanel()
        {
            InitializeComponent();
        }

        private void ShowAssignmentView(object sender, MouseButtonEventArgs e)
        {
            vm.assignments.AssignmentsVM.Instance.AssignmentHeaderIconClicked();
        }

        private void ShowAssessments(object sender, MouseButtonEventArgs e)
        {
            AssessmentManager.Instance.OpenAssessment();
        }

        private void BtnSync_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Instance.HeaderPanelVM.Sync();
        }
    }
}
