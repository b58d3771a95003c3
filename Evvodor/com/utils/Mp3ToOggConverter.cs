/*
 * Converts an MP3 file to Ogg Vorbis by running ffmpeg.exe from the configured converter
 * directory. The call blocks until the process exits, and the process is released even if starting
 * it throws.
 */
using System;
using System.IO;
using System.Diagnostics;
using evranex.com.magic.config;

namespace evranex.com.utils { 

    public class Mp3ToOggConverter
    {

        public static void Convert(string strMp3FilePath, string strOggFilePath)
        {
            // Both paths are quoted so spaces survive. For example, Convert("a b.mp3", "c.ogg")
            // passes -i "a b.mp3" -acodec libvorbis "c.ogg".
            string strParams = string.Format("-i \"{0}\" -acodec libvorbis \"{1}\"", strMp3FilePath, strOggFilePath);
            // When the setting is null the directory becomes empty, so Path.Combine yields a bare
            // "ffmpeg.exe" and the working directory falls back to the current one.
            string strConverterDirectory = Config.AudioConverterContainerDirectory ?? string.Empty;
            System.Diagnostics.Process proc = null;
            try
            {
                ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(Path.Combine(strConverterDirectory, "ffmpeg.exe"), strParams);
                psi.WorkingDirectory = strConverterDirectory;
                // UseShellExecute must be false here, because with it set CreateNoWindow is not
                // honoured and no hidden console is guaranteed.
                psi.UseShellExecute = false;  
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                proc = new System.Diagnostics.Process();
                proc.StartInfo = psi;
                proc.Start();
                // The caller's thread waits for ffmpeg to finish, so the output file is complete
                // once Convert returns.
                proc.WaitForExit();
            }
            finally
            {
                if (proc != null)
                {
                    proc.Close();
                    proc.Dispose();
                }
            }
        }
    }
}
