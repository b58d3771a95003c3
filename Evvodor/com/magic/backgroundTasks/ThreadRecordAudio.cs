/*
 * Drives a recording indicator and timer on RecordAudioVM.Instance from an endless loop, flipping
 * Recording and advancing TimeElapsedInRecording every half second.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using evranex.Properties;
using evranex.com.magic.vm;
using evranex.com.magic.events;

namespace evranex.com.magic.backgroundTasks
{
    class ThreadRecordAudio
    {
        #region Singleton
        ThreadRecordAudio _objInstance;
        public ThreadRecordAudio Instabce
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new ThreadRecordAudio();
                }
                return _objInstance;
            }
        }
        #endregion

        public void Recording()
        {
            int iTime = 0;
            while (true)
            {
                if (RecordAudioVM.Instance.Recording)
                {
                    RecordAudioVM.Instance.Recording = false;
                }
                else
                {
                    RecordAudioVM.Instance.Recording = true;
                }
                Thread.Sleep(500);
                // TimeElapsedInRecording gets iTime before the increment, so pass k stores k-1; it
                // reaches 600 on pass 601, about 300.5 seconds in, and OnStopRecordingAudio(true)
                // is then called while the loop keeps running.
                RecordAudioVM.Instance.TimeElapsedInRecording = iTime++;
                if (RecordAudioVM.Instance.TimeElapsedInRecording == 600)
                {
                    RecordAudioVM.Instance.OnStopRecordingAudio(true);
                }
            }
        }
    }
}
