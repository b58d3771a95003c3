/*
 * Runs one HTTP call to a REST service on a BackgroundWorker thread and passes the result to a
 * delegate the caller supplies. StartTask packs the request data and the handler into a package,
 * which becomes the worker's argument. DoWork unpacks them into fields, and Execute chooses GET or
 * POST from the method given to the constructor. The reply, either parsed JSON or raw text, is
 * kept in _dynObj. OnExecutionComplete passes that reply to the handler as its single argument,
 * then detaches and disposes the worker. Any exception during the call leaves an empty string as
 * the result, so the handler still runs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.ComponentModel;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.utils;
using evranex.com.magic.vo;
using evranex.com.magic.vo.backgroundTasks;

namespace evranex.com.magic.backgroundTasks
{
    public class AccessRestService
    {
        /// <summary>
        /// Timeout in milliseconds for both GET and POST requests: 180000 ms is three minutes.
        /// </summary>
        private const int TIMEOUT = 180000;

        private HTTPRequestMethods _requestMethod;

        /// <summary>
        /// Holds the call's result, which is what the completion handler receives: a parsed JSON
        /// value, the raw response text, or an empty string after a failure.
        /// </summary>
        private dynamic _dynObj;

        protected AccessRestServiceVO _objData;
        protected Delegate _onCompleteHandler;

        public AccessRestService(HTTPRequestMethods requestMethod)
        {
            this._requestMethod = requestMethod;
        }

        public void StartTask(AccessRestServiceVO objData, Delegate onCompleteHandler)
        {
            // Clears the result of an earlier call on this instance before the new one starts.
            this._dynObj = null;

            BackgroundTaskVO<AccessRestServiceVO> objPackage = new BackgroundTaskVO<AccessRestServiceVO>();

            objPackage.Data = objData;
            objPackage.CompleteHandler = onCompleteHandler;

            BackgroundWorker objTask = new BackgroundWorker();
            objTask.DoWork += new DoWorkEventHandler(DoWork);
            objTask.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnExecutionComplete);
            objTask.RunWorkerAsync(objPackage);
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // These fields are filled on the worker thread and read again in Execute and
            // OnExecutionComplete, so they carry the request across the two stages.
            this._objData = ((BackgroundTaskVO<AccessRestServiceVO>)e.Argument).Data;
            this._onCompleteHandler = (Delegate)((BackgroundTaskVO<AccessRestServiceVO>)e.Argument).CompleteHandler;

            BackgroundWorker worker = (BackgroundWorker)sender;
            this.Execute(worker, e);
        }

        protected void Execute(BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                // Every value other than GET takes the POST path.
                if (this._requestMethod == HTTPRequestMethods.GET)
                {
                    this.CallServiceWithGetMethod();
                }
                else
                {
                    this.CallServiceWithPostMethod();
                }
            }
            catch (Exception ex)
            {
                //Error calling service.
                // An error reply (non-2xx) holds a connection too until it is closed.
                WebException objWebException = ex as WebException;
                if (objWebException != null && objWebException.Response != null)
                {
                    objWebException.Response.Close();
                }
                // An empty string, not null, marks a failed call, and the handler is invoked with
                // it just as with a real reply.
                this._dynObj = String.Empty;
            }
        }

        private void CallServiceWithGetMethod()
        {
            String strContentType = this._objData.ContentType;

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(this._objData.URL);
            request.Method = "GET";
            // When the content type is null, no header is set, and the same value also decides
            // below whether the reply is parsed.
            if (strContentType != null)
            {
                request.ContentType = strContentType;
            }

            request.ProtocolVersion = System.Net.HttpVersion.Version11;
            request.Timeout = AccessRestService.TIMEOUT;
            // Turning off keep-alive closes the connection after the reply, and turning off
            // Expect100Continue skips the 100-continue handshake.
            request.KeepAlive = false;
            request.ServicePoint.Expect100Continue = false;

            String strContent;
            using (WebResponse response = request.GetResponse())
            using (Stream objResponseStream = response.GetResponseStream())
            using (StreamReader objReader = new StreamReader(objResponseStream))
            {
                strContent = objReader.ReadToEnd();
            }
            // Only an exact match triggers parsing; for example "application/json; charset=utf-8"
            // is handed back as raw text.
            if (strContentType == "application/json")
            {
                this._dynObj = JsonConvert.DeserializeObject(strContent);
            }
            else
            {
                this._dynObj = strContent;
            }
        }

        private void CallServiceWithPostMethod()
        {
            String strParams = this._objData.Params;

            // Params is sent as the UTF-8 body; if it is null, GetBytes throws, and Execute turns
            // that into the empty-string result.
            byte[] objBytes = UTF8Encoding.UTF8.GetBytes(strParams);
            HttpWebRequest objRequest = (HttpWebRequest)HttpWebRequest.Create(this._objData.URL);
            objRequest.Timeout = AccessRestService.TIMEOUT;
            objRequest.Method = "POST";
            objRequest.ContentType = "application/json";
            // The body has to be written and the stream closed before GetResponse sends the
            // request.
            Stream objOutputStream= objRequest.GetRequestStream();
            objOutputStream.Write(objBytes, 0, objBytes.Length);
            objOutputStream.Close();

            String strContent;
            using (WebResponse response = objRequest.GetResponse())
            using (var streamReader= new StreamReader(response.GetResponseStream()))
            {
                strContent = streamReader.ReadToEnd();
            }

            // The POST reply is always parsed as JSON, whatever its content type; text that is not
            // JSON throws and ends as an empty string through Execute's catch.
            this._dynObj = JsonConvert.DeserializeObject(strContent);
        }

        private void OnExecutionComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // DynamicInvoke passes exactly one argument, so the handler must take a single
                // parameter that can accept this value; otherwise it throws and the error is
                // logged below.
                Object[] arrParams = new Object[] { this._dynObj };
                this._onCompleteHandler.DynamicInvoke(arrParams);

                BackgroundWorker worker = (BackgroundWorker)sender;
                worker.DoWork -= new DoWorkEventHandler(DoWork);
                worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(OnExecutionComplete);
                worker.Dispose();
            }
            catch (System.Exception ex)
            {
                // The error is only logged, and the caller gets no signal; if the handler threw,
                // the worker was not detached or disposed.
                HandleException.ExceptionLogging(Config.LogFile, "BackgroundTask ==> onExecutionComplete()" + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            finally
            {
                // The request data and handler are cleared whatever happens, but _dynObj keeps the
                // reply until the next StartTask.
                this._objData = null;
                this._onCompleteHandler = null;
            }
        }
    }
}
