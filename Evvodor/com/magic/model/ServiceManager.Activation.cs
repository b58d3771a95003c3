using System;
using System.Text;

namespace evranex.com.magic.model
{
	public partial class ServiceManager
	{
		  private string ParseProductActivationResponse(dynamic dynObj)
		  {
		    dynObj = dynObj.licensingSrvRes;
		    // Empty when licensingSrvRes or the ids are missing.
		    string str1 = "";
		    if (dynObj != null)
		    {
		      int i = 0;
		      int.TryParse(dynObj.code.ToString(), out i);
		      if (200 != i)
		      {
		        // Failures become negative so callers can tell them from ids: 404 gives "-404". An
		        // unparsable code stays 0.
		        if (0 < i) {
		          i *= -1;
		        }
		        str1 = i.ToString();
		      }
		      else if (200 == i)
		      {
		        if (true == (dynObj.productsIds != null && dynObj.productsIds.listProductId != null))
		        {
		          dynamic obj2 = dynObj.productsIds.listProductId;
		          // One id arrives as an Integer token; otherwise the ids are joined, e.g. [3,7]
		          // gives "3,7".
		          if (true == (obj2.Type.ToString() == "Integer"))
		          {
		            str1 = ((string)dynObj.productsIds.listProductId);
		          }
		          else
		          {
		            StringBuilder str2 = new StringBuilder();
		            foreach (dynamic localObject1 in dynObj.productsIds.listProductId)
		            {
		              dynamic localObject2 = localObject1;
		              if (str2.ToString() == string.Empty) {
		                str2.Append(localObject2);
		              } else {
		                str2.Append(",");
		                str2.Append(localObject2);
		              }
		            }
		            str1 = str2.ToString();
		          }
		        }
		      }
		    }
		    return str1;
		  }
	}
}
