/*
 * Holds the URL, parameters and content type for one REST call.
 */
namespace evranex.com.magic.vo.backgroundTasks
{
    public class AccessRestServiceVO
    {
        public string URL;
        public string Params;
        public string ContentType;
    }
}
