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

    /// <summary>
    /// Singleton job that uploads stored analytics records one at a time and deletes each one the
    /// server accepts.
    /// </summary>
    class AnalyticsSynchronizer : BackgroundTask<object>
    {
        #region Members

        private List<TinCanTransaction> _objTransactions;

        #endregion
        #region Globals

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
            DataSet dt = DatabaseManager.Instance.FetchAllAnalyticsData();
            this.AddTinCanDataToTransactionsList(dt);
            this.SendTransactionData();
        }

        /// <summary>
        /// Rebuilds the pending list from scratch on every run, so records left from an earlier run
        /// are never sent twice from memory.
        /// </summary>
        protected void AddTinCanDataToTransactionsList(DataSet ds)
        {
            DataRowCollection rows = ds.Tables["ProductTinCanInformation"].Rows;
            this._objTransactions = new List<TinCanTransaction>();

            TinCanTransaction tct;

            foreach (DataRow dr in rows)
            {
                // Skips only C# null; a DBNull value still passes and becomes an empty ID.
                if (dr["Transaction_id"] != null)
                {
                    tct = new TinCanTransaction();
                    tct.ID = dr["Transaction_id"].ToString();
                    tct.Data = dr["TinCanObject"].ToString();
                    tct.AdditionalInfo = dr["additionalInfo"].ToString();
                    this._objTransactions.Add(tct);
                }
            }
        }
           
        /// <summary>
        /// Sends only the first pending record; OnResponseReceived removes it and calls back here,
        /// so the list drains recursively until empty.
        /// </summary>
        private void SendTransactionData()
        {
            try
            {
                // Read-only mode ends the run without raising the completion callback.
                if (Config.ReadOnlyMode == true)
                {
                    return;
                }

                if (this._objTransactions.Count > 0)
                {
                    TinCanTransaction tct = this._objTransactions[0];
                       
                    object tc;

                    if (tct.Data == "null")
                    {
                        tc = "null";
                    }
                    else
                    {
                        // The stored value is JSON-encoded twice, so it is decoded once to a
                        // string and again to an object.
                        tc = JsonConvert.DeserializeObject(JsonConvert.DeserializeObject(tct.Data).ToString());
                    }
                     
                    byte[] dataBytes = UTF8Encoding.UTF8.GetBytes(tc.ToString());
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Config.AnalyticsURL);
                    // Timeout in milliseconds: 15000 is 15 seconds per request.
                    request.Timeout = 15000;
                    request.Method = "POST";
                    request.ContentType = "application/json";

                    Stream requestBody = request.GetRequestStream();
                    requestBody.Write(dataBytes, 0, dataBytes.Length);
                    requestBody.Close();

                    WebResponse response = request.GetResponse();
                    StreamReader reqReader = new StreamReader(response.GetResponseStream());
                    string tcDataJSON = reqReader.ReadToEnd();
                    // Closing the response hands its connection back for the next statement.
                    response.Close();
            
                    this.OnResponseReceived(JsonConvert.DeserializeObject(tcDataJSON));
                }
                else
                {
                    this.OnTaskComplete();
                }
            }
            catch (Exception)
            {
                this.OnTaskComplete();
            }        
        }
  
        /// <summary>
        /// The record is dropped from memory before checking the reply, so a rejected record is not
        /// retried in this run but stays in the database.
        /// </summary>
        private void OnResponseReceived(dynamic dynObj)
        {
            try
            {
                TinCanTransaction tct = this._objTransactions[0];
                this._objTransactions.Remove(tct);

                dynObj = dynObj["object"];
                int responseCode = dynObj.code;

                // Deletion also needs the diagnostic message to contain "save" or "duplicate";
                // 1305 with "duplicate" treats an already-stored record as delivered.
                if (responseCode == 200 || responseCode == 1305)
                {
                    string respMessage = dynObj.diagMessage.ToString().ToLower();

                    if (respMessage.IndexOf("save") > -1 || respMessage.IndexOf("duplicate") > -1)
                    {
                        DatabaseManager.Instance.DeleteTinCanTransaction(tct.ID);       
                        // Assumes a completion handler is set; if it is null the exception is
                        // logged and the loop still continues.
                        this._onCompleteHandler.DynamicInvoke(tct);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "AnalyticsSynchronizer ==> OnResponseReceived() " + ex.Message, string.Empty, Config.WriteLog);     
            }

            this.SendTransactionData();        
        }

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
