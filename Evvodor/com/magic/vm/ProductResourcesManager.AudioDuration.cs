/*
 * Parses a JSON request, reads the named media file's length through Windows Media Player, and
 * raises InvokeReaderMethodWithProductResourceData with a JSON status string and the request's
 * responseFunction.
 */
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


            bool blnDurationRead = true;

            dynamic dynData = null;
            string strPath = string.Empty;

            try
            {
                dynData = JsonConvert.DeserializeObject(strData);
                string strResponseFunction = dynData.responseFunction;

                strPath = dynData.file.Value.Replace("file:///","");

                playerMedia = new WindowsMediaPlayer();
                media = playerMedia.newMedia(strPath);
                // The duration is parsed as minutes:seconds, so "03:25" gives 3*60+25 = 205; a
                // string with no colon throws and is reported as failure.
                string[] arrDurationParts = media.durationString.Split(':');
                intTime = Convert.ToInt32(arrDurationParts[0]) * 60;
                intTime += Convert.ToInt32(arrDurationParts[1]);
            }
            catch (Exception)
            {
                blnDurationRead = false;
            }
            finally
            {
                // The local copy keeps a concurrent unsubscribe from nulling the handler between
                // check and call.
                EventHandler<ProductResourceEventArgs> handler = InvokeReaderMethodWithProductResourceData;
                if (handler != null)
                {
                    ProductResourceEventArgs e = new ProductResourceEventArgs();
                    // Zero seconds still counts as success but omits the duration field.
                    if (blnDurationRead && intTime == 0)
                    {
                        e.Data = "{\"object\":{\"code\":200,\"diagMessage\":\"Success\"}}";
                    }
                    else if (blnDurationRead)
                    {
                        e.Data = "{\"object\":{\"code\":200,\"diagMessage\":\"Success\",\"duration\":\"" + intTime.ToString() + "\"}}";
                    }
                    else
                    {
                        // Bad JSON, a missing field or a duration that doesn't parse all end here.
                        e.Data = "{\"object\":{\"code\":404,\"diagMessage\":\"Failure\"}}";
                    }

                    // dynData stays null if deserialization threw, so no response function is
                    // sent.
                    e.ResponseFunction = dynData != null ? dynData.responseFunction : null;
                    handler(this, e); 
                }
            }
        }
    }
}
