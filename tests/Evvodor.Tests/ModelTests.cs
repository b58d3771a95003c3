/*
 * These tests drive the model's network, configuration, database, download and upload code against
 * the content server that ContentServerFixture provides. Each call reports back through an event
 * or a callback, so the tests wait for it on a ManualResetEvent with a 20-second limit. The
 * WaitFor helpers subscribe a handler, make the call, wait, and always unsubscribe in a finally
 * block, so a singleton such as ServiceManager does not keep a handler from one test into the
 * next. LogIn uses WaitFor to get a token reply, and the tests read that reply as dynamic. Being
 * in the "ContentServer" collection, these tests run one at a time with the other classes that
 * share the server.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using evranex.com.magic.config;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.enums;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.utils;
using Xunit;

namespace Evvodor.Tests
{
    /// <summary>
    /// The model's jobs against the stand-in content server, as the view-models call them.
    /// </summary>
    [Collection("ContentServer")]
    public class ModelTests
    {
        /// <summary>
        /// Gives the tests the fixture's data root, state folder and server URL.
        /// </summary>
        private readonly ContentServerFixture _objServer;

        public ModelTests(ContentServerFixture objServer)
        {
            _objServer = objServer;
            // xUnit builds a new instance for every test, so each test starts with the flag set to
            // true.
            Network.IsAvailable = true;
        }

        /// <summary>
        /// Subscribes, makes the call and waits for the first raise of the event.
        /// </summary>
        internal static T WaitFor<T>(Action<EventHandler<T>> objAdd, Action<EventHandler<T>> objRemove, Action objCall) where T : EventArgs
        {
            // The handler writes this on the thread that raises the event, and the method reads it
            // only after the wait has succeeded.
            T objResult = null;
            ManualResetEvent objDone = new ManualResetEvent(false);
            EventHandler<T> objHandler = (sender, e) => { objResult = e; objDone.Set(); };
            // The handler is subscribed before the call is made, so a raise that happens at once
            // or on another thread is not missed.
            objAdd(objHandler);
            try
            {
                objCall();
                // If the wait times out, the assertion throws and the finally block still removes
                // the handler.
                Assert.True(objDone.WaitOne(20000), "the event was not raised");
            }
            finally
            {
                objRemove(objHandler);
            }
            return objResult;
        }

        /// <summary>
        /// Unlike the generic version, this one returns whether the event was raised in time and
        /// leaves the assertion to the caller.
        /// </summary>
        internal static bool WaitFor(Action<EventHandler> objAdd, Action<EventHandler> objRemove, Action objCall)
        {
            ManualResetEvent objDone = new ManualResetEvent(false);
            EventHandler objHandler = (sender, e) => objDone.Set();
            objAdd(objHandler);
            try
            {
                objCall();
                return objDone.WaitOne(20000);
            }
            finally
            {
                objRemove(objHandler);
            }
        }

        /// <summary>
        /// Returns the Response of the token reply; the tests read its code, token and userdetail
        /// members.
        /// </summary>
        internal static dynamic LogIn(string strUserName, string strPassword)
        {
            ServiceManager objService = ServiceManager.Instance;
            return WaitFor<RestServiceResponseEventArgs>(h => objService.OnGetTokenResponseReceived += h,
                h => objService.OnGetTokenResponseReceived -= h, () => objService.GetToken(strUserName, strPassword)).Response;
        }

        [Fact]
        public void LogInCarriesTheTokenAndTheUserDetails()
        {
            dynamic objReply = LogIn("teacher1", "teacher1pass");

            Assert.Equal(200, (int)objReply.code);
            Assert.False(string.IsNullOrEmpty((string)objReply.token));
            Assert.Equal("TEACHER", (string)objReply.userdetail.type);
        }

        [Fact]
        public void LogInWithAWrongPasswordCarriesTheRefusalAndNoToken()
        {
            dynamic objReply = LogIn("teacher1", "wrong");

            // The server answers a wrong password with code 3004 and leaves the token empty.
            Assert.Equal(3004, (int)objReply.code);
            Assert.Null(objReply.token);
        }

        /// <summary>
        /// A refused activation ends the sync either way: an expired session logs out with its code, and
        /// an unknown activation code hides the log-in screen.
        /// </summary>
        [Fact]
        public void ARefusedActivationEndsTheSync()
        {
            ServiceManager objService = ServiceManager.Instance;
            // A real token for teacher3 is fetched first, because the second activation below
            // needs one.
            string strToken = (string)LogIn("teacher3", "teacher3pass").token;
            ManualResetEvent objComplete = new ManualResetEvent(false);
            EventHandler objOnComplete = (sender, e) => objComplete.Set();
            // This handler stays subscribed for both activations, so the event has to be reset
            // between them.
            objService.OnSynchronizeComplete += objOnComplete;
            try
            {
                // The token for teacher1 is one the server does not know, and the model answers
                // with LogOut, whose message starts with the refusal code.
                LogOutEventArgs objArgs = WaitFor<LogOutEventArgs>(h => objService.LogOut += h, h => objService.LogOut -= h,
                    () => objService.ActivateTeacherProducts("teacher1", "no-such-token"));
                Assert.StartsWith("COD3005: ", objArgs.Message);
                Assert.True(objComplete.WaitOne(20000));

                // Without the reset, the second wait would succeed at once from the first sync's
                // completion.
                objComplete.Reset();
                Assert.True(WaitFor(h => objService.HideLogInScreenEvent += h, h => objService.HideLogInScreenEvent -= h,
                    () => objService.ActivateTeacherProducts("teacher3", strToken)));
                Assert.True(objComplete.WaitOne(20000));
            }
            finally
            {
                objService.OnSynchronizeComplete -= objOnComplete;
            }
        }

        [Fact]
        public void ACallThatReachesNoServerAnswersEmpty()
        {
            // Binding to port 0 makes the system choose a free port, and stopping the listener
            // leaves that port closed, so the request below is refused.
            TcpListener objProbe = new TcpListener(IPAddress.Loopback, 0);
            objProbe.Start();
            int iClosedPort = ((IPEndPoint)objProbe.LocalEndpoint).Port;
            objProbe.Stop();
            object objReply = null;
            ManualResetEvent objDone = new ManualResetEvent(false);

            new AccessRestService(HTTPRequestMethods.GET).StartTask(new AccessRestServiceVO { URL = "http://127.0.0.1:" + iClosedPort + "/", ContentType = "application/json" },
                new Action<object>(o => { objReply = o; objDone.Set(); }));

            Assert.True(objDone.WaitOne(20000));
            // The callback receives an empty string, not null, when no server answers.
            Assert.Equal("", objReply);
        }

        [Fact]
        public void SettingsAfterAnEmptyCreatelogAndACommentAreStillRead()
        {
            string strConfig = Path.Combine(_objServer.strDataRoot, "resources", "xmls", "Config.xml");
            string strShipped = File.ReadAllText(strConfig);
            try
            {
                // Puts an empty createlog element and an XML comment just before serverurl, and
                // points serverurl at another address, so the assertion shows the reader skips
                // both and still finds the setting.
                File.WriteAllText(strConfig, strShipped.Replace("<serverurl>", "<createlog></createlog><!-- the content server --><serverurl>")
                    .Replace(_objServer.strServerUrl, "http://localhost:1/"));
                Config.Load();

                Assert.Equal("http://localhost:1/", Config.ServerURL);
            }
            finally
            {
                // The shipped file is restored and reloaded, so later tests in the collection use
                // the real server URL again.
                File.WriteAllText(strConfig, strShipped);
                Config.Load();
            }
        }

        [Fact]
        public void TheDatabaseMadeFromTheSchemaAndDbUpgraderIsRead()
        {
            DatabaseManager.Instance.OpenConnection();

            DataTable objProducts = DatabaseManager.Instance.FetchAllProducts().Tables[0];

            // A freshly made database has no products and no assignments for learner1, yet the
            // products table already has the ReaderThemeId column.
            Assert.Empty(objProducts.Rows);
            Assert.Contains("ReaderThemeId", objProducts.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(0, DatabaseManager.Instance.GetAssignmentsCount("learner1"));
        }

        [Fact]
        public void AnInterruptedDownloadResumesToTheWholeFile()
        {
            string strUrl = _objServer.strServerUrl + "files/thumbnails/101.png";
            // The whole file is fetched directly with WebClient, so there are known bytes to
            // compare the resumed file against.
            byte[] arrWhole = new System.Net.WebClient().DownloadData(strUrl);
            string strFile = Path.Combine(_objServer.strStateFolder, "resumed.png");
            // Only the first half is kept; for a 1000-byte image, 500 bytes are written.
            File.WriteAllBytes(strFile, arrWhole.Take(arrWhole.Length / 2).ToArray());

            DownloadFileAsyncExtended objDownload = new DownloadFileAsyncExtended();
            long lTotal = 0;
            // Records the total the download reports, and the check below expects the whole file's
            // length, not only the half that was left.
            objDownload.DownloadProgressChanged += (sender, e) => lTotal = e.TotalBytesToReceive;
            FileDownloadCompletedEventArgs objArgs = WaitFor<FileDownloadCompletedEventArgs>(h => objDownload.DownloadCompleted += h,
                h => objDownload.DownloadCompleted -= h, () => objDownload.DowloadFileAsync(strUrl, strFile, "token", true));

            Assert.Null(objArgs.ErrorMessage);
            Assert.Equal(arrWhole, File.ReadAllBytes(strFile));
            Assert.Equal(arrWhole.Length, lTotal);
        }

        [Fact]
        public void AProfileImageIsUploadedAndItsServerPathKept()
        {
            string strFile = Path.Combine(_objServer.strStateFolder, "me.png");
            byte[] arrImage = { 137, 80, 78, 71, 13, 10, 26, 10 };
            File.WriteAllBytes(strFile, arrImage);
            // Fills the [USERNAME] and [TENANT] placeholders of the upload URL from the
            // configuration.
            FileUploader objUploader = new FileUploader(Config.UploadProfileImageURL.Replace("[USERNAME]", "learner1").Replace("[TENANT]", Config.Tenant),
                strFile, "image/png", new Hashtable());

            Assert.True(WaitFor(h => objUploader.UploadComplete += h, h => objUploader.UploadComplete -= h, objUploader.Upload));
            using (WebClient objClient = new WebClient())
            {
                // Downloading from the path the uploader kept and getting the same bytes back
                // shows that the server stored the file under that path.
                Assert.Equal(arrImage, objClient.DownloadData(objUploader.ServerFilePath));
            }
        }
    }
}
