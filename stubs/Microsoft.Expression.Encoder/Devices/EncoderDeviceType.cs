// Stand-in for the Expression Encoder SDK's EncoderDeviceType: the kind of capture device.
namespace Microsoft.Expression.Encoder.Devices
{
    public enum EncoderDeviceType
    {
        Video,
        Audio
    }
}
