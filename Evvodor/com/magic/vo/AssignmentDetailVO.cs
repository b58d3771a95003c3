/*
 * Holds one assignment's details as plain settable properties: ID, title, description and score as
 * strings, with the created and due dates also kept as strings rather than parsed dates. It also
 * carries book-prompt and due-status flags, a response object, an array of teacher responses,
 * TinCan transaction info, and the teacher's name, username and profile image fields. It has no
 * logic, so every value starts at its default.
 */
using System;
using System.Linq;

namespace evranex.com.magic.vo
{
    public class AssignmentDetailVO
    {
        public String ID { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String CreatedDate { get; set; }
        public String DueOn { get; set; }
        public String ProductID { get; set; }
        public String Score { get; set; }
        public bool IsBookPrompt { get; set; }
        public AssignmentResponse Response { get; set; }

        public AssignmentTeacherResponse[] TeacherResponse { get; set; }
        public TinCanTransaction TinCanTransactionInfo { get; set; }
        public bool DueStatus { get; set; }
        public string TeacherProfileImagePath { get; set; }
        public bool TeacherProfilepictureAdded { get; set; }
        public string TeacherFirstName { get; set; }
        public string TeacherUserName { get; set; }
    }
}
