/*
 * Records microphone audio to a WAV file, plays recorded or attached audio, and drives the
 * bindable flags that switch between the recorder and player panels. Recording runs
 * OnStartRecordingAudio, then NAudio DataAvailable callbacks that append to the writer, then
 * OnStopRecordingAudio, whose StopRecording call raises RecordingStopped, which reruns the stop
 * path and disposes the device and the writer. Playback goes through PlayAudio on the application
 * dispatcher, and MediaEnded leads to OnPlayComplete. Remote attachments are cached in the user's
 * folder: they are downloaded first when absent and played once DownloadCompleted fires.
 * _strAudioFile is shared by all three paths and is the path that OnAttachAudio hands to
 * subscribers.
 */
#region USINGS

using evranex.com.magic.enums;

using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Media;

using MvvmFoundation.Wpf;

using NAudio.Wave;

using evranex.com.magic.config;
using evranex.com.utils;
using System.Windows;
using evranex.com.magic.vo;
using evranex.com.magic.events;
using evranex.com.magic.backgroundTasks;
using System.Windows.Threading;
using Ionic.Zip;
#endregion

namespace evranex.com.magic.vm
{
    public class RecordAudioVM : ObservableObject
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Per-user folder: Config.AttachmentsFolder followed directly by the login name, with no
        /// separator added. It is set when recording starts or when a remote attachment is
        /// resolved.
        /// </summary>
        private string _strUserDirectory = string.Empty;

        /// <summary>
        /// Full path of the current audio file, either the new recording or the local copy of a
        /// remote attachment. A "play" action in PlayAudio opens this path, and OnAttachAudio
        /// reports it.
        /// </summary>
        private string _strAudioFile = string.Empty;

        /// <summary>
        /// One client is reused for every download. StartDownload attaches the handlers and
        /// DownloadCompleted detaches them, so successive downloads that each complete do not stack
        /// handlers.
        /// </summary>
        private DownloadFileAsyncExtended _objDownloadClient = new DownloadFileAsyncExtended();

        /// <summary>
        /// Backing field for the lazily created shared instance; the public constructor still
        /// allows other instances.
        /// </summary>
        private static RecordAudioVM _objInstance;

        /// <summary>
        /// Capture device for the recording in progress. waveSource_RecordingStopped disposes it
        /// and sets it to null.
        /// </summary>
        private WaveIn _objWaveInSource;

        /// <summary>
        /// Writer for the open recording. It is disposed and nulled with the device, so null means
        /// no file is being written.
        /// </summary>
        private WaveFileWriter _objWaveFile;

        /// <summary>
        /// Helper thread that runs ThreadRecordAudio.Recording while capture is active; it is kept
        /// so StopAudioRecordingThread can abort it.
        /// </summary>
        private Thread _objThread;

        #endregion

        #region PUBLIC VARIABLES

        public event EventHandler<AttachAudioEventArgs> AttachAudio;

        /// <summary>
        /// Assignment id received from ShowRecorder. It follows the "ASGN-" prefix in new recording
        /// file names.
        /// </summary>
        private string _strAssignemtnID = string.Empty;

        /// <summary>
        /// True while an already attached file is playing. While it is true, stop, pause and end of
        /// playback leave AttachAudioEnability false.
        /// </summary>
        private bool _bAttachedAudio = false;

        /// <summary>
        /// A new player is created for each fresh play. Replay, pause and stop act on the existing
        /// instance, so they need an earlier play.
        /// </summary>
        private MediaPlayer _objMediaPlayer;

        public static RecordAudioVM Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new RecordAudioVM();
                }
                return _objInstance;
            }
        }

        /// <summary>
        /// Name of the current audio action: "record", "play", "replay", "pause", or empty when
        /// idle.
        /// </summary>
        string _strCurrentProcess = string.Empty;
        public string CurrentProcess
        {
            get { return _strCurrentProcess; }
            set
            {
                _strCurrentProcess = value; RaisePropertyChanged("CurrentProcess");
            }
        }

        private int _iTimeElapsedInRecording = 0;
        public int TimeElapsedInRecording
        {
            get
            {
                return _iTimeElapsedInRecording;
            }
            set
            {
                _iTimeElapsedInRecording = value; RaisePropertyChanged("TimeElapsedInRecording");
            }
        }

        private bool _bStartRecordingVisibility = false;
        public bool StartRecordingVisibility
        {
            get
            {
                return _bStartRecordingVisibility;
            }
            set
            {
                _bStartRecordingVisibility = value; RaisePropertyChanged("StartRecordingVisibility");
            }
        }

        private bool _bRecordAudioGridVisibility = true;
        public bool RecordAudioGridVisibility
        {
            get
            {
                return _bRecordAudioGridVisibility;
            }
            set
            {
                _bRecordAudioGridVisibility = value; RaisePropertyChanged("RecordAudioGridVisibility");
            }
        }

        private bool _bPlayAudioGridVisibility = true;
        public bool PlayAudioGridVisibility
        {
            get
            {
                return _bPlayAudioGridVisibility;
            }
            set
            {
                _bPlayAudioGridVisibility = value; RaisePropertyChanged("PlayAudioGridVisibility");
            }
        }

        private bool _bPlayAudioVisibility = true;
        public bool PlayAudioVisibility
        {
            get
            {
                return _bPlayAudioVisibility;
            }
            set
            {
                _bPlayAudioVisibility = value; RaisePropertyChanged("PlayAudioVisibility");
            }
        }

        private bool _bStopAudioVisibility = false;
        public bool StopAudioVisibility
        {
            get
            {
                return _bStopAudioVisibility;
            }
            set
            {
                _bStopAudioVisibility = value; RaisePropertyChanged("StopAudioVisibility");
            }
        }

        private bool _bAttachAudioEnability = false;
        public bool AttachAudioEnability
        {
            get
            {
                return _bAttachAudioEnability;
            }
            set
            {
                _bAttachAudioEnability = value; RaisePropertyChanged("AttachAudioEnability");
            }
        }

        private bool _bReplayAudioVisibility = false;
        public bool ReplayAudioVisibility
        {
            get
            {
                return _bReplayAudioVisibility;
            }
            set
            {
                _bReplayAudioVisibility = value; RaisePropertyChanged("ReplayAudioVisibility");
            }
        }

        /// <summary>
        /// Set to the new recording's path when recording starts; this class never reads it back.
        /// </summary>
        public string AudioFilePath { get; set; }

        private bool _bRecording = false;
        public bool Recording
        {
            get
            {
                return _bRecording;
            }
            set
            {
                _bRecording = value; RaisePropertyChanged("Recording");
            }
        }

        #endregion

        #region CONSTRUCTOR

        public RecordAudioVM()
        {

        }

        #endregion

        #region PRIVATE FUNCTIONS

        /// <summary>
        /// Writes only BytesRecorded bytes, because the buffer can be larger than the data it
        /// holds. Flushing after each chunk keeps the file on disk current. At 44,100 Hz mono and
        /// NAudio's default 16 bits, that is 88,200 bytes per second. The null check skips any
        /// callback that arrives after the writer has been disposed.
        /// </summary>
        private void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (_objWaveFile != null)
            {
                _objWaveFile.Write(e.Buffer, 0, e.BytesRecorded);
                _objWaveFile.Flush();
            }
        }

        /// <summary>
        /// Runs the stop path first so the flags switch to the player, then disposes the device and
        /// the writer. Disposing the writer finalises the WAV file.
        /// </summary>
        private void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            OnStopRecordingAudio();

            if (_objWaveInSource != null)
            {
                _objWaveInSource.Dispose();
                _objWaveInSource = null;
            }

            if (_objWaveFile != null)
            {
                _objWaveFile.Dispose();
                _objWaveFile = null;
            }
        }

        /// <summary>
        /// Starts a new thread on each call and stores it in _objThread. A ThreadStateException
        /// from Start is swallowed.
        /// </summary>
        private void StartAudioRecordingThread()
        {
            ThreadRecordAudio objRecord = new ThreadRecordAudio();
            _objThread = new Thread(new System.Threading.ThreadStart(objRecord.Recording));
            try
            {
                _objThread.Start();
            }
            catch (ThreadStateException) { }
        }

        /// <summary>
        /// Aborts the helper thread and clears the field. Any exception raised here is ignored, and
        /// in that case the field stays set.
        /// </summary>
        private void StopAudioRecordingThread()
        {
            try
            {
                if (_objThread != null)
                {
                    _objThread.Abort(); _objThread = null;
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Handler for the end of playback. It shows Replay, hides Stop, and re-enables Attach
        /// unless an attached file was playing. It then stops the player so that the next replay
        /// starts from the beginning.
        /// </summary>
        void OnPlayComplete()
        {
            PlayAudioVisibility = false;
            ReplayAudioVisibility = true;
            StopAudioVisibility = false;

            if (!_bAttachedAudio)
            {
                AttachAudioEnability = true;
            }

            PlayAudio("stop".ToLower());
        }

        /// <summary>
        /// Runs the action synchronously on the application dispatcher, because a MediaPlayer
        /// belongs to the thread that created it. This lets download and media callbacks from other
        /// threads drive playback. Action names not listed in the switch do nothing.
        /// </summary>
        private void PlayAudio(string strAction)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                  delegate
                  {
                      switch (strAction.ToLower())
                      {
                          // Opens _strAudioFile in a fresh player and subscribes to its end event.
                          case "play":
                              CurrentProcess = strAction.ToLower();
                              _objMediaPlayer = new MediaPlayer();

                              _objMediaPlayer.Open(new Uri(_strAudioFile));
                              _objMediaPlayer.Play();
                              _objMediaPlayer.MediaEnded += new EventHandler(background_MediaEnded);
                              break;
                          // Reuses the existing player. After Stop it starts from the beginning;
                          // after Pause it resumes where it left off.
                          case "replay":
                              CurrentProcess = strAction.ToLower();
                              _objMediaPlayer.Play();
                              _objMediaPlayer.MediaEnded += new EventHandler(background_MediaEnded);
                              break;
                          case "pause":
                              CurrentProcess = strAction.ToLower();
                              _objMediaPlayer.Pause();
                              break;
                          // Stopping clears CurrentProcess but keeps the player for a later
                          // replay.
                          case "stop":
                              _objMediaPlayer.Stop();
                              CurrentProcess = string.Empty;
                              break;
                      }
                  }));
            
        }

        void background_MediaEnded(object sender, EventArgs e)
        {
            OnPlayComplete();
        }

        /// <summary>
        /// Attaches the progress and completion handlers, makes sure the user folder exists, and
        /// starts an asynchronous download into that folder under the remote file's name. The
        /// DownloadParams object carries the URI, target path and name as the user token that both
        /// handlers receive. If the download fails to start, the error is logged and playback never
        /// begins.
        /// </summary>
        private void StartDownload(string strServerPath, string strAudioFileName)
        {
            try
            {
                _objDownloadClient.DownloadProgressChanged += DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted += DownloadCompleted;

                _objDownloadClient.ProgressUpdateFrequency = DownloadFileAsyncExtended.UpdateFrequency.Normal;

                if (!Directory.Exists(_strUserDirectory))
                {
                    evranex.com.utils.CommonUtil.createDirectory(_strUserDirectory);
                }

                _strAudioFile = _strUserDirectory + "\\" + strAudioFileName;

                DownloadParams objDownload = new DownloadParams();
                objDownload.Uri = new Uri(strServerPath);
                objDownload.Path = _strAudioFile;
                objDownload.ExtraInfo = strAudioFileName;

                _objDownloadClient.DowloadFileAsync(strServerPath, _strAudioFile, objDownload, false);
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "StartDownload() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Copies the byte counts onto the token; nothing in this class reads them. A failed cast
        /// or any other error is only logged.
        /// </summary>
        private void DownloadProgressChanged(object sender, FileDownloadProgressChangedEventArgs e)
        {
            try
            {
                DownloadParams objParameter = (DownloadParams)e.userToken;

                objParameter.TotalByte = e.TotalBytesToReceive;
                objParameter.ReceivedByte = e.BytesReceived;
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "DownloadProgressChanged() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Waits 100 ms and detaches both handlers so the next StartDownload does not subscribe
        /// them twice. It then plays _strAudioFile, which StartDownload set to the downloaded path.
        /// </summary>
        void DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            DownloadParams objParameter = (DownloadParams)e.userToken;

            try
            {

                Thread.Sleep(100);

                _objDownloadClient.DownloadProgressChanged -= DownloadProgressChanged;
                _objDownloadClient.DownloadCompleted -= DownloadCompleted;

                PlayAudio("play".ToLower());
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "DownloadCompleted() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        #endregion

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Play button: shows Stop, hides Play and Replay, disables Attach while audio plays, and
        /// opens _strAudioFile in a new player.
        /// </summary>
        public void OnPlayAudio()
        {
            try
            {
                PlayAudioVisibility = false;
                ReplayAudioVisibility = false;
                StopAudioVisibility = true;
                AttachAudioEnability = false;

                PlayAudio("play".ToLower());
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnPlayAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Stop button: shows Replay and re-enables Attach unless an attached file is playing. The
        /// stopped player restarts from the beginning on replay.
        /// </summary>
        public void OnStopAudio()
        {
            try
            {
                ReplayAudioVisibility = true;
                StopAudioVisibility = false;

                if (!_bAttachedAudio)
                {
                    AttachAudioEnability = true;
                }

                PlayAudio("stop".ToLower());
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnStopAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Makes the same flag changes as OnStopAudio but pauses instead, so Replay resumes from
        /// the current position.
        /// </summary>
        public void OnPauseAudio()
        {
            try
            {
                ReplayAudioVisibility = true;
                StopAudioVisibility = false;

                if (!_bAttachedAudio)
                {
                    AttachAudioEnability = true;
                }

                PlayAudio("pause".ToLower());
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnPauseAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Resumes the existing player; an earlier play must have set _objMediaPlayer.
        /// </summary>
        public void OnReplayAudio()
        {
            try
            {
                ReplayAudioVisibility = false;
                StopAudioVisibility = true;
                AttachAudioEnability = false;

                PlayAudio("replay".ToLower());
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnReplayAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Opens WaveIn's default device at 44,100 Hz mono, creates the user folder if needed,
        /// names the file from the assignment id and login name, and starts capture into a new WAV
        /// writer. The writer must exist before StartRecording, because DataAvailable writes to it.
        /// On failure, the stop path runs to tear down, the grid shown at the moment of failure is
        /// restored, Recording is cleared, and the failure is logged.
        /// </summary>
        public void OnStartRecordingAudio()
        {
            try
            {
                CurrentProcess = "record".ToLower();

                TimeElapsedInRecording = 0;
                _objWaveInSource = new WaveIn();
                _objWaveInSource.WaveFormat = new WaveFormat(44100, 1);
                _objWaveInSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);
                _objWaveInSource.RecordingStopped += new EventHandler<StoppedEventArgs>(waveSource_RecordingStopped);

                _strUserDirectory = Config.AttachmentsFolder + LoginVM.Instance.UserName;

                if (!Directory.Exists(_strUserDirectory))
                {
                    evranex.com.utils.CommonUtil.createDirectory(_strUserDirectory);
                }

                // For example, an assignment id of 42 passes "ASGN-42", the login name and ".wav"
                // to CreateFileName.
                string strAudioFileName = CommonUtil.CreateFileName("ASGN-" + _strAssignemtnID, LoginVM.Instance.UserName, CommonUtil.ConcatenateString(".", "wav"));
                _strAudioFile = _strUserDirectory + "\\" + strAudioFileName;

                _objWaveFile = new WaveFileWriter(_strAudioFile, _objWaveInSource.WaveFormat);

                _objWaveInSource.StartRecording();
                RecordAudioGridVisibility = true;
                PlayAudioGridVisibility = false;
                StartRecordingVisibility = true;

                AudioFilePath = _strAudioFile;

                StartAudioRecordingThread();
            }
            catch (Exception ex)
            {
                // Captured before OnStopRecordingAudio, which always switches to the player grid,
                // so the grid shown when the failure happened can be restored.
                bool bTempRecordAudioGridVisibility = RecordAudioGridVisibility;
                OnStopRecordingAudio();

                if (bTempRecordAudioGridVisibility)
                {
                    RecordAudioGridVisibility = true;
                    PlayAudioGridVisibility = false;
                }
                else
                {
                    RecordAudioGridVisibility = false;
                    PlayAudioGridVisibility = true;
                }

                Recording = false;

                // A message whose first word is "BadDeviceId" means no microphone.
                if (ex.Message.Split(' ')[0].Equals("BadDeviceId"))
                {
                    CommonUtil.ShowMessage(Properties.Resources.MIC_NOT_DETECTED);
                }

                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnStartRecordingAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        public void OnStopRecordingAudio()
        {
            OnStopRecordingAudio(false);
        }

        /// <summary>
        /// Switches the panel to the player with Play shown and Attach enabled, then stops capture;
        /// the resulting RecordingStopped event disposes the device and finalises the file. If no
        /// device is open, StopRecording throws; the catch then resets the elapsed time and clears
        /// CurrentProcess, and the flag changes made earlier stay in place. When
        /// bRecordingStoppedForcefully is true, the duration-complete message is shown.
        /// </summary>
        public void OnStopRecordingAudio(bool bRecordingStoppedForcefully)
        {
            try
            {
                PlayAudioVisibility = true;
                ReplayAudioVisibility = false;
                StopAudioVisibility = false;
                _bAttachedAudio = false;

                AttachAudioEnability = true;

                StartRecordingVisibility = false;
                RecordAudioGridVisibility = false;
                PlayAudioGridVisibility = true;

                _objWaveInSource.StopRecording();

                if (bRecordingStoppedForcefully)
                {
                    CommonUtil.ShowMessage(Properties.Resources.ATTACHMENT_DURATION_COMPLETE);
                }

                CurrentProcess = string.Empty;
                // The helper thread is aborted only after capture has been asked to stop.
                StopAudioRecordingThread();
            }
            catch (Exception ex)
            {
                TimeElapsedInRecording = 0;
                CurrentProcess = string.Empty;
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnStopRecordingAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Raises AttachAudio with the current _strAudioFile; without a subscriber nothing happens.
        /// </summary>
        public void OnAttachAudio()
        {
            try
            {
                if (AttachAudio != null)
                {
                    AttachAudioEventArgs objArgs = new AttachAudioEventArgs();
                    objArgs.AudioPath = _strAudioFile;

                    AttachAudio(this, objArgs);
                }
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "OnAttachAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        public void ShowPlayer()
        {
            RecordAudioGridVisibility = false;
            PlayAudioGridVisibility = true;
        }

        /// <summary>
        /// Stores the assignment id for the next recording's file name and shows the recorder grid.
        /// </summary>
        public void ShowRecorder(string strAssignmentID)
        {
            _strAssignemtnID = strAssignmentID;
            RecordAudioGridVisibility = true;
            PlayAudioGridVisibility = false;
        }

        public void PlayAttachedAudio(string strAudioFilePath)
        {
            try
            {
                RecordAudioGridVisibility = false;
                PlayAudioGridVisibility = true;

                PlayAudioVisibility = false;
                ReplayAudioVisibility = false;
                StopAudioVisibility = true;
                AttachAudioEnability = false;
                _bAttachedAudio = true;

                if ((strAudioFilePath.Contains("http://")) || (strAudioFilePath.Contains("https://")))
                {
                    // The text after the last '/' becomes the local file name, so a URL ending in
                    // /files/clip.wav is cached as clip.wav in the user folder. Any query string
                    // stays part of the name.
                    string[] strSplitValue = strAudioFilePath.Split('/');
                    string strAudioFileName = strSplitValue[strSplitValue.Length - 1];


                    _strUserDirectory = Config.AttachmentsFolder + LoginVM.Instance.UserName;
                    _strAudioFile = _strUserDirectory + "\\" + strAudioFileName;

                    if (File.Exists(_strAudioFile))
                    {
                        CurrentProcess = "play".ToLower();
                        _objMediaPlayer = new MediaPlayer();

                        // The local copy is played; this branch runs without the dispatcher.
                        _objMediaPlayer.Open(new Uri(_strAudioFile));
                        _objMediaPlayer.Play();
                        _objMediaPlayer.MediaEnded += new EventHandler(background_MediaEnded);
                    }
                    else
                    {
                        // In this case playback starts later, from DownloadCompleted.
                        StartDownload(strAudioFilePath, strAudioFileName);
                    }
                }
                else
                {
                    CurrentProcess = "play".ToLower();
                    _objMediaPlayer = new MediaPlayer();

                    _objMediaPlayer.Open(new Uri(strAudioFilePath));
                    _objMediaPlayer.Play();
                    _objMediaPlayer.MediaEnded += new EventHandler(background_MediaEnded);
                }
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "PlayAttachedAudio() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Hides both grids and clears the attach and elapsed-time state. The player itself is not
        /// stopped here.
        /// </summary>
        public void ResetRecorderView()
        {
            try
            {
                RecordAudioGridVisibility = false;
                PlayAudioGridVisibility = false;

                PlayAudioVisibility = false;
                ReplayAudioVisibility = false;
                StopAudioVisibility = true;
                AttachAudioEnability = false;
                _bAttachedAudio = false;

                TimeElapsedInRecording = 0;

                if (_objMediaPlayer != null)
                {
                    // The removal matches because delegates with the same target and method
                    // compare equal; it removes one subscription.
                    _objMediaPlayer.MediaEnded -= new EventHandler(background_MediaEnded);
                }
            }
            catch (Exception ex)
            {
                evranex.com.utils.HandleException.ExceptionLogging(Config.LogFile, "ResetRecorderView() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }
        #endregion
    }

}
