// Stand-in for the TinCan library's AgentAccount: the account part of the actor,
// written as {"homePage": ..., "name": ...}.
namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class AgentAccount
    {
        public string HomePage { get; set; }

        public string Name { get; set; }
    }
}
