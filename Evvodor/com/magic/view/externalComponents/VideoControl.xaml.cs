/*
 * Plays the file named by VideoManager.Instance.Source in a VLC ActiveX player hosted through a
 * WindowsFormsHost, driven by ComponentViewManager.ShowComponentEvent. A VIDEO event creates the
 * player on first use, then queues the file and starts playback. An event carrying the default
 * Component value stops an existing player and clears its playlist.
 */
using System;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vm.externalComponents;

namespace evranex.com.magic.view.externalComponents
{
	public partial class VideoControl
	{
        /// <summary>
        /// Used to reproduce streaming and videos files 
        /// </summary>
		AxAXVLC.AxVLCPlugin _objPlayer; 
		
		public VideoControl()
		{
			InitializeComponent();
			ComponentViewManager.ShowComponentEvent += OnShowComponentEvent;
		}

		private void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
		{
            if (e.Type == Component.VIDEO) {
			    // The player and its host are built once and reused by later VIDEO events.
			    if(_objPlayer == null) {
				    _objPlayer = new AxAXVLC.AxVLCPlugin();
				    _objPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
				    WindowsFormsHost objHost = new WindowsFormsHost();
				    objHost.Child = _objPlayer;
				    WFHContainer.Children.Add(objHost);
			    }
				
			    // The source is treated as a local path and turned into a file URI; each VIDEO
			    // event inserts it into the playlist again before play is called.
			    _objPlayer.addTarget("file:///" + VideoManager.Instance.Source, null, AXVLC.VLCPlaylistMode.VLCPlayListInsert, 0);
			    _objPlayer.play();
            }
            else if (e.Type == default(Component) && _objPlayer != null)
            {
                _objPlayer.stop();
                _objPlayer.playlistClear();
            }
		}
	}
}
