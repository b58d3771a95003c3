// Stand-in for the TinCan library's Activity: the statement's object or a context parent,
// written as {"objectType": ..., "id": ..., "definition": {...}}; an unset definition is left out.
namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class Activity
    {
        public string ObjectType { get; set; }

        public string Id { get; set; }

        public ActivityDefinition Definition { get; set; }
    }
}
