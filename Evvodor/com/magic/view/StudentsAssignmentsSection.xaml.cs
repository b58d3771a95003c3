/*
 * Scrolls a student assignments list by touch. Starting a manipulation raises an event that tells
 * listeners to close open popups. Each delta scrolls the viewer by the cumulative drag, measured
 * from a stored offset. Completion saves the last offset, clamped to the scrollable range. The
 * stored offset is static, so every instance shares it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evranex.com.magic.view {
    public partial class StudentsAssignmentsSection : UserControl {
        public static event EventHandler CloseOpenedPopUps;
        private static double dVerticalOffSet = 0.0;
        private double dNewVerticalOffset;

        public StudentsAssignmentsSection() {
            InitializeComponent();
        }

        private void ShowAssignmentDetailsView(object sender, MouseButtonEventArgs e) {
            vm.assignments.AssignmentsVM.Instance.ShowAssignmentView();
        }

        private void StudentAssignmentsScroller_ManipulationStarting(object sender,
            ManipulationStartingEventArgs e) {
            // Manipulation positions are reported relative to this control.
            e.ManipulationContainer = this;
            e.Handled = true;

            if(CloseOpenedPopUps != null) {
                CloseOpenedPopUps(null,null);
            }
        }

        private void StudentAssignmentsScroller_ManipulationDelta(object sender,
            ManipulationDeltaEventArgs e) {
            // Dragging down 40 from a saved offset of 100 gives 60. Because the translation is
            // cumulative, the saved offset must not change until completion.
            dNewVerticalOffset = dVerticalOffSet - e.CumulativeManipulation.Translation.Y;
            StudentAssignmentsScroller.ScrollToVerticalOffset(dNewVerticalOffset);

            vm.assignments.AssignmentsVM.Instance.AssignmentsManipulations = true;
        }

        private void StudentAssignmentsScroller_ManipulationCompleted(object sender,
            ManipulationCompletedEventArgs e) {
            dVerticalOffSet = dNewVerticalOffset;

            // Deltas are not clamped, so clamping happens here. For example, an extent of 500 and
            // a viewport of 200 cap the offset at 300.
            if(dVerticalOffSet < 0) {
                dVerticalOffSet = 0;
            }
            else if(dVerticalOffSet > StudentAssignmentsScroller.ExtentHeight -
                                      StudentAssignmentsScroller.ViewportHeight) {
                dVerticalOffSet = StudentAssignmentsScroller.ExtentHeight -
                                  StudentAssignmentsScroller.ViewportHeight;
            }
        }
    }
}
