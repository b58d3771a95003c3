/*
 * Handles JSON requests for product resources and audio playback. Each request carries a response
 * function name, stored in a manager field before SendProductResourcesData runs. Failures in the
 * two data requests are logged, not rethrown.
 */
using System;
using evranex.com.magic.model;
using evranex.com.utils;
using evranex.com.magic.config;
using Newtonsoft.Json;
using System.Windows;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        public void GetProductResourcesData(string strData)
        {
            try
            {
                // A missing responseFunction makes ToString throw, so nothing is sent and the
                // error is only logged.
                dynamic dynamicData = JsonConvert.DeserializeObject(strData);
                ProductResourcesDataResponseMethod = dynamicData.responseFunction.ToString();

                SendProductResourcesData();
            }
            catch (Exception ex)
            {
                //Write error to log file.
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : GetProductResourcesData() " + ex.Message, ex.StackTrace, Config.WriteLog);

            }

        }

        public void GetResourceTypeData(string strData)
        {
            try
            {
                dynamic dynamicData = JsonConvert.DeserializeObject(strData);
                string strResourceType = dynamicData.resourceType;
                // A missing resourceType leaves this null, so Equals throws and the error is
                // logged; values other than "1" or "2" change no field but still send.
                if (strResourceType.Equals("1"))
                {
                    ProductResourcesDataResponseMethod = dynamicData.responseFunction.ToString();
                }
                else if (strResourceType.Equals("2"))
                {
                    ProductResourcesTeacherSubmissionDataResponseMethod = dynamicData.responseFunction.ToString();
                }
                SendProductResourcesData();
            }
            catch (Exception ex)
            {
                //Write error to log file.
                HandleException.ExceptionLogging(Config.LogFile, "ProductResourcesManager : GetProductResourcesData() " + ex.Message, ex.StackTrace, Config.WriteLog);

            }

        }

        public void PlayPauseReplayStopAudio(string strData)
        {
            dynamic dynamicData = JsonConvert.DeserializeObject(strData);
            _iPlayAudioResourceType = dynamicData.resourceType;
            PlayPauseAudio(dynamicData.file.Value.Replace("file:///",""), dynamicData.action.Value, dynamicData.responseFunction.Value);

        }

    }
}
