// Stand-in for the TinCan library's Context: the context of a statement,
// written as {"contextActivities": {...}}.
namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class Context
    {
        public Context(ContextActivities objContextActivities)
        {
            ContextActivities = objContextActivities;
        }

        public ContextActivities ContextActivities { get; private set; }
    }
}
