using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.vm;
using evranex.com.magic.vm.Analytics;
using evranex.com.magic.vm.assignments;
using evranex.com.utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evvodor.Tests
{
    /// <summary>
    /// The assignments' jobs as far as they run without WPF. Under Mono LoginVM does not load (its
    /// fields are WPF types), nor does any method that reads it, and the database's writes go through
    /// Application.Current: so rows are set up here directly, and what is checked is what reaches the
    /// stand-in server (an attachment uploaded, statements accepted, a submission recorded) and how
    /// replies are shown (the notifications and their unread count). PollVM's handling of a poll reply
    /// reads LoginVM, so the poll is not tested here.
    /// </summary>
    [Collection("ContentServer")]
    public class AssignmentsTests
    {
        private readonly ContentServerFixture _objServer;

        public AssignmentsTests(ContentServerFixture objServer)
        {
            _objServer = objServer;
            Network.IsAvailable = true;
        }

        private static string Statement(string strId)
        {
            return "{\"id\":\"" + strId + "\",\"actor\":{\"objectType\":\"Agent\",\"name\":\"learner1\"},"
                + "\"verb\":{\"id\":\"http://adlnet.gov/expapi/verbs/attempted\",\"display\":{\"en-US\":\"attempted\"}},"
                + "\"object\":{\"objectType\":\"ebook\",\"id\":\"http://www.calvivik.com/mAnalytics/ebook/101\"},\"version\":\"1.0.0\"}";
        }

        /// <summary>
        /// Writes to the local database directly: under Mono the program's own writes go through
        /// Application.Current.Dispatcher (WPF) and do not run.
        /// </summary>
        private static void Execute(string strSql, params object[] arrValues)
        {
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + Config.DatabasePath))
            {
                objConnection.Open();
                using (SQLiteCommand objCommand = new SQLiteCommand(strSql, objConnection))
                {
                    for (int i = 0; i < arrValues.Length; i++)
                    {
                        objCommand.Parameters.AddWithValue("@p" + i, arrValues[i]);
                    }
                    objCommand.ExecuteNonQuery();
                }
            }
        }

        private static List<string> Synchronize()
        {
            List<string> lstSynchronized = new List<string>();
            EventHandler<TransactionSynchronizedEventArgs> objHandler = (sender, e) => lstSynchronized.Add(e.TransactionInfo.ID);
            AnalyticsManager.Instance.TransactionSynchronized += objHandler;
            try
            {
                Assert.True(ModelTests.WaitFor(h => AnalyticsManager.Instance.AnalyticsDataSynched += h,
                    h => AnalyticsManager.Instance.AnalyticsDataSynched -= h, () => AnalyticsManager.Instance.StartSynchronizationProcess()),
                    "the analytics sync never ended");
            }
            finally
            {
                AnalyticsManager.Instance.TransactionSynchronized -= objHandler;
            }
            return lstSynchronized;
        }

        [Fact]
        public void PendingAttachmentsAreUploadedToTheirAssignment()
        {
            DatabaseManager.Instance.OpenConnection();
            string strFolder = Path.Combine(Path.GetTempPath(), "EvvodorAttachments" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            string strPending = Path.Combine(strFolder, "ASGN-501_learner1_010226_101010.jpg");
            File.WriteAllBytes(strPending, Encoding.ASCII.GetBytes("pending photo"));
            try
            {
                // An assignment with an attachment still to upload ('false', as AssignmentVM stores a new one).
                Execute("INSERT INTO AssignmentDetails (AssignmentID, LoginID, ProductID, Title, Status, hasAttachment) VALUES ('501', 'learner1', '101', 'Read about plants', 'draft', 'true')");
                Execute("INSERT INTO AttachmentDetails (AssignmentID, LoginID, AttachmentURL, isDirty) VALUES ('501', 'learner1', @p0, 'false')", strPending);

                AssignmentAttachmentManager.Instance.StartUploadProcess();

                string strUploads = Path.Combine(_objServer.strStateFolder, "uploads", "attachments", "learner1", "501");
                string strServerCopy = Path.Combine(strUploads, Path.GetFileName(strPending));
                for (int i = 0; i < 200 && !File.Exists(strServerCopy); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.True(File.Exists(strServerCopy), "the attachment was not uploaded");
                System.Threading.Thread.Sleep(500);
                Assert.Equal("pending photo", File.ReadAllText(strServerCopy));
            }
            finally
            {
                Execute("DELETE FROM AttachmentDetails WHERE AssignmentID = '501' AND LoginID = 'learner1'");
                Execute("DELETE FROM AssignmentDetails WHERE AssignmentID = '501' AND LoginID = 'learner1'");
                Directory.Delete(strFolder, true);
            }
        }

        [Fact]
        public void QueuedStatementsArePostedAndOnlyAcceptedOnesReported()
        {
            DatabaseManager.Instance.OpenConnection();
            string strID = Guid.NewGuid().ToString();
            string strRejectedID = "rejected" + Guid.NewGuid().ToString("N");
            string strUndecodableID = "undecodable" + Guid.NewGuid().ToString("N");
            try
            {
                // A record that can't be decoded is passed over and stays stored.
                Execute("INSERT INTO ProductTinCanInformation (Transaction_ID, TinCanObject, additionalInfo) VALUES (@p0, '{not json', 'product')", strUndecodableID);
                // Rows as AnalyticsManager.AddTransactionData stores them; a stored "null" is posted as it is,
                // and the server refuses it.
                Execute("INSERT INTO ProductTinCanInformation (Transaction_ID, TinCanObject, additionalInfo) VALUES (@p0, 'null', 'product')", strRejectedID);
                Execute("INSERT INTO ProductTinCanInformation (Transaction_ID, TinCanObject, additionalInfo) VALUES (@p0, @p1, 'product')", strID, Statement(strID));

                List<string> lstSynchronized = Synchronize();

                Assert.Contains(strID, lstSynchronized);
                Assert.DoesNotContain(strRejectedID, lstSynchronized);
                JArray objStatements = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(_objServer.strStateFolder, "state.json")))["statements"];
                JToken objStored = objStatements.Single(objS => (string)objS["id"] == strID);
                Assert.Equal("learner1", (string)objStored["actor"]["name"]);
                Assert.Equal("http://adlnet.gov/expapi/verbs/attempted", (string)objStored["verb"]["id"]);

                // Sent again, the statement is a duplicate for the server, and it counts as delivered.
                Execute("DELETE FROM ProductTinCanInformation WHERE Transaction_ID = @p0", strID);
                Execute("INSERT INTO ProductTinCanInformation (Transaction_ID, TinCanObject, additionalInfo) VALUES (@p0, @p1, 'product')", strID, Statement(strID));
                Assert.Contains(strID, Synchronize());
            }
            finally
            {
                Execute("DELETE FROM ProductTinCanInformation WHERE Transaction_ID IN (@p0, @p1, @p2)", strID, strRejectedID, strUndecodableID);
            }
        }

        /// <summary>
        /// A submission as the assignment page's setAnalyticsData queues it (TinCanObject is its "data" statement,
        /// additionalInfo "assignment"): once the sync has posted it, the list that ServiceManager fetches shows it.
        /// </summary>
        [Fact]
        public void ASubmissionPostedByTheSyncShowsInTheNextAssignmentList()
        {
            DatabaseManager.Instance.OpenConnection();
            string strID = Guid.NewGuid().ToString();
            string strStatement = "{\"id\":\"" + strID + "\",\"actor\":{\"objectType\":\"Agent\",\"name\":\"learner1\",\"account\":{\"homePage\":\"" + Config.ServerURL + "tenant=evvodor\",\"name\":\"learner1\"}},"
                + "\"verb\":{\"id\":\"http://www.calvivik.com/mAnalytics/verbs/submitted\",\"display\":{\"en-US\":\"submitted\"}},"
                + "\"object\":{\"objectType\":\"Activity\",\"id\":\"http://www.calvivik.com/mAnalytics/assignment/501\","
                + "\"definition\":{\"extensions\":{\"http://www.calvivik.com/mAnalytics/assignmentId\":\"501\",\"http://www.calvivik.com/mAnalytics/status\":\"submitted\"}}},"
                + "\"result\":{\"response\":\"Oak, fern and moss.\"},\"timestamp\":\"2026-03-02T10:00:00.000Z\",\"version\":\"1.0.0\"}";
            try
            {
                Execute("INSERT INTO ProductTinCanInformation (Transaction_ID, TinCanObject, additionalInfo) VALUES (@p0, @p1, 'assignment')", strID, strStatement);
                Assert.Contains(strID, Synchronize());

                string strToken = (string)ModelTests.LogIn("learner1", "learner1pass").token;
                ServiceManager objService = ServiceManager.Instance;
                dynamic objList = ModelTests.WaitFor<RestServiceResponseEventArgs>(h => objService.AssignmentsDataReveived += h,
                    h => objService.AssignmentsDataReveived -= h, () => objService.GetLearnerAssignments("learner1", strToken)).Response;
                JToken objResponse = ((JArray)objList.assignmentDetailVOList).Single(objA => (string)objA["assignmentId"] == "501")["assignmentResponseSO"];

                Assert.Equal("submitted", (string)objResponse["status"]);
                Assert.Equal("Oak, fern and moss.", (string)objResponse["responseText"]);
                Assert.Equal(new DateTime(2026, 3, 2), ((DateTime)objResponse["timeStampData"]).Date);
            }
            finally
            {
                Execute("DELETE FROM ProductTinCanInformation WHERE Transaction_ID = @p0", strID);
            }
        }

        [Fact]
        public void NotificationsCountWhatTheServerHoldsUnread()
        {
            string strToken = (string)ModelTests.LogIn("learner1", "learner1pass").token;
            ServiceManager objService = ServiceManager.Instance;
            Func<dynamic> objFetch = () => ModelTests.WaitFor<RestServiceResponseEventArgs>(h => objService.NotificationsResponseReceived += h,
                h => objService.NotificationsResponseReceived -= h, () => objService.GetNotifications("learner1", strToken)).Response;

            // Both replies are fetched first: once NotificationItemsVM exists, its own handler (which keeps the
            // reply for the persistent log-in through LoginVM) is the first subscriber.
            dynamic objFirst = objFetch();
            // Marked read on the server (what an item's Clicked command sends).
            dynamic objReply = ModelTests.WaitFor<RestServiceResponseEventArgs>(h => objService.NotificationReadStatusUpdatedResponseReceived += h,
                h => objService.NotificationReadStatusUpdatedResponseReceived -= h,
                () => objService.UpdateNotificationItemReadStatus("learner1", strToken, "9001", true)).Response;
            Assert.Equal(200, (int)objReply.code);
            dynamic objSecond = objFetch();

            NotificationItemsVM objNotifications = NotificationItemsVM.Instance;
            objNotifications.ProcessNotificationsResponse(objFirst);

            Assert.Equal(2, objNotifications.Notifications.Count);
            Assert.Equal(2, objNotifications.UnreadNotifications);
            Assert.Equal("2", objNotifications.UnreadNoificationsToDisplay);
            Assert.False(objNotifications.GridNoNotificationsVisibility);
            NotificationItemVM objItem = objNotifications.Notifications[0];
            Assert.Equal("9001", objItem.NotificationSectionID);
            Assert.Equal("New assignment", objItem.Title);
            Assert.Equal("ASSIGNMENT", objItem.NotificationCategory);
            Assert.Equal("501", objItem.EntityID);
            Assert.Equal(new DateTime(2024, 2, 1), objItem.Created.Date);
            Assert.False(objItem.Read);

            // The next reply replaces the list and counts one unread.
            objNotifications.ProcessNotificationsResponse(objSecond);

            Assert.Equal(2, objNotifications.Notifications.Count);
            Assert.Equal(1, objNotifications.UnreadNotifications);
            Assert.True(objNotifications.Notifications.Single(objN => objN.NotificationSectionID == "9001").Read);

            // A refused reply leaves the list as it was.
            objNotifications.ProcessNotificationsResponse(JObject.Parse("{\"code\":403}"));
            Assert.Equal(2, objNotifications.Notifications.Count);
            Assert.Equal(1, objNotifications.UnreadNotifications);

            objNotifications.Dispose();
            Assert.Empty(objNotifications.Notifications);
        }
    }
}
