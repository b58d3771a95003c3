/*
 * Holds an assignment attachment's URL and a flag marking unsaved changes.
 */
namespace evranex.com.magic.vo
{
    public class AssignmentAttachment
    {
        public string URL { get; set; }
        public bool IsDirty { get; set; }
    }

}
