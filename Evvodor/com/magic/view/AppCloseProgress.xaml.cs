using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.ComponentModel;

namespace evranex.com.magic.view
{
	public partial class AppCloseProgress : Window
	{
		#region PRIVATE VARIABLES
		/// <summary>
		/// Defaults to false, so the window refuses to close until AllowClosing(true) is called.
		/// </summary>
		private Boolean _bAllowClosing;
		#endregion

		#region CONSTRUCTOR
		public AppCloseProgress()
		{
			InitializeComponent();
			this.Title = evranex.com.magic.config.Config.ApplicationName;
			lblClosing.Content = "Closing " + evranex.com.magic.config.Config.ApplicationName;
			this.Closing += new CancelEventHandler(this.AppCloseProgress_Closing);
		}
		#endregion

		#region View
		/// <summary>
		/// Used to show the windo
		/// </summary>
		public void ShowWindow()
		{
			// Raising Topmost only around Show brings the window to the front once without pinning
			// it above other windows.
			this.Topmost = true;
			this.Show();
			this.Topmost = false;
		}

		/// <summary>
		/// Allows the window to close
		/// </summary>
		/// <param name="bAllow">Boolean to determine about closing of window</param>
		public void AllowClosing(Boolean bAllow)
		{
			_bAllowClosing = bAllow;
		}

		/// <summary>
		/// Used to Update the progressbar
		/// </summary>
		/// <param name="iPercentage"></param>
		public void UpdateProgressbar(int iPercentage)
		{
			pb.Value = iPercentage;
		}
		#endregion
		#region EVENT HANDLER
		/// <summary>
		/// Allows Closing of window on trigger of closing event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AppCloseProgress_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling here also blocks the user's close button, not just programmatic Close
			// calls.
			if (!_bAllowClosing)
				e.Cancel = true;
		}
		#endregion
	}
}
