/*
 * Maps one dynamic catalog entry from the service into a Product. It returns null when the ID,
 * either image URL or, for downloadable types, the download URL is missing or not a valid URL.
 * Optional fields fall back to empty strings or fixed defaults, and type, subject and grade text
 * go through GetProductType, GetSubjectType and getValidGrade. The product is then reconciled with
 * its locally stored row from DatabaseManager, which supplies a fallback content key and the
 * installed version used to set the update flags. As a side effect the formatted SysDate is
 * written to the shared _strSysDate field, so after converting a list it holds the last entry's
 * value.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using evranex.com.magic.enums;
using evranex.com.magic.vo;
using evranex.com.utils;
using evranex.com.magic.config;

namespace evranex.com.magic.model {
    /// <summary>
    /// Model to handle all service transactions
    /// </summary>
    public partial class ServiceManager {
        /// <summary>
        /// Builds a Product from one catalog entry. Returns null when productId is empty, when
        /// cartImage or thumnailImage is missing or not a valid URL, or when a non-EXT_RESOURCE product
        /// has no valid downloadPath; every other field falls back to a default.
        /// </summary>
        private Product ConvertJsonToProduct(dynamic data) {
            // strTmp is reused for every text field in turn and later holds the locally stored
            // version, so its value only matters right after each assignment.
            string strTmp = string.Empty;
            string strTempValue = string.Empty;
            Product reqProductData = new Product();

            //Mandatory fields check, before processing the rest
            strTmp = data.productId;
            // An entry without productId is dropped before any other field is read.
            if (string.IsNullOrEmpty(strTmp)) {
                return null;
            } else {
                reqProductData.ID = strTmp;
            }

            strTmp = data.title;
            reqProductData.Name = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;

            strTmp = data.author;
            reqProductData.Author = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;

            strTmp = data.cartImage;
            // Both images are mandatory: an empty or invalid cartImage or thumnailImage rejects
            // the whole entry rather than falling back to a default.
            if (string.IsNullOrEmpty(strTmp) || !CommonUtil.IsValidUrl(strTmp)) {
                return null;
            } else {
                reqProductData.ListImagePath = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;
            }

            strTmp = data.thumnailImage;
            if (string.IsNullOrEmpty(strTmp) || !CommonUtil.IsValidUrl(strTmp)) {
                return null;
            } else {
                reqProductData.GridImagePath = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;
            }

            // Missing thumbnail dimensions become 0.
            reqProductData.ThumbnailHeight = data.thumbnailImgHgt != null ? data.thumbnailImgHgt : 0;
            reqProductData.ThumbnailWidth = data.thumbnailImgWdt != null ? data.thumbnailImgWdt : 0;

            strTmp = data.description;
            reqProductData.Description = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;

            strTmp = data.isbn10;
            reqProductData.ISBN10 = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;

            strTmp = data.isbn13;
            reqProductData.ISBN13 = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;

            strTmp = data.productType;
            reqProductData.Type = GetProductType(strTmp);

            strTmp = data.readingLevel;
            reqProductData.ReadingLevel = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;
            // True only when the reading level has a non-whitespace character, so a value of "  "
            // is stored but not shown.
            reqProductData.ShowReadingLevelInfo = (reqProductData.ReadingLevel != null && reqProductData.ReadingLevel.Trim() != string.Empty) ? true : false;

            // The device MAC address serves as the product's UDID and is also the device part of
            // the download path built below.
            reqProductData.UDID = Network.MACAddress;

            strTmp = data.downloadPath != null ? data.downloadPath.Value : string.Empty;
            // External resources have no package to download, so downloadPath is neither validated
            // nor used and the server path stays empty.
            if (reqProductData.Type == ProductType.EXT_RESOURCE) {
                strTmp = string.Empty;
                reqProductData.ProductServerPath = strTmp;
            } else {
                if (string.IsNullOrEmpty(strTmp) || !CommonUtil.IsValidUrl(strTmp)) {
                    return null;
                } else {
                    // The final server path is composed by CreateProductDownloadPath from the
                    // product ID, MAC address, the raw downloadPath and the configured app ID,
                    // device type, tenant and download path.
                    reqProductData.ProductServerPath = (!String.IsNullOrEmpty(data.downloadPath.Value)) ? CreateProductDownloadPath(reqProductData.ID, Network.MACAddress, data.downloadPath.Value, Config.AppID, Config.DeviceType, Config.Tenant, Config.DownloadPath) : String.Empty;
                }
            }


            // A freshly converted product always starts as not extracted, archivable, with session
            // data managed and its collection changeable.
            reqProductData.IsProductExtracted = false;
            reqProductData.IsArchivable = true;
            reqProductData.ManageSessionData = true;
            reqProductData.CollectionChangable = true;

            strTmp = data.renderMetadata;
            reqProductData.RenderMetadata = string.IsNullOrEmpty(strTmp) ? string.Empty : strTmp;

            strTmp = data.subject;
            // A missing subject or subject2 becomes SubjectType.BLANK, while non-empty text is
            // mapped by GetSubjectType.
            reqProductData.Subject = string.IsNullOrEmpty(strTmp) ? SubjectType.BLANK : GetSubjectType(strTmp);
            strTmp = data.subject2;
            reqProductData.Subject2 = string.IsNullOrEmpty(strTmp) ? SubjectType.BLANK : GetSubjectType(strTmp);

            strTmp = data.gradeFrom;
            // Absent grades default to the string "-5"; present ones are passed through
            // getValidGrade.
            reqProductData.GradeFrom = string.IsNullOrEmpty(strTmp) ? "-5" : getValidGrade(strTmp);
            strTmp = data.gradeTo;
            reqProductData.GradeTo = string.IsNullOrEmpty(strTmp) ? "-5" : getValidGrade(strTmp);

            DateTime dtSysDate = data.sysDate;
            reqProductData.SysDate = string.IsNullOrEmpty(dtSysDate.ToString()) ? string.Empty : GetFormatedDateTimeString(dtSysDate);

            // Shared state: each converted entry overwrites _strSysDate with its own formatted
            // SysDate.
            _strSysDate = reqProductData.SysDate;

            dtSysDate = data.subStartDate;
            reqProductData.SubStartDate = string.IsNullOrEmpty(dtSysDate.ToString()) ? string.Empty : GetFormatedDateTimeString(dtSysDate);

            dtSysDate = data.subExpiryDate;
            reqProductData.SubExpiryDate = string.IsNullOrEmpty(dtSysDate.ToString()) ? string.Empty : GetFormatedDateTimeString(dtSysDate);

            strTmp = data.productOrder;
            // An empty or zero productOrder becomes Int16.MaxValue, so "0" gives "32767" and "5"
            // stays "5". Convert.ToInt32 throws on non-numeric text.
            reqProductData.ProductOrder = (!string.IsNullOrEmpty(strTmp) && Convert.ToInt32(strTmp) != 0) ? strTmp : Int16.MaxValue.ToString();

            // Presence is tested on the entry's text form. Each filter item must carry name and
            // range, which become a ProductFilters pair.
            if (data.ToString().Contains("filterList")) {
                reqProductData.ListProductFilters = new List<ProductFilters>();
                foreach (dynamic dynFilter in data.filterList) {
                    ProductFilters productFilters = new ProductFilters(dynFilter.name.Value.ToString(), dynFilter.range.Value.ToString());
                    reqProductData.ListProductFilters.Add(productFilters);
                }
            }

            strTempValue = data.contentVersion;
            strTempValue = string.IsNullOrEmpty(strTempValue) ? "" : strTempValue;
            StringBuilder sb;

            // The stored row, if any, supplies the installed version, the encoded ProductAuth key
            // and the download state used below.
            DataSet ds = DatabaseManager.Instance.FetchProductInfo(reqProductData.ID);
            string productKey = data.contentAesKey;
            if (ds.Tables["Products"].Rows.Count == 0 || String.IsNullOrEmpty(ds.Tables["Products"].Rows[0]["Version"].ToString())) {
                strTmp = "";
                // With no usable local version there is nothing to fall back to, so the key is the
                // one the service sent, syncing or not.
                reqProductData.Key = String.IsNullOrEmpty(productKey) ? string.Empty : productKey;
            } else {
                strTmp = ds.Tables["Products"].Rows[0]["Version"].ToString().Trim();
                // With a stored version, the decoded ProductAuth is used when the service sent no
                // key or while Syncing is set; otherwise the service's key wins.
                reqProductData.Key = (String.IsNullOrEmpty(productKey) || Syncing) ? DecodeData(ds.Tables["Products"].Rows[0]["ProductAuth"].ToString().Trim()) : productKey;
            }

            if (ds.Tables["Products"].Rows.Count == 0) {
                reqProductData.OptionalUpdate = false;
                reqProductData.ForceUpdate = false;
                reqProductData.Version = "";
            } else {
                // A product recorded as not downloaded ("NO", compared after trimming and
                // upper-casing) never gets an update prompt.
                if (ds.Tables["Products"].Rows[0]["IsProductDownloaded"].ToString().Trim().ToUpper().Equals("NO")) {
                    reqProductData.OptionalUpdate = false;
                    reqProductData.ForceUpdate = false;
                    reqProductData.Version = "";
                } else if(!Config.ContentUpdateNotification) {
                    reqProductData.OptionalUpdate = false;
                    reqProductData.ForceUpdate = false;
                    reqProductData.Version = "";
                } else {
                    // No update when the service sends no contentVersion or it equals the stored
                    // version; for example stored "2" and sent "2" leave both flags false.
                    if (String.IsNullOrEmpty(strTempValue) || strTmp.Equals(strTempValue)) {
                        reqProductData.OptionalUpdate = false;
                        reqProductData.ForceUpdate = false;
                        reqProductData.Version = strTmp;
                    } else {
                        reqProductData.Version = strTempValue;

                        strTempValue = data.forceUpdate;
                        strTempValue = string.IsNullOrEmpty(strTempValue) ? "" : strTempValue;

                        // A missing forceUpdate or "false" makes the update optional.
                        if (String.IsNullOrEmpty(strTempValue) || strTempValue.ToLower().Trim().Equals("false")) { //Default
                            reqProductData.OptionalUpdate = true;
                            reqProductData.ForceUpdate = false;
                        } else if (strTempValue.ToLower().Trim().Equals("true")) {
                            reqProductData.OptionalUpdate = false;
                            reqProductData.ForceUpdate = true;
                            reqProductData.ProductMenuVisibility = false;
                        } else { //To be less intrusive, false is considered as a default value here.
                            reqProductData.OptionalUpdate = false;
                            reqProductData.ForceUpdate = false;
                        }
                    }
                }
            }

            reqProductData.UpdateType = ContentUpdateType.NONE;

            strTempValue = data.contentVersion;
            strTempValue = string.IsNullOrEmpty(strTempValue) ? string.Empty : strTempValue;
            // Version ends up as the service's contentVersion, or empty, whatever the branches
            // above assigned; the stored version only affected the flags.
            reqProductData.Version = strTempValue;

            sb = new StringBuilder();
            if (data.ToString().Contains("listTagName")) {
                foreach (var tag in data.listTagName) {
                    String strTag = tag.Value.ToString();
                    // Tags are joined with a trailing "|" after removing CRLF pairs, so tags "a"
                    // and "b\r\nc" give "a|bc|".
                    sb.Append(strTag.Replace("\r\n", "") + "|");
                }
            }
            strTempValue = sb.ToString();
            reqProductData.KeyWords = string.IsNullOrEmpty(strTempValue) ? string.Empty : strTempValue;

            strTempValue = data.readerThemeId;
            // Missing reader theme ID and version both default to "0".
            reqProductData.ReaderThemeID = string.IsNullOrEmpty(strTempValue) ? "0" : strTempValue;
            
            strTempValue = data.readerThemeVersion;
            reqProductData.ReaderThemeVersion = string.IsNullOrEmpty(strTempValue) ? "0" : strTempValue;

            return reqProductData;
        }
    }
}
