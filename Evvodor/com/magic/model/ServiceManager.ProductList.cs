/*
 * Reconciles a product list received from a service with the local database and then starts the
 * follow-up work. When the JSON result arrives, OnJSONReceived finds each listed product whose ID
 * is in the comma-separated downloaded list. For each one it updates its stored update flags,
 * filter rows and version, rebuilds it from the decrypted stored columns through
 * AddUpdatedProduct, and drops it from _objList. Whatever stays in _objList is counted and passed
 * to a background StartDownload thread. The helpers map service strings to enums, escape values
 * for inline SQL, build download URLs from a template, and start GET or POST REST calls, which are
 * skipped in read-only mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using csecure.com.security;
using evranex.com.magic;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.config;
using evranex.com.magic.constants;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vo;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.utils;






namespace evranex.com.magic.model
{
    public partial class ServiceManager
    {
        #region Private Methods

        /// <summary>
        /// Returns the input unchanged only when it equals the decimal text of some GradeFilter
        /// member's integer value, and "-5" otherwise. The match is exact text, so "3" passes when
        /// a member equals 3, but " 3" and "03" do not. A null input never matches and gives "-5".
        /// </summary>
        private string getValidGrade(string strGrade)
        {
            string strResult = "-5";
            List<GradeFilter> GradeLevel = Enum.GetValues(typeof(GradeFilter)).Cast<GradeFilter>().ToList();
            foreach (GradeFilter item in GradeLevel)
            {
                if ((int)item + "" == strGrade)
                {
                    return strGrade;
                }
            }
            return strResult;
        }

        /// <summary>
        /// Converts the time to UTC, formats it as month-day-year with 24-hour time, and rebuilds a
        /// UTC-kind DateTime from the split parts. The second format uses the same pattern, so the
        /// text returned matches the first formatted string.
        /// </summary>
        private string GetFormatedDateTimeString(DateTime objDateTime)
        {
            string strModifiedDate = objDateTime.ToUniversalTime().ToString("MM-dd-yyyy HH:mm:ss");
            string[] arrDateTime = strModifiedDate.Split(' ');
            string strDate = arrDateTime[0];
            string strTime = arrDateTime[1];
            string[] arrDate = strDate.Split('-');
            string[] arrTime = strTime.Split(':');
            DateTime temp;
            DateTime.TryParse(strModifiedDate, out temp);
            // The split parts are used in the order year, month, day (indices 2, 0, 1) because the
            // formatted date puts the month first.
            DateTime strUTCDate = new DateTime(int.Parse(arrDate[2]), int.Parse(arrDate[0]), int.Parse(arrDate[1]), int.Parse(arrTime[0]), int.Parse(arrTime[1]), int.Parse(arrTime[2]), DateTimeKind.Utc);
            return strUTCDate.ToString("MM-dd-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Matching ignores case, and "books" and "ebook" both give BOOK. Any other text throws an
        /// exception whose message holds the rejected string. A null argument fails at ToLower
        /// before the switch is reached.
        /// </summary>
        private ProductType GetProductType(string strProductType)
        {
            switch (strProductType.ToLower())
            {
                case "books":
                case "ebook":
                    return ProductType.BOOK;

                case "audio":
                    return ProductType.AUDIO;

                case "video":
                    return ProductType.VIDEO;

                case "game":
                    return ProductType.GAME;

                case "simulation":
                    return ProductType.SIMULATION;

                case "scorm":
                    return ProductType.SCORM;

                case "pdf":
                    return ProductType.PDF;

                case "ext_resource":
                    return ProductType.EXT_RESOURCE;

                default:
                    throw new Exception(strProductType + " is not a valid product type.");
            }
        }

        private SubjectType GetSubjectType(string strSubject)
        {
            // Matching ignores case. Unknown subjects become BLANK instead of throwing, and all
            // four spellings of math map to MATH.
            switch (strSubject.ToLower())
            {
                case "language arts":
                    return SubjectType.LANGUAGE_ARTS;

                case "science":
                    return SubjectType.SCIENCE;

                case "general knowledge":
                    return SubjectType.GENERAL_STUDIES;

                case "social studies":
                    return SubjectType.SOCIAL_STUDIES;

                case "health & sports":
                    return SubjectType.HEALTH_SPORTS;

                case "math":
                case "maths":
                case "mathematic":
                case "mathematics":
                    return SubjectType.MATH;


                default:
                    return SubjectType.BLANK;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// it's becomes it''s. Null is passed through as null.
        /// </summary>
        private string EscapeSqlValue(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        /// <summary>
        /// Runs after the product JSON has been parsed. Without a service error, it splits products
        /// into ones already downloaded, which are refreshed from the database, and the rest, which
        /// go on to thumbnail download. With an error, it sends the complete event and, when not
        /// syncing, also a 500 error.
        /// </summary>
        private void OnJSONReceived(bool bHasServiceError)
        {
            if (!bHasServiceError)
            {
                if (!string.IsNullOrEmpty(_strDownloadedProducts))
                {
                    // IDs are split on commas without trimming, so a product matches only when its
                    // key equals an entry exactly.
                    string[] arrStrDownloadedProducts = _strDownloadedProducts.Split(',');

                    // Iteration runs over a copy because matched items are removed from _objList
                    // inside the loop, and removing from the collection being enumerated would
                    // break the enumerator.
                    List<KeyValuePair<string, Product>> objTmpList = new List<KeyValuePair<string, Product>>();
                    foreach (KeyValuePair<string, Product> item in _objList)
                    {
                        objTmpList.Add(item);
                    }

                    foreach (KeyValuePair<string, Product> item in objTmpList)
                    {
                        //If This product is downloaded.					
                        if (arrStrDownloadedProducts.Contains(item.Key))
                        {
                            //fetch product ifo from DB also.Update product version.
                            DataSet objDataSet = DatabaseManager.Instance.FetchProductInfo(item.Key);
                            // Products with no stored row are left in _objList and so are treated
                            // like products still to download.
                            if (objDataSet.Tables["Products"].Rows.Count > 0)
                            {
                                // No update flag is kept when the stored version matches the
                                // server version, or when the title is recorded as not downloaded.
                                // The second test ignores case, so a stored "NO" matches it.
                                if (objDataSet.Tables["Products"].Rows[0]["Version"].ToString().Trim().Equals(item.Value.Version) || objDataSet.Tables["Products"].Rows[0]["isProductDownloaded"].ToString().Trim().ToLower().Equals("NO".ToLower()))
                                {
                                    item.Value.OptionalUpdate = false;
                                    item.Value.ForceUpdate = false;
                                }
                                // Collects one quoted tuple per new filter so that all of them go
                                // into a single insert. For example, two new filters give ('P1',
                                // 'Grade', '1-3'),('P1', 'Level', 'A-C'), with the trailing comma
                                // removed before the insert.
                                string command = string.Empty;
                                foreach (ProductFilters filter in item.Value.ListProductFilters)
                                {
                                    DataSet objProductFilterInfo = DatabaseManager.Instance.FetchProductFilterInfo(item.Value.ID, filter.Name);
                                    if (objProductFilterInfo != null)
                                    {
                                        if (objProductFilterInfo.Tables["ProductFilters"].Rows.Count > 0)
                                        {
                                            // An existing stored filter is rewritten only when its
                                            // stored range differs from the received one. The
                                            // comparison is string equality against the raw cell
                                            // object, so a non-string cell never counts as equal.
                                            if (!filter.Range.ToString().Equals(objProductFilterInfo.Tables["ProductFilters"].Rows[0]["FilterRange"]))
                                            {
                                                DatabaseManager.Instance.UpdateProductFilterInfo(item.Value.ID, filter);
                                            }
                                        }
                                        else if (!String.IsNullOrEmpty(filter.Range))
                                        {
                                            // There is no stored row for this filter, so it is
                                            // queued for insertion, but only when it has a range.
                                            command += "('" + EscapeSqlValue(item.Value.ID) + "', '" + EscapeSqlValue(filter.Name) + "', '" + EscapeSqlValue(filter.Range) + "'),";
                                        }
                                    }
                                    else if (!String.IsNullOrEmpty(filter.Range))
                                    {
                                        // The same queuing as above, used when the filter lookup
                                        // returned no DataSet at all.
                                        command += "('" + EscapeSqlValue(item.Value.ID) + "', '" + EscapeSqlValue(filter.Name) + "', '" + EscapeSqlValue(filter.Range) + "'),";
                                    }
                                }

                                if (!String.IsNullOrEmpty(command))
                                {
                                    DatabaseManager.Instance.InsertProductFilterInfo(command.Substring(0, command.Length - 1));
                                }

                                // The product keeps its stored version rather than the server's.
                                // The version comparison above has already set the update flags,
                                // and UpdateProductInfo below saves this local version.
                                item.Value.Version = objDataSet.Tables["Products"].Rows[0]["Version"].ToString().Trim();

                                DatabaseManager.Instance.UpdateProductInfo(item.Value, item.Value.OptionalUpdate, item.Value.ForceUpdate);

                                //add to product list again for updated information
                                AddUpdatedProduct(item.Key, item.Value.ReaderThemeVersion);
                                // Removing the product here keeps refreshed, already-downloaded
                                // products out of the thumbnail download count that follows.
                                _objList.Remove(item);
                            }
                        }
                    }
                }


                // Everything still in the list is a product that needs its thumbnail downloaded.
                // The counters are reset so progress starts from zero for this batch.
                if (_objList.Count > 0)
                {
                    _iTotalThumbnailsToDownload = _objList.Count;
                    _iTotalDownloadedThumbnails = 0;

                    if (ProductsInfoReceived != null)
                    {
                        ProductInfoReceivedEventArgs objProductInfoReceivedEventArgs = new ProductInfoReceivedEventArgs();
                        // The count reported to listeners comes from _arrThumbnailsToDownload, not
                        // from _objList.
                        objProductInfoReceivedEventArgs.ProductsCount = _arrThumbnailsToDownload.Count();
                        ProductsInfoReceived(this, objProductInfoReceivedEventArgs);
                    }

                    // Download work runs on its own thread, so this method returns at once and
                    // does not send the complete event on this path.
                    _thrdStartDownload = new Thread(new ThreadStart(StartDownload));
                    _thrdStartDownload.Name = "StartDownload";
                    _thrdStartDownload.Start();
                }
                else//If no items for download. Send Complete event from here.
                {
                    // With nothing left to download, synchronization finishes right here.
                    SendSynchronizeCompleteEvent();
                }
            }
            //If not downloading the content but to check the product updates.
            else if (!Syncing)
            {
                SendSynchronizeCompleteEvent();
                // The error is sent after the complete event. This happens only when a service
                // error occurred and no sync was running.
                SendServiceError(Errors.ERROR_500, "COD500: ", false);
            }
            else
            {
                SendSynchronizeCompleteEvent();
            }

            // DeleteExpiredProducts fires on every path, errors included, so expired products are
            // checked against the server date just parsed. A failing handler is logged and does
            // not reach the caller.
            try
            {
                if (DeleteExpiredProducts != null)
                    DeleteExpiredProducts(this, new EventArgs());
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "OnJSONReceived() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Rebuilds a Product from its stored row and raises it through OnProductDataRetrieved. Row
        /// 0 must exist; the caller checks this before calling. Most text columns are decrypted,
        /// and doubled quotes from SQL escaping are turned back into single quotes. Subject,
        /// Subject2, totalSize, grades, Version, ReaderThemeID and ProductOrder are read without
        /// decryption.
        /// </summary>
        private void AddUpdatedProduct(string strID, string strReaderThemeVersion)
        {
            DataSet objProductFilerInfo;
            ProductFilters objFilter;
            DataRowCollection tblRows;

            DataSet objDataSet = DatabaseManager.Instance.FetchProductInfo(strID);
            DataRow dr = objDataSet.Tables["Products"].Rows[0];
            if (dr["PRODUCTID"] != null)
            {
                Product objProduct = new Product();
                objProduct.ID = dr["PRODUCTID"].ToString();
                objProduct.Name = DecodeData(dr["Title"].ToString()).Replace("''", "'");
                objProduct.Author = DecodeData(dr["Author"].ToString()).Replace("''", "'");
                objProduct.ListImagePath = DecodeData(dr["ListThumbnailPath"].ToString());
                objProduct.GridImagePath = DecodeData(dr["GridThumbnailPath"].ToString());
                objProduct.ThumbnailHeight = Convert.ToInt32(DecodeData(dr["ThumbnailHeight"].ToString()));
                objProduct.ThumbnailWidth = Convert.ToInt32(DecodeData(dr["ThumbnailWidth"].ToString()));
                objProduct.Description = DecodeData(dr["MetaData"].ToString()).Replace("''", "'");
                objProduct.ISBN10 = DecodeData(dr["ISBN10"].ToString());
                objProduct.ISBN13 = DecodeData(dr["ISBN13"].ToString());
                objProduct.ReadingLevel = DecodeData(dr["ReadingLevel"].ToString()).Replace("''", "'");
                // Reading-level info is shown only when the decoded level has non-whitespace text.
                objProduct.ShowReadingLevelInfo = (objProduct.ReadingLevel != null && objProduct.ReadingLevel.Trim() != string.Empty) ? true : false;
                objProduct.UDID = DecodeData(dr["UDID"].ToString());
                objProduct.ProductServerPath = DecodeData(dr["ProductServerPath"].ToString());
                objProduct.RenderMetadata = DecodeData(dr["RenderMetadata"].ToString());
                objProduct.IsDownloaded = (dr["isProductDownloaded"].ToString().ToLower() == "YES".ToLower() ? true : false);
                objProduct.ProductPath = DecodeData(dr["ProductPath"].ToString());
                // The product menu shows only when the decoded ProductPath is "unzipped" (ignoring
                // case) and the decoded ForceUpdate text is "false".
                objProduct.ProductMenuVisibility = (DecodeData(dr["ProductPath"].ToString()).ToLower() == "unzipped".ToLower() && DecodeData(dr["ForceUpdate"].ToString()).ToLower() == "false");
                objProduct.DownloadedSize = Convert.ToDouble(DecodeData(dr["downloaded"].ToString()));
                objProduct.TotalSize = Convert.ToDouble(dr["totalSize"]);
                objProduct.Type = (ProductType)Convert.ToInt32(DecodeData(dr["ProductType"].ToString()));
                objProduct.Subject = (SubjectType)Convert.ToInt32(dr["Subject"]);
                objProduct.Subject2 = (SubjectType)Convert.ToInt32(dr["Subject2"]);
                objProduct.ModifiedDate = DecodeData(dr["modified_date"].ToString());
                objProduct.IsProductExtracted = (dr["isProductExtracted"].ToString().ToLower() == "YES".ToLower() ? true : false);
                objProduct.IsArchivable = true;
                objProduct.ManageSessionData = true;
                objProduct.CollectionChangable = true;
                objProduct.GradeFrom = dr["GradeFrom"].ToString();
                objProduct.GradeTo = dr["GradeTo"].ToString();
                objProduct.SysDate = DecodeData(dr["SysDate"].ToString()); // System Date for service Call
                objProduct.SubStartDate = DecodeData(dr["SubStartDate"].ToString()); // Subscription StartDate date  
                objProduct.SubExpiryDate = DecodeData(dr["SubExpiryDate"].ToString()); // Subscription Expiry date date
                objProduct.Key = DecodeData(dr["ProductAuth"].ToString());
                //Added to set download percentage.
                if (objProduct.TotalSize > 0)
                {
                    // Progress is the floored share of the total. For example, 37.5 downloaded of
                    // 150 gives floor(25.0), which is 25. A negative total matches neither branch
                    // and leaves the percentage unchanged.
                    objProduct.DownloadedPercentage = Convert.ToInt32(Math.Floor(objProduct.DownloadedSize / objProduct.TotalSize * 100));
                }
                else if (objProduct.TotalSize == 0)
                {
                    objProduct.DownloadedPercentage = 0;
                }
                objProduct.ProductOrder = dr["ProductOrder"].ToString();

                // Stored update flags apply only while Config.ContentUpdateNotification is on.
                // Otherwise both are false whatever is stored.
                objProduct.OptionalUpdate = (DecodeData(dr["OptionalUpdate"].ToString()).ToLower() == "true") && Config.ContentUpdateNotification;
                objProduct.ForceUpdate = (DecodeData(dr["ForceUpdate"].ToString()).ToLower() == "true") && Config.ContentUpdateNotification;
                objProduct.UpdateType = ContentUpdateType.NONE;
                objProduct.Version = dr["Version"].ToString();
                objProduct.KeyWords = DecodeData(dr["KeyWords"].ToString());
                objProduct.ReaderThemeID = dr["ReaderThemeID"].ToString();
                // The theme version comes from the server product passed in by the caller, not
                // from the database row.
                objProduct.ReaderThemeVersion = strReaderThemeVersion;

                // The filter list is replaced only when the lookup returns a DataSet. Otherwise
                // ListProductFilters keeps whatever the new Product starts with.
                objProductFilerInfo = DatabaseManager.Instance.FetchProductFilterInfo(objProduct.ID, "");
                if (objProductFilerInfo != null)
                {
                    objProduct.ListProductFilters = new List<ProductFilters>();
                    tblRows = objProductFilerInfo.Tables["ProductFilters"].Rows;
                    foreach (DataRow drProductFilter in tblRows)
                    {
                        objFilter = new ProductFilters(drProductFilter["FilterName"].ToString(), drProductFilter["FilterRange"].ToString());
                        objProduct.ListProductFilters.Add(objFilter);
                    }
                }
                OnProductDataRetrieved(objProduct);
            }
        }

        /// <summary>
        /// Every encrypted column read in this class goes through _objContentSecurer, so the stored
        /// values depend on its DecryptString matching the way they were written.
        /// </summary>
        private string DecodeData(string strData)
        {
            return _objContentSecurer.DecryptString(strData);
        }

        /// <summary>
        /// Fills the bracketed placeholders in the DOWNLOADURL template one after another. A
        /// placeholder missing from the template is simply skipped, and MacId fills the [UUID]
        /// slot.
        /// </summary>
        private string CreateProductDownloadPath(string productId, string MacId, string DownloadServerUrl, string APP_ID, string deviceType, string tenantId, string DOWNLOADURL)
        {
            return DOWNLOADURL
                             .Replace("[DOWNLOADSERVERPATH]", DownloadServerUrl)
                             .Replace("[PRODUCTID]", productId.ToString())
                             .Replace("[DEVICETYPE]", deviceType)
                             .Replace("[UUID]", MacId)
                             .Replace("[TENANT]", tenantId)
                             .Replace("[APPID]", APP_ID);
        }

        /// <summary>
        /// To Access REST SERVICES
        /// </summary>
        /// <param name="strURL"></param>
        /// <returns></returns>
        private void GetResponseFromRESTServicesWithPostData(string strURL, string strParams, Action<object> OnResponseReceived)
        {
            try
            {
                // In read-only mode no request starts and OnResponseReceived is never called, so
                // callers must not wait on it.
                if (Config.ReadOnlyMode)
                    return;

                AccessRestServiceVO objAccessServiceVO = new AccessRestServiceVO();
                objAccessServiceVO.URL = strURL;
                objAccessServiceVO.Params = strParams;

                // The POST body is carried in Params. Any exception while starting the task is
                // logged here, and the callback is not invoked.
                AccessRestService objAccessService = new AccessRestService(HTTPRequestMethods.POST);
                objAccessService.StartTask(objAccessServiceVO, OnResponseReceived);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ServiceManager ==> GetResponseFromRESTServices() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// To Access REST SERVICES
        /// </summary>
        /// <param name="strURL"></param>
        /// <returns></returns>
        private void GetResponseFromRESTServices(string strURL, Action<object> OnResponseReceived)
        {
            if (Config.ReadOnlyMode)
                return;
            // JSON is the default content type. The read-only check is repeated in the overload it
            // calls.
            GetResponseFromRESTServices(strURL, OnResponseReceived, "application/json");
        }

        /// <summary>
        /// To Access REST SERVICES with ContentType Specification
        /// </summary>
        /// <param name="strURL"></param>
        /// <returns></returns>
        private void GetResponseFromRESTServices(string strURL, Action<object> OnResponseReceived, string strContentType)
        {
            try
            {
                if (Config.ReadOnlyMode)
                    return;

                AccessRestServiceVO objAccessServiceVO = new AccessRestServiceVO();
                objAccessServiceVO.URL = strURL;
                objAccessServiceVO.ContentType = strContentType;

                // A GET request sends no body. Results arrive only through OnResponseReceived once
                // the task ends, and a failure to start it is logged below without calling back.
                AccessRestService objAccessService = new AccessRestService(HTTPRequestMethods.GET);
                objAccessService.StartTask(objAccessServiceVO, OnResponseReceived);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "ServiceManager ==> GetResponseFromRESTServices() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        #endregion Private Methods
    }
}
