using System;
using System.IO;
using System.Net;
using System.Threading;
using evranex.com.magic.config;

namespace evranex.com.utils
{
    /// <summary>
    /// Downloads one URL to a file on a worker thread with HttpWebRequest, optionally resuming an
    /// existing partial file (Range from its length). DownloadProgressChanged and DownloadCompleted
    /// are raised on that worker thread, so callers that touch the UI marshal themselves.
    /// One instance runs one download at a time (IsBusy).
    /// </summary>
    public class DownloadFileAsyncExtended
    {
        /// <summary>
        /// How often DownloadProgressChanged is raised while bytes arrive: Never throttles by neither
        /// time nor size and raises it each time the whole percentage changes. Whatever the setting,
        /// one last report is raised before DownloadCompleted, so the final byte counts are always
        /// known to the completion handlers that compare them.
        /// </summary>
        public enum UpdateFrequency
        {
            Never,
            Low,
            Normal,
            EVERY_1MB
        }

        private const int BUFFER_SIZE = 8192;

        private HttpWebRequest _objRequest;

        public event EventHandler<FileDownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<FileDownloadCompletedEventArgs> DownloadCompleted;

        /// <summary>
        /// Set by CancelAsync and kept until the next download starts, so completion handlers can
        /// tell a cancelled download from a failed one.
        /// </summary>
        public bool cancelDownload;

        public UpdateFrequency ProgressUpdateFrequency { get; set; }

        public bool IsBusy { get; private set; }

        public DownloadFileAsyncExtended()
        {
            ProgressUpdateFrequency = UpdateFrequency.Normal;
        }

        public void DowloadFileAsync(string strURL, string strLocalPath, object objUserToken, bool bResume)
        {
            DowloadFileAsync(strURL, strLocalPath, objUserToken, bResume, false);
        }

        /// <summary>
        /// bDeletePartialFile: a download that fails or is cancelled removes what it wrote, for
        /// callers that never resume (the four-argument form keeps the partial file for a later resume).
        /// </summary>
        public void DowloadFileAsync(string strURL, string strLocalPath, object objUserToken, bool bResume, bool bDeletePartialFile)
        {
            cancelDownload = false;
            IsBusy = true;

            Thread thrdDownload = new Thread(() => Download(strURL, strLocalPath, objUserToken, bResume, bDeletePartialFile));
            thrdDownload.IsBackground = true;
            thrdDownload.Name = "DownloadFileAsyncExtended";
            thrdDownload.Start();
        }

        public void CancelAsync()
        {
            cancelDownload = true;
            HttpWebRequest objRequest = _objRequest;
            if (objRequest != null)
            {
                objRequest.Abort();
            }
        }

        private void Download(string strURL, string strLocalPath, object objUserToken, bool bResume, bool bDeletePartialFile)
        {
            Exception objError = null;
            long lBytesReceived = 0;
            long lTotalBytes = -1;

            try
            {
                long lExistingLength = (bResume && File.Exists(strLocalPath)) ? new FileInfo(strLocalPath).Length : 0;

                _objRequest = (HttpWebRequest)WebRequest.Create(strURL);
                if (lExistingLength > 0)
                {
                    _objRequest.AddRange(lExistingLength);
                }

                using (HttpWebResponse objResponse = (HttpWebResponse)_objRequest.GetResponse())
                {
                    // Only a partial-content reply continues the existing file; a full reply
                    // starts it again.
                    bool bAppend = lExistingLength > 0 && objResponse.StatusCode == HttpStatusCode.PartialContent;
                    lBytesReceived = bAppend ? lExistingLength : 0;
                    // Content-Length is -1 when the server does not send it; the total stays unknown then.
                    lTotalBytes = objResponse.ContentLength < 0 ? -1 : lBytesReceived + objResponse.ContentLength;

                    using (Stream objResponseStream = objResponse.GetResponseStream())
                    using (FileStream objFileStream = new FileStream(strLocalPath, bAppend ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        byte[] arrBuffer = new byte[BUFFER_SIZE];
                        long lNextReport = lBytesReceived + GetUpdateInterval();
                        long lLastPercentage = GetPercentage(lBytesReceived, lTotalBytes);
                        int iRead;
                        while (!cancelDownload && (iRead = objResponseStream.Read(arrBuffer, 0, arrBuffer.Length)) > 0)
                        {
                            objFileStream.Write(arrBuffer, 0, iRead);
                            lBytesReceived += iRead;

                            if (ProgressUpdateFrequency == UpdateFrequency.Never)
                            {
                                long lPercentage = GetPercentage(lBytesReceived, lTotalBytes);
                                if (lPercentage != lLastPercentage)
                                {
                                    lLastPercentage = lPercentage;
                                    RaiseProgressChanged(objUserToken, lBytesReceived, lTotalBytes);
                                }
                            }
                            else if (lBytesReceived >= lNextReport)
                            {
                                RaiseProgressChanged(objUserToken, lBytesReceived, lTotalBytes);
                                lNextReport = lBytesReceived + GetUpdateInterval();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An abort from CancelAsync surfaces here as a WebException; it is a cancellation,
                // not an error.
                if (!cancelDownload)
                {
                    objError = ex;
                }
            }
            finally
            {
                _objRequest = null;
            }

            if (bDeletePartialFile && (objError != null || cancelDownload))
            {
                try
                {
                    File.Delete(strLocalPath);
                }
                catch (Exception ex)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "DownloadFileAsyncExtended Download() " + ex.Message, ex.StackTrace, Config.WriteLog);
                }
            }

            RaiseProgressChanged(objUserToken, lBytesReceived, lTotalBytes);

            IsBusy = false;
            EventHandler<FileDownloadCompletedEventArgs> evtDownloadCompleted = DownloadCompleted;
            if (evtDownloadCompleted != null)
            {
                FileDownloadCompletedEventArgs objArgs = new FileDownloadCompletedEventArgs();
                objArgs.userToken = objUserToken;
                objArgs.ErrorMessage = objError;
                objArgs.Cancelled = cancelDownload;
                evtDownloadCompleted(this, objArgs);
            }
        }

        private long GetUpdateInterval()
        {
            switch (ProgressUpdateFrequency)
            {
                case UpdateFrequency.Normal:
                    return 64 * 1024;
                case UpdateFrequency.Low:
                    return 512 * 1024;
                default:
                    return 1024 * 1024;
            }
        }

        /// <summary>
        /// The whole percentage received, or -1 while the total is unknown.
        /// </summary>
        private static long GetPercentage(long lBytesReceived, long lTotalBytes)
        {
            return lTotalBytes > 0 ? lBytesReceived * 100 / lTotalBytes : -1;
        }

        private void RaiseProgressChanged(object objUserToken, long lBytesReceived, long lTotalBytes)
        {
            EventHandler<FileDownloadProgressChangedEventArgs> evtProgressChanged = DownloadProgressChanged;
            if (evtProgressChanged != null)
            {
                FileDownloadProgressChangedEventArgs objArgs = new FileDownloadProgressChangedEventArgs();
                objArgs.userToken = objUserToken;
                objArgs.BytesReceived = lBytesReceived;
                objArgs.TotalBytesToReceive = lTotalBytes;
                evtProgressChanged(this, objArgs);
            }
        }
    }

    public class FileDownloadProgressChangedEventArgs : EventArgs
    {
        public object userToken { get; set; }
        public long BytesReceived { get; set; }
        /// <summary>
        /// -1 when the server sent no Content-Length.
        /// </summary>
        public long TotalBytesToReceive { get; set; }
    }

    public class FileDownloadCompletedEventArgs : EventArgs
    {
        public object userToken { get; set; }
        /// <summary>
        /// The exception that ended the download; null on success and on cancellation.
        /// </summary>
        public Exception ErrorMessage { get; set; }
        public bool Cancelled { get; set; }
    }
}
