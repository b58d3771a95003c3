/*
 * Hosts the WPF RecordAudio control inside a Windows Forms control through an ElementHost that
 * fills its whole area. The host starts with no child, and the recorder is created and attached
 * only when Load runs. StopCurrentProcess forwards to that recorder, so it must be called only
 * after Load has set the field.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace evranex.com.magic.view.externalComponents
{
    #region Class RecorderControl

    public class RecorderControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private ElementHost eh;
        private RecordAudio _objRecorder;

        #region Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eh = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();

            this.eh.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eh.Location = new System.Drawing.Point(0, 0);
            this.eh.Margin = new System.Windows.Forms.Padding(0);
            this.eh.Name = "eh";
            this.eh.Size = new System.Drawing.Size(865, 381);
            this.eh.TabIndex = 0;
            this.eh.Text = "elementHost1";
            this.eh.Child = null;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.eh);
            this.Name = "RecorderControl";
            this.Size = new System.Drawing.Size(865, 381);
            this.Load += new System.EventHandler(this.OnUCLoad);
            this.ResumeLayout(false);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public RecorderControl()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Ui onload

        /// <summary>
        /// Each Load creates a new RecordAudio and makes it the host's child. The WPF control then
        /// sets up its bindings to the shared view model in its own Loaded handler.
        /// </summary>
        private void OnUCLoad(object sender, EventArgs e)
        {
            _objRecorder = new RecordAudio();
            eh.Child = _objRecorder;
        }

        #endregion Ui onload

        #region Overridden Methods

        #region StopCurrentProcess
        /// <summary>
        /// Stops the current action of the hosted recorder
        /// </summary>
        public void StopCurrentProcess()
        {
            // The recorder reads its view model's current process. For play, replay or pause it
            // stops audio, for record it stops recording, and in every case it resets the recorder
            // view.
            _objRecorder.StopCurrentProcess();
        }
        #endregion StopCurrentProcess

        #endregion Overridden Methods

    }
    #endregion Class RecorderControl
}
