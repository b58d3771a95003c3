/*
 * Builds the shared setup for every test class marked [Collection("ContentServer")], which xUnit
 * creates once for the collection and disposes after its last test. The constructor finds the
 * repository by walking up to Evvodor.sln, picks a free loopback port, starts ContentServer.exe
 * (through mono off Windows), and waits until the port accepts connections. It then lays out the
 * data folder, writes Config.xml pointed at the server and loads it, and creates db.sqlite from
 * schema.sql before DbUpgrader runs on it. Dispose undoes all of this in reverse and restores any
 * data folder that was moved aside.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using evranex.com.magic.config;
using evranex.com.magic.model;
using Xunit;

namespace Evvodor.Tests
{
    /// <summary>
    /// Starts the stand-in content server (stubs/ContentServer) on a free port of 127.0.0.1 with its own state
    /// folder, and makes the program's data folder (/LearningApp under Mono) as the README's steps do, with the
    /// shipped Config.xml pointed at that port. A data folder that is already there is moved aside and put back.
    /// </summary>
    public sealed class ContentServerFixture : IDisposable
    {
        private readonly Process _objServer;
        private readonly string _strKeptDataRoot;

        public string strServerUrl { get; private set; }
        public string strStateFolder { get; private set; }
        public string strDataRoot { get; private set; }

        public ContentServerFixture()
        {
            string strRepository = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent folder per pass; without Evvodor.sln anywhere above, the walk
            // reaches the root, where GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(strRepository, "Evvodor.sln")))
            {
                strRepository = Path.GetDirectoryName(strRepository.TrimEnd(Path.DirectorySeparatorChar));
            }
            // Port 0 lets the operating system choose a free port, which is read back and released
            // at once so the server process can bind it.
            TcpListener objProbe = new TcpListener(IPAddress.Loopback, 0);
            objProbe.Start();
            int iPort = ((IPEndPoint)objProbe.LocalEndpoint).Port;
            objProbe.Stop();

            strStateFolder = Path.Combine(Path.GetTempPath(), "EvvodorServer" + Guid.NewGuid().ToString("N"));
            strServerUrl = "http://127.0.0.1:" + iPort + "/";
            string strExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentServer.exe");
            bool bWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // The server gets the quoted data folder, the port and the quoted state folder; off
            // Windows the quoted exe path goes in front, as mono's first argument.
            string strArgs = "\"" + Path.Combine(strRepository, "stubs", "ContentServer", "data") + "\" " + iPort + " \"" + strStateFolder + "\"";
            ProcessStartInfo objInfo = new ProcessStartInfo(bWindows ? strExe : "mono", bWindows ? strArgs : "\"" + strExe + "\" " + strArgs)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _objServer = Process.Start(objInfo);
            // The empty handler with BeginOutputReadLine keeps the redirected output read, so the
            // server's writes do not back up in the pipe.
            _objServer.OutputDataReceived += (sender, e) => { };
            _objServer.BeginOutputReadLine();
            // Tries to connect up to 100 times, 100 ms apart (about 10 seconds); if every try
            // fails, the loop just ends and setup carries on without an error.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient objClient = new TcpClient("127.0.0.1", iPort))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            // The program's data folder is fixed: <CommonDocuments>\LearningApp.
            strDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.DirectorySeparatorChar + "LearningApp";
            // An existing data folder is moved to a unique ".kept-by-tests-" name so the tests
            // start empty, and Dispose moves it back.
            if (Directory.Exists(strDataRoot))
            {
                _strKeptDataRoot = strDataRoot + ".kept-by-tests-" + Guid.NewGuid().ToString("N");
                Directory.Move(strDataRoot, _strKeptDataRoot);
            }
            string strResources = Path.Combine(strDataRoot, "resources");
            foreach (string strFolder in new[] { "db", "xmls", "downloadedData" })
            {
                Directory.CreateDirectory(Path.Combine(strResources, strFolder));
            }
            File.WriteAllText(Path.Combine(strResources, "xmls", "Config.xml"),
                File.ReadAllText(Path.Combine(strRepository, "Evvodor", "com", "magic", "config", "Config.xml")).Replace("http://127.0.0.1:8090/", strServerUrl));
            Config.Load();

            // The local database as the README's start makes it: the base schema, then DbUpgrader.
            string strDbFolder = Path.Combine(strResources, "db");
            using (SQLiteConnection objConnection = new SQLiteConnection("Data Source=" + Path.Combine(strDbFolder, "db.sqlite")))
            {
                objConnection.Open();
                // The whole of schema.sql is sent as one command text on a fresh db.sqlite.
                using (SQLiteCommand objCommand = new SQLiteCommand(File.ReadAllText(Path.Combine(strRepository, "Evvodor", "resources", "db", "schema.sql")), objConnection))
                {
                    objCommand.ExecuteNonQuery();
                }
            }
            // DbUpgrader gets the data folder's name, and its exit code is not checked here.
            ToolRunner.Run("DbUpgrader.exe", "LearningApp");
        }

        public void Dispose()
        {
            // Connections are closed before the data folder that holds db.sqlite is deleted below.
            DatabaseManager.Instance.CloseAllConnections();
            try
            {
                // Kill throws InvalidOperationException when the process has already exited; it is
                // swallowed so the folders are still cleaned up.
                _objServer.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            if (Directory.Exists(strStateFolder))
            {
                Directory.Delete(strStateFolder, true);
            }
            Directory.Delete(strDataRoot, true);
            if (_strKeptDataRoot != null)
            {
                Directory.Move(_strKeptDataRoot, strDataRoot);
            }
        }
    }

    /// <summary>
    /// Binds ContentServerFixture to the "ContentServer" name, so the classes in that collection
    /// share one instance and their tests do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("ContentServer")]
    public class ContentServerCollection : ICollectionFixture<ContentServerFixture>
    {
    }
}
