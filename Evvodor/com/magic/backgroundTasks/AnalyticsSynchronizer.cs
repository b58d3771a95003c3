/*
 * Sends stored analytics statements to the analytics server, one record at a time. Execute loads
 * every stored row into an in-memory queue, and SendTransactionData posts the head of that queue.
 * OnResponseReceived then drops the head, deletes the database row if the server accepted it, and
 * calls SendTransactionData again, so the queue drains through this mutual recursion. The run ends
 * with "SyncComplete" once the queue is empty or the server cannot be reached. Records that were
 * not accepted stay in the database for a later run.
 */
namespace evranex.com.magic.backgroundTasks
{
    using evranex.com.magic.config;
    using evranex.com.magic.model;
    using evranex.com.magic.vo;
    using evranex.com.utils;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Text;

    class AnalyticsSynchronizer : BackgroundTask<object>
    {
        #region Members

        /// <summary>
        /// Queue for the current run. Index 0 is always the record in flight, and both
        /// OnResponseReceived and the catch block remove it from there.
        /// </summary>
        private List<TinCanTransaction> _objTransactions;

        #endregion
        #region Globals

        /// <summary>
        /// A single shared instance, since the constructor is private.
        /// </summary>
        public static BackgroundTask<object> Instance = new AnalyticsSynchronizer();

        #endregion
        #region Constructors and Destructors
        private AnalyticsSynchronizer()
        {
            this._objTransactions = new List<TinCanTransaction>();
        }

        #endregion

        #region Methods
        
        protected override void Execute(BackgroundWorker worker, DoWorkEventArgs e)
        {            
            this.AddTinCanDataToTransactionsList(DatabaseManager.Instance.FetchAllAnalyticsData());
            this.SendTransactionData();
        }

        /// <summary>
        /// Converts each row of the fetched table into a transaction holding its ID, its statement
        /// text and its extra information, keeping table order.
        /// </summary>
        protected void AddTinCanDataToTransactionsList(DataSet ds)
        {
            // FetchAllAnalyticsData must return a DataSet that contains this table, or this line
            // throws.
            DataRowCollection rows = ds.Tables["ProductTinCanInformation"].Rows;
            // The list is replaced rather than added to, so a new run never resends records queued
            // by an earlier one.
            this._objTransactions = new List<TinCanTransaction>();

            TinCanTransaction objTransaction;

            foreach (DataRow dr in rows)
            {
                if (dr["Transaction_id"] != null)
                {
                    objTransaction = new TinCanTransaction();
                    objTransaction.ID = dr["Transaction_id"].ToString();
                    objTransaction.Data = dr["TinCanObject"].ToString();
                    objTransaction.AdditionalInfo = dr["additionalInfo"].ToString();
                    this._objTransactions.Add(objTransaction);
                }
            }
        }
           
        private void SendTransactionData()
        {
            try
            {
                // In read-only mode the method returns without calling OnTaskComplete, so no
                // "SyncComplete" is raised.
                if (Config.ReadOnlyMode == true)
                {
                    return;
                }

                if (this._objTransactions.Count > 0)
                {
                    TinCanTransaction objTransaction = this._objTransactions[0];
                       
                    object objStatement;

                    // A statement stored as the literal text "null" is posted as the body "null".
                    if (objTransaction.Data == "null")
                    {
                        objStatement = "null";
                    }
                    else
                    {
                        // The stored text may be JSON that itself encodes a JSON string. The first
                        // parse unwraps that string, its ToString gives the inner JSON, and the
                        // second parse yields the statement whose text becomes the request body.
                        objStatement = JsonConvert.DeserializeObject(JsonConvert.DeserializeObject(objTransaction.Data).ToString());
                    }
                     
                    byte[] dataBytes = UTF8Encoding.UTF8.GetBytes(objStatement.ToString());
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Config.AnalyticsURL);
                    // Timeout is in milliseconds, so a request that gets no reply within 15
                    // seconds fails with a WebException.
                    request.Timeout = 15000;
                    request.Method = "POST";
                    request.ContentType = "application/json";

                    Stream requestBody = request.GetRequestStream();
                    requestBody.Write(dataBytes, 0, dataBytes.Length);
                    requestBody.Close();

                    WebResponse response = request.GetResponse();
                    StreamReader objResponseReader = new StreamReader(response.GetResponseStream());
                    string strResponseJSON = objResponseReader.ReadToEnd();
                    // Closing the response hands its connection back for the next statement.
                    response.Close();
            
                    // The reply body is parsed and handed over as a dynamic value.
                    this.OnResponseReceived(JsonConvert.DeserializeObject(strResponseJSON));
                }
                else
                {
                    this.OnTaskComplete();
                }
            }
            catch (Exception ex)
            {
                WebException objWebException = ex as WebException;
                // A WebException without a Response means no HTTP reply arrived at all, for
                // example after a timeout or a refused connection.
                if (objWebException != null && objWebException.Response == null)
                {
                    // The server can't be reached: the run ends, and the records wait for the next one.
                    this.OnTaskComplete();
                    return;
                }
                if (objWebException != null)
                {
                    // An HTTP error reply still holds a response, and closing it frees the
                    // connection for the next request.
                    objWebException.Response.Close();
                }
                // This record can't be decoded or the server refused it: like a rejected record, it
                // stays in the database and the run goes on with the next one.
                this._objTransactions.RemoveAt(0);
                this.SendTransactionData();
            }
        }
  
        /// <summary>
        /// Expects a reply shaped like {"object":{"code":…,"diagMessage":…}}. The head is removed
        /// before the reply is read, so a malformed reply is logged and skipped rather than
        /// retried. A code of 200 or 1305 whose message contains "save" or "duplicate" deletes the
        /// row and passes the transaction to the handler.
        /// </summary>
        private void OnResponseReceived(dynamic dynObj)
        {
            try
            {
                TinCanTransaction objTransaction = this._objTransactions[0];
                this._objTransactions.Remove(objTransaction);

                dynObj = dynObj["object"];
                int responseCode = dynObj.code;

                if (responseCode == 200 || responseCode == 1305)
                {
                    string respMessage = dynObj.diagMessage.ToString().ToLower();

                    if (respMessage.IndexOf("save") > -1 || respMessage.IndexOf("duplicate") > -1)
                    {
                        DatabaseManager.Instance.DeleteTinCanTransaction(objTransaction.ID);       
                        this._onCompleteHandler.DynamicInvoke(objTransaction);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "AnalyticsSynchronizer ==> OnResponseReceived() " + ex.Message, string.Empty, Config.WriteLog);     
            }

            // Runs whether or not the reply was accepted, which moves the queue on to the next
            // record.
            this.SendTransactionData();        
        }

        /// <summary>
        /// Reached when the queue is empty or the server is unreachable. The string tells the
        /// handler that the run has ended.
        /// </summary>
        private void OnTaskComplete()
        {
            if (this._onCompleteHandler != null)
            {
                this._onCompleteHandler.DynamicInvoke("SyncComplete");
            }
        }

        #endregion
    }
}
