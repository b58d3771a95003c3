/*
 * Deletes cached content and per-user files that sit in a company-named folder under the shared
 * documents directory, using the folder name passed as the first argument. Each target is removed
 * inside its own try block, so a missing or locked item only skips that one step and the later
 * deletions still run. The outer try covers the case where no argument is given, and the program
 * exits silently without deleting anything.
 */
using System;
using System.IO;

namespace ContentDeleter
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // With no arguments this throws, the outer catch swallows it, and nothing is
                // deleted; an argument of "Demo" gives the path CommonDocuments\Demo.
                string company = args[0];
                string filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + company;

                // Delete help Log data
                try
                {
                    // File.Delete does nothing when the file is absent, but it throws when the
                    // folder itself is absent, which the empty catch absorbs.
                    File.Delete(filepath + "\\log.txt");
                }
                catch { }

                // Delete Thumbnails
                try
                {
                    string thumbnailsPath = filepath + "/resources/productThumbnails";
                    DirectoryInfo thumbnailsDirInfo = new DirectoryInfo(thumbnailsPath);
                    // Only files directly in this folder are checked; subfolders and their
                    // contents stay.
                    foreach (FileInfo file in thumbnailsDirInfo.GetFiles())
                    {
                        // Files whose name contains "help" are kept, so "help_icon.png" survives
                        // while "p1.png" is deleted.
                        if (file.Name.IndexOf("help") == -1)
                        {
                            file.Delete();
                        }
                    }
                }
                catch { }


                // Delete Downloaded Data
                try
                {
                    string downloadedPath = filepath + "/resources/downloadedData";
                    DirectoryInfo downDirInfo = new DirectoryInfo(downloadedPath);

                    // The loop below removes only subdirectories, so this launcher page is the one
                    // top-level file deleted here; other top-level files remain.
                    FileInfo launcherFile = new FileInfo(downloadedPath + "\\launcher.html");
                    if (launcherFile.Exists)
                    {
                        launcherFile.Delete();
                    }

                    // If the folder is missing, GetDirectories throws and the catch skips the
                    // loop, after the launcher delete has already been tried.
                    foreach (DirectoryInfo dir in downDirInfo.GetDirectories())
                    {
                        dir.Delete(true);
                    }
                }
                catch { }
                // Delete Assessment Stuff
                try
                {
                    File.Delete(filepath + "/resources/managers/assignments/launcher.html");
                }
                catch
                { }
                // Delete AttachmentFiles.
                try
                {
                    // Passing true deletes the folder with everything inside it; a missing folder
                    // throws and is ignored.
                    Directory.Delete(filepath + "/resources/attachmentData", true);
                }
                catch
                { }
                // Delete Classic Reader.
                try
                {
                    Directory.Delete(filepath + "/resources/ClassicReader", true);
                }
                catch
                { }
                // Delete MBC Files
                try
                {
                    Directory.Delete(filepath + "/resources/mbCnt", true);
                }
                catch
                { }
                // Delete Admin Summary LMS Config Data.
                try
                {
                    File.Delete(filepath + "/resources/xmls/Config.xml");
                }
                catch { }


                // Delete some Garbage Files
                try
                {
                    // These paths use backslashes where earlier ones use forward slashes; Windows
                    // accepts both as separators.
                    File.Delete(filepath + "\\resources\\PersistentLogIn.xml");
                }
                catch { }
                try
                {
                    File.Delete(filepath + "\\resources\\ProfileImage.png");
                }
                catch { }
                try
                {
                    Directory.Delete(filepath + "\\resources\\TeacherProfileImage", true);
                }
                catch { }

                // Removing Filter File
                try
                {
                    File.Delete(filepath + "\\resources\\FilterInfo.dat");
                }
                catch { }

                
            }
            catch { }

        }
    }
}
