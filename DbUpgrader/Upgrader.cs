/*
 * Brings a SQLite database under the common documents folder up to its newest schema, one stage at
 * a time. Main reads the stored version from the Version table, then enters a switch whose cases
 * chain through goto. Each stage adds its tables or columns, records the new version, and passes
 * control to the next stage. Each helper opens its own connection from the path, builds and runs
 * one SQL command, and catches and discards any exception, so a failed step does not stop the
 * stages after it. The Version table and its row must exist before UpdateVersion can record
 * anything, which is why stage "0" creates and fills it first.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SQLite;

namespace DbUpgrader
{
    class Upgrader
    {
        static void Main(string[] args)
        {
            string[] Columns = { "VersionNumber" };
            string[] Types = { "TEXT" };
            // The first argument is required and names the product folder; with no arguments,
            // indexing args throws before anything runs.
            string productRootFolder = args[0];
            // For example, with args[0] = "Prod" the path becomes the common documents folder,
            // then "\Prod\resources\db\db.sqlite".
            string dbPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + productRootFolder + "\\resources\\db\\db.sqlite";
            string dbVersion = "0";
          
            // If the Version table is missing, FetchAllInfo catches the query error and returns an
            // empty DataSet, so the lookup below is null and dbVersion stays "0".
            DataSet dataStatus = FetchAllInfo("Version", dbPath);
            if (dataStatus.Tables["Version"] != null && dataStatus.Tables["Version"].Rows.Count > 0)
            {
                foreach (DataRow row in dataStatus.Tables["Version"].Rows)
                {
                    // Each row overwrites dbVersion, so the last row wins. An empty value maps
                    // back to "0" so the database is treated as unversioned.
                    dbVersion = string.IsNullOrEmpty(row["VersionNumber"].ToString()) ? "0" : row["VersionNumber"].ToString();
                }
            }

            // Each case ends in goto to the next stage, so every later stage also runs. For
            // example, a stored "1.8.2" adds the teacher submission table and writes "1.9.1", then
            // adds ProductFilters and writes "1.9.3", then adds ReaderThemeInfo and writes
            // "1.11.4". A version string with no case goes to default and changes nothing.
            switch (dbVersion)
            {
                case "0":
                    AddTable("Version", Columns, Types, "", dbPath);
                    // InsertVersion is used here, not UpdateVersion, because the Version table was
                    // just created with no rows and an update would match nothing.
                    InsertVersion("1.8.1", dbPath);

                    string[] AnnotationFilesDataColumns = { "userID", "productID", "objectID", "transactionID", "pageTitle", 
                                                         "fileDownloadPath", "fileLocalPath", "fileChecksum", "actionType", 
                                                         "resourceType", "isDirty"};
                    // Types pair with the columns above by position, so both arrays must keep the
                    // same length and order for AddTable.
                    string[] AnnotationFilesDataTypes = { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL", "TEXT", "TEXT NOT NULL",
                                                         "TEXT", "TEXT", "TEXT", "TEXT", "TEXT", "TEXT NOT NULL DEFAULT false"};
                    AddTable("AnnotationFilesData", AnnotationFilesDataColumns, AnnotationFilesDataTypes, "PRIMARY KEY(userID,productID,objectID)", dbPath);
                    goto case "1.8.1";
                case "1.8.1":
                    // The "False" default is quoted because the type is TEXT. Existing rows read
                    // 'False' for the new column.
                    AddColumn("Products", "OptionalUpdate", "TEXT", "False", dbPath);
                    AddColumn("Products", "ForceUpdate", "TEXT", "False", dbPath);
                    // An empty default makes AddColumn omit the default clause, so existing rows
                    // get NULL.
                    AddColumn("Products", "Version", "TEXT", "", dbPath);
                    UpdateVersion("1.8.2", dbPath);
                    goto case "1.8.2";
                case "1.8.2":
                    string[] AnnotationFilesDataTeacherSubmissionColumns = { "userID", "productID", "objectID", "transactionID", "hotSpotID", 
                                                                               "resourceTitle", "resourceDescription", "resourceDuration", "resourceStatus","visibilityToTeacher", 
                                                                               "pageTitle", "fileDownloadPath", "fileLocalPath", "fileChecksum", "actionType", 
                                                                               "resourceRecordingDataType", "resourceRecordingType", "resourceType", "isDirty"};
                    string[] AnnotationFilesDataTeacherSubmissionTypes = { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL", "TEXT", "TEXT NOT NULL",
                                                                          "TEXT", "TEXT", "TEXT", "TEXT", "TEXT",
                                                                         "TEXT NOT NULL", "TEXT", "TEXT", "TEXT", "TEXT",
                                                                         "TEXT", "TEXT", "TEXT", "TEXT NOT NULL DEFAULT false"};
                    AddTable("AnnotationFilesDataTeacherSubmission", AnnotationFilesDataTeacherSubmissionColumns, AnnotationFilesDataTeacherSubmissionTypes,
                    "PRIMARY KEY(userID,productID,objectID,hotSpotID)", dbPath);
                    AddColumn("Products", "KeyWords", "TEXT", "", dbPath);
                    UpdateVersion("1.9.1", dbPath);
                    goto case "1.9.1";
                // The three 1.9.x versions share one stage, so each of them creates ProductFilters
                // and is rewritten to "1.9.3".
                case "1.9.1":
                case "1.9.2":
                case "1.9.3":
                    string[] ProductFiltersColumns = { "ProductID", "FilterName", "FilterRange" };
                    string[] ProductFiltersTypes = { "TEXT NOT NULL", "TEXT NOT NULL", "TEXT NOT NULL" };
                    AddTable("ProductFilters", ProductFiltersColumns, ProductFiltersTypes, "PRIMARY KEY(ProductID,FilterName)", dbPath);
                    UpdateVersion("1.9.3", dbPath);
                    goto case "1.11.4";
                case "1.11.4":
                   string[] ReaderThemeInfoColumns = { "ReaderThemeId", "ReaderThemeVersion" };
                   string[] ReaderThemeInfoTypes = { "TEXT NOT NULL", "TEXT NOT NULL" };
                   AddTable("ReaderThemeInfo", ReaderThemeInfoColumns, ReaderThemeInfoTypes, "PRIMARY KEY(ReaderThemeId)", dbPath);
                   // The default "0" is quoted as a string literal because the type is exactly
                   // "TEXT".
                   AddColumn("Products", "ReaderThemeId", "TEXT", "0", dbPath);
                   UpdateVersion("1.11.4", dbPath);
                break;
              default:
                    break;
            }         
        }

        /// <summary>
        /// Builds one ALTER TABLE ... ADD COLUMN statement. The default clause is left out when the
        /// default is empty, quoted when the trimmed type equals "TEXT" exactly (case-sensitive),
        /// and inserted raw otherwise. For example, ("Products", "ForceUpdate", "TEXT", "False")
        /// gives "alter table Products add column ForceUpdate TEXT default 'False'". Any exception
        /// is discarded, so callers cannot tell whether the column was added.
        /// </summary>
        static void AddColumn(string strTale, string strColumn, string strType,
            string strDefaultValue,string strDbPath)
        {
            try
            {
                string strConnection = "Data Source=" + strDbPath;
                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);
                sqlconn.Open();
                SQLiteCommand cmd = sqlconn.CreateCommand();

                if (string.IsNullOrEmpty(strDefaultValue))
                {
                    cmd.CommandText = "alter table " + strTale + " add column " + strColumn + " " + strType;
                }
                else if (strType.Trim().Equals("TEXT"))
                {
                    cmd.CommandText = "alter table " + strTale + " add column " + strColumn + " " + strType + " default '" + strDefaultValue + "'";
                }
                else
                {
                    cmd.CommandText = "alter table " + strTale + " add column " + strColumn + " " + strType + " default " + strDefaultValue;
                }
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                sqlconn.Dispose();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Builds a single ALTER TABLE statement listing several columns. The arrays are read by
        /// position, so columns, types and defaults must be the same length. The loop handles every
        /// entry but the last, and each entry with a default gets a trailing ", ".
        /// </summary>
        static void AddColumns(string strTale, string[] strColumns, string[] strTypes,
            string[] strDefaultValue, string strDbPath)
        {
            try
            {
                string strConnection = "Data Source=" + strDbPath;
                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);
                sqlconn.Open();
                SQLiteCommand cmd = sqlconn.CreateCommand();

                cmd.CommandText = "alter table " + strTale +" add column ";
                for (int i = 0; i < strColumns.Count() - 1; i++)
                {
                    if (string.IsNullOrEmpty(strDefaultValue[i]))
                    {
                        cmd.CommandText += "'" + strColumns[i] + "' " + strTypes[i];
                    }
                    else if(strTypes[i].Trim().Equals("TEXT"))
                    {
                        cmd.CommandText += "'" + strColumns[i] + "' " + strTypes[i] + " default '" + strDefaultValue[i] + "', ";
                    }
                    else
                    {
                        cmd.CommandText += "'" + strColumns[i] + "' " + strTypes[i] + " default " + strDefaultValue[i] + ", ";
                    }
                }

                // The last column is written outside the loop so it gets no trailing separator. It
                // always receives a default clause, taken from the last default value.
                if (strTypes[strColumns.Count() - 1].Trim().Equals("TEXT"))
                {
                    cmd.CommandText += "'" + strColumns[strColumns.Count() - 1] + "' " + strTypes[strColumns.Count() - 1] +
                    " default '" + strDefaultValue[strColumns.Count() - 1] + "'";
                }
                else
                {
                    cmd.CommandText += "'" + strColumns[strColumns.Count() - 1] + "' " + strTypes[strColumns.Count() - 1] +
                    " default " + strDefaultValue[strColumns.Count() - 1];
                }
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                sqlconn.Dispose();
              }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Adds a Version row only when no existing row already holds strVersion, so repeated calls
        /// with the same version leave a single row. Errors, including a missing Version table, are
        /// discarded.
        /// </summary>
        static void InsertVersion(string strVersion,string strDbPath)
        {
            try
            {
                bool bExistVersion = false;
                string strConnection = "Data Source=" + strDbPath;
                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);
                sqlconn.Open();

                SQLiteCommand cmd = sqlconn.CreateCommand();
                cmd.CommandText = "select VersionNumber from Version";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = cmd;
                DataSet set = new DataSet();
                adapter.Fill(set, "Version");

                // Compares each stored value with strVersion by ordinal string equality, stopping
                // at the first match.
                for (int i = 0; i < set.Tables["Version"].Rows.Count; i++)
                {
                    if (set.Tables["Version"].Rows[i]["VersionNumber"].ToString().Equals(strVersion))
                    {
                        bExistVersion = true;
                        break;
                    }
                }

                if (!bExistVersion)
                {
                    // The same command object that fed the adapter is reused: its text is replaced
                    // and the version is passed as a parameter.
                    cmd.CommandText = "insert into 'Version' values(@version);";
                    cmd.Parameters.AddWithValue("@version", strVersion);
                    cmd.ExecuteNonQuery();
                }
                cmd.Dispose();
                sqlconn.Dispose();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Has no WHERE clause, so every row in Version is set to strVersion. With no rows present,
        /// nothing is written and the stored version stays unset.
        /// </summary>
        static void UpdateVersion(string strVersion,string strDbPath)
        {
            try
            {
                string strConnection = "Data Source=" + strDbPath;
                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);
                sqlconn.Open();

                SQLiteCommand cmd = sqlconn.CreateCommand();
                cmd.CommandText = "update 'Version' set VersionNumber=@version";
                cmd.Parameters.AddWithValue("@version", strVersion);

                cmd.ExecuteNonQuery();
                cmd.Dispose();
                sqlconn.Dispose();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Builds "create table 'Name' ('col' type, ...)" from parallel field and type arrays,
        /// appending strConstrains after the last column when it is non-empty. For example, the
        /// ProductFilters call yields three quoted TEXT NOT NULL columns followed by PRIMARY
        /// KEY(ProductID,FilterName). Running it against an existing table fails inside the try and
        /// is ignored.
        /// </summary>
        static void AddTable(string strTable, string[] strFields, string[] strTypes, string strConstrains, string strDbPath)
        {
            try
            {
                string strConnection = "Data Source=" + strDbPath;

                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);

                sqlconn.Open();
                SQLiteCommand cmd = sqlconn.CreateCommand();

                cmd.CommandText = "create table '" + strTable + "' (";

                // Stops one short of the end so the last field can be closed with ")" or followed
                // by the constraint text without a trailing comma.
                for (int i = 0; i < strFields.Length - 1; i++)//fields
                {
                    cmd.CommandText += "'" + strFields[i] + "' " + strTypes[i] + ", ";
                }

                if (string.IsNullOrEmpty(strConstrains))
                {
                    // The last type is taken from the end of strTypes, not at the field's index,
                    // so the two arrays are expected to be equal in length.
                    cmd.CommandText += "'" + strFields[strFields.Length - 1] + "' " + strTypes[strTypes.Length - 1] + ")";
                }
                else
                {
                    cmd.CommandText += "'" + strFields[strFields.Length - 1] + "' " + strTypes[strTypes.Length - 1] + ", " +
                        strConstrains + ")";
                }
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                sqlconn.Dispose();
            }
            catch (Exception exp)
            { 
                   
            }
        }

        /// <summary>
        /// Returns every row of strTable in a DataSet table of the same name. On any error the
        /// DataSet comes back with no tables, which Main treats as version "0".
        /// </summary>
        static DataSet FetchAllInfo(string strTable , string strDbPath)
        {
            DataSet result = new DataSet();
            try
            {
                string strConnection = "Data Source=" + strDbPath;
                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);
                sqlconn.Open();

                SQLiteCommand cmd = sqlconn.CreateCommand();
                cmd.CommandText = "select * from " + strTable;

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(result, strTable);
            }
            catch (Exception ex)
            { }
            return result;
        }

        /// <summary>
        /// Returns true when strTable names a table or view in the main or temp schema. Internal
        /// "sqlite_" names are excluded from the main schema only. Names are matched with
        /// case-sensitive Equals, and any failure yields false.
        /// </summary>
        static bool TableExits(string strTable, string strDbPath)
        {
            bool bExist = false;
            try
            {
                string strConnection = "Data Source=" + strDbPath;

                SQLiteConnection sqlconn = new SQLiteConnection(strConnection);

                sqlconn.Open();
                SQLiteCommand cmd = sqlconn.CreateCommand();
                cmd.CommandText =
                    "SELECT name FROM sqlite_master " +
                    "WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' " +
                    "UNION ALL " +
                    "SELECT name FROM sqlite_temp_master " +
                    "WHERE type IN ('table','view') " +
                    "ORDER BY 1";

                SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                adapter.SelectCommand = cmd;
                DataSet set = new DataSet();
                // The combined result is loaded under the DataSet table name "sqlite_master",
                // which the loop below reads back by that name.
                adapter.Fill(set, "sqlite_master");

                foreach (DataRow row in set.Tables["sqlite_master"].Rows)
                {
                    if (row["name"].ToString().Equals(strTable))
                    {
                        bExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
           
            return bExist;
        }
    }
}
