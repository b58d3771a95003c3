/*
 * Serves the reader page's save, update and fetch requests against the local product-information
 * table, answering through SendData with the callback name the page sent. Local writes stamp the
 * user and dates and mark rows unsynced. Uploads group pending rows by product and user and, on a
 * 200 reply, mark the sent transaction IDs synced. Downloads replace the user's synced rows for a
 * product with the server's copy but keep pending local rows. ServiceManager passes each request's
 * completion delegate back in the reply, where the handlers look it up, remove it and invoke it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.com.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Keeps the reader's annotations. The page saves, updates and reads them in the
    /// ProductInformation table as ProductData JSON; rows with isDirty "false" are not on the server
    /// yet. They are uploaded and fetched through ServiceManager, on opening and closing a book and
    /// every two minutes in the background.
    /// </summary>
    public class AnnotationsManager
    {
        /// <summary>
        /// Values of the isDirty column, stored as text. Rows written locally keep "false" until a
        /// server reply marks them synced.
        /// </summary>
        private const string STR_NOT_SYNCED = "false";
        private const string STR_SYNCED = "true";

        /// <summary>
        /// Raised with the page's callback name and the answer; SendResponse is its only raiser
        /// here.
        /// </summary>
        public event EventHandler<AnnotationResponseEventArgs> SendData;

        private static AnnotationsManager _objInstance;
        private DispatcherTimer _objTaskRepeater;

        // Each request carries its own completion delegate through ServiceManager; these map it
        // back to the rows sent or the product asked for.
        private Dictionary<Delegate, List<string>> _dicUploadedTransactions = new Dictionary<Delegate, List<string>>();
        private Dictionary<Delegate, string> _dicRequestedProducts = new Dictionary<Delegate, string>();

        public static AnnotationsManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    // Created on first use, which is also when the constructor hooks the
                    // ServiceManager reply events.
                    _objInstance = new AnnotationsManager();
                }
                return _objInstance;
            }
        }

        private AnnotationsManager()
        {
            // A second construction throws, so the reply events are not subscribed twice, which
            // would handle each reply and invoke each completion twice.
            if (_objInstance != null)
            {
                throw new InvalidOperationException("AnnotationsManager can be instantiated only once");
            }

            // Each handler receives every reply of its kind and picks out its own by the delegate
            // key.
            ServiceManager.Instance.UpdateProductDataResponseRecieved += OnProductDataUpdated;
            ServiceManager.Instance.SyncProductDataWithServerResponseRecieved += OnProductDataReceived;
        }

        #region Reader Page Requests

        public void SaveDataInProductsInfoTable(string strData)
        {
            ProductData objData = JsonConvert.DeserializeObject<ProductData>(strData);
            objData.LoginID = LoginVM.Instance.UserName;
            // CreatedData and LastModifiedDate get the same timestamp, so a new row starts
            // unmodified.
            objData.CreatedData = CommonUtil.GetCurrentDateTime();
            objData.LastModifiedDate = objData.CreatedData;
            // The unsynced flag makes the row show up in GetPendingRows for the next upload.
            objData.IsDirty = STR_NOT_SYNCED;
            DatabaseManager.Instance.InsertDataInProductsInfoTable(objData);

            SendResponse(objData.ResponseFunction, "true", JSPropertyType.BOOL);
        }

        public void UpdateDataInProductsInfoTable(string strData)
        {
            ProductData objData = JsonConvert.DeserializeObject<ProductData>(strData);
            objData.LoginID = LoginVM.Instance.UserName;
            // Only the modification time and the unsynced flag are set here; the creation date is
            // not.
            objData.LastModifiedDate = CommonUtil.GetCurrentDateTime();
            objData.IsDirty = STR_NOT_SYNCED;
            DatabaseManager.Instance.UpdateDataInProductsInfoTable(objData);

            SendResponse(objData.ResponseFunction, "true", JSPropertyType.BOOL);
        }

        /// <summary>
        /// Answers with the stored annotations of the product and data type, deleted ones left out.
        /// </summary>
        public void FetchDataFromProductsInfoTable(string strData)
        {
            ProductData objData = JsonConvert.DeserializeObject<ProductData>(strData);
            objData.LoginID = LoginVM.Instance.UserName;

            List<ProductData> lstData = new List<ProductData>();
            DataSet objDataSet = DatabaseManager.Instance.FetchDataFromProductsInfoTable(objData);
            if (objDataSet != null)
            {
                // A null DataSet leaves the list empty, which is sent as "[]".
                foreach (DataRow objRow in objDataSet.Tables[DatabaseManager.PRODUCT_INFORMATION_TABLE].Rows)
                {
                    lstData.Add(GetProductData(objRow));
                }
            }

            SendResponse(objData.ResponseFunction, JsonConvert.SerializeObject(lstData), JSPropertyType.OBJECT);
        }

        #endregion

        #region Server Sync

        /// <summary>
        /// Uploads the product's pending rows, then calls objOnComplete (also when nothing is
        /// pending, offline, or the upload fails).
        /// </summary>
        public void UpdateProductDataOnServer(string strProductID, Action objOnComplete)
        {
            string strUserName = LoginVM.Instance.UserName;
            // Keeps this product's and user's rows; product IDs compare exactly, user names ignore
            // case.
            List<DataRow> lstRows = GetPendingRows().FindAll(objRow => objRow["ProductID"].ToString() == strProductID && objRow["Login_ID"].ToString().Equals(strUserName, StringComparison.OrdinalIgnoreCase));
            UploadRows(strProductID, strUserName, lstRows, objOnComplete);
        }

        /// <summary>
        /// Replaces the product's synced rows with the server's, then calls objOnComplete.
        /// </summary>
        public void SyncProductDataWithServer(string strProductID, Action objOnComplete)
        {
            Action objDone = () =>
            {
                if (objOnComplete != null)
                {
                    objOnComplete();
                }
            };
            // A fresh lambda on each call is a unique dictionary key, so replies for different
            // products map back to the right one.
            _dicRequestedProducts[objDone] = strProductID;
            ServiceManager.Instance.SyncProductDataWithServer(LoginVM.Instance.UserName, strProductID, objDone);
        }

        /// <summary>
        /// Starts the two-minute background upload of every pending row.
        /// </summary>
        public void StartAutoSyncAnnotations()
        {
            // Created once; later calls only restart the same timer, so ticks are not doubled.
            if (_objTaskRepeater == null)
            {
                _objTaskRepeater = new DispatcherTimer();
                // Zero hours, two minutes, zero seconds.
                _objTaskRepeater.Interval = new TimeSpan(0, 2, 0);
                // Ticks run on the dispatcher of the thread that created the timer.
                _objTaskRepeater.Tick += (sender, e) => AnnotationsSynchronizer.Instance.StartTask(null, null);
            }
            _objTaskRepeater.Start();
        }

        /// <summary>
        /// Uploads the pending rows of every product and user, one request per product and user.
        /// </summary>
        public void AutoSunchronizeAnnotationDataWithServer()
        {
            // The "\n" separator keeps product and user apart in the key, so product "ab" with
            // user "c" does not group with product "a" and user "bc".
            foreach (IGrouping<string, DataRow> objGroup in GetPendingRows().GroupBy(objRow => objRow["ProductID"].ToString() + "\n" + objRow["Login_ID"].ToString()))
            {
                DataRow objFirst = objGroup.First();
                // All rows in a group share product and user, so the first row supplies both;
                // background uploads pass no completion callback.
                UploadRows(objFirst["ProductID"].ToString(), objFirst["Login_ID"].ToString(), objGroup.ToList(), null);
            }
        }

        private List<DataRow> GetPendingRows()
        {
            List<DataRow> lstRows = new List<DataRow>();
            DataSet objDataSet = DatabaseManager.Instance.FetchDirtyDataOfAnnotation();
            if (objDataSet != null)
            {
                // Copied into a list so callers can use FindAll and LINQ; a null DataSet yields an
                // empty list.
                lstRows = objDataSet.Tables[DatabaseManager.PRODUCT_INFORMATION_TABLE].Rows.Cast<DataRow>().ToList();
            }
            return lstRows;
        }

        /// <summary>
        /// Sends {"object": {"content_id", "userName", "annotations": [ProductData...]}}.
        /// </summary>
        private void UploadRows(string strProductID, string strUserName, List<DataRow> lstRows, Action objOnComplete)
        {
            Action objDone = () =>
            {
                if (objOnComplete != null)
                {
                    objOnComplete();
                }
            };

            // With nothing pending, no request is made, no map entry is stored, and the completion
            // runs at once.
            if (lstRows.Count == 0)
            {
                objDone();
                return;
            }

            List<ProductData> lstData = lstRows.Select(objRow => GetProductData(objRow)).ToList();
            // Stores the sent transaction IDs under this request's delegate, for
            // OnProductDataUpdated to mark synced.
            _dicUploadedTransactions[objDone] = lstData.Select(objData => objData.TransactionID).ToList();

            JObject objBody = new JObject();
            objBody["content_id"] = strProductID;
            objBody["userName"] = strUserName;
            objBody["annotations"] = JArray.FromObject(lstData);
            // objDone is the key that ServiceManager hands back as the reply's OnCompleteHandler.
            ServiceManager.Instance.UpdateProductDataOnServer("{\"object\": " + objBody.ToString(Formatting.None) + "}", objDone);
        }

        /// <summary>
        /// A reply with code 200 marks the rows sent as synced.
        /// </summary>
        private void OnProductDataUpdated(object sender, RestServiceResponseEventArgs e)
        {
            try
            {
                List<string> lstTransactionIDs;
                // A reply whose delegate is not in the map is skipped here, but its handler is
                // still invoked in finally.
                if (e.OnCompleteHandler != null && _dicUploadedTransactions.TryGetValue(e.OnCompleteHandler, out lstTransactionIDs))
                {
                    // Removed before the code check, so a failed upload frees its entry and the
                    // rows stay pending for a later upload.
                    _dicUploadedTransactions.Remove(e.OnCompleteHandler);

                    JObject objReply = e.Response as JObject;
                    // A reply that is not a JObject, or a code other than 200, leaves the rows
                    // pending. A missing or non-numeric code throws and is logged below.
                    if (objReply != null && (int)objReply["code"] == 200)
                    {
                        DatabaseManager.Instance.UpdateDirtyData(lstTransactionIDs);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "AnnotationsManager OnProductDataUpdated() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            finally
            {
                if (e.OnCompleteHandler != null)
                {
                    // Runs the completion even after an error. DynamicInvoke with no arguments
                    // matches the parameterless Action.
                    e.OnCompleteHandler.DynamicInvoke(new object[] { });
                }
            }
        }

        /// <summary>
        /// The reply (code 200) lists the uploads made for the product, each with its annotations;
        /// a later copy of a transaction replaces an earlier one, and rows still pending here are
        /// kept as they are.
        /// </summary>
        private void OnProductDataReceived(object sender, RestServiceResponseEventArgs e)
        {
            try
            {
                string strProductID;
                if (e.OnCompleteHandler != null && _dicRequestedProducts.TryGetValue(e.OnCompleteHandler, out strProductID))
                {
                    _dicRequestedProducts.Remove(e.OnCompleteHandler);

                    JObject objReply = e.Response as JObject;
                    if (objReply != null && (int)objReply["code"] == 200)
                    {
                        string strUserName = LoginVM.Instance.UserName;
                        // These are pending IDs for the product across all users. A server row
                        // whose ID is pending here is skipped, so unsent local edits are not
                        // overwritten.
                        List<string> lstPending = GetPendingRows().FindAll(objRow => objRow["ProductID"].ToString() == strProductID).Select(objRow => objRow["Transaction_ID"].ToString()).ToList();

                        Dictionary<string, ProductData> dicServerData = new Dictionary<string, ProductData>();
                        // A missing "annotations" property makes this loop throw, which is logged
                        // before any row is deleted.
                        foreach (JToken objUpload in objReply["annotations"])
                        {
                            foreach (JToken objItem in objUpload["annotations"])
                            {
                                ProductData objData = objItem.ToObject<ProductData>();
                                dicServerData[objData.TransactionID] = objData;
                            }
                        }

                        // Deletion comes only after the whole reply has been parsed, so a
                        // malformed reply leaves the local rows untouched.
                        DatabaseManager.Instance.DeleteAllSyncedDataForProduct(strProductID, strUserName);
                        foreach (ProductData objData in dicServerData.Values)
                        {
                            if (!lstPending.Contains(objData.TransactionID))
                            {
                                // Stored under the current user and the requested product, marked
                                // synced so they are not uploaded again.
                                objData.LoginID = strUserName;
                                objData.ProductID = strProductID;
                                objData.IsDirty = STR_SYNCED;
                                DatabaseManager.Instance.InsertDataInProductsInfoTable(objData);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "AnnotationsManager OnProductDataReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            finally
            {
                if (e.OnCompleteHandler != null)
                {
                    e.OnCompleteHandler.DynamicInvoke(new object[] { });
                }
            }
        }

        #endregion

        /// <summary>
        /// Maps the table's column names to ProductData. Each value goes through ToString, so a
        /// DBNull column becomes an empty string.
        /// </summary>
        private ProductData GetProductData(DataRow objRow)
        {
            ProductData objData = new ProductData();
            objData.TransactionID = objRow["Transaction_ID"].ToString();
            objData.LoginID = objRow["Login_ID"].ToString();
            objData.ProductID = objRow["ProductID"].ToString();
            objData.PageNum = objRow["Page_Num"].ToString();
            objData.DataType = objRow["Product_Data_Type"].ToString();
            objData.Data = objRow["Product_Data"].ToString();
            objData.CreatedData = objRow["CreatedDate"].ToString();
            objData.LastModifiedDate = objRow["LastModified"].ToString();
            objData.Action = objRow["Action"].ToString();
            objData.IsDirty = objRow["isDirty"].ToString();
            return objData;
        }

        private void SendResponse(string strResponseFunction, string strData, JSPropertyType objDataType)
        {
            // The page names its callback; without one it expects no answer.
            if (string.IsNullOrEmpty(strResponseFunction) || SendData == null)
            {
                return;
            }

            AnnotationResponseEventArgs objArgs = new AnnotationResponseEventArgs();
            objArgs.ResponseFunction = strResponseFunction;
            objArgs.Data = strData;
            objArgs.DataType = objDataType;
            // Raised synchronously on the caller's thread.
            SendData(this, objArgs);
        }
    }
}
