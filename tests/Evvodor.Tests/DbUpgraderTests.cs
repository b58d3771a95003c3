/*
 * Checks that DbUpgrader applies its steps from a database's stored version up to the last one.
 * Each case builds a small SQLite database inside its own ToolRunner folder, runs the tool, and
 * reads back the version, the table names and the Products columns. NewDatabase sets up the
 * starting state, while Execute and Read each open a fresh connection for one statement.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace Evvodor.Tests
{
    public class DbUpgraderTests
    {
        /// <summary>
        /// Same relative path inside each runner's folder, so every runner holds its own separate
        /// database.
        /// </summary>
        private static string DbPath(ToolRunner objRunner)
        {
            return objRunner.PathOf("resources/db/db.sqlite");
        }

        private static void Execute(string strDbPath, string strSql, string strValue = null)
        {
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + strDbPath))
            {
                objConnection.Open();
                using (SQLiteCommand objCommand = new SQLiteCommand(strSql, objConnection))
                {
                    objCommand.Parameters.AddWithValue("@value", strValue);
                    objCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns column 0 of every row as a string, in row order, so an empty result gives an
        /// empty list.
        /// </summary>
        private static List<string> Read(string strDbPath, string strSql)
        {
            List<string> lstValues = new List<string>();
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + strDbPath))
            {
                objConnection.Open();
                using (SQLiteCommand objCommand = new SQLiteCommand(strSql, objConnection))
                using (SQLiteDataReader objReader = objCommand.ExecuteReader())
                {
                    while (objReader.Read())
                    {
                        lstValues.Add(objReader[0].ToString());
                    }
                }
            }
            return lstValues;
        }

        /// <summary>
        /// Products starts with only ProductID and Title and one row ('1', 'Book'). A null version
        /// leaves out the Version table entirely, which is the "no stored version" case.
        /// </summary>
        private static string NewDatabase(ToolRunner objRunner, string strVersion)
        {
            string strDbPath = DbPath(objRunner);
            Directory.CreateDirectory(Path.GetDirectoryName(strDbPath));
            Execute(strDbPath, "CREATE TABLE Products (ProductID TEXT PRIMARY KEY, Title TEXT)");
            Execute(strDbPath, "INSERT INTO Products (ProductID, Title) VALUES ('1', 'Book')");
            if (strVersion != null)
            {
                Execute(strDbPath, "CREATE TABLE Version (VersionNumber TEXT)");
                Execute(strDbPath, "INSERT INTO Version (VersionNumber) VALUES (@value)", strVersion);
            }
            return strDbPath;
        }

        private static List<string> Columns(string strDbPath)
        {
            return Read(strDbPath, "SELECT name FROM pragma_table_info('Products')");
        }

        private static List<string> Tables(string strDbPath)
        {
            // Sorting by name makes the comparison independent of the order in which the steps
            // created the tables.
            return Read(strDbPath, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
        }

        /// <summary>
        /// The steps run from the stored version (none: all of them) up to the last one; a second run, or an
        /// unknown version, changes nothing.
        /// </summary>
        [Fact]
        public void UpgradesFromTheStoredVersionToTheLastOneOnly()
        {
            using (ToolRunner objRunner = new ToolRunner())
            using (ToolRunner objMiddleRunner = new ToolRunner())
            using (ToolRunner objUnknownRunner = new ToolRunner())
            {
                // Three starting points are set up: no Version table, version 1.9.2, and 2.0.0,
                // which the later checks treat as unknown.
                string strDbPath = NewDatabase(objRunner, null);
                string strMiddleDbPath = NewDatabase(objMiddleRunner, "1.9.2");
                string strUnknownDbPath = NewDatabase(objUnknownRunner, "2.0.0");

                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objRunner.strFolderName));
                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objMiddleRunner.strFolderName));
                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objUnknownRunner.strFolderName));

                // Starting with no version, every step runs, adding three tables and five Products
                // columns and ending at 1.11.4.
                Assert.Equal(new[] { "1.11.4" }, Read(strDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(new[] { "AnnotationFilesData", "AnnotationFilesDataTeacherSubmission", "ProductFilters", "Products", "ReaderThemeInfo", "Version" },
                    Tables(strDbPath));
                Assert.Equal(new[] { "ProductID", "Title", "OptionalUpdate", "ForceUpdate", "Version", "KeyWords", "ReaderThemeId" },
                    Columns(strDbPath));
                // The existing row reads ForceUpdate as False and ReaderThemeId as 0; the two
                // values are joined into one string per row.
                Assert.Equal(new[] { "False|0" }, Read(strDbPath, "SELECT ForceUpdate || '|' || ReaderThemeId FROM Products"));

                // A second run at 1.11.4 changes neither the version nor the column count.
                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objRunner.strFolderName));
                Assert.Equal(new[] { "1.11.4" }, Read(strDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(7, Columns(strDbPath).Count);

                // From 1.9.2, only the later steps apply, giving ProductFilters, ReaderThemeInfo
                // and ReaderThemeId, without the annotation tables or the other four columns.
                Assert.Equal(new[] { "1.11.4" }, Read(strMiddleDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(new[] { "ProductFilters", "Products", "ReaderThemeInfo", "Version" }, Tables(strMiddleDbPath));
                Assert.Equal(new[] { "ProductID", "Title", "ReaderThemeId" }, Columns(strMiddleDbPath));

                // For 2.0.0, nothing is added and the stored version is kept as it was.
                Assert.Equal(new[] { "2.0.0" }, Read(strUnknownDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(new[] { "Products", "Version" }, Tables(strUnknownDbPath));
            }
        }
    }
}
