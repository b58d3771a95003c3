using MvvmFoundation.Wpf;
using System.Runtime.Serialization.Json;
using evranex.com.magic.vm;
using evranex.com.magic.vo;
using evranex.com.magic.interfaces;

namespace evranex.com.magic.vm.assignments {
    public partial class AssignmentsVM : ObservableObject, IActionableObject {
        /*
         * Constructs the teacher response objects.
         */
        private AssignmentTeacherResponse[] CreateTeacherResponseList(dynamic dynAssignmentInfo) {
            dynamic grading = dynAssignmentInfo.assignmentTeacherScoreSO;
            dynamic responses = dynAssignmentInfo.assignmentTeacherResponseSOList;
            AssignmentTeacherResponse[] retResponses = null;
            // Check if there are teacher responses, either a list or a single one.
            if (responses != null) {
                // A list of replies exposes Count; a single reply gives null here and is wrapped
                // in a one-element array below.
                if (responses.Count != null) {
                    retResponses = new AssignmentTeacherResponse[responses.Count];
                    for (int i = 0; i < responses.Count; ++i) {
                        retResponses[i] = CreateTeacherResponse(responses[i]);
                    }
                }
                else {
                    retResponses = new AssignmentTeacherResponse[1];
                    retResponses[0] = CreateTeacherResponse(responses);
                }
                // An empty list of replies still gives the caller one empty entry to carry the score.
                if (retResponses.Length == 0) {
                    retResponses = new AssignmentTeacherResponse[1];
                    retResponses[0] = new AssignmentTeacherResponse();
                }
                // The list holds at least one entry here, and only the last entry receives
                // the teacher's score.
                SetScore(retResponses[retResponses.Length - 1], grading);
            }
            else {
                // There are no teacher responses.
                retResponses = new AssignmentTeacherResponse[1];
                // The caller always gets at least one entry, so with no replies an empty response
                // is built just to carry the score.
                retResponses[0] = new AssignmentTeacherResponse();
                retResponses[0] = SetScore(retResponses[0], grading);
            }
            return retResponses;
        }
    }
}
