#region Namespaces

using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.vm;
using System.Windows.Data;
using evranex.com.magic.enums;
using evranex.com.magic.converter;
using evranex.com.utils;

#endregion Namespaces

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for RecordAudio.xaml
    /// </summary>
    public partial class RecordAudio : UserControl
    {
        #region Variables
        /// <summary>
        /// Stays null until the first Loaded. Every click handler and StopCurrentProcess
        /// dereference it, so calling them before load throws NullReferenceException.
        /// </summary>
        private RecordAudioVM _objRecordAudioVM = null;
        #endregion Variables

        #region Constructor

        #region RecordAudio
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RecordAudio()
        {
            InitializeComponent();
        } 
        #endregion RecordAudio

        #endregion Constructor

        #region Controls Events

        #region UserControl_Loaded
        /// <summary>
        /// On user control loading, load the necessary bindings in user interface.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded each time the control re-enters a visual tree, so this runs again
            // then. Each SetBinding below replaces the previous binding on the same property.
            this.DataContext = MainViewModel.Instance;
            _objRecordAudioVM = MainViewModel.Instance.RecordAudioVM;

            // One converter instance is shared by all four visibility bindings.
            BoolToVisibilityConverter objBoolToVisibility = new BoolToVisibilityConverter();

            // Each binding is built against the recorder view model, not the DataContext set
            // above.
            Binding objRecordGridVisibility = CommonUtil.GetBinding("RecordAudioGridVisibility"
                                                                  , objBoolToVisibility
                                                                  , _objRecordAudioVM
                                                                  , PropertyType.VISIBILITY);
            RecordGrid.SetBinding(Grid.VisibilityProperty, objRecordGridVisibility);

            Binding objPlayAudioGridVisibility = CommonUtil.GetBinding("PlayAudioGridVisibility"
                                                                  , objBoolToVisibility
                                                                  , _objRecordAudioVM
                                                                  , PropertyType.VISIBILITY);
            PlayGrid.SetBinding(Grid.VisibilityProperty, objPlayAudioGridVisibility);

            Binding objPlayAudioVisibility = CommonUtil.GetBinding("PlayAudioVisibility"
                                                                  , objBoolToVisibility
                                                                  , _objRecordAudioVM
                                                                  , PropertyType.VISIBILITY);
            Play.SetBinding(Button.VisibilityProperty, objPlayAudioVisibility);
            // The XAML gives Play no content, so its label comes only from this resource string.
            Play.Content = evranex.Properties.Resources.RECORDER_PLAY;

            Binding objReplayAudioVisibility = CommonUtil.GetBinding("ReplayAudioVisibility"
                                                                  , objBoolToVisibility
                                                                  , _objRecordAudioVM
                                                                  , PropertyType.VISIBILITY);
            Replay.SetBinding(Button.VisibilityProperty, objReplayAudioVisibility);

            // One Binding object serves both Attach and RecordAgain, so those two buttons are
            // always enabled and disabled together.
            Binding objAttachAudioEnability = CommonUtil.GetBinding("AttachAudioEnability"
                                                                  , null
                                                                  , _objRecordAudioVM
                                                                  , PropertyType.BOOL);
            Attach.SetBinding(Button.IsEnabledProperty, objAttachAudioEnability);
            RecordAgain.SetBinding(Button.IsEnabledProperty, objAttachAudioEnability);

            // The recording time, counted in half seconds, shown as hh : mm : ss.
            Duration.SetBinding(TextBlock.TextProperty, CommonUtil.GetBinding("TimeElapsedInRecording"
                                                                  , new AudioRecordingTimeConverter()
                                                                  , _objRecordAudioVM
                                                                  , PropertyType.STRING));
        }
        #endregion UserControl_Loaded

        #region Play_Click
        /// <summary>
        /// On play button click, play the audio recorded.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void Play_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnPlayAudio();
        }
        #endregion Play_Click

        #region Pause_Click
        /// <summary>
        /// On audio pause clicked pause the audio playing.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnPauseAudio();
        }
        #endregion Pause_Click

        #region Stop_Click
        /// <summary>
        /// On audio stop clicked stop the audio playing.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnStopAudio();
        }
        #endregion Stop_Click

        #region Attach_Click
        /// <summary>
        /// On attach audio clicked attach the recorded audio.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnAttachAudio();
        }
        #endregion Attach_Click

        #region RecordAgain_Click
        /// <summary>
        /// On record clicked start recording the audio.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void RecordAgain_Click(object sender, RoutedEventArgs e)
        {
            // Recording again uses the same entry point as the first recording.
            _objRecordAudioVM.OnStartRecordingAudio();
        }
        #endregion RecordAgain_Click

        #region BtnStopRecording_Click
        /// <summary>
        /// On stop recording clicked stop the recording of audio.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void BtnStopRecording_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnStopRecordingAudio();
        }
        #endregion BtnStopRecording_Click

        #region BtnSartRecording_Click
        /// <summary>
        /// On start recording clicked start the recording of audio.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void BtnSartRecording_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnStartRecordingAudio();
        }
        #endregion BtnSartRecording_Click

        #region Replay_Click
        /// <summary>
        /// On replay clicked replay the audio.
        /// </summary>
        /// <param name="sender">Object Sender</param>
        /// <param name="e">Routed Event</param>
        private void Replay_Click(object sender, RoutedEventArgs e)
        {
            _objRecordAudioVM.OnReplayAudio();
        }
        #endregion Replay_Click

        #endregion Controls Events

        #region Overriden Methods

        #region StopCurrentProcess
        /// <summary>
        /// Stop current actions of recorder like record, stop, replay or play.
        /// </summary>
        public void StopCurrentProcess()
        {
            // Pause counts as an audio state, so a paused recording is stopped like one that is
            // playing. The match ignores case and surrounding spaces. A null CurrentProcess throws
            // here.
            if(_objRecordAudioVM.CurrentProcess.ToLower().Trim() == "play".ToLower()
            || _objRecordAudioVM.CurrentProcess.ToLower().Trim() == "replay".ToLower()
            || _objRecordAudioVM.CurrentProcess.ToLower().Trim() == "pause".ToLower())
            {
                _objRecordAudioVM.OnStopAudio();
            }
            else if (_objRecordAudioVM.CurrentProcess.ToLower().Trim() == "record".ToLower())
            {
                // Stops only an active recording; any other value, including an empty string,
                // skips both stop calls.
                _objRecordAudioVM.OnStopRecordingAudio();
            }
            // Runs whatever the current process was, so the view is always reset after a stop
            // request.
            _objRecordAudioVM.ResetRecorderView();
        }
        #endregion StopCurrentProcess

        #endregion Overriden Methods
    }
}
