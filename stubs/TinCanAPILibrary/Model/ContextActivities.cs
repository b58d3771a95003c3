// Stand-in for the TinCan library's ContextActivities: the parent activity of a statement,
// written as {"parent": {...}}.
namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class ContextActivities
    {
        public Activity Parent { get; set; }
    }
}
