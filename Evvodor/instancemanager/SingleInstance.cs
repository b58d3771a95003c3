using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace evranex.instancemanager
{
    /// <summary>
    /// Keeps one running instance per user. The mutex is named from the assembly's Guid
    /// (ProgramInfo.AssemblyGuid). A second instance broadcasts WM_SHOWFIRSTINSTANCE, which the
    /// main window of the first instance handles by bringing itself forward.
    /// </summary>
    public static class SingleInstance
    {
        private const int HWND_BROADCAST = 0xffff;

        public static readonly int WM_SHOWFIRSTINSTANCE = RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|" + ProgramInfo.AssemblyGuid);

        private static Mutex _objMutex;

        [DllImport("user32")]
        private static extern int RegisterWindowMessage(string strMessage);

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hWnd, int iMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns false when another instance of this user already holds the mutex.
        /// </summary>
        public static bool Start()
        {
            bool bOnlyInstance = false;
            string strMutexName = String.Format("Local\\{0}", ProgramInfo.AssemblyGuid);

            _objMutex = new Mutex(true, strMutexName, out bOnlyInstance);
            return bOnlyInstance;
        }

        /// <summary>
        /// Asks the running instance to show its window.
        /// </summary>
        public static void ShowFirstInstance()
        {
            PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
