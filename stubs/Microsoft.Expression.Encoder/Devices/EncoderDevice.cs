// Stand-in for the Expression Encoder SDK's EncoderDevice: a capture device, shown by Name.
namespace Microsoft.Expression.Encoder.Devices
{
    public class EncoderDevice
    {
        internal EncoderDevice(string strName)
        {
            Name = strName;
        }

        public string Name { get; private set; }
    }
}
