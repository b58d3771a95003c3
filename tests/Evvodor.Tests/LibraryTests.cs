using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vm;
using evranex.com.magic.vo;
using evranex.com.utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvodor.Tests
{
    /// <summary>
    /// The library's jobs as far as they run without WPF: page-audio recordings uploaded, listed and
    /// deleted on the stand-in server, a download's progress, a filter button's rule, and reader
    /// annotations uploaded by the background sync.
    /// </summary>
    [Collection("ContentServer")]
    public class LibraryTests
    {
        private readonly ContentServerFixture _objServer;

        public LibraryTests(ContentServerFixture objServer)
        {
            _objServer = objServer;
        }

        private string GetToken(string strUserName, string strPassword)
        {
            using (WebClient objClient = new WebClient())
            {
                objClient.Headers.Add("Content-Type", "application/json");
                string strReply = objClient.UploadString(_objServer.strServerUrl + "services/authenticate/getToken.json",
                    "{\"object\":{\"userName\":\"" + strUserName + "\",\"password\":\"" + strPassword + "\",\"tenant\":\"evvodor\"}}");
                return (string)JObject.Parse(strReply)["object"]["token"];
            }
        }

        private static string FillResourceURL(string strTemplate, string strProductID, string strObjectID, string strPageTitle, string strAction, string strToken)
        {
            return strTemplate.Replace("[PRODUCTID]", strProductID).Replace("[OBJECT_ID]", strObjectID).Replace("[PAGE_TITLE]", strPageTitle)
                .Replace("[RESOURCE_TYPE]", "1").Replace("[ACTION]", strAction).Replace("[TOKEN]", strToken);
        }

        private static JArray ListPageAudio(string strProductID, string strToken)
        {
            dynamic objResponse = ModelTests.WaitFor<RestServiceResponseEventArgs>(h => ServiceManager.Instance.OnProductResourcesInfoReceived += h,
                h => ServiceManager.Instance.OnProductResourcesInfoReceived -= h, () => ServiceManager.Instance.GetProductResourcesInfo(strProductID, strToken)).Response;
            return (JArray)objResponse.audio.pageLevelResponseSOList;
        }

        private static bool Delete(FileDeleter objDeleter)
        {
            bool bDeleted = false;
            using (ManualResetEvent objDone = new ManualResetEvent(false))
            {
                objDeleter.DeleteComplete += (sender, e) => { bDeleted = true; objDone.Set(); };
                objDeleter.DeleteError += (sender, e) => { objDone.Set(); };
                objDeleter.DeleteFile();
                Assert.True(objDone.WaitOne(20000), "the delete never answered");
            }
            return bDeleted;
        }

        [Fact]
        public void RecordingIsUploadedListedAndDeletedWithItsFile()
        {
            string strToken = GetToken("learner1", "learner1pass");
            string strObjectID = new Random().Next(100000, 999999).ToString();
            string strFolder = Path.Combine(Path.GetTempPath(), "EvvodorAudio" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            try
            {
                string strRecording = Path.Combine(strFolder, "Page7.wav");
                File.WriteAllBytes(strRecording, Encoding.ASCII.GetBytes("RIFF0000WAVEfmt recorded page"));

                bool bUploaded = false;
                using (ManualResetEvent objDone = new ManualResetEvent(false))
                {
                    FileUploader objUploader = new FileUploader(FillResourceURL(Config.ProductResourceUploadURL, "101", strObjectID, "Page7", "ADD", strToken),
                        strRecording, "audio/x-wav", new Hashtable(), "1");
                    objUploader.UploadComplete += (sender, e) => { bUploaded = true; objDone.Set(); };
                    objUploader.UploadError += (sender, e) => { objDone.Set(); };
                    objUploader.Upload();
                    Assert.True(objDone.WaitOne(20000), "the upload never answered");
                }
                Assert.True(bUploaded);

                JToken objListed = ListPageAudio("101", strToken).FirstOrDefault(objItem => (string)objItem["object_id"] == strObjectID);
                Assert.NotNull(objListed);
                Assert.Equal("Page7", (string)objListed["page_title"]);

                // A queued delete: the server drops the recording, then the local file goes.
                Assert.True(Delete(new FileDeleter(FillResourceURL(Config.ProductResourceDeleteURL, "101", strObjectID, "Page7", "DELETE", strToken), strObjectID, null, "1", strRecording, "101")));
                Assert.False(File.Exists(strRecording));
                Assert.DoesNotContain(ListPageAudio("101", strToken), objItem => (string)objItem["object_id"] == strObjectID);

                // Deleting what the server does not hold is an error, and the local file is kept.
                File.WriteAllBytes(strRecording, Encoding.ASCII.GetBytes("RIFF0000WAVE"));
                Assert.False(Delete(new FileDeleter(FillResourceURL(Config.ProductResourceDeleteURL, "101", strObjectID, "Page7", "DELETE", strToken), strObjectID, null, "1", strRecording, "101")));
                Assert.True(File.Exists(strRecording));
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }

        /// <summary>
        /// A product download (UpdateFrequency.Never, as ProductViewModel.StartDownload sets it) reports
        /// each whole percentage as it is reached, not only the end. A 1 MB file is put on the server
        /// through the profile-image upload, the product zips of the data file being a few bytes.
        /// </summary>
        [Fact]
        public void AProductDownloadReportsEachWholePercentageOnTheWay()
        {
            string strFile = Path.Combine(_objServer.strStateFolder, "large.png");
            File.WriteAllBytes(strFile, new byte[1024 * 1024]);
            FileUploader objUploader = new FileUploader(Config.UploadProfileImageURL.Replace("[USERNAME]", "teacher2").Replace("[TENANT]", Config.Tenant),
                strFile, "image/png", new Hashtable());
            Assert.True(ModelTests.WaitFor(h => objUploader.UploadComplete += h, h => objUploader.UploadComplete -= h, objUploader.Upload));

            DownloadFileAsyncExtended objDownload = new DownloadFileAsyncExtended();
            objDownload.ProgressUpdateFrequency = DownloadFileAsyncExtended.UpdateFrequency.Never;
            List<long> lstPercentages = new List<long>();
            objDownload.DownloadProgressChanged += (sender, e) => lstPercentages.Add(e.BytesReceived * 100 / e.TotalBytesToReceive);
            ModelTests.WaitFor<FileDownloadCompletedEventArgs>(h => objDownload.DownloadCompleted += h, h => objDownload.DownloadCompleted -= h,
                () => objDownload.DowloadFileAsync(objUploader.ServerFilePath, strFile + ".zip", null, false));

            // Every percentage once, then the last report that always comes before the completion.
            Assert.Equal(Enumerable.Range(1, 100).Select(i => (long)i).Concat(new long[] { 100 }), lstPercentages);
        }

        /// <summary>
        /// A button of a server filter group: its range is the comma list, setting Selected (as the
        /// group's select-all does) asks for nothing, and a click toggles it and asks the group to
        /// filter again.
        /// </summary>
        [Fact]
        public void FilterButtonTogglesOnClickAndAsksTheGroupToFilter()
        {
            FilterButtonViewModel objButton = new FilterButtonViewModel(JObject.Parse("{\"id\":\"G1\",\"name\":\"Grade 1\",\"range\":\"1, 2,3\"}"));
            int iRaised = 0;
            objButton.FilterSelectionChanged += (sender, e) => iRaised++;
            Assert.Equal("Grade 1", objButton.Name);
            Assert.Equal(new[] { "1", "2", "3" }, objButton.ListFilterRange);

            objButton.Selected = true;
            Assert.Equal(0, iRaised);

            objButton.FilterClick.Execute(null);
            Assert.False(objButton.Selected);
            Assert.Equal(1, iRaised);
        }

        /// <summary>
        /// The background sync reads the pending rows (isDirty "false") and sends them per product and
        /// user. The row is written with SQLite here: the program's own writes go through the WPF
        /// dispatcher, which Mono lacks; for the same reason marking the row synced is not checked.
        /// </summary>
        [Fact]
        public void PendingAnnotationIsSentToTheServer()
        {
            string strTransactionID = "T" + Guid.NewGuid().ToString("N");
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + Path.Combine(_objServer.strDataRoot, "resources", "db", "db.sqlite")))
            {
                objConnection.Open();
                using (SQLiteCommand objCommand = new SQLiteCommand("INSERT INTO ProductInformation (Transaction_ID, Login_ID, ProductID, Page_Num, Product_Data_Type, Product_Data, CreatedDate, LastModified, Action, isDirty) VALUES (@id, 'learner1', '102', '4', 'highlight', '{\"text\":\"marked\"}', '2026/01/01', '2026/01/01', 'add', 'false')", objConnection))
                {
                    objCommand.Parameters.AddWithValue("@id", strTransactionID);
                    objCommand.ExecuteNonQuery();
                }
            }

            DatabaseManager.Instance.OpenConnection();
            AnnotationsManager.Instance.AutoSunchronizeAnnotationDataWithServer();

            bool bReceived = false;
            using (WebClient objClient = new WebClient())
            {
                for (int i = 0; i < 100 && !bReceived; i++)
                {
                    Thread.Sleep(100);
                    JObject objReply = JObject.Parse(objClient.DownloadString(_objServer.strServerUrl + "services/mread/annotation/getannotation?content_id=102&userName=learner1&tenant=evvodor"));
                    foreach (JToken objUpload in objReply["object"]["annotations"])
                    {
                        foreach (JToken objItem in objUpload["annotations"])
                        {
                            bReceived |= (string)objItem["TransactionID"] == strTransactionID && (string)objItem["PageNum"] == "4";
                        }
                    }
                }
            }
            Assert.True(bReceived, "the server never got the annotation");
        }
    }
}
