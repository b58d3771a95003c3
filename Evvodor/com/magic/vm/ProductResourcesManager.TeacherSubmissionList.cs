/*
 * Turns a list of teacher submission records into download entries and then starts the download.
 * Each record becomes a ProductResource that holds its remote audio path, checksum and ids. Its
 * local path is built under the session data path as the product folder, then UserData, then the
 * user folder, then AudioRecordings, then the file name. Records whose names would not form a
 * single path level are dropped. When records are present, the shared
 * _objProductResourcesTeacherSubmissionList is cleared and refilled before DownloadResources runs.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using evranex.com.magic.config;

using evranex.com.magic.vo;

using System.Windows.Threading;




namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        private void CreateProductResourceTeacherSubmissionList(dynamic dynObj)
        {
            // With no records the list is not cleared, and downloading still goes ahead.
            if (dynObj.Count == 0 || dynObj.Count == null)
            {
                DownloadResources();
                return;
            }
            this._objProductResourcesTeacherSubmissionList.Clear();

            foreach (dynamic dynArrayItems in dynObj)
            {
                ProductResource objProductResource = new ProductResource();

                objProductResource.FileDownloadPath = dynArrayItems.audioPath.ToString().Trim();

                objProductResource.FileCheckSum = dynArrayItems.checksum.ToString().Trim();

                objProductResource.ObjectID = dynArrayItems.object_id.ToString().Trim();

                objProductResource.HotSpotID = dynArrayItems.hotspotId.ToString().Trim();

                objProductResource.PageTitle = dynArrayItems.page_title.ToString().Trim();

                objProductResource.ProductID = dynArrayItems.product_id.ToString().Trim();

                objProductResource.UserID = dynArrayItems.userName.ToString().Trim();

                objProductResource.Status = dynArrayItems.status.ToString().Trim();

              
                string audioPathFileNameExt = System.IO.Path.GetFileName(dynArrayItems.audioPath.ToString());
                Int32 indexOfExtension = audioPathFileNameExt.IndexOf(System.IO.Path.GetExtension(dynArrayItems.audioPath.ToString().Trim())); //get the index of the extension
                // Keeps the file name up to the dot plus three characters. For example, "rec.wav"
                // gives an extension index of 3, so Substring(0, 7) returns "rec.wav".
                audioPathFileNameExt = audioPathFileNameExt.Substring(0, indexOfExtension + 4);

                string productFolderName = dynArrayItems.product_id.ToString();
                string userFolderName = dynArrayItems.userName.ToString();
                // A skipped record is never added, so DownloadResources does not see it.
                if (!IsSinglePathSegment(productFolderName) || !IsSinglePathSegment(userFolderName) || !IsSinglePathSegment(audioPathFileNameExt))
                {
                    continue;
                }

                objProductResource.FileLocalPath = Config.ProductSessionDataPath + productFolderName + "\\UserData\\" + userFolderName + "\\AudioRecordings\\" + audioPathFileNameExt;

                // The key is the untrimmed audioPath, while FileDownloadPath holds the trimmed
                // value.
                _objProductResourcesTeacherSubmissionList.Add(new KeyValuePair<string, ProductResource>(dynArrayItems.audioPath.ToString(), objProductResource));
                
            }
            DownloadResources();
             
        }

        private static bool IsSinglePathSegment(string name)
        {
            // GetInvalidFileNameChars includes the directory separator, so "a\b" is rejected along
            // with "." and "..".
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

    }
}
