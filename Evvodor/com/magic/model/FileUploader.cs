/*
 * Uploads one local file to a URL asynchronously with WebClient and reports the result through the
 * UploadComplete or UploadError event. Upload creates a new client each time and starts the
 * transfer. OnUploadFileCompleted decodes the server's UTF-8 reply as JSON. It counts the upload
 * as a success when the reply has a fileURL field or a code of 200, and it stores fileURL in
 * ServerFilePath. Errors while starting or while handling the reply are logged and raised as
 * UploadError, and a cancelled upload raises neither event.
 */
using System;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Collections;
using evranex.com.magic.config;
using evranex.com.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evranex.com.magic.model
{
    public class FileUploader
    {
        public event EventHandler UploadComplete;
        public event EventHandler UploadError;

        WebClient _objClient;

        public string URL { get; private set; }
        public string FilePath { get; private set; }
        /// <summary>
        /// This is set only when the reply carries fileURL; it stays null after a success reported
        /// through code 200 alone, or after a failure.
        /// </summary>
        public string ServerFilePath { get; private set; }
        public string ContentType { get; private set; }
        public Hashtable Data { get; private set; }
        public string Key { get; private set; }

        public FileUploader(String strURL, String strFilePath, String strContentType, Hashtable objData, String strKey = "")
        {
            this.URL = strURL;
            this.Key = strKey;
            this.Data = objData;
            this.FilePath = strFilePath;
            this.ContentType = strContentType;
        }

        public void Upload()
        {
            // Cleared so that a path from an earlier upload is not read as this upload's result.
            this.ServerFilePath = null;

            try
            {
                this._objClient = new WebClient();
                _objClient.UploadFileCompleted += new UploadFileCompletedEventHandler(OnUploadFileCompleted);

                if (this.ContentType != null)
                {
                    _objClient.Headers.Add("Content-Type", this.ContentType);
                }

                // This returns at once; a malformed URL throws here, and the catch turns it into
                // UploadError.
                _objClient.UploadFileAsync(new Uri(this.URL), this.FilePath);
            }
            catch (System.Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FileUploader Upload() :: " + ex.Message, ex.StackTrace, Config.WriteLog);
                this.ThrowUploadErrorEvent();
            }
        }

        public void Cancel()
        {
            // This acts on the client created by the latest Upload call; the completion handler
            // then sees Cancelled and raises neither event.
            _objClient.CancelAsync();
        }

        private void OnUploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            // Detached first so this instance handles each client's completion only once.
            _objClient.UploadFileCompleted -= new UploadFileCompletedEventHandler(OnUploadFileCompleted);

            if (!e.Cancelled)
            {
                try
                {
                    // Reading e.Result throws when the upload failed, so network errors reach the
                    // catch below and become UploadError.
                    String strResponse = UTF8Encoding.UTF8.GetString(e.Result);

                    // A reply that holds an "object" property is renamed to "JSONobject" and
                    // unwrapped below; for example, {"object":{"fileURL":"x"}} becomes the inner
                    // object {"fileURL":"x"}.
                    strResponse = strResponse.Contains("{\"object\"") ? strResponse.Replace("{\"object\"", "{\"JSONobject\"") : strResponse;

                    dynamic objJSON = JsonConvert.DeserializeObject(strResponse);
                    if (strResponse.Contains("{\"JSONobject\""))
                    {
                        objJSON = objJSON.JSONobject;
                    }

                    // fileURL is checked before code, so a reply with fileURL but code 500 still
                    // counts as a success.
                    if (objJSON.fileURL != null)
                    {
                        this.ServerFilePath = objJSON.fileURL;

                        if (this.UploadComplete != null)
                        {
                            this.UploadComplete(this, new EventArgs());
                        }
                    }
                    else if (objJSON.code == 200)
                    {
                        if (this.UploadComplete != null)
                        {
                            this.UploadComplete(this, new EventArgs());
                        }
                    }
                    else if (e.Error != null || objJSON.code != 200)
                    {
                        ThrowUploadErrorEvent();
                    }
                }
                catch (System.Exception ex)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "FileUploader OnUploadFileCompleted() :: " + ex.Message, ex.StackTrace, Config.WriteLog);
                    this.ThrowUploadErrorEvent();
                }
            }
        }

        private void ThrowUploadErrorEvent()
        {
            // Subscribers get empty EventArgs, so the error details exist only in the log.
            if (this.UploadError != null)
            {
                this.UploadError(this, new EventArgs());
            }
        }
    }
}
