/*
 * Reduces the licensingSrvRes part of a reply to a string: a negative error code, comma-separated
 * product IDs, or empty.
 */
using System;
using System.Text;

namespace evranex.com.magic.model
{
	public partial class ServiceManager
	{
		  private string ParseProductActivationResponse(dynamic dynObj)
		  {
		    dynObj = dynObj.licensingSrvRes;
		    // Stays empty when the block is missing or a 200 reply carries no IDs.
		    string strResult = "";
		    if (dynObj != null)
		    {
		      int iCode = 0;
		      int.TryParse(dynObj.code.ToString(), out iCode);
		      if (200 != iCode)
		      {
		        // Positive codes are negated, so 404 gives "-404"; an unparsable code stays 0 and
		        // gives "0".
		        if (0 < iCode) {
		          iCode *= -1;
		        }
		        strResult = iCode.ToString();
		      }
		      else if (200 == iCode)
		      {
		        if (true == (dynObj.productsIds != null && dynObj.productsIds.listProductId != null))
		        {
		          dynamic dynProductIds = dynObj.productsIds.listProductId;
		          // A single Integer value is cast directly; anything else is walked as a list.
		          if (true == (dynProductIds.Type.ToString() == "Integer"))
		          {
		            strResult = ((string)dynObj.productsIds.listProductId);
		          }
		          else
		          {
		            StringBuilder strbProductIDs = new StringBuilder();
		            foreach (dynamic dynProductID in dynObj.productsIds.listProductId)
		            {
		              // The empty check puts commas only between IDs, so 3 and 7 give "3,7".
		              if (strbProductIDs.ToString() == string.Empty) {
		                strbProductIDs.Append(dynProductID);
		              } else {
		                strbProductIDs.Append(",");
		                strbProductIDs.Append(dynProductID);
		              }
		            }
		            strResult = strbProductIDs.ToString();
		          }
		        }
		      }
		    }
		    return strResult;
		  }
	}
}
