/*
 * Records a downloadable resource tied to a product hotspot. Its local and download paths,
 * checksum, status and dirty flag are all held as strings.
 */
namespace evranex.com.magic.vo
{
    public class ProductResource
    {
        public string UserID;
        public string ProductID;
        public string ObjectID;
        public string HotSpotID;
        public string TransactionID;
        public string PageTitle;
        public string FileDownloadPath;
        public string FileLocalPath;
        public string FileCheckSum;
        public string ActionType;
        public string ResourceType;
        public string Status;
        public string IsDirty;
    }
}
