// Stand-in for the Expression Encoder SDK's SystemErrorException, which the program catches when
// the webcam cannot start capturing (e.g. the device is in use). The stand-in never throws it.
using System;

namespace Microsoft.Expression.Encoder
{
    public class SystemErrorException : Exception
    {
    }
}
