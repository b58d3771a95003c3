/*
 * Runs the ContentDeleter tool on a scratch folder made by ToolRunner and checks which files it
 * removes and which it leaves. It also checks that the tool exits with 0 when it is given no
 * folder at all.
 */
using System.IO;
using Xunit;

namespace Evvodor.Tests
{
    public class ContentDeleterTests
    {
        /// <summary>
        /// Creates the file, with content "x", at a path inside the runner's folder, making any
        /// missing parent folders first, since most test paths are nested several levels deep.
        /// </summary>
        private static void Touch(ToolRunner objRunner, string strRelative)
        {
            string strPath = objRunner.PathOf(strRelative);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllText(strPath, "x");
        }

        [Fact]
        public void ClearsDownloadedAndCachedDataAndKeepsTheRest()
        {
            using (ToolRunner objRunner = new ToolRunner())
            {
                // Several of these share a folder with a kept file (productThumbnails,
                // downloadedData, managers/assignments, xmls), so the tool is expected to pick
                // files within a folder rather than empty it.
                string[] arrGone = { "log.txt", "resources/productThumbnails/12.png", "resources/downloadedData/launcher.html",
                    "resources/downloadedData/content/en/12.zip", "resources/managers/assignments/launcher.html",
                    "resources/attachmentData/a.pdf", "resources/ClassicReader/r.js", "resources/mbCnt/c.dat",
                    "resources/TeacherProfileImage/t.png", "resources/xmls/Config.xml", "resources/PersistentLogIn.xml",
                    "resources/ProfileImage.png", "resources/FilterInfo.dat" };
                string[] arrKept = { "resources/db/db.sqlite", "resources/productThumbnails/help1.png",
                    "resources/productThumbnails/sub/9.png", "resources/downloadedData/notes.txt",
                    "resources/managers/assignments/assignment.html", "resources/xmls/Other.xml" };
                foreach (string strFile in arrGone) Touch(objRunner, strFile);
                foreach (string strFile in arrKept) Touch(objRunner, strFile);
                // Missing items (here resources/ClassicReader is made, resources/xulrunner is not) never stop the rest.
                Directory.Delete(objRunner.PathOf("resources/ClassicReader"), true);

                // The runner's folder name is the tool's only argument, and a 0 result is expected
                // even though resources/ClassicReader was just removed.
                Assert.Equal(0, ToolRunner.Run("ContentDeleter.exe", objRunner.strFolderName));

                foreach (string strFile in arrGone) Assert.False(File.Exists(objRunner.PathOf(strFile)), strFile);
                foreach (string strFile in arrKept) Assert.True(File.Exists(objRunner.PathOf(strFile)), strFile);
                // The emptied content and mbCnt folders must be gone too, while downloadedData
                // itself stays because notes.txt in it is kept.
                Assert.False(Directory.Exists(objRunner.PathOf("resources/downloadedData/content")));
                Assert.False(Directory.Exists(objRunner.PathOf("resources/mbCnt")));
            }
        }

        [Fact]
        public void WithoutArgumentExitsQuietly()
        {
            Assert.Equal(0, ToolRunner.Run("ContentDeleter.exe"));
        }
    }
}
