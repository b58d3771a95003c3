/*
 * Records one learner's assignment answer: its id, text, status, attachments and dates.
 */
using System;
using System.Collections.Generic;
using MvvmFoundation.Wpf;

namespace evranex.com.magic.vo
{
    /// <summary>
    /// Only SubmittedDate raises PropertyChanged. Bound views refresh on a change to that property
    /// alone, while changes to the other properties go unnoticed by bindings.
    /// </summary>
    public class AssignmentResponse : ObservableObject
    {

        public string AssignmentID { get; set; }
        public string ResponseText { get; set; }
        public string Status { get; set; }
        public List<AssignmentAttachment> Attachments { get; set; }
        public DateTime ModifiedDate { get; set; }
        string _strSubmittedDate;
        public String SubmittedDate 
        {
            get
            {
                return _strSubmittedDate;
            }
            set
            {
                _strSubmittedDate = value;
                RaisePropertyChanged("SubmittedDate");
            }
        }
        public AssignmentResponse()
        {
            // Attachments starts as an empty list, so callers can add items without a null check
            // unless the property is replaced with null.
            Attachments = new List<AssignmentAttachment>();
            
        }
        
    }
    

}
