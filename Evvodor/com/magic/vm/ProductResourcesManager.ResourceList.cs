/*
 * Turns a dynamic list of recorded-audio entries from the server into ProductResource items keyed
 * by their download path, each given a local file path under the product's session data folder.
 * Entries whose local path resolves outside that folder are dropped. Either way, the method then
 * asks ServiceManager for the product's submit-to-teacher info.
 */
using System;
using System.Windows.Forms;
using evranex.com.magic.model;
using System.Windows;
using Microsoft.Win32;
using evranex.com.magic.config;
using System.Collections.Generic;

using evranex.com.magic.vo;
using System.IO;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        private void CreateProductResourceList(dynamic dynObj)
        {
            // On empty input the existing list is left as it is and only the service request is
            // made.
            if (dynObj.Count == 0 || dynObj.Count == null)
            {
                ServiceManager.Instance.GetProductResourcesSubmitToTeacherInfo(_objProductViewModel.ID, LoginVM.Instance.Token, LoginVM.Instance.UserName);
            }
            else
            {
                _objProductResourcesList.Clear();
                foreach (dynamic itmResource in dynObj)
                {
                    ProductResource objProductResource = new ProductResource();
                    objProductResource.FileDownloadPath = (itmResource.audioPath).ToString().Trim();
                    objProductResource.FileCheckSum = (itmResource.checksum).ToString().Trim();
                    objProductResource.ObjectID = (itmResource.object_id).ToString().Trim();
                    objProductResource.PageTitle = (itmResource.page_title).ToString().Trim();
                    objProductResource.ProductID = (itmResource.product_id).ToString().Trim();
                    objProductResource.UserID = (itmResource.userName).ToString().Trim();
                    string strPath = Path.GetFileName(itmResource.audioPath.ToString());
                    // Cuts everything after the ".wav" extension, so "rec1.wav?t=5" becomes
                    // "rec1.wav".
                    strPath = strPath.Substring(0, strPath.IndexOf(".wav") + 4);
                    string strLocalPath = Config.ProductSessionDataPath + itmResource.product_id.ToString() + "\\UserData\\" + itmResource.userName.ToString() + "\\AudioRecordings\\" + strPath;
                    // A product id or user name holding ".." could resolve outside the session
                    // folder, so such entries are skipped.
                    if (!IsPathInsideFolder(Config.ProductSessionDataPath, strLocalPath))
                    {
                        continue;
                    }
                    objProductResource.FileLocalPath = strLocalPath;
                    // The key is the untrimmed audioPath, while FileDownloadPath holds the trimmed
                    // one.
                    _objProductResourcesList.Add(new KeyValuePair<string, ProductResource>(itmResource.audioPath.ToString(), objProductResource));
                }
                ServiceManager.Instance.GetProductResourcesSubmitToTeacherInfo(_objProductViewModel.ID, LoginVM.Instance.Token, LoginVM.Instance.UserName);
            }
        }

        private static bool IsPathInsideFolder(string basePath, string candidatePath)
        {
            try
            {
                // An empty base resolves to the current directory.
                string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
                // The trailing separator stops "C:\Data" from matching "C:\DataOther\x".
                if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fullBase += Path.DirectorySeparatorChar;
                }
                string fullCandidate = Path.GetFullPath(candidatePath);
                return fullCandidate.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that cannot be resolved counts as outside the folder.
                return false;
            }
        }
    }
}
