/*
 * Contract for objects that can be opened by ID and title, deleted by ID, or given a named action.
 */
namespace evranex.com.magic.interfaces
{
    public interface IActionableObject
    {
        void Open(string strID, string strTitle, string strObjectID);
        void Delete(string strID);
        void HandleUniqueCase(string strID, string strAction, string strEntityID, string strTitle);
    }
}
