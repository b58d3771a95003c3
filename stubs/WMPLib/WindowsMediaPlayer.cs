// Stand-in for WMPLib.WindowsMediaPlayer, the Windows Media Player object. It plays nothing;
// newMedia reads the length of a WAV file from its header.
using System;
using System.IO;
using System.Text;

namespace WMPLib
{
    public class WindowsMediaPlayer
    {
        /// <summary>
        /// Reads the WAV header of the file: the byte rate from the "fmt " chunk and the size of
        /// the "data" chunk. Throws if the file cannot be read or is not WAV.
        /// </summary>
        public IWMPMedia newMedia(string strPath)
        {
            using (BinaryReader objReader = new BinaryReader(File.OpenRead(strPath)))
            {
                if (ReadChunkID(objReader) != "RIFF")
                {
                    throw new InvalidDataException("Not a RIFF file: " + strPath);
                }
                objReader.ReadUInt32();
                if (ReadChunkID(objReader) != "WAVE")
                {
                    throw new InvalidDataException("Not a WAVE file: " + strPath);
                }

                long lngByteRate = 0;
                while (true)
                {
                    string strChunkID = ReadChunkID(objReader);
                    long lngChunkSize = objReader.ReadUInt32();
                    if (strChunkID == "data")
                    {
                        if (lngByteRate == 0)
                        {
                            throw new InvalidDataException("No format before the data: " + strPath);
                        }
                        return new WavMedia((double)lngChunkSize / lngByteRate);
                    }
                    long lngSkip = lngChunkSize + (lngChunkSize & 1);
                    if (strChunkID == "fmt ")
                    {
                        // Format tag (2 bytes), channels (2), sample rate (4), then the byte rate.
                        objReader.ReadBytes(8);
                        lngByteRate = objReader.ReadUInt32();
                        lngSkip -= 12;
                    }
                    objReader.BaseStream.Seek(lngSkip, SeekOrigin.Current);
                }
            }
        }

        private static string ReadChunkID(BinaryReader objReader)
        {
            byte[] arrBytes = objReader.ReadBytes(4);
            if (arrBytes.Length < 4)
            {
                throw new EndOfStreamException();
            }
            return Encoding.ASCII.GetString(arrBytes);
        }

        private class WavMedia : IWMPMedia
        {
            private readonly int _intSeconds;

            public WavMedia(double dblSeconds)
            {
                _intSeconds = (int)Math.Round(dblSeconds, MidpointRounding.AwayFromZero);
            }

            public string durationString
            {
                get { return string.Format("{0:00}:{1:00}", _intSeconds / 60, _intSeconds % 60); }
            }
        }
    }
}
