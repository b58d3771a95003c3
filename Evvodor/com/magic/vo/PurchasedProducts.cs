/*
 * Holds only the id of one purchased product.
 */
namespace evranex.com.magic.vo
{
    public class PurchasedProducts
    {
        string _strID;
        public string ID 
        {
          get { return _strID; }
          set { _strID = value; }
        }
    }
}
