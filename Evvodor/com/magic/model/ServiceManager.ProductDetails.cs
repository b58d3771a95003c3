/*
 * Fetches product details from a REST service in chunks of a comma-separated ID list and collects
 * them in the shared _objList. ProcessProductIDs picks the next chunk and passes it to
 * GetJSONfromService. That method's asynchronous callback either requests the next chunk or, after
 * the last one, raises OnJSONReceived. The list is cleared only when a run starts at index 0, so
 * results build up across callbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using evranex.com.magic.config;
using evranex.com.utils;
using evranex.com.magic.vo;

namespace evranex.com.magic.model
{
    public partial class ServiceManager
    {
        /// <summary>
        /// A null or empty ID list does nothing, so no callback and no event follow. iIndex is the
        /// start index passed back to ProcessProductIDs when bProcessJSON is false.
        /// </summary>
        private void GetJSONfromService(string idsToGetdownloaded, string strUserName, bool bProcessJSON, string strAllIDs, int iIndex)
        {
            try
            {
                if (idsToGetdownloaded != null && idsToGetdownloaded != string.Empty)
                {
                    // Runs when the response arrives; null conversions are dropped.
                    Action<dynamic> asyncRequestCbk = (dynResult) =>
                    {
                        try
                        {
                            foreach (var item in dynResult.productdetail)
                            {
                                try
                                {
                                    Product objProduct = ConvertJsonToProduct(item);

                                    if (objProduct != null)
                                    {
                                        _objList.Add(new KeyValuePair<string, Product>(objProduct.ID, objProduct));
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    // A failing record is skipped; the loop goes on with the
                                    // remaining records.
                                    HandleException.ExceptionLogging(Config.LogFile, "GetJSONfromService() " + Ex.Message, Ex.StackTrace, Config.WriteLog);
                                }
                            }

                            // With data, a final chunk raises OnJSONReceived(false) and a middle
                            // chunk requests the next one. An empty _objList ends the chain with
                            // the synchronize-complete event, even if chunks remain.
                            if (_objList.Count > 0 && bProcessJSON != false)
                            {
                                OnJSONReceived(false);
                            }
                            else if (_objList.Count > 0 && bProcessJSON == false)
                            {
                                ProcessProductIDs(strAllIDs, strUserName, iIndex);
                            }
                            else
                            {
                                SendSynchronizeCompleteEvent();
                            }
                        }
                        catch (Exception Ex)
                        {
                            HandleException.ExceptionLogging(Config.LogFile, "GetJSONfromService() " + Ex.Message, Ex.StackTrace, Config.WriteLog);
                            // A failure outside the per-record loop is reported as
                            // OnJSONReceived(true).
                            OnJSONReceived(true);
                        }
                    };

                    // The ID list goes into the URL template as-is, along with the tenant and user
                    // name.
                    string strURL = Config.ProductDetailURL.Replace("[productids]", idsToGetdownloaded).Replace("[tenant]", Config.Tenant).Replace("[USERNAME]", strUserName);

                    GetResponseFromRESTServices(strURL, asyncRequestCbk);
                }
            }
            catch (Exception Ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetJSONfromService() " + Ex.Message, Ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Values are appended without escaping, so idsToGetdownloaded must already be valid JSON
        /// array elements.
        /// </summary>
        private string PrepareProductDetailsServiceJSON(string strUserName, string idsToGetdownloaded)
        {
            StringBuilder strJson = new StringBuilder();

            strJson.Append("{ \"object\":{\"tenant\":\"");
            strJson.Append(Config.Tenant);
            strJson.Append("\",\"userName\":\"");
            strJson.Append(strUserName);
            strJson.Append("\",\"productList\":[");
            strJson.Append(idsToGetdownloaded);
            strJson.Append("],\"version\":\"1.0\"}}");

            return strJson.ToString();
        }

        /// <summary>
        /// With chunk size 50 and 120 IDs: start 0 sends IDs 0–49 (next index 50), then 50–99 (next
        /// 100), then 100–119 marked final.
        /// </summary>
        private void ProcessProductIDs(string idsToGetProcessed, string strUserName, int iStartIndex)
        {
            string[] arrProductIDs = idsToGetProcessed.Split(new char[] { ',' });

            // Only the first call of a run resets the results; later chunks append.
            if(iStartIndex == 0)
            {
                _objList.Clear();
            }

            // A list that fits in one chunk is fetched whole as final. Empty input splits into one
            // empty element, lands here and is ignored downstream.
            if (arrProductIDs.Length <= Config.ProductMetadataChunkSize)
            {
                GetJSONfromService(idsToGetProcessed, strUserName, true, idsToGetProcessed, arrProductIDs.Length);
            }
            else if (arrProductIDs.Length > iStartIndex + Config.ProductMetadataChunkSize)
            {
                // More IDs lie beyond this chunk, so exactly ChunkSize IDs are sent as a non-final
                // call.
                string strTempIds = string.Empty;

                for (int iIdIndex = iStartIndex; iIdIndex <= iStartIndex + Config.ProductMetadataChunkSize - 1; iIdIndex++ )
                {
                    strTempIds += arrProductIDs[iIdIndex] + ",";
                }

                // Drops the trailing comma left by the loop.
                strTempIds = strTempIds.Substring(0, (strTempIds.Length - 1));

                GetJSONfromService(strTempIds, strUserName, false, idsToGetProcessed, iStartIndex + Config.ProductMetadataChunkSize);
            }
            else if (arrProductIDs.Length <= iStartIndex + Config.ProductMetadataChunkSize)
            {
                // The rest, from iStartIndex to the end, forms the final chunk.
                string strTempIds = string.Empty;

                for (int iIdIndex = iStartIndex; iIdIndex < (arrProductIDs.Length); iIdIndex++)
                {
                    strTempIds += arrProductIDs[iIdIndex] + ",";
                }

                strTempIds = strTempIds.Substring(0, (strTempIds.Length - 1));

                GetJSONfromService(strTempIds, strUserName, true, idsToGetProcessed, arrProductIDs.Length);
            }
        }
    }
}
