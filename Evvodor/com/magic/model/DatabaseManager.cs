/*
 * Keeps a reader application's local SQLite data: the product catalogue, product filters,
 * purchased IDs, user collections, per-user sync and annotation records, learning statements,
 * assignments and their attachments, a key row, and language and reader-theme settings. One shared
 * instance holds a shared connection opened by OpenConnection, and every read and
 * shared-connection write uses it, so that call comes first. Reads fill a DataSet whose table is
 * named by one of the constants below. String writes go through ExecuteCommand, which runs each
 * statement in its own transaction on the UI dispatcher and does nothing in read-only mode. Text
 * values are escaped by EscapeSql, and most Products columns are also passed through EncodeString
 * using the securer given to SetContentSecurer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using csecure.com.security;
using Newtonsoft.Json;
using evranex.com.magic.config;
using evranex.com.magic.vo;
using evranex.com.utils;
using Application = System.Windows.Application;

namespace evranex.com.magic.model
{
    /// <summary>
    /// Single shared data-access object reached through Instance; every method works on the one
    /// connection and connection list held here, so separate callers share the same open database
    /// state.
    /// </summary>
    public class DatabaseManager
    {
        /// <summary>
        /// These constants name the DataSet tables that reads fill, so callers index Tables[...]
        /// with the same constant; most also match the SQL table name used in the query text.
        /// </summary>
        public const string PRODUCTS_TABLE = "Products";
        public const string PRODUCT_FILTERS = "ProductFilters";
        private const string PURCHASED_PRODUCTS_TABLE = "PurchasedProducts";
        private const string PRODUCT_COLLECTION_TABLE = "Product_Collection";
        public const string PRODUCT_COLLECTION_DETAIL_TABLE = "Product_Collection_Details";
        public const string TINCAN_TABLE = "ProductTinCanInformation";
        public const string PRODUCT_INFORMATION_TABLE = "ProductInformation";
        public const string ANNOTATION_FILES_DATA = "AnnotationFilesData";
        public const string ANNOTATION_FILES_DATA_TEACHER_SUBMISSION = "AnnotationFilesDataTeacherSubmission";
        public const string ASSIGNMENTS_DETAILS = "AssignmentDetails";
        public const string ATTACHMENT_DETAILS = "AttachmentDetails";
        public const string TEACHER_RESPONSE_DETAILS = "TeacherResponseDetails";
        public const string READER_TYPES_TABLES = "Reader_Types";
        public const string LANGUAGE_APPLIED_TABLE = "LanguageApplied";
        public const string CRYPTO_TABLE = "Crypto";
        public const string READER_THEME_INFO = "ReaderThemeInfo";
        
        /// <summary>
        /// Shared connection used by all reads and by writes that pass true to ExecuteCommand; it
        /// is null before OpenConnection and after CloseConnection or CloseAllConnections.
        /// </summary>
        private SQLiteConnection _objDBConnection;
        private static DatabaseManager _objInstance;
        /// <summary>
        /// Securer used by EncodeString; while it is null, values meant for encoding are written as
        /// given.
        /// </summary>
        private SecurityManager _objContentSecurer;
        /// <summary>
        /// Tracks the shared connection and each short-lived write connection so that
        /// CloseAllConnections can close and dispose every one of them.
        /// </summary>
        private List<SQLiteConnection> _objOpenConnections;

        /// <summary>
        /// Private, so only Instance creates the object; the guard throws if another path inside
        /// the class tried to build a second instance after the first was stored.
        /// </summary>
        private DatabaseManager()
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("DatabaseManager can only be instantiated once");
            }
            // The list is created before the instance is published so that OpenConnection and
            // CreateDBConn can add to it straight away.
            _objOpenConnections = new List<SQLiteConnection>();
            _objInstance = this;
        }

        /// <summary>
        /// Creates the instance lazily on the first get and then returns the same object on each
        /// later get.
        /// </summary>
        public static DatabaseManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new DatabaseManager();
                }
                return _objInstance;
            }
        }



        /// <summary>
        /// Opens the shared connection only when the field is null, so repeated calls are harmless.
        /// Failures are logged, not thrown. If the constructor succeeds but Open throws, the field
        /// keeps the unopened object and a later call does not retry, because the field is no
        /// longer null.
        /// </summary>
        public void OpenConnection()
        {
            if (_objDBConnection == null)
            {
                string strConnection = "Data Source=" + Config.DatabasePath;
                try
                {
                    _objDBConnection = new SQLiteConnection(strConnection);
                    _objDBConnection.Open();
                    // Registered only after a successful Open, so CloseAllConnections never
                    // handles a connection that this method failed to open.
                    _objOpenConnections.Add(_objDBConnection);
                }
                catch (Exception ex)
                {
                    HandleException.ExceptionLogging(Config.LogFile, "OpenConnection() " + ex.Message, ex.StackTrace, Config.WriteLog);
                }
            }
        }

        /// <summary>
        /// Closes only the shared connection and stops tracking it. Per-command connections still
        /// in the list are left alone. Setting the field to null lets the next OpenConnection open
        /// a fresh connection.
        /// </summary>
        public void CloseConnection()
        {
            if (_objDBConnection != null)
            {
                _objDBConnection.Close();
                _objOpenConnections.Remove(_objDBConnection);
                _objDBConnection = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Closes and disposes every tracked connection, the shared one included, then empties the
        /// list. The shared field is nulled, so reads fail until OpenConnection runs again.
        /// </summary>
        public void CloseAllConnections()
        {
            _objOpenConnections.ForEach(objConn =>
            {
                objConn.Close();
                objConn.Dispose();
            });
            _objDBConnection = null;
            GC.Collect();
            _objOpenConnections.Clear();
        }

        /// <summary>
        /// Sets or replaces the securer used by EncodeString. Products rows written before and
        /// after a change are encoded differently, and passing null makes later writes store plain
        /// text.
        /// </summary>
        public void SetContentSecurer(SecurityManager objContentSecurer)
        {
            _objContentSecurer = objContentSecurer;
        }

        /// <summary>
        /// Inserts a new Products row with IsProductDownloaded set to 'NO'. Most text columns pass
        /// through EncodeString. TotalSize, Subject, Subject2 and ProductOrder are inlined as bare
        /// numbers. ID, GradeFrom, GradeTo and ReaderThemeID are quoted but neither escaped nor
        /// encoded. Name, Author, Description, ReadingLevel and KeyWords are dereferenced, so they
        /// must be non-null.
        /// </summary>
        public void Add(Product objProduct)
        {
            // Apostrophes are doubled before encoding. For an Author of O'Neil, O''Neil is built:
            // with no securer SQLite stores O'Neil, and with a securer the encoded form of O''Neil
            // is stored.
            string strSQL = "Insert into Products (ProductId, ProductType, Title, Author, ListThumbnailPath, GridThumbnailPath, ThumbnailHeight, ThumbnailWidth, MetaData, ISBN10, ISBN13, ReadingLevel, IsProductDownloaded, ProductServerPath, UDID, Downloaded, TotalSize, modified_date, Subject, Subject2, RenderMetadata, GradeFrom, GradeTo, ProductAuth, SysDate, " +
                            "SubStartDate, SubExpiryDate, ProductOrder, OptionalUpdate, ForceUpdate, KeyWords, ReaderThemeID) Values ('" + objProduct.ID + "' , '" + EncodeString((Convert.ToInt32(objProduct.Type)).ToString()) + "', '" + EncodeString(objProduct.Name.Replace("'", "''")) +
                            "' , '" + EncodeString(objProduct.Author.Replace("'", "''")) + "' , '" + EncodeString(objProduct.ListImagePath) + "' , '" + EncodeString(objProduct.GridImagePath) + "' , '" + EncodeString(objProduct.ThumbnailHeight.ToString()) + "' , '" + EncodeString(objProduct.ThumbnailWidth.ToString()) +
                            "' , '" + EncodeString(objProduct.Description.Replace("'", "''")) + "' , '" + EncodeString(objProduct.ISBN10) + "' , '" + EncodeString(objProduct.ISBN13) + "' , '" + EncodeString(objProduct.ReadingLevel.Replace("'", "''")) + "', 'NO', '" + EncodeString(objProduct.ProductServerPath) +
                            "', '" + EncodeString(objProduct.UDID) + "', '" + EncodeString(Convert.ToString(objProduct.DownloadedSize)) + "'," + objProduct.TotalSize + ", '" + EncodeString(objProduct.ModifiedDate) + "'," + Convert.ToInt32(objProduct.Subject) + ", " + Convert.ToInt32(objProduct.Subject2) + ", '" + EncodeString(objProduct.RenderMetadata) +
                            "', '" + objProduct.GradeFrom + "', '" + objProduct.GradeTo + "', '" + EncodeString(objProduct.Key) + "', '" + EncodeString(objProduct.SysDate) + "', '" + EncodeString(objProduct.SubStartDate) + "', '" + EncodeString(objProduct.SubExpiryDate) +
                            "', " + objProduct.ProductOrder + ", '" + EncodeString(objProduct.OptionalUpdate.ToString()) + "', '" + EncodeString(objProduct.ForceUpdate.ToString()) + "', '" + EncodeString(objProduct.KeyWords.ToString()) + "', '" + objProduct.ReaderThemeID.ToString() + "')";

            // Runs on the shared connection; an SQL error is logged inside ExecuteCommand and is
            // not seen by the caller.
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Rewrites the catalogue fields of an existing product found by ProductId. The update
        /// flags come from the two arguments instead of the product, and Version is written as
        /// plain text. Thumbnail paths, download state, sizes, modified_date, ProductPath and the
        /// extracted flag are not touched.
        /// </summary>
        public void UpdateProductInfo(Product objProduct, bool bOptionalUpdate, bool bForceUpdate)
        {
            string strSQL = string.Empty;

            strSQL = "UPDATE Products set ProductType = '" + EncodeString((Convert.ToInt32(objProduct.Type)).ToString()) + "', Title = '" + EncodeString(objProduct.Name.Replace("'", "''")) +
                     "', Author = '" + EncodeString(objProduct.Author.Replace("'", "''")) +
                     "', ThumbnailHeight = '" + EncodeString(objProduct.ThumbnailHeight.ToString()) + "', ThumbnailWidth = '" + EncodeString(objProduct.ThumbnailWidth.ToString()) + "', MetaData = '" + EncodeString(objProduct.Description.Replace("'", "''")) +
                     "', ISBN10 = '" + EncodeString(objProduct.ISBN10) + "', ISBN13 = '" + EncodeString(objProduct.ISBN13) + "', ReadingLevel = '" + EncodeString(objProduct.ReadingLevel.Replace("'", "''")) +
                     "', ProductServerPath = '" + EncodeString(objProduct.ProductServerPath) + "', UDID = '" + EncodeString(objProduct.UDID) + "', Subject = " + Convert.ToInt32(objProduct.Subject) + ", Subject2 = " + Convert.ToInt32(objProduct.Subject2) + ", RenderMetadata = '" + EncodeString(objProduct.RenderMetadata) +
                     "', GradeFrom = '" + objProduct.GradeFrom + "', GradeTo = '" + objProduct.GradeTo + "', SysDate = '" + EncodeString(objProduct.SysDate) + "', SubStartDate = '" + EncodeString(objProduct.SubStartDate) + "', SubExpiryDate = '" + EncodeString(objProduct.SubExpiryDate) +
                     "', ProductAuth ='" + EncodeString(objProduct.Key) + "', ProductOrder = " + objProduct.ProductOrder + ", OptionalUpdate = '" + EncodeString(bOptionalUpdate.ToString()) + "', ForceUpdate = '" + EncodeString(bForceUpdate.ToString()) + "', Version = '" + objProduct.Version.ToString() + "', KeyWords = '" + EncodeString(objProduct.KeyWords.ToString()) + "', ReaderThemeID = '" + objProduct.ReaderThemeID.ToString() + "' where ProductId = '" + objProduct.ID + "'";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Appends strValues to the INSERT unchanged, so the caller supplies one or more complete,
        /// already-escaped row tuples in the table's column order, such as (...),(...). An empty
        /// string leaves an invalid statement, which is logged.
        /// </summary>
        public void InsertProductFilterInfo(string strValues)
        {
            string strSQL = "insert into ProductFilters values" + strValues + ";";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Changes the range of one named filter for one product; rows for other filters of the
        /// same product are not touched.
        /// </summary>
        public void UpdateProductFilterInfo(string strID, ProductFilters objProductFilters)
        {
            string strSQL = "update ProductFilters set FilterRange = '" + EscapeSql(Convert.ToString(objProductFilters.Range)) + "' where ProductID = '" + EscapeSql(strID) + "' and FilterName = '" + EscapeSql(Convert.ToString(objProductFilters.Name)) + "';";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// A null or empty filter name returns every filter row of the product; otherwise only the
        /// matching row or rows. Errors are swallowed: the result is null if the failure comes
        /// before the DataSet is created, or else an empty DataSet.
        /// </summary>
        public DataSet FetchProductFilterInfo(string strID, string strFilterName = "")
        {
            DataSet dsData = null;
            try
            {
                string strSQL = string.Empty;
                if (string.IsNullOrEmpty(strFilterName))
                {
                    strSQL = "select * from ProductFilters where ProductID = '" + EscapeSql(strID) + "';";
                }
                else
                {
                    strSQL = "select * from ProductFilters where ProductID = '" + EscapeSql(strID) + "' and FilterName = '" + EscapeSql(strFilterName) + "';";
                }
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_FILTERS);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// Records download progress and location and also resets Version to empty and both update
        /// flags to the encoded text False. Downloaded and ProductPath are encoded; the two
        /// YES/NO-style flags are escaped only. A null path makes EncodeString return null, which
        /// concatenates as an empty string, so ProductPath becomes ''.
        /// </summary>
        public void UpdateIsProductDownloaded(string id, string isProductDownloaded, double Downloaded, double TotalSize, string strPrductPath = null, string strIsUnzipped = "NO")
        {
            string strSQL = "UPDATE Products set isProductDownloaded = '" + EscapeSql(isProductDownloaded) + "', Downloaded = '" + EncodeString(Convert.ToString(Downloaded)) + "', TotalSize = " + TotalSize +
            ", ProductPath = '" + EncodeString(strPrductPath) + "', isProductExtracted = '" + EscapeSql(strIsUnzipped) + "',  Version = '', OptionalUpdate = '" + EncodeString("False") + "', ForceUpdate = '" + EncodeString("False") + "' where ProductId = '" + EscapeSql(id) + "'";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Changes only the extracted flag, leaving the download fields set by
        /// UpdateIsProductDownloaded as they are.
        /// </summary>
        public void UpdateIsProductUpzipped(string strID, string strIsUnzipped)
        {
            string strSQL = "UPDATE Products set isProductExtracted = '" + EscapeSql(strIsUnzipped) + "' where ProductId = '" + EscapeSql(strID) + "'";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Takes a comma-separated ID list and quotes each ID itself. For "5,7" the query is select
        /// * from Products where productid='5' or productid='7'; . Spaces are kept, so "5, 7" looks
        /// for ' 7'. An empty string looks for productid=''.
        /// </summary>
        public DataSet GetProductInfo(string strProductIDs)
        {

            DataSet dsData = null;

            try
            {
                string[] arrProductIDs = strProductIDs.Split(',');

                StringBuilder strbQuery = new StringBuilder();
                strbQuery.Append("select * from ");
                strbQuery.Append(PRODUCTS_TABLE);
                strbQuery.Append(" where");
                // The last ID closes with "';" instead of "' or", so the OR chain ends cleanly
                // however many IDs there are.
                for (int iCounter = 0; iCounter < arrProductIDs.Count(); iCounter++)
                {
                    strbQuery.Append(" productid='");
                    strbQuery.Append(EscapeSql(arrProductIDs[iCounter]));
                    if (iCounter < arrProductIDs.Count() - 1)
                    {
                        strbQuery.Append("' or");
                    }
                    else
                    {
                        strbQuery.Append("';");
                    }

                }
                SQLiteCommand cmd = new SQLiteCommand(strbQuery.ToString(), _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCTS_TABLE);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// Returns raw rows; columns written through EncodeString come back in their encoded form
        /// and are not decoded here.
        /// </summary>
        public DataSet FetchAllProducts()
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from Products;";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCTS_TABLE);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// Unlike GetProductInfo, strID goes into IN(...) exactly as given, so the caller supplies
        /// the quoting and commas, for example '5','7'.
        /// </summary>
        public DataSet FetchProductInfo(string strID)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from Products where ProductId in(" + strID + ");";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCTS_TABLE);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// The timestamp is encoded like the other Products text columns, so any comparison has to
        /// be made on decoded values.
        /// </summary>
        public void UpdateModifiedDate(string stID, string strDateTime)
        {
            string strSQL = "UPDATE Products set modified_date = '" + EncodeString(strDateTime) + "' where ProductId = '" + EscapeSql(stID) + "'";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Rewrites almost all descriptive and state columns of a product from the object,
        /// including thumbnail paths, Downloaded, modified_date, ProductPath and both update flags.
        /// Subject, grades, ProductAuth, ProductOrder, Version, TotalSize and ReaderThemeID are
        /// left unchanged. The ID at the end is added without escaping.
        /// </summary>
        public void UpdateSecureProductMetaData(Product objProduct)
        {
            StringBuilder strCommand = new StringBuilder();
            strCommand.Append("update ");
            strCommand.Append(PRODUCTS_TABLE);
            strCommand.Append(" set ProductType='");
            strCommand.Append(EncodeString((Convert.ToInt32(objProduct.Type)).ToString()));
            strCommand.Append("',Title='");
            strCommand.Append(EncodeString(objProduct.Name.Replace("'", "''")));
            strCommand.Append("',Author='");
            strCommand.Append(EncodeString(objProduct.Author.Replace("'", "''")));
            strCommand.Append("',ListThumbnailPath='");
            strCommand.Append(EncodeString(objProduct.ListImagePath));
            strCommand.Append("',GridThumbnailPath='");
            strCommand.Append(EncodeString(objProduct.GridImagePath));
            strCommand.Append("',ThumbnailHeight='");
            strCommand.Append(EncodeString(objProduct.ThumbnailHeight.ToString()));
            strCommand.Append("',ThumbnailWidth='");
            strCommand.Append(EncodeString(objProduct.ThumbnailWidth.ToString()));
            strCommand.Append("', MetaData='");
            strCommand.Append(EncodeString(objProduct.Description.Replace("'", "''")));
            strCommand.Append("', ISBN10='");
            strCommand.Append(EncodeString(objProduct.ISBN10));
            strCommand.Append("', ISBN13='");
            strCommand.Append(EncodeString(objProduct.ISBN13));
            strCommand.Append("', ReadingLevel='");
            strCommand.Append(EncodeString(objProduct.ReadingLevel.Replace("'", "''")));
            strCommand.Append("', ProductServerPath='");
            strCommand.Append(EncodeString(objProduct.ProductServerPath));
            strCommand.Append("', UDID='");
            strCommand.Append(EncodeString(objProduct.UDID));
            strCommand.Append("', Downloaded='");
            strCommand.Append(EncodeString(Convert.ToString(objProduct.DownloadedSize)));
            strCommand.Append("', modified_date='");
            strCommand.Append(EncodeString(objProduct.ModifiedDate));
            strCommand.Append("', RenderMetadata='");
            strCommand.Append(EncodeString(objProduct.RenderMetadata));
            strCommand.Append("', SysDate='");
            strCommand.Append(EncodeString(objProduct.SysDate));
            strCommand.Append("', SubStartDate='");
            strCommand.Append(EncodeString(objProduct.SubStartDate));
            strCommand.Append("', SubExpiryDate='");
            strCommand.Append(EncodeString(objProduct.SubExpiryDate));
            strCommand.Append("', ProductPath='");
            strCommand.Append(EncodeString(objProduct.ProductPath));
            strCommand.Append("', OptionalUpdate='");
            strCommand.Append(EncodeString(objProduct.OptionalUpdate.ToString()));
            strCommand.Append("', ForceUpdate='");
            strCommand.Append(EncodeString(objProduct.ForceUpdate.ToString()));
            strCommand.Append("', KeyWords='");
            strCommand.Append(EncodeString(objProduct.KeyWords.ToString()));
            strCommand.Append("' where ProductId='");
            strCommand.Append(objProduct.ID);
            strCommand.Append("';");
            ExecuteCommand(strCommand.ToString(), true);
        }

        /// <summary>
        /// Adds purchased IDs that are not already stored, in one statement. For [A, B] it builds
        /// INSERT ... SELECT 'A' AS ID WHERE NOT EXISTS (...) UNION SELECT 'B' WHERE NOT EXISTS
        /// (...). UNION also drops duplicates inside the list. An empty list leaves a bare INSERT,
        /// which fails and is logged.
        /// </summary>
        public void AddPurchasedProducts(List<PurchasedProducts> objProductInfo)
        {
            string strSQL = "INSERT INTO PurchasedProducts ";

            for (Int32 iCounter = 0; iCounter < objProductInfo.Count; iCounter++)
            {
                PurchasedProducts objProduct = objProductInfo[iCounter];
                if (iCounter == 0)
                {
                    // Only the first SELECT carries the ID alias; the UNION takes its column
                    // naming from that first branch.
                    strSQL = strSQL + "SELECT '" + objProduct.ID + "' AS ID WHERE NOT EXISTS (SELECT ID FROM PurchasedProducts WHERE ID='" + objProduct.ID + "')";
                }
                else
                {
                    strSQL = strSQL + " UNION SELECT '" + objProduct.ID + "' WHERE NOT EXISTS (SELECT ID FROM PurchasedProducts WHERE ID='" + objProduct.ID + "')";
                }
            }
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// count('ID') counts a non-null literal, so every row is counted. The result goes through
        /// Convert.ToInt16, so counts above 32767 throw. A failed query is swallowed, but the row
        /// access after the catch then throws to the caller.
        /// </summary>
        public int GetPurchasedProductsCount()
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select count('ID') from PurchasedProducts";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PURCHASED_PRODUCTS_TABLE);
            }
            catch (Exception)
            {
            }
            DataRow row = dsData.Tables[PURCHASED_PRODUCTS_TABLE].Rows[0];
            return Convert.ToInt16(row.ItemArray[0]);
        }

        /// <summary>
        /// Inserts an editable collection and returns its new row id, or -1 on any exception. Both
        /// the insert and last_insert_rowid() use the shared connection, which matters because
        /// SQLite tracks that value per connection. The id goes through Convert.ToInt16, so ids
        /// above 32767 throw and come back as -1.
        /// </summary>
        public int AddProductCollection(string collectionName)
        {
            try
            {
                string strSQL = "Insert into Product_Collection ( Collection_Name, is_editable ) Values ('" + collectionName.Replace("'","''") + "',1 )";
                ExecuteCommand(strSQL, true);

                DataSet dsData = null;
                // Selecting last_insert_rowid() FROM the table returns one identical row per table
                // row, so Rows[0] exists whenever the table has any row.
                string strSQLQuery = "select last_insert_rowid() from " + PRODUCT_COLLECTION_TABLE;
                SQLiteCommand cmd = new SQLiteCommand(strSQLQuery, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_COLLECTION_TABLE);

                return Convert.ToInt16(dsData.Tables[PRODUCT_COLLECTION_TABLE].Rows[0][0]);

            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns every collection row, editable or not; errors are swallowed as in the other
        /// fetches.
        /// </summary>
        public DataSet FetchAllProductCollections()
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from Product_Collection";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_COLLECTION_TABLE);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// Matches names case-insensitively by lowering both sides. A failure inside the try, such
        /// as a null name, is swallowed, but the count read afterwards then throws to the caller
        /// because the DataSet is null or has no table.
        /// </summary>
        public Boolean IsCollectionNameExist(string collectionName)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select count('COLLECTION_ID') from " + PRODUCT_COLLECTION_TABLE + " where Lower(COLLECTION_NAME) = '" + EscapeSql(collectionName.ToLower()) + "'";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_COLLECTION_TABLE);

            }
            catch (Exception)
            {
            }
            if (Convert.ToInt16(dsData.Tables[PRODUCT_COLLECTION_TABLE].Rows[0][0]) == 0)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// The integer ID is written as a quoted literal in the WHERE clause.
        /// </summary>
        public void DeleteProduct(Int32 ID)
        {
            string strSQL = "delete from Products where productid = '" + ID + "'";
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Deletes the collection's detail rows and then the collection row inside one transaction
        /// on the shared connection. This is not wrapped in try, so an SQL error propagates and
        /// Commit is not reached. In read-only mode nothing is deleted.
        /// </summary>
        public void DeleteProductCollection(int collectionId)
        {
            if (Config.ReadOnlyMode) return;

            string strSQL = "delete from Product_Collection_Details where collection_id = '" + collectionId + "'";
            string strSQL2 = "delete from Product_Collection where collection_id = '" + collectionId + "'";


            SQLiteTransaction transaction = _objDBConnection.BeginTransaction();
            SQLiteCommand cmd1 = new SQLiteCommand(strSQL, _objDBConnection);
            SQLiteCommand cmd2 = new SQLiteCommand(strSQL2, _objDBConnection);
            cmd1.ExecuteNonQuery();
            cmd2.ExecuteNonQuery();
            transaction.Commit();
        }

        /// <summary>
        /// Returns the product memberships of one collection; errors are logged, and the DataSet
        /// may then be null or empty.
        /// </summary>
        public DataSet GetProductsForCollection(int iCollectionID)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from Product_Collection_Details where collection_id=" + iCollectionID;
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_COLLECTION_DETAIL_TABLE);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "GetProductsForCollection(): " + ex.Message, ex.StackTrace, Config.WriteLog);
            }

            return dsData;
        }

        /// <summary>
        /// Writes every pair as an editable collection with REPLACE, which inserts new ids and
        /// replaces rows that clash on a unique key. [(3,"Math"),(4,"Art")] becomes VALUES
        /// ('3','Math', 1),('4','Art', 1). An empty list leaves VALUES with nothing after it, which
        /// fails and is logged.
        /// </summary>
        public void UpdateEditableCollectionItems(List<KeyValuePair<int, string>> objList)
        {
            string strSqlContent = "REPLACE INTO Product_Collection (COLLECTION_ID, Collection_name, IS_EDITABLE) VALUES ";
            for (Int32 iCounter = 0; iCounter < objList.Count; iCounter++)
            {
                KeyValuePair<int, string> obj = objList[iCounter];
                strSqlContent = strSqlContent + "('" + obj.Key + "','" + EscapeSql(obj.Value) + "', 1)";
                if (iCounter < objList.Count - 1)
                {
                    strSqlContent = strSqlContent + ",";
                }
            }
            ExecuteCommand(strSqlContent, true);
        }

        /// <summary>
        /// Same NOT EXISTS / UNION pattern as AddPurchasedProducts, keyed on the collection and
        /// product pair, so products already in the collection are skipped. An empty list gives an
        /// invalid statement, which is logged.
        /// </summary>
        public void AddProductsToCollection(List<string> objList, int iCollectionID)
        {
            string strSQL = "INSERT INTO Product_Collection_Details ";

            for (Int32 iCounter = 0; iCounter < objList.Count; iCounter++)
            {
                string strProductID = EscapeSql(objList[iCounter]);
                if (iCounter == 0)
                {
                    strSQL = strSQL + "SELECT '" + iCollectionID + "', '" + strProductID + "' WHERE NOT EXISTS (SELECT COLLECTION_ID FROM Product_Collection_Details WHERE COLLECTION_ID='" + iCollectionID + "' and PRODUCT_ID='" + strProductID + "' )";
                }
                else
                {
                    strSQL = strSQL + " UNION SELECT '" + iCollectionID + "', '" + strProductID + "' WHERE NOT EXISTS (SELECT COLLECTION_ID FROM Product_Collection_Details WHERE COLLECTION_ID='" + iCollectionID + "' and PRODUCT_ID='" + strProductID + "' )";
                }
            }
            ExecuteCommand(strSQL, true);
        }

        /// <summary>
        /// Removes the listed products from the old collection, then adds them to the new one.
        /// These are two separate transactions, so if the second fails the products are left out of
        /// both collections. An empty list makes WHERE () invalid, and both steps log errors.
        /// </summary>
        public void MoveProductsToNewCollection(List<string> objList, int iOldCollectionID, int iNewCollectionID)
        {
            string strSQL = "delete from Product_Collection_Details where (";
            for (Int32 iCounter = 0; iCounter < objList.Count; iCounter++)
            {
                strSQL = strSQL + "PRODUCT_ID='" + EscapeSql(objList[iCounter]) + "'";
                if (iCounter < objList.Count - 1)
                {
                    strSQL = strSQL + " or ";
                }
            }
            strSQL = strSQL + ") and COLLECTION_ID='" + iOldCollectionID + "'";
            ExecuteCommand(strSQL, true);
            AddProductsToCollection(objList, iNewCollectionID);
        }

        /// <summary>
        /// Returns Product_data of rows still marked isDirty='false' for one user and product. In
        /// this table 'false' marks rows not yet handled by sync: UpdateDirtyData turns them to
        /// 'true', and DeleteAllSyncedDataForProduct removes 'true' rows.
        /// </summary>
        public DataSet FetchDirtyData(string strUserName, string strProductID)
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select Product_data from ");
                strQuery.Append(PRODUCT_INFORMATION_TABLE);
                strQuery.Append(" where isDirty = 'false' and ProductID='[ProductID]' and Login_ID='[Login_ID]'");
                // Placeholders are replaced after escaping; ProductID is replaced first, so text
                // in it that spells [Login_ID] would also be replaced in the next step.
                strQuery.Replace("[ProductID]", EscapeSql(strProductID));
                strQuery.Replace("[Login_ID]", EscapeSql(strUserName));
                SQLiteCommand cmd = new SQLiteCommand(strQuery.ToString(), _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_INFORMATION_TABLE);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchDirtyData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Marks the given transactions as handled ('true') with one OR chain. For [t1, t2] the
        /// condition is Transaction_Id='t1' or Transaction_Id='t2'. An empty list leaves "where ;",
        /// which fails and is logged.
        /// </summary>
        public void UpdateDirtyData(List<string> objTransactionIDs)
        {
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("UPDATE ");
                strQuery.Append(PRODUCT_INFORMATION_TABLE);
                strQuery.Append(" set isDirty = 'true' where ");
                for (int iCounter = 0; iCounter < objTransactionIDs.Count; iCounter++)
                {
                    strQuery.Append("Transaction_Id='");
                    strQuery.Append(EscapeSql(objTransactionIDs[iCounter]));
                    strQuery.Append("' ");
                    if (iCounter < objTransactionIDs.Count - 1)
                    {
                        strQuery.Append(" or ");
                    }
                }
                strQuery.Append(";");
                ExecuteCommand(strQuery.ToString(), true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "UpdateDirtyData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Removes only rows already marked 'true' for the product, so rows still waiting for sync
        /// stay. The login is matched without regard to case.
        /// </summary>
        public void DeleteAllSyncedDataForProduct(string strProductID, string strLogInID)
        {
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("DELETE from ");
                strQuery.Append(PRODUCT_INFORMATION_TABLE);
                strQuery.Append(" where ProductID = '");
                strQuery.Append(EscapeSql(strProductID));
                strQuery.Append("' and Login_ID = '");
                strQuery.Append(EscapeSql(strLogInID));
                strQuery.Append("' COLLATE NOCASE and isDirty='true'");
                ExecuteCommand(strQuery.ToString(), true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "SyncUserProductDataReceivedFromServer() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Inserts one ProductInformation record with every value escaped; CreatedData is turned
        /// into text with Convert.ToString.
        /// </summary>
        public void InsertDataInProductsInfoTable(ProductData objData)
        {
            string strQuery = "Insert into ProductInformation (Transaction_ID, Login_ID, ProductID, Page_Num, Product_Data_Type, Product_Data, CreatedDate, LastModified, Action, isDirty) Values ('" + EscapeSql(objData.TransactionID) + "' , '" + EscapeSql(objData.LoginID) + "' , '" + EscapeSql(objData.ProductID) + "' , '" + EscapeSql(objData.PageNum) + "' , '" + EscapeSql(objData.DataType) + "' , '" + EscapeSql(objData.Data) + "' , '" + EscapeSql(Convert.ToString(objData.CreatedData)) + "' , '" + EscapeSql(objData.LastModifiedDate) + "' , '" + EscapeSql(objData.Action) + "' , '" + EscapeSql(objData.IsDirty) + "')";
            ExecuteCommand(strQuery, true);
        }

        /// <summary>
        /// Updates a record found by Transaction_ID, rewriting every column except Transaction_ID
        /// and CreatedDate, including isDirty from the object.
        /// </summary>
        public void UpdateDataInProductsInfoTable(ProductData objData)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("update ");
            strQuery.Append(PRODUCT_INFORMATION_TABLE);
            strQuery.Append(" set Login_ID='[Login_ID]', ProductID='[ProductID]', Page_Num='[Page_Num]', Product_Data_Type='[Product_Data_Type]', Product_Data='[Product_Data]', LastModified='[LastModified]', Action='[Action]', isDirty='[isDirty]' WHERE Transaction_ID='[Transaction_ID]'");
            strQuery.Replace("[Login_ID]", EscapeSql(objData.LoginID));
            strQuery.Replace("[ProductID]", EscapeSql(objData.ProductID));
            strQuery.Replace("[Page_Num]", EscapeSql(objData.PageNum));
            strQuery.Replace("[Product_Data_Type]", EscapeSql(objData.DataType));
            strQuery.Replace("[Product_Data]", EscapeSql(objData.Data));
            strQuery.Replace("[LastModified]", EscapeSql(objData.LastModifiedDate));
            strQuery.Replace("[Action]", EscapeSql(objData.Action));
            strQuery.Replace("[isDirty]", EscapeSql(objData.IsDirty));
            strQuery.Replace("[Transaction_ID]", EscapeSql(objData.TransactionID));
            ExecuteCommand(strQuery.ToString(), true);
        }

        /// <summary>
        /// Returns the user's records of one data type for one product, leaving out rows whose
        /// Action is exactly 'delete'. Only the login is compared without regard to case.
        /// </summary>
        public DataSet FetchDataFromProductsInfoTable(ProductData objData)
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select * from ");
                strQuery.Append(PRODUCT_INFORMATION_TABLE);
                strQuery.Append(" where Login_ID='[Login_ID]' COLLATE NOCASE AND ProductID='[ProductID]' AND Product_Data_Type='[Product_Data_Type]' AND Action<>'delete';");
                strQuery.Replace("[Login_ID]", EscapeSql(objData.LoginID));
                strQuery.Replace("[ProductID]", EscapeSql(objData.ProductID));
                strQuery.Replace("[Product_Data_Type]", EscapeSql(objData.DataType));
                SQLiteCommand cmd = new SQLiteCommand(strQuery.ToString(), _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_INFORMATION_TABLE);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchDataFromProductsInfoTable() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Stores one learning statement keyed by its transaction ID; AdditionalInfo is converted
        /// to text with Convert.ToString.
        /// </summary>
        public void InsertTincanTransaction(TinCanTransaction objTransaction)
        {
            string strQuery = "Insert into ProductTinCanInformation (Transaction_ID, TinCanObject, additionalInfo) Values ('" + EscapeSql(objTransaction.ID) + "' , '" + EscapeSql(objTransaction.Data) + "' , '" + EscapeSql(Convert.ToString(objTransaction.AdditionalInfo)) + "')";
            ExecuteCommand(strQuery, true);
        }

        /// <summary>
        /// Returns every stored learning statement, across all users and products.
        /// </summary>
        public DataSet FetchAllAnalyticsData()
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from ProductTinCanInformation";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, TINCAN_TABLE);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchAllAnalyticsData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Removes one statement by transaction ID. SQL errors are already logged inside
        /// ExecuteCommand; this catch only sees failures from building the query or from
        /// dispatching it.
        /// </summary>
        public void DeleteTinCanTransaction(string strTransactionID)
        {
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("delete from ");
                strQuery.Append(TINCAN_TABLE);
                strQuery.Append(" where Transaction_ID = '");
                strQuery.Append(EscapeSql(strTransactionID));
                strQuery.Append("';");
                ExecuteCommand(strQuery.ToString(), true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DeleteTinCanTransaction() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Uses QueryDB without a catch, so errors reach the caller. The row is read by the column
        /// name SQLite gives the unaliased expression, count(AssignmentID), so editing the SELECT
        /// means editing the key too. The login match here is case-sensitive.
        /// </summary>
        public int GetAssignmentsCount(string strUserName)
        {
            DataSet dsData = null;
            string strSQL = "select count(AssignmentID) FROM AssignmentDetails where LoginID='" + EscapeSql(strUserName) + "';";
            dsData = QueryDB(strSQL, DatabaseManager.ASSIGNMENTS_DETAILS);
            return Int32.Parse(dsData.Tables[ASSIGNMENTS_DETAILS].Rows[0]["count(AssignmentID)"].ToString());
        }
        
        /// <summary>
        /// A null user name returns assignments for all users; an empty string filters on
        /// LoginID='' instead.
        /// </summary>
        public DataSet FetchAssignmentsInfo(string strUserName)
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select * from ");
                strQuery.Append(ASSIGNMENTS_DETAILS);
                if (strUserName != null)
                {
                    strQuery.Append(" where LoginID='");
                    strQuery.Append(EscapeSql(strUserName));
                    strQuery.Append("'");
                }
                strQuery.Append(";");
                dsData = QueryDB(strQuery.ToString(), ASSIGNMENTS_DETAILS);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// With bHavingTinCanStatement set, rows whose TinCanObject is null or empty are left out,
        /// since ifnull turns null into ''.
        /// </summary>
        public DataSet FetchAssignmentInfo(string strUserName, string strAssignmentID, bool bHavingTinCanStatement)
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select * from ");
                strQuery.Append(ASSIGNMENTS_DETAILS);
                strQuery.Append(" where LoginID='");
                strQuery.Append(EscapeSql(strUserName));
                strQuery.Append("' and AssignmentID='");
                strQuery.Append(EscapeSql(strAssignmentID));
                strQuery.Append("'");
                if (bHavingTinCanStatement)
                {
                    strQuery.Append(" and ifnull(TinCanObject , '') != ''");
                }
                strQuery.Append(";");
                dsData = QueryDB(strQuery.ToString(), ASSIGNMENTS_DETAILS);
            }
            catch (Exception)
            {
            }
            return dsData;
        }

        /// <summary>
        /// Inserts an assignment with bound parameters and runs it on the shared connection in the
        /// caller's thread, with no catch, so a failure stops the later steps. Then it stores the
        /// learning statement with the response's modified time and adds one attachment row per
        /// attachment. Response and its Attachments must be non-null.
        /// </summary>
        public void InsertAssignmentDetails(string strUserName, AssignmentDetailVO objAssignmentInfo)
        {
            StringBuilder strQuery = new StringBuilder();

            strQuery.Append("Insert into ");
            strQuery.Append(ASSIGNMENTS_DETAILS); 
            strQuery.Append(" ( AssignmentID, LoginID, ProductID, Title, Description, DueDate, Status, LearnerResponseText, DueStatus, TeacherProfileImagePath, TeacherProfilepictureAdded, TeacherFirstName, TeacherUserName ) Values ");
            strQuery.Append("(@AssignmentID, @LoginID, @ProductID, @Title, @Description, @DueDate, @Status, @LearnerResponseText, @DueStatus, @TeacherProfileImagePath, @TeacherProfilepictureAdded, @TeacherFirstName, @TeacherUserName);");
            
            SQLiteCommand objCommand = new SQLiteCommand(strQuery.ToString(), _objDBConnection);

            SQLiteParameter objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@AssignmentID";
            objSQLiteParameter.Value = objAssignmentInfo.ID;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@LoginID";
            objSQLiteParameter.Value = strUserName;
            objCommand.Parameters.Add(objSQLiteParameter);
            
            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@ProductID";
            objSQLiteParameter.Value = objAssignmentInfo.ProductID;
            objCommand.Parameters.Add(objSQLiteParameter);            

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@Title";
            objSQLiteParameter.Value = objAssignmentInfo.Title;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@Description";
            objSQLiteParameter.Value = objAssignmentInfo.Description;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@DueDate";
            objSQLiteParameter.Value = objAssignmentInfo.DueOn;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@Status";
            objSQLiteParameter.Value = objAssignmentInfo.Response.Status;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@LearnerResponseText";
            objSQLiteParameter.Value = objAssignmentInfo.Response.ResponseText;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@DueStatus";
            objSQLiteParameter.Value = objAssignmentInfo.DueStatus;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@TeacherProfileImagePath";
            objSQLiteParameter.Value = objAssignmentInfo.TeacherProfileImagePath;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@TeacherProfilepictureAdded";
            objSQLiteParameter.Value = objAssignmentInfo.TeacherProfilepictureAdded;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@TeacherFirstName";
            objSQLiteParameter.Value = objAssignmentInfo.TeacherFirstName;
            objCommand.Parameters.Add(objSQLiteParameter);

            objSQLiteParameter = new SQLiteParameter();
            objSQLiteParameter.ParameterName = "@TeacherUserName";
            objSQLiteParameter.Value = objAssignmentInfo.TeacherUserName;
            objCommand.Parameters.Add(objSQLiteParameter);

            ExecuteCommand(objCommand);
            // In this custom format 'T' and 'Z' are written as literal characters.
            InsertTincanTransactionInAssignmentsTable(strUserName, objAssignmentInfo.ID, objAssignmentInfo.TinCanTransactionInfo, objAssignmentInfo.Response.ModifiedDate.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));

            foreach (AssignmentAttachment objChild in objAssignmentInfo.Response.Attachments)
            {
                InsertAttachmentData(strUserName, objAssignmentInfo.ID, objChild.URL, objChild.IsDirty);
            }
        }

        /// <summary>
        /// Runs a caller-built statement exactly as given, on a fresh connection through the
        /// dispatcher.
        /// </summary>
        public void UpdateAssignmentDetails(string strUpdateCommand)
        {
            ExecuteCommand(strUpdateCommand);
        }

        /// <summary>
        /// Returns the first non-empty teacher image path among rows with this AssignmentID,
        /// whatever the login, or "" when none is found or the query fails. Null columns read as ""
        /// through ToString and are skipped.
        /// </summary>
        public string FetchTeacherProfileImagePath(string strID)
        {
            string strTeacherProfileImagePath = string.Empty;

            try
            {
                string strQuery = "select TeacherProfileImagePath from AssignmentDetails where AssignmentID = '" + EscapeSql(strID) + "'";
                DataSet dsData = QueryDB(strQuery, ASSIGNMENTS_DETAILS);
                if (dsData.Tables[ASSIGNMENTS_DETAILS].Rows.Count > 0)
                {
                    for (int iCounter = 0; iCounter < dsData.Tables[ASSIGNMENTS_DETAILS].Rows.Count; iCounter++)
                    {
                        if (!string.IsNullOrEmpty(dsData.Tables[ASSIGNMENTS_DETAILS].Rows[iCounter]["TeacherProfileImagePath"].ToString()))
                        {
                            strTeacherProfileImagePath = dsData.Tables[ASSIGNMENTS_DETAILS].Rows[iCounter]["TeacherProfileImagePath"].ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(strTeacherProfileImagePath))
            {
                return strTeacherProfileImagePath;
            }
            return "";
        }

        /// <summary>
        /// Deletes the user's assignment row and then all of that user's attachments for it; each
        /// step is its own transaction on its own connection.
        /// </summary>
        public void DeleteAssignment(string strUserName, AssignmentDetailVO objAssignment)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("delete from ");
            strQuery.Append(ASSIGNMENTS_DETAILS);
            strQuery.Append(" where AssignmentID='");
            strQuery.Append(EscapeSql(objAssignment.ID));
            strQuery.Append("' and LoginID='");
            strQuery.Append(EscapeSql(strUserName));
            strQuery.Append("' COLLATE NOCASE;");
            ExecuteCommand(strQuery.ToString());
            DeteleAllUserAttachments(strUserName, objAssignment.ID);
        }

        /// <summary>
        /// Stores the flag inverted: bIsDirty true writes 'false' and false writes 'true'. This
        /// follows the convention where 'false' marks rows still waiting to be handled, which
        /// GetDirtyAttachmentsCount counts.
        /// </summary>
        public void InsertAttachmentData(string strUserName, string strAssignmentID, string strFileName, bool bIsDirty)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("Insert into ");
            strQuery.Append(ATTACHMENT_DETAILS + " (AssignmentID, LoginID, AttachmentURL, isDirty) values (");
            strQuery.Append("'[AssignmentID]', '[LoginID]', '[AttachmentURL]', '[isDirty]');");
            strQuery.Replace("[AssignmentID]", EscapeSql(strAssignmentID));
            strQuery.Replace("[LoginID]", EscapeSql(strUserName));
            strQuery.Replace("[AttachmentURL]", EscapeSql(strFileName));
            strQuery.Replace("[isDirty]", (bIsDirty ? "false".ToLower() : "true".ToLower()));
            ExecuteCommand(strQuery.ToString());
        }

        /// <summary>
        /// Returns attachment rows for all users and assignments.
        /// </summary>
        public DataSet FetchAllAttachmentsDetails()
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select * from ");
                strQuery.Append(ATTACHMENT_DETAILS);
                strQuery.Append(";");
                dsData = QueryDB(strQuery.ToString(), ATTACHMENT_DETAILS);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DatabaseManager FetchAllAttachment() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;

        }

        /// <summary>
        /// The login is compared without regard to case; the assignment ID must match exactly.
        /// </summary>
        public DataSet FetchAttachmentDetails(string strUserName, string strAssignmentID)
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select * from ");
                strQuery.Append(ATTACHMENT_DETAILS);
                strQuery.Append(" where LoginID='");
                strQuery.Append(EscapeSql(strUserName));
                strQuery.Append("' COLLATE NOCASE and AssignmentID='");
                strQuery.Append(EscapeSql(strAssignmentID));
                strQuery.Append("';");
                dsData = QueryDB(strQuery.ToString(), ATTACHMENT_DETAILS);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DatabaseManager FetchAttachmentDetails() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;

        }

        /// <summary>
        /// Passing a null file name makes DeteleAttachment skip the URL filter, so every attachment
        /// of that user's assignment is removed.
        /// </summary>
        public void DeteleAllUserAttachments(string strUserName, string strAssignmentID)
        {
            DeteleAttachment(strUserName, strAssignmentID, null);
        }

        /// <summary>
        /// Adds the AttachmentURL clause only for a non-empty file name. When it is not added, the
        /// later Replace of its placeholder finds nothing and changes nothing.
        /// </summary>
        public void DeteleAttachment(string strUserName, string strAssignmentID, string strFileName)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("delete from AttachmentDetails where LoginID='[LoginID]' COLLATE NOCASE and AssignmentID='[AssignmentID]'");
            if (!string.IsNullOrEmpty(strFileName))
            {
                strQuery.Append(" and AttachmentURL='[AttachmentURL]'");
            }
            strQuery.Append(";");
            strQuery.Replace("[LoginID]", EscapeSql(strUserName));
            strQuery.Replace("[AttachmentURL]", EscapeSql(strFileName));
            strQuery.Replace("[AssignmentID]", EscapeSql(strAssignmentID));
            ExecuteCommand(strQuery.ToString());
        }

        /// <summary>
        /// Passes a null modified date, so the main overload stamps the current UTC time.
        /// </summary>
        public void InsertTincanTransactionInAssignmentsTable(string strUserName, string strAssignmentID, TinCanTransaction objTransaction)
        {
            InsertTincanTransactionInAssignmentsTable(strUserName, strAssignmentID, objTransaction, null);
        }

        /// <summary>
        /// Does nothing for a null transaction. Otherwise it sets hasAttachment to 'true', the
        /// modified time, the transaction ID and the statement body on the matching assignment. No
        /// row is inserted if the assignment does not exist yet.
        /// </summary>
        public void InsertTincanTransactionInAssignmentsTable(string strUserName, string strAssignmentID, TinCanTransaction objTransaction, string strModifiedDate)
        {
            if (objTransaction != null)
            {
                strModifiedDate = (strModifiedDate == null) ? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") : strModifiedDate;

                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("update AssignmentDetails set hasAttachment='true', ModifiedDate='[ModifiedDate]', TransactionID='[TransactionID]', TinCanObject='[TinCanObject]' where LoginID='[LoginID]' and AssignmentID='[AssignmentID]';");
                strQuery.Replace("[LoginID]", EscapeSql(strUserName));
                strQuery.Replace("[ModifiedDate]", EscapeSql(strModifiedDate));
                strQuery.Replace("[AssignmentID]", EscapeSql(strAssignmentID));
                strQuery.Replace("[TransactionID]", EscapeSql(objTransaction.ID));
                strQuery.Replace("[TinCanObject]", EscapeSql(objTransaction.Data));
                ExecuteCommand(strQuery.ToString());
            }
        }

        /// <summary>
        /// The flag is stored as the given text, so callers pass 'true' or 'false' following the
        /// same convention as the other dirty columns.
        /// </summary>
        public void UpdateAttachmentInfo(string strUserName, string strAssignmentID, string strAttachmentURL, string strIsDirty)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("update AttachmentDetails set isDirty='[isDirty]' where LoginID='[LoginID]' and AssignmentID='[AssignmentID]' and AttachmentURL='[AttachmentURL]';");
            strQuery.Replace("[isDirty]", EscapeSql(strIsDirty));
            strQuery.Replace("[LoginID]", EscapeSql(strUserName));
            strQuery.Replace("[AssignmentID]", EscapeSql(strAssignmentID));
            strQuery.Replace("[AttachmentURL]", EscapeSql(strAttachmentURL));
            ExecuteCommand(strQuery.ToString());
        }

        /// <summary>
        /// Counts the attachments still marked 'false' for one user's assignment. Any error,
        /// including a failed query, is logged and gives 0.
        /// </summary>
        public int GetDirtyAttachmentsCount(string strUserName, string strAssignmentID)
        {
            try
            {
                DataSet dsData = null;
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select count(AssignmentID) from AttachmentDetails where isDirty='false' and LoginID='[LoginID]' and AssignmentID='[AssignmentID]';");
                strQuery.Replace("[LoginID]", EscapeSql(strUserName));
                strQuery.Replace("[AssignmentID]", EscapeSql(strAssignmentID));
                dsData = QueryDB(strQuery.ToString(), ATTACHMENT_DETAILS);
                return Int32.Parse(dsData.Tables[ATTACHMENT_DETAILS].Rows[0]["count(AssignmentID)"].ToString());
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DBMgr GetDirtyAttachmentsCount() :: " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return 0;
        }

        /// <summary>
        /// Replaces only the transaction ID and statement body. Unlike
        /// InsertTincanTransactionInAssignmentsTable, it does not touch hasAttachment or
        /// ModifiedDate, and the login is compared without regard to case.
        /// </summary>
        public void SetTinCanInfoForAssignment(string strUserName, string strAssignmentID, string strTinCanID, string strTinCanObject)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("update assignmentdetails set TransactionID='[TransactionID]', TinCanObject='[TinCanObject]' where LoginID='[LoginID]' COLLATE NOCASE and AssignmentID='[AssignmentID]'");
            strQuery.Replace("[LoginID]", EscapeSql(strUserName));
            strQuery.Replace("[TransactionID]", EscapeSql(strTinCanID));
            strQuery.Replace("[TinCanObject]", EscapeSql(strTinCanObject));
            strQuery.Replace("[AssignmentID]", EscapeSql(strAssignmentID));
            ExecuteCommand(strQuery.ToString());
        }

        /// <summary>
        /// Reverse lookup from a statement's transaction ID to the assignment and login that hold
        /// it; there can be several rows.
        /// </summary>
        public DataSet GetAssignmentAndUserID(string strTransactionID)
        {
            DataSet dsData = null;
            try
            {
                StringBuilder strQuery = new StringBuilder();
                strQuery.Append("select AssignmentID, LoginID from ");
                strQuery.Append(ASSIGNMENTS_DETAILS);
                strQuery.Append(" where TransactionID='");
                strQuery.Append(EscapeSql(strTransactionID));
                strQuery.Append("';");
                dsData = QueryDB(strQuery.ToString(), ASSIGNMENTS_DETAILS);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DatabaseManager GetTincanTransactionID() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Inserts a new row on each call, without checking for an existing one. The value is
        /// escaped only, not passed through EncodeString.
        /// </summary>
        public void SaveMasterKey(string strKey)
        {
            StringBuilder strbQuery = new StringBuilder();
            strbQuery.Append("insert into ");
            strbQuery.Append(CRYPTO_TABLE);
            strbQuery.Append(" (key) values ('");
            strbQuery.Append(EscapeSql(strKey));
            strbQuery.Append("');");
            ExecuteCommand(strbQuery.ToString());
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every row in the table receives the new value.
        /// </summary>
        public void UpdateMasterKey(string strKey)
        {
            StringBuilder strbQuery = new StringBuilder();
            strbQuery.Append("update ");
            strbQuery.Append(CRYPTO_TABLE);
            strbQuery.Append(" set key='");
            strbQuery.Append(EscapeSql(strKey));
            strbQuery.Append("';");
            ExecuteCommand(strbQuery.ToString());
        }

        /// <summary>
        /// Returns every row of the table; QueryDB has no catch, so errors reach the caller.
        /// </summary>
        public DataSet GetMasterKey()
        {
            StringBuilder strbQuery = new StringBuilder();
            strbQuery.Append("select * from ");
            strbQuery.Append(CRYPTO_TABLE);
            strbQuery.Append(";");
            return QueryDB(strbQuery.ToString(), CRYPTO_TABLE);
        }

        /// <summary>
        /// Returns every record still marked 'false', across all users and products, unlike
        /// FetchDirtyData, which is limited to one user and product.
        /// </summary>
        public DataSet FetchDirtyDataOfAnnotation()
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from ProductInformation where isDirty ='false'";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, PRODUCT_INFORMATION_TABLE);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchDirtyDataOfAnnotation() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Inserts a teacher-submission resource row with an explicit column list. Backslashes in
        /// the local path become forward slashes, so C:\a\b.png is stored as C:/a/b.png. A null
        /// local path throws inside the try and is only logged.
        /// </summary>
        public void InsertProductResourcesTeacherSubmissionData(string strUserID, string strProductID, string strObjectID, string strHotSpotID, string strtransactionID, string strPageTitle, string strFileDownloadPath, string strFileLocalPath, string strCheckSum, string strActionType, string strResourceType, string strStatus, string strIsDirty)
        {
            try
            {
                string strQuery = "insert into " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + "(userID, productID, objectID, hotSpotID, transactionID, pageTitle, fileDownloadPath, fileLocalPath, fileChecksum, actionType, resourceType, resourceStatus, isDirty) " +
                                  "values('" + EscapeSql(strUserID) + "', '" + EscapeSql(strProductID) + "', '" + EscapeSql(strObjectID) + "', '" + EscapeSql(strHotSpotID) + "', '" + EscapeSql(strtransactionID) + "', '" + EscapeSql(strPageTitle) + "', '" + EscapeSql(strFileDownloadPath) + "', '" + EscapeSql(strFileLocalPath.Replace(@"\", @"/")) + "', '" + EscapeSql(strCheckSum) + "', '" + EscapeSql(strActionType) + "', '" + EscapeSql(strResourceType) + "', '" + EscapeSql(strStatus) + "', '" + EscapeSql(strIsDirty) + "')";
                ExecuteCommand(strQuery, true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "InsertProductResourcesTeacherSubmissionData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Has no column list, so the eleven values must match the AnnotationFilesData columns in
        /// count and order. The local path is normalised to forward slashes as in the
        /// teacher-submission insert.
        /// </summary>
        public void InsertProductResourcesData(string strUserID, string strProductID, string strObjectID, string strtransactionID, string strPageTitle, string strFileDownloadPath, string strFileLocalPath, string strCheckSum, string strActionType, string strResourceType, string strIsDirty)
        {
            try
            {
                string strQuery = "insert into AnnotationFilesData values('" + EscapeSql(strUserID) + "', '" + EscapeSql(strProductID) + "', '" + EscapeSql(strObjectID) + "', '" + EscapeSql(strtransactionID) + "', '" + EscapeSql(strPageTitle) + "', '" + EscapeSql(strFileDownloadPath) + "', '" + EscapeSql(strFileLocalPath.Replace(@"\", @"/")) + "', '" + EscapeSql(strCheckSum) + "', '" + EscapeSql(strActionType) + "', '" + EscapeSql(strResourceType) + "', '" + EscapeSql(strIsDirty) + "')";
                ExecuteCommand(strQuery, true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "InsertProductResourcesData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// An empty or null dirty filter returns all of the user's resources for the product;
        /// otherwise only rows with that exact isDirty text.
        /// </summary>
        public DataSet FetchProductResourceData(string strProductID, string strUserID, string strIsDirty)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = string.Empty;
                if (String.IsNullOrEmpty(strIsDirty))
                {
                    strSQL = "select * from AnnotationFilesData where productID = '" + EscapeSql(strProductID) + "' and userID = '" + EscapeSql(strUserID) + "'";
                }
                else
                {
                    strSQL = "select * from AnnotationFilesData where productID = '" + EscapeSql(strProductID) + "' and userID = '" + EscapeSql(strUserID) + "' and isDirty = '" + EscapeSql(strIsDirty) + "'";
                }
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, ANNOTATION_FILES_DATA);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchProductResourceData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Same filtering as FetchProductResourceData, applied to the teacher-submission table.
        /// </summary>
        public DataSet FetchProductResourceTeacherSubmissionData(string strProductID, string strUserID, string strIsDirty)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = string.Empty;
                if (String.IsNullOrEmpty(strIsDirty))
                {
                    strSQL = "select * from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where productID = '" + EscapeSql(strProductID) + "' and userID = '" + EscapeSql(strUserID) + "'";
                }
                else
                {
                    strSQL = "select * from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where productID = '" + EscapeSql(strProductID) + "' and userID = '" + EscapeSql(strUserID) + "' and isDirty = '" + EscapeSql(strIsDirty) + "'";
                }
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, ANNOTATION_FILES_DATA_TEACHER_SUBMISSION);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchProductResourceTeacherSubmissionData() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Marks matching resources as handled ('true'). Rows are found by user, product, object,
        /// page title, action and resource type.
        /// </summary>
        public void UpdateOnProductResourceUploaded(string strUserID, string strProductID, string strPageTitle, string strActionType, string strResourceType, string strFileLocalPath, string strObjectID)
        {
            string strQuery = "update " + ANNOTATION_FILES_DATA + " set isDirty = 'true' where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and pageTitle = '" + EscapeSql(strPageTitle) + "' and actionType = '" + EscapeSql(strActionType) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
            ExecuteCommand(strQuery, true);
        }

        /// <summary>
        /// Same as UpdateOnProductResourceUploaded for teacher submissions, except that rows are
        /// found by HotSpotID instead of page title.
        /// </summary>
        public void UpdateOnProductResourceTeacherSubmissionUploaded(string strUserID, string strProductID, string strActionType, string strResourceType, string strFileLocalPath, string strObjectID, string strHotSpotID)
        {
            string strQuery = "update " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " set isDirty = 'true' where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and HotSpotID = '" + EscapeSql(strHotSpotID) + "' and actionType = '" + EscapeSql(strActionType) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
            ExecuteCommand(strQuery, true);
        }

        /// <summary>
        /// Rows are matched by user, product, object and resource type only.
        /// </summary>
        public DataSet FetchProductResources(string strUserID, string strProductID, string strObjectID, string strPageTitle, string strResourceType)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from AnnotationFilesData where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, ANNOTATION_FILES_DATA);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchProductResource() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Rows are matched by user, product, object, hotspot and resource type.
        /// </summary>
        public DataSet FetchProductResourcesTeacherSubmission(string strUserID, string strProductID, string strObjectID, string strHotSpotID, string strPageTitle, string strResourceType)
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and HotSpotID = '" + EscapeSql(strHotSpotID) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, ANNOTATION_FILES_DATA_TEACHER_SUBMISSION);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchProductResourcesTeacherSubmission() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Marks matching resources as waiting again ('false') and records the new action.
        /// ExecuteCommand logs SQL errors itself, so true here means the call returned, not that a
        /// row changed.
        /// </summary>
        public Boolean UpdateProductResource(string strUserID, string strProductID, string strObjectID, string strPageTitle, string strResourceType, string strActionType)
        {
            Boolean bIsUpdate = false;
            try
            {
                string strQuery = "update " + ANNOTATION_FILES_DATA + " set isDirty = 'false', actionType = '" + EscapeSql(strActionType) + "' where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and pageTitle = '" + EscapeSql(strPageTitle) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
                ExecuteCommand(strQuery, true);
                bIsUpdate = true;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "UpdateProductResource() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return bIsUpdate;
        }

        /// <summary>
        /// Teacher-submission form of UpdateProductResource, matching on HotSpotID instead of page
        /// title; the returned flag has the same meaning.
        /// </summary>
        public Boolean UpdateProductResourceTeacherSubmission(string strUserID, string strProductID, string strObjectID, string strHotSpotID, string strResourceType, string strActionType)
        {
            Boolean bIsUpdate = false;
            try
            {
                string strQuery = "update " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " set isDirty = 'false', actionType = '" + EscapeSql(strActionType) + "' where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and HotSpotID = '" + EscapeSql(strHotSpotID) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
                ExecuteCommand(strQuery, true);
                bIsUpdate = true;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "UpdateProductResourceTeacherSubmission() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return bIsUpdate;
        }

        /// <summary>
        /// With bCheckActionType false, every matching row is deleted. Otherwise bDeletedfromServer
        /// picks either rows whose actionType is 'DELETE' or rows whose actionType is not 'DELETE'.
        /// Rows with a null actionType fail both comparisons and are deleted only when the check is
        /// off.
        /// </summary>
        public Boolean DeleteProductResource(string strUserID, string strProductID, string strObjectID, string strResourceType, Boolean bDeletedfromServer, Boolean bCheckActionType = true)
        {
            Boolean bIsDeleted = false;
            try
            {
                string strSQL = string.Empty;
                if (!bCheckActionType)
                {
                    strSQL = "delete from AnnotationFilesData where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
                }
                else
                {
                    if (bDeletedfromServer)
                    {
                        strSQL = "delete from AnnotationFilesData where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and resourceType = '" + EscapeSql(strResourceType) + "' and actionType = 'DELETE'";
                    }
                    else
                    {
                        strSQL = "delete from AnnotationFilesData where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and resourceType = '" + EscapeSql(strResourceType) + "' and actionType != 'DELETE'";
                    }
                }
                ExecuteCommand(strSQL, true);
                bIsDeleted = true;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DeleteProductResource() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return bIsDeleted;
        }

        /// <summary>
        /// Same three delete modes as DeleteProductResource, applied to the teacher-submission
        /// table and also matched on HotSpotID.
        /// </summary>
        public Boolean DeleteProductResourceTeacherSubmission(string strUserID, string strProductID, string strObjectID, string strHotSpotID, string strResourceType, Boolean bDeletedfromServer, Boolean bCheckActionType = true)
        {
            Boolean bIsDeleted = false;
            try
            {
                string strSQL = string.Empty;
                if (!bCheckActionType)
                {
                    strSQL = "delete from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and HotSpotID = '" + EscapeSql(strHotSpotID) + "' and resourceType = '" + EscapeSql(strResourceType) + "'";
                }
                else
                {
                    if (bDeletedfromServer)
                    {
                        strSQL = "delete from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and HotSpotID = '" + EscapeSql(strHotSpotID) + "' and resourceType = '" + EscapeSql(strResourceType) + "' and actionType = 'DELETE'";
                    }
                    else
                    {
                        strSQL = "delete from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and HotSpotID = '" + EscapeSql(strHotSpotID) + "' and resourceType = '" + EscapeSql(strResourceType) + "' and actionType != 'DELETE'";
                    }
                }
                ExecuteCommand(strSQL, true);
                bIsDeleted = true;
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DeleteProductResourceTeacherSubmission() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return bIsDeleted;
        }

        /// <summary>
        /// Removes all of the user's resource rows for the product, whatever their action or dirty
        /// state.
        /// </summary>
        public void DeleteProductResources(string strUserID, string strProductID)
        {
            try
            {
                string strSQL = "delete from AnnotationFilesData where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "'";
                ExecuteCommand(strSQL, true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DeleteProductResource() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Removes all of the user's teacher-submission rows for the product.
        /// </summary>
        public void DeleteProductResourcesTeacherSubmission(string strUserID, string strProductID)
        {
            try
            {
                string strSQL = "delete from " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "'";
                ExecuteCommand(strSQL, true);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "DeleteProductResourceTeacherSubmission() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Sets the submit status on every resource of the hotspot. SQL errors are logged inside
        /// ExecuteCommand, so the true result does not reflect whether any row changed.
        /// </summary>
        public Boolean UpdateResourceSubmitStatus(string strUserID, string strProductID, string strObjectID, string strHotSpotID, string strStatus)
        {
            string strQuery = "update " + ANNOTATION_FILES_DATA_TEACHER_SUBMISSION + " set resourceStatus = '" + EscapeSql(strStatus) + "' where userID = '" + EscapeSql(strUserID) + "' and productID = '" + EscapeSql(strProductID) + "' and objectID = '" + EscapeSql(strObjectID) + "' and hotSpotID = '" + EscapeSql(strHotSpotID) + "'";
            ExecuteCommand(strQuery, true);
            return true;
        }

        /// <summary>
        /// Returns the stored language rows; errors are logged and the DataSet may then be null or
        /// empty.
        /// </summary>
        public DataSet FetchAppliedLanguage()
        {
            DataSet dsData = null;
            try
            {
                string strSQL = "select * from LanguageApplied";
                SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                SQLiteDataAdapter ad = new SQLiteDataAdapter();
                ad.SelectCommand = cmd;
                dsData = new DataSet();
                ad.Fill(dsData, LANGUAGE_APPLIED_TABLE);
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchAppliedLanguage() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return dsData;
        }

        /// <summary>
        /// Clears the whole table; the shown code gives no guard that keeps more than one row from
        /// being stored through InsertLanguage.
        /// </summary>
        public void DeleteLanguage()
        {
            string strQuery = "delete from LanguageApplied";
            ExecuteCommand(strQuery, true);
        }

        /// <summary>
        /// Positional insert, so the table must have exactly these two columns in this order.
        /// </summary>
        public void InsertLanguage(string strName, string strLanguage)
        {
            string strQuery = "insert into LanguageApplied values('" + EscapeSql(strName) + "', '" + EscapeSql(strLanguage) + "');";
            ExecuteCommand(strQuery, true);
        }

        #region PRIVATE_METHODS
        /// <summary>
        /// Returns the value unchanged when no securer is set or the value is null or empty. So an
        /// empty string is stored as '', and null concatenates into the SQL as '' as well.
        /// </summary>
        private string EncodeString(string strData)
        {
            if (_objContentSecurer == null)
            {
                return strData;
            }

            if (String.IsNullOrEmpty(strData))
            {
                return strData;
            }

            return _objContentSecurer.EncryptString(strData);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL literal: O'Neil becomes O''Neil.
        /// Null is returned as is and concatenates as an empty string.
        /// </summary>
        private static string EscapeSql(string strValue)
        {
            if (strValue == null)
            {
                return strValue;
            }
            return strValue.Replace("'", "''");
        }

        /// <summary>
        /// Fills a new DataSet from the shared connection, naming the table strTableName. There is
        /// no catch, so callers that need failures contained wrap it in try themselves.
        /// </summary>
        private DataSet QueryDB(string strQuery, string strTableName)
        {
            DataSet dsData = null;
            SQLiteCommand cmd = new SQLiteCommand(strQuery, _objDBConnection);
            SQLiteDataAdapter ad = new SQLiteDataAdapter();
            ad.SelectCommand = cmd;
            dsData = new DataSet();
            ad.Fill(dsData, strTableName);
            return dsData;
        }

        /// <summary>
        /// Uses a fresh connection that is opened for this statement and closed after it.
        /// </summary>
        private void ExecuteCommand(string strCommand)
        {
            ExecuteCommand(strCommand, false);
        }

        /// <summary>
        /// Returns at once in read-only mode. Otherwise it runs the statement on the WPF dispatcher
        /// thread through a synchronous Invoke, so string writes from any thread take turns and the
        /// caller waits. Application.Current must exist. Errors are logged and never rethrown.
        /// </summary>
        private void ExecuteCommand(string strCommand, Boolean bUseCommonConnection)
        {
            if (Config.ReadOnlyMode) return;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                SQLiteConnection conn;

                // true uses the shared connection, which may be null if OpenConnection was not
                // called or failed; false opens a new connection through CreateDBConn.
                if (bUseCommonConnection)
                {
                    conn = _objDBConnection;
                }
                else
                {
                    conn = CreateDBConn();
                }

                // A null connection skips the statement silently, with no log entry.
                if (conn != null)
                {
                    SQLiteTransaction dbTransaction = null;
                    SQLiteCommand cmd = null;
                    try
                    {
                        // Each statement gets its own transaction, so a multi-row statement is
                        // stored either completely or not at all.
                        dbTransaction = conn.BeginTransaction();
                        cmd = new SQLiteCommand(strCommand, conn);
                        cmd.ExecuteNonQuery();
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        HandleException.ExceptionLogging(Config.LogFile, "ExecuteCommand() " + ex.Message, ex.StackTrace, Config.WriteLog);
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                        // Disposing a transaction that was never committed rolls it back, so a
                        // failed statement leaves no partial changes.
                        if (dbTransaction != null)
                            dbTransaction.Dispose();
                        // Only connections opened for this call are closed; the shared connection
                        // stays open.
                        if (!bUseCommonConnection)
                            CloseDBConn(conn);
                    }
                }
            }));
        }

        /// <summary>
        /// Used for parameterised commands, which must already be bound to the shared connection.
        /// It runs on the caller's thread without the dispatcher and has no catch, so exceptions
        /// reach the caller and Commit is skipped.
        /// </summary>
        private void ExecuteCommand(SQLiteCommand objCommand)
        {
            if (Config.ReadOnlyMode) return;
            SQLiteTransaction dbTransaction = _objDBConnection.BeginTransaction();
            objCommand.ExecuteNonQuery();
            dbTransaction.Commit();
        }

        /// <summary>
        /// Opens and registers a new connection on the dispatcher thread; from ExecuteCommand,
        /// which already runs there, Invoke runs the action inline. On failure it logs and returns
        /// null, or returns the unopened object if Open itself threw.
        /// </summary>
        private SQLiteConnection CreateDBConn()
        {
            string strConnection = "Data Source=" + Config.DatabasePath;
            SQLiteConnection objDBConnection = null;
            try
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    objDBConnection = new SQLiteConnection(strConnection);
                    objDBConnection.Open();
                    _objOpenConnections.Add(objDBConnection);
                }));
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "UpdateIsProductDownloaded() OpenNewConnection " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
            return objDBConnection;
        }

        /// <summary>
        /// Closes the connection and removes it from the tracked list; a null argument is ignored.
        /// </summary>
        private void CloseDBConn(SQLiteConnection objDBConnection)
        {
            if (objDBConnection != null)
            {
                objDBConnection.Close();
                _objOpenConnections.Remove(objDBConnection);
                GC.Collect();
            }
        }
        #endregion

        /// <summary>
        /// Returns null without querying when the theme ID is null or empty; errors are swallowed.
        /// </summary>
        public DataSet FetchReaderThemeInfo(string strReaderThemeID)
        {
            DataSet dsData = null;
            try
            {
                if (!string.IsNullOrEmpty(strReaderThemeID))
                {
                    string strSQL = "select * from ReaderThemeInfo where ReaderThemeID = '" + EscapeSql(strReaderThemeID) + "'";
                    SQLiteCommand cmd = new SQLiteCommand(strSQL, _objDBConnection);
                    SQLiteDataAdapter ad = new SQLiteDataAdapter();
                    ad.SelectCommand = cmd;
                    dsData = new DataSet();
                    ad.Fill(dsData, READER_THEME_INFO);
                }
            }
            catch
            {
            }
            return dsData;
        }

        /// <summary>
        /// Removes every row for the theme ID; SQL errors are logged inside ExecuteCommand.
        /// </summary>
        public void DeleteReaderTheme(string strReaderThemeID)
        {
            try
            {
                string strSQL = "delete from ReaderThemeInfo where ReaderThemeID = '" + EscapeSql(strReaderThemeID) + "'";
                ExecuteCommand(strSQL, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a theme row without checking for an existing one with the same ID;
        /// DeleteReaderTheme is the removal step available for that ID.
        /// </summary>
        public void InsertReaderThemeInfo(string strReaderThemeID, string strReaderThemeVersion)
        {
            try
            {
                string strQuery = "insert into ReaderThemeInfo(ReaderThemeID, ReaderThemeVersion) values('" + EscapeSql(strReaderThemeID) + "', '" + EscapeSql(strReaderThemeVersion) + "');";
                ExecuteCommand(strQuery, true);
            }
            catch
            {
            }
        }
    }
}
