// Stand-in for the Expression Encoder SDK's EncoderDevices: lists the capture devices of a kind.
// There is no real device here, so it reports one video and one audio device.
using System.Collections.ObjectModel;

namespace Microsoft.Expression.Encoder.Devices
{
    public static class EncoderDevices
    {
        public static Collection<EncoderDevice> FindDevices(EncoderDeviceType objDeviceType)
        {
            Collection<EncoderDevice> objDevices = new Collection<EncoderDevice>();
            if (objDeviceType == EncoderDeviceType.Video)
            {
                objDevices.Add(new EncoderDevice("Video capture device"));
            }
            else
            {
                objDevices.Add(new EncoderDevice("Audio capture device"));
            }
            return objDevices;
        }
    }
}
