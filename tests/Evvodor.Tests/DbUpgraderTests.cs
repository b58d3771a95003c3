using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace Evvodor.Tests
{
    public class DbUpgraderTests
    {
        private static string DbPath(ToolRunner objRunner)
        {
            return objRunner.PathOf("resources/db/db.sqlite");
        }

        private static void Execute(string strDbPath, string strSql)
        {
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + strDbPath))
            {
                objConnection.Open();
                using (SQLiteCommand objCommand = new SQLiteCommand(strSql, objConnection))
                {
                    objCommand.ExecuteNonQuery();
                }
            }
        }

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

        private static string NewDatabase(ToolRunner objRunner, string strVersion)
        {
            string strDbPath = DbPath(objRunner);
            Directory.CreateDirectory(Path.GetDirectoryName(strDbPath));
            Execute(strDbPath, "CREATE TABLE Products (ProductID TEXT PRIMARY KEY, Title TEXT)");
            Execute(strDbPath, "INSERT INTO Products (ProductID, Title) VALUES ('1', 'Book')");
            if (strVersion != null)
            {
                Execute(strDbPath, "CREATE TABLE Version (VersionNumber TEXT)");
                Execute(strDbPath, "INSERT INTO Version (VersionNumber) VALUES ('" + strVersion + "')");
            }
            return strDbPath;
        }

        private static List<string> Columns(string strDbPath)
        {
            return Read(strDbPath, "SELECT name FROM pragma_table_info('Products')");
        }

        private static List<string> Tables(string strDbPath)
        {
            return Read(strDbPath, "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
        }

        [Fact]
        public void UpgradesFromNoVersionToTheLastOneAndASecondRunChangesNothing()
        {
            using (ToolRunner objRunner = new ToolRunner())
            {
                string strDbPath = NewDatabase(objRunner, null);

                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objRunner.strFolderName));

                Assert.Equal(new[] { "1.11.4" }, Read(strDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(new[] { "AnnotationFilesData", "AnnotationFilesDataTeacherSubmission", "ProductFilters", "Products", "ReaderThemeInfo", "Version" },
                    Tables(strDbPath));
                Assert.Equal(new[] { "ProductID", "Title", "OptionalUpdate", "ForceUpdate", "Version", "KeyWords", "ReaderThemeId" },
                    Columns(strDbPath));
                Assert.Equal(new[] { "False|0" }, Read(strDbPath, "SELECT ForceUpdate || '|' || ReaderThemeId FROM Products"));

                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objRunner.strFolderName));
                Assert.Equal(new[] { "1.11.4" }, Read(strDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(7, Columns(strDbPath).Count);
            }
        }

        [Fact]
        public void UpgradesFromAStoredMiddleVersionOnlyTheLaterSteps()
        {
            using (ToolRunner objRunner = new ToolRunner())
            {
                string strDbPath = NewDatabase(objRunner, "1.9.2");

                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objRunner.strFolderName));

                Assert.Equal(new[] { "1.11.4" }, Read(strDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(new[] { "ProductFilters", "Products", "ReaderThemeInfo", "Version" }, Tables(strDbPath));
                Assert.Equal(new[] { "ProductID", "Title", "ReaderThemeId" }, Columns(strDbPath));
            }
        }

        [Fact]
        public void LeavesAnUnknownVersionAsItIs()
        {
            using (ToolRunner objRunner = new ToolRunner())
            {
                string strDbPath = NewDatabase(objRunner, "2.0.0");

                Assert.Equal(0, ToolRunner.Run("DbUpgrader.exe", objRunner.strFolderName));

                Assert.Equal(new[] { "2.0.0" }, Read(strDbPath, "SELECT VersionNumber FROM Version"));
                Assert.Equal(new[] { "Products", "Version" }, Tables(strDbPath));
            }
        }
    }
}
