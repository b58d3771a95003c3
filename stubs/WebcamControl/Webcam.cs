// Stand-in for WebcamControl's Webcam, a WPF control that previews and records from the
// selected video and audio devices. There is no device here: the control draws nothing, and
// its capture and recording calls do nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Expression.Encoder.Devices;

namespace WebcamControl
{
    public class Webcam : Control, IDisposable
    {
        public static readonly DependencyProperty VideoDeviceProperty =
            DependencyProperty.Register("VideoDevice", typeof(EncoderDevice), typeof(Webcam));

        public static readonly DependencyProperty AudioDeviceProperty =
            DependencyProperty.Register("AudioDevice", typeof(EncoderDevice), typeof(Webcam));

        public string VideoDirectory { get; set; }

        public string ImageDirectory { get; set; }

        public int FrameRate { get; set; }

        public System.Drawing.Size FrameSize { get; set; }

        public void StartCapture()
        {
        }

        public void StopCapture()
        {
        }

        public void StartRecording()
        {
        }

        public void StopRecording()
        {
        }

        public void Dispose()
        {
        }
    }
}
