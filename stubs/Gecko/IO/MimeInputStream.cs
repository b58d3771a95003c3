// Stand-in for GeckoFx's MimeInputStream (namespace Gecko.IO): the headers or body of a request
// passed to GeckoWebBrowser.Navigate. The stand-in sends no request, so it keeps nothing.
namespace Gecko.IO
{
    public class MimeInputStream
    {
        private MimeInputStream()
        {
        }

        public static MimeInputStream Create()
        {
            return new MimeInputStream();
        }

        public bool AddContentLength { get; set; }

        public void AddHeader(string strName, string strValue)
        {
        }

        public void SetData(string strData)
        {
        }
    }
}
