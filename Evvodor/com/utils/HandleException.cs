using System;
using System.IO;

namespace evranex.com.utils
{
    /// <summary>
    /// Appends error entries to the application's log file.
    /// </summary>
    public class HandleException
    {
        private static readonly object _objLogLock = new object();

        /// <summary>
        /// Appends one entry (time, message and stack trace) to strLogFile when iWriteLog is not 0
        /// (the createlog setting). It is called from catch blocks, so a failure to write is
        /// swallowed rather than thrown to the caller.
        /// </summary>
        public static void ExceptionLogging(string strLogFile, string strMessage, string strStackTrace, int iWriteLog)
        {
            if (iWriteLog == 0)
            {
                return;
            }

            try
            {
                string strEntry = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + strMessage + Environment.NewLine;
                if (!string.IsNullOrEmpty(strStackTrace))
                {
                    strEntry += strStackTrace + Environment.NewLine;
                }

                lock (_objLogLock)
                {
                    File.AppendAllText(strLogFile, strEntry);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
