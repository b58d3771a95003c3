/*
 * These tests run program-start code in a new AppDomain for each start, so that singletons such as
 * MainViewModel, ReaderUpdater, DatabaseManager and MultiLanguageViewModel are built anew. Code
 * inside the domain stores its findings with SetData, and the test reads them with GetData before
 * unloading the domain. StoreLanguage writes the LanguageApplied table directly through SQLite,
 * before the start and again afterwards to clear it. The unzip test builds a package that has an
 * entry climbing out with "..", and checks that extraction stays inside the target and that the
 * zip is deleted before the callback.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.magic.model;
using evranex.com.magic.vm;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.utils;
using Ionic.Zip;
using Xunit;

namespace Evvodor.Tests
{
    /// <summary>
    /// The shell's jobs that run without WPF: the reader update at start, the language kept across a
    /// restart, and unzipping a package. (LoginVM, and so the persistent login, needs PresentationCore.)
    /// </summary>
    [Collection("ContentServer")]
    public class ShellTests
    {
        public ShellTests(ContentServerFixture objServer)
        {
            // xUnit builds a new instance for every test, so each test starts with the flag set to
            // true.
            Network.IsAvailable = true;
        }

        /// <summary>
        /// Turns backslash paths from the configuration into the platform's own form; on Linux,
        /// "a\\b" becomes "a/b".
        /// </summary>
        private static string Local(string strPath)
        {
            return strPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Runs objStart in a fresh application domain, which stands for a start of the program: the
        /// singletons and their event subscriptions are built anew there and go with the domain.
        /// </summary>
        private static AppDomain Start(CrossAppDomainDelegate objStart)
        {
            // The new domain reuses the current domain's setup, so it loads the same assemblies
            // and configuration.
            AppDomain objStartDomain = AppDomain.CreateDomain("Start", null, AppDomain.CurrentDomain.SetupInformation);
            // DoCallBack runs the delegate at once on this thread, so its results are all stored
            // by the time this returns.
            objStartDomain.DoCallBack(objStart);
            return objStartDomain;
        }

        [Fact]
        public void WithNoBundledReaderTheReaderIsDownloadedUnzippedAndTheUpdateCompletes()
        {
            AppDomain objStart = Start(StartWithNoBundledReader);
            try
            {
                Assert.Equal(true, objStart.GetData("Updated"));
                Assert.Equal(true, objStart.GetData("Completed"));
                Assert.Equal(false, objStart.GetData("PopupShown"));
                Assert.Equal(true, objStart.GetData("ZipDownloaded"));
                Assert.Contains("<version>1.0.0</version>", (string)objStart.GetData("VersionXml"));
                Assert.Equal(true, objStart.GetData("WebUnzipped"));
            }
            finally
            {
                // Unloading throws away the singletons and event subscriptions built during that
                // start.
                AppDomain.Unload(objStart);
            }
        }

        private static void StartWithNoBundledReader()
        {
            // Static state starts fresh in the new domain, so the flag has to be set here as well
            // as in the constructor.
            Network.IsAvailable = true;
            Config.Load();
            string strReader = Local(Config.MreadReaderPath);
            // The data folder as the README's steps make it: no reader was bundled into downloadedData.
            string strContainer = Path.GetDirectoryName(strReader);
            // Removing the reader folder and its zip leaves the update with nothing local to use,
            // so it has to download.
            if (Directory.Exists(strReader))
            {
                Directory.Delete(strReader, true);
            }
            File.Delete(Path.Combine(strContainer, "reader.zip"));

            ManualResetEvent objUpdated = new ManualResetEvent(false);
            // The handler is subscribed before MainViewModel is created, because creating it
            // starts the update and the event could otherwise be missed.
            ReaderUpdater.Instance.ReadersUpdated += (sender, e) => objUpdated.Set();
            // The program's start (MainViewModel.init) runs the reader update.
            MainViewModel objMain = MainViewModel.Instance;

            AppDomain objDomain = AppDomain.CurrentDomain;
            objDomain.SetData("Updated", objUpdated.WaitOne(30000));
            objDomain.SetData("Completed", ReaderUpdater.Instance.ReaderUpdateProcessCompleted);
            objDomain.SetData("PopupShown", PopupViewModel.Instance.DisplayMessagePopup);
            objDomain.SetData("ZipDownloaded", File.Exists(Path.Combine(strContainer, "reader.zip")));
            string strVersionXml = Path.Combine(strReader, "version.xml");
            // When version.xml is missing, an empty string is stored, so the Contains check fails
            // with a message instead of on null.
            objDomain.SetData("VersionXml", File.Exists(strVersionXml) ? File.ReadAllText(strVersionXml) : "");
            objDomain.SetData("WebUnzipped", File.Exists(Path.Combine(strReader, "web", "build", "index.html")));
            // Connections are closed before the domain is unloaded, so the database file is not
            // left open.
            DatabaseManager.Instance.CloseAllConnections();
        }

        [Fact]
        public void TheLanguageStoredUnderItsNameIsSelectedAndAppliedAtTheNextStart()
        {
            AppDomain objNextStart = Start(StartWithFrenchStored);
            try
            {
                Assert.Equal("French", objNextStart.GetData("Selected"));
                Assert.Equal("fr-FR", objNextStart.GetData("Culture"));
            }
            finally
            {
                AppDomain.Unload(objNextStart);
            }
        }

        private static void StartWithFrenchStored()
        {
            Config.Load();
            // The row SetLanguage stores for French (DatabaseManager writes only through the WPF dispatcher).
            StoreLanguage("fr-fr", Languages.French.ToString());
            // The connection is opened only after the row is written, so the start reads the
            // stored language.
            DatabaseManager.Instance.OpenConnection();
            // DoCallBack runs on the test thread, so the culture that the start applies would stay
            // on it; it is saved here and put back below.
            CultureInfo objCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Single throws if no item, or more than one, is marked as selected.
                MultiLanguageItemViewModel objSelected = MultiLanguageViewModel.Instance.MultiLanguageItems.Single(objItem => objItem.Selected);
                AppDomain.CurrentDomain.SetData("Selected", objSelected.Language.ToString());
                AppDomain.CurrentDomain.SetData("Culture", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = objCulture;
                DatabaseManager.Instance.CloseAllConnections();
                // Passing null clears the table, so no stored language carries over to other
                // tests.
                StoreLanguage(null, null);
            }
        }

        private static void StoreLanguage(string strCode, string strName)
        {
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + Local(Config.DatabasePath)))
            {
                objConnection.Open();
                // Every row is deleted first, so the table holds at most one language.
                new SQLiteCommand("delete from LanguageApplied", objConnection).ExecuteNonQuery();
                if (strCode != null)
                {
                    // Values go in column order: the code and then the name, for example "fr-fr"
                    // and "French".
                    SQLiteCommand objInsert = new SQLiteCommand("insert into LanguageApplied values(@name, @language)", objConnection);
                    objInsert.Parameters.AddWithValue("@name", strCode);
                    objInsert.Parameters.AddWithValue("@language", strName);
                    objInsert.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void UnzipExtractsInsideTheTargetOnlyDeletesTheZipAndThenCallsBack()
        {
            // A new GUID in the folder name keeps each run apart from earlier ones and from other
            // tests.
            string strFolder = Path.Combine(Path.GetTempPath(), "EvvodorUnzip" + Guid.NewGuid().ToString("N"));
            string strTarget = Path.Combine(strFolder, "out");
            string strZip = Path.Combine(strFolder, "package.zip");
            Directory.CreateDirectory(strTarget);
            try
            {
                using (ZipFile objZip = new ZipFile())
                {
                    objZip.AddEntry("book/page1.html", "<p>1</p>");
                    // Extracted naively, this entry would land in strFolder next to the zip, which
                    // is exactly what the check below looks for.
                    objZip.AddEntry("../outside.txt", "x");
                    objZip.Save(strZip);
                }
                ManualResetEvent objDone = new ManualResetEvent(false);

                new Unzip().StartTask(new UnzipTaskVO { ZipFilePath = strZip, UnzipPath = strTarget, DeleteZipAfterExtraction = true },
                    new Action(() => objDone.Set()));

                Assert.True(objDone.WaitOne(20000));
                Assert.Equal("<p>1</p>", File.ReadAllText(Path.Combine(strTarget, "book", "page1.html")));
                Assert.False(File.Exists(Path.Combine(strFolder, "outside.txt")));
                // The zip is expected to be gone by the time the callback has run.
                Assert.False(File.Exists(strZip));
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }
    }
}
