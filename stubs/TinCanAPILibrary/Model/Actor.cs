// Stand-in for the TinCan library's Actor: an agent with a name and an account,
// written as {"objectType": "Agent", "name": ..., "account": {...}}.
namespace RusticiSoftware.TinCanAPILibrary.Model
{
    public class Actor
    {
        public Actor(string strName, AgentAccount objAccount)
        {
            Name = strName;
            Account = objAccount;
        }

        public string ObjectType
        {
            get { return "Agent"; }
        }

        public string Name { get; private set; }

        public AgentAccount Account { get; private set; }
    }
}
