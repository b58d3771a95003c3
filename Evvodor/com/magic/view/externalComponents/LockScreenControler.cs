/*
 * A Windows Forms UserControl that shows the WPF LockScreen view through an ElementHost that fills
 * the control. The LockScreen is created in the Load handler rather than in the constructor, so
 * the host stays empty until the control loads. Dispose also releases the designer components
 * container when one exists.
 */
using System.Drawing;
using System.Windows.Forms;

namespace evranex.com.magic.view.externalComponents {
    public class LockScreenControler : UserControl {
        /// <summary>
        /// initializeComponent components
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Container to our WPF content
        /// </summary>
        private System.Windows.Forms.Integration.ElementHost eh;
        /// <summary>
        /// a reference to our lockscreen view
        /// </summary>
        private LockScreen _objLockScreen;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.eh = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            //
            // eh
            //
            this.eh.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eh.Location = new Point(0, 0);
            this.eh.Margin = new Padding(0);
            this.eh.Name = "eh";
            this.eh.Size = new Size(865, 381);
            this.eh.TabIndex = 0;
            this.eh.Text = "elementHost1";
            this.eh.Child = null;
            //
            // LockScreenControler
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.eh);
            this.Name = "LockScreenControler";
            this.Size = new Size(865, 381);
            this.ResumeLayout(false);
            this.Load += LockScreenControlerLoaded;
        }

        #endregion

        public LockScreenControler() {
            this.InitializeComponent();
        }

        private void LockScreenControlerLoaded(object sender, System.EventArgs e) {
            // Each Load creates a new LockScreen and replaces whatever the host held before.
            _objLockScreen = new LockScreen();
            eh.Child = _objLockScreen;
        }
    }
}
