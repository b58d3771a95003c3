/*
 * A small Windows Forms control that shows one bold, centred label in a dark 150 by 30 box, used
 * as a "sending" notice. The constructor builds the label and layout, and the first Load event
 * replaces the label's placeholder text with a resource string.
 */
using System;

using System.Windows.Forms;
using evranex.Properties;

namespace evranex.com.magic.view
{

    #region Class SendingPopup

    /// <summary>
    /// Perform viewing Sending item form.
    /// </summary>
    public class SendingPopup : System.Windows.Forms.UserControl
    {
        #region Controls

        private System.ComponentModel.IContainer components;

        #region lblMessage
        private System.Windows.Forms.Label lblMessage;
        #endregion lblMessage


        #endregion Controls
        #region Constructors

        #region DefaultConstructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SendingPopup()
        {
            this.InitializeComponent();
        }

        #endregion DefaultConstructor

        #endregion Constructors

        #region Private Methods

        #region Dispose
        /// <summary>
        ///  Release managed objects
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit dispose, when disposing is true.
            // The base call then releases the control itself and its label.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region InitializeComponent
        /// <summary>
        /// UI Elements initalization
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.lblMessage.Font = new System.Drawing.Font("Arial Narrow", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblMessage.Location = new System.Drawing.Point(0, 0);
            this.lblMessage.Margin = new System.Windows.Forms.Padding(0);
            this.lblMessage.MinimumSize = new System.Drawing.Size(150, 30);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(150, 30);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Sending";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SendingPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Controls.Add(this.lblMessage);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SendingPopup";
            this.Size = new System.Drawing.Size(150, 30);
            this.Load += new System.EventHandler(OnControlLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion InitializeComponent

        #region OnControlLoad

        /// <summary>
        /// Initialize ui elements
        /// </summary>
        private void OnControlLoad(object sender, System.EventArgs e)
        {
            // Detaching first keeps this handler from running again if Load is raised once more.
            this.Load -= this.OnControlLoad;
            // This overwrites the "Sending" text set in InitializeComponent.
            lblMessage.Text = Resources.ASSIGNMENT_SYNCING_POPUP_MESSAGE;
        } 
        #endregion OnControlLoad

        #endregion Private Methods

    }
    #endregion Class SendingPopup
}
