/*
 * Wraps a product in a view model and immediately marks it as fully downloaded, extracted and not
 * archivable.
 */
using System.Windows;
using System.Windows.Controls;
using evranex.Properties;
using evranex.com.magic.vo;
using evranex.com.magic.vo.backgroundTasks;
using evranex.com.magic.events;
using evranex.com.magic.model;
using evranex.com.magic.backgroundTasks;
using evranex.com.magic.config;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    public class ExternalResourceProductViewModel : ProductViewModel
    {
        public ExternalResourceProductViewModel(Product objProduct) : base(objProduct)
        {
            // The base constructor has already run with the product's earlier values, because
            // these assignments come after it.
            objProduct.IsProductExtracted = true;
            objProduct.IsArchivable = false;
            objProduct.DownloadedPercentage = 100;
            // Equal sizes of 1 make the download read as complete, one of one, matching 100
            // percent.
            objProduct.DownloadedSize = 1;
            objProduct.TotalSize = 1;
            objProduct.IsDownloaded = true;
            objProduct.IsDownloading = false;
        }
    }
}
