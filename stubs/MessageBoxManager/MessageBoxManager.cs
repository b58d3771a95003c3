// Stand-in for the MessageBoxManager helper, which relabels the buttons of the message boxes
// shown between Register() and Unregister() through a Windows hook. This plain stand-in keeps
// the captions but installs no hook, so message boxes show their usual button texts.
namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        public static string OK = "OK";
        public static string Yes = "Yes";
        public static string No = "No";

        public static void Register()
        {
        }

        public static void Unregister()
        {
        }
    }
}
