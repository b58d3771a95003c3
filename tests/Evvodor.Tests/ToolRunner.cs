using System;
using System.Diagnostics;
using System.IO;

namespace Evvodor.Tests
{
    /// <summary>
    /// Runs a console tool the way a user does (under Mono with MONO_IOMAP=all outside Windows) and
    /// gives each test its own data folder under the shared documents folder, removed afterwards.
    /// </summary>
    public sealed class ToolRunner : IDisposable
    {
        public string strFolderName { get; private set; }
        public string strRoot { get; private set; }

        public ToolRunner()
        {
            strFolderName = "EvvodorTest" + Guid.NewGuid().ToString("N");
            // The tools write to <CommonDocuments>\<folder>; under Mono that folder is empty, so it is /<folder>.
            strRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + Path.DirectorySeparatorChar + strFolderName;
            Directory.CreateDirectory(strRoot);
        }

        public string PathOf(string strRelative)
        {
            return Path.Combine(strRoot, strRelative.Replace('/', Path.DirectorySeparatorChar));
        }

        public static int Run(string strExe, params string[] arrArgs)
        {
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strExe);
            bool bWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            ProcessStartInfo objInfo = new ProcessStartInfo(bWindows ? strPath : "mono")
            {
                Arguments = (bWindows ? "" : "\"" + strPath + "\" ") + string.Join(" ", arrArgs),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            objInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process objProcess = Process.Start(objInfo))
            {
                objProcess.StandardOutput.ReadToEnd();
                objProcess.StandardError.ReadToEnd();
                objProcess.WaitForExit();
                return objProcess.ExitCode;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(strRoot))
            {
                Directory.Delete(strRoot, true);
            }
        }
    }
}
