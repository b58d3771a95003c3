/*
 * After a product archive is unzipped, this produces an encrypted OGG copy of an audio product
 * next to its encrypted MP3. The MP3 is decrypted to a temporary file and, only if no decoded OGG
 * already exists, converted to OGG, encrypted under the product key, and both plain temporary
 * files are deleted before the base completion runs.
 */
using System;
using evranex.com.magic.vo;
using System.Text;
using evranex.com.utils;
using evranex.com.magic.vm;
using System.Windows;
using System.Windows.Threading;
using evranex.com.magic.config;
using evranex.com.magic.vm.externalComponents;
using evranex.com.magic.vm.Analytics;
using evranex.com.magic.enums;
using System.IO;


namespace evranex.com.magic.vm
{
    public class AudioProductViewModel : ProductViewModel
    {


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="objProduct"></param>
        public AudioProductViewModel(Product objProduct)
            : base(objProduct)
        {

        }

        /// <summary>
        /// Function override to perform product type specific tasks when the Product Download is complete
        /// </summary>
        protected override void OnUnzipComplete()
        {
            // Every path shares the prefix ProductLocalFilePath + ID + "\" + ID; for ID 42 the
            // temporaries are 42\42_decoded.mp3 and 42\42_decoded.ogg, while the encrypted names
            // take their extension from CommonUtil.ConcatenateString.
            StringBuilder sbFilePath = new StringBuilder();
            sbFilePath.Append(Config.ProductLocalFilePath);
            sbFilePath.Append(ID);
            sbFilePath.Append("\\");
            sbFilePath.Append(ID);
            string encryptedName = sbFilePath.ToString() + (CommonUtil.ConcatenateString(".", "mp3"));
            string decryptedMp3 = sbFilePath.ToString() + "_decoded.mp3";
            string decodedOgg = sbFilePath.ToString() + "_decoded.ogg";
            string encryptedOgg = sbFilePath.ToString() + (CommonUtil.ConcatenateString(".", "ogg"));

            // Any exception from decryption is caught and discarded, and the conversion below
            // still runs.
            try
            {
                SecurityVM.Instance.ContentSecurer.DeccryptFile(encryptedName, decryptedMp3, Key);
            }
            catch
            {
                
            }

            if (!File.Exists(decodedOgg))
            {
                Mp3ToOggConverter.Convert(decryptedMp3, decodedOgg);

                try
                {
    
                    SecurityVM.Instance.ContentSecurer.EncryptFile(decodedOgg, encryptedOgg, Key);
                    
                }
                catch
                {
                    
                }

                // Both unencrypted intermediates are removed, leaving the encrypted .mp3 and .ogg
                // in the product folder.
                File.Delete(decryptedMp3);
                File.Delete(decodedOgg);
            }
            // Base completion runs only after the OGG work above has finished.
            base.OnUnzipComplete();
        }
    }
}
