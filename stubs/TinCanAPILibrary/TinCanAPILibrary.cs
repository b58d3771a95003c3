// Stand-in for the TinCan library's root namespace "TinCanAPILibrary", which the program imports
// (LearnerVM.cs, AssignmentsVM.Response.cs, AssignmentAttachmentManager.cs) but uses nothing from.
// A namespace exists only through a type, so this one holds an empty internal marker.
namespace TinCanAPILibrary
{
    internal static class NamespaceMarker
    {
    }
}
