using System;
using evranex.com.magic.events;
using Newtonsoft.Json;
using WMPLib;

namespace evranex.com.magic.vm 
{
	public partial class ProductResourcesManager 
	{
        public void FindAudioDuration(string strData)
        {
            int intTime = 0;
            WindowsMediaPlayer playerMedia = null;

            IWMPMedia media = null;


            bool blnChangePathStatus = true;

            dynamic dynData = null;
            string strPath = string.Empty;

            try
            {
                dynData = JsonConvert.DeserializeObject(strData);
                string strResponseFunction = dynData.responseFunction;

                // The file URL prefix is stripped so the media player gets a plain local path.
                strPath = dynData.file.Value.Replace("file:///","");

                playerMedia = new WindowsMediaPlayer();
                media = playerMedia.newMedia(strPath);
                // durationString comes back as minutes and seconds, e.g. "03:25", which gives 3 *
                // 60 + 25 = 205 seconds.
                string[] strMediaPlay = media.durationString.ToString().Split(':');
                intTime = Convert.ToInt32(strMediaPlay[0]) * 60;
                intTime += Convert.ToInt32(strMediaPlay[1]);
            }
            catch (Exception)
            {
                // Any failure, from bad JSON to an unreadable file, is answered with the 404
                // result.
                blnChangePathStatus = false;
            }
            finally
            {
                // The handler is copied to a local so that a subscriber removed in between cannot
                // leave a null delegate to be called.
                EventHandler<ProductResourceEventArgs> handler = InvokeReaderMethodWithProductResourceData;
                if (handler != null)
                {
                    ProductResourceEventArgs e = new ProductResourceEventArgs();
                    // A zero length is still reported as success, but the reply then carries no
                    // duration field.
                    if (blnChangePathStatus && intTime == 0)
                    {
                        e.Data = "{\"object\":{\"code\":200,\"diagMessage\":\"Success\"}}";
                        dynamic dynDatatt = JsonConvert.DeserializeObject(e.Data);
                    }
                    else if (blnChangePathStatus)
                    {
                        e.Data = "{\"object\":{\"code\":200,\"diagMessage\":\"Success\",\"duration\":\"" + intTime.ToString() + "\"}}";
                        dynamic dynDatatt = JsonConvert.DeserializeObject(e.Data);
                        
                    }
                    else
                    {
                        e.Data = "{\"object\":{\"code\":404,\"diagMessage\":\"Failure\"}}";
                    }

                    e.ResponseFunction = dynData != null ? dynData.responseFunction : null;
                    handler(this, e); 

                    strPath = "";
                    dynData = null;
                }
            }
        }
    }
}
