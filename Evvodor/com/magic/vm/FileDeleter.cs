using System;
using System.Collections.Generic;
using System.IO;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Deletes one page-audio recording on the server (ServiceManager posts to the delete URL) and,
    /// when the server answers code 200, the local file too; then raises DeleteComplete, else
    /// DeleteError. ServiceManager answers every delete through one event, so deleters run one at a
    /// time in the order DeleteFile was called.
    /// </summary>
    public class FileDeleter
    {
        public event EventHandler DeleteComplete;
        public event EventHandler DeleteError;

        private static Queue<FileDeleter> _objDeleteQueue = new Queue<FileDeleter>();
        private static object _objLock = new object();

        public string URL { get; private set; }
        public string ObjectID { get; private set; }
        public string HotSpotID { get; private set; }
        public string ResourceType { get; private set; }
        public string FilePath { get; private set; }
        public string ProductID { get; private set; }

        public FileDeleter(string strURL, string strObjectID, string strHotSpotID, string strResourceType, string strFilePath, string strProductID)
        {
            this.URL = strURL;
            this.ObjectID = strObjectID;
            // Page recordings (type "1") have no hotspot; the caller tests it as a string.
            this.HotSpotID = strHotSpotID ?? String.Empty;
            this.ResourceType = strResourceType;
            this.FilePath = strFilePath;
            this.ProductID = strProductID;
        }

        public void DeleteFile()
        {
            bool bSendNow;
            lock (_objLock)
            {
                _objDeleteQueue.Enqueue(this);
                bSendNow = (_objDeleteQueue.Count == 1);
            }

            if (bSendNow)
            {
                SendDeleteRequest();
            }
        }

        private void SendDeleteRequest()
        {
            ServiceManager.Instance.OnProducteResoureceDelete += OnDeleteResponse;
            ServiceManager.Instance.DeleteProductResourceFromServer(this.URL);
        }

        private void OnDeleteResponse(object sender, RestServiceResponseEventArgs e)
        {
            ServiceManager.Instance.OnProducteResoureceDelete -= OnDeleteResponse;

            bool bDeleted = false;
            try
            {
                dynamic objResponse = e.Response;
                if (objResponse.code == 200)
                {
                    if (File.Exists(this.FilePath))
                    {
                        File.Delete(this.FilePath);
                    }
                    bDeleted = true;
                }
            }
            catch (Exception ex)
            {
                // A failed request arrives as an empty string, which has no code.
                HandleException.ExceptionLogging(Config.LogFile, "FileDeleter OnDeleteResponse() :: " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

            // The next deleter is started before this one reports, so its request is on its way
            // whatever the handlers do.
            FileDeleter objNext = null;
            lock (_objLock)
            {
                _objDeleteQueue.Dequeue();
                if (_objDeleteQueue.Count > 0)
                {
                    objNext = _objDeleteQueue.Peek();
                }
            }
            if (objNext != null)
            {
                objNext.SendDeleteRequest();
            }

            EventHandler objHandler = bDeleted ? DeleteComplete : DeleteError;
            if (objHandler != null)
            {
                objHandler(this, new EventArgs());
            }
        }
    }
}
