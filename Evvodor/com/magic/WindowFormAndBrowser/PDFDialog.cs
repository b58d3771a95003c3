/*
 * Shows a document in an ActiveX PDF viewer control that fills the whole dialog. Open points the
 * viewer at the given address and hides its toolbar, and the viewer is disposed as soon as the
 * form starts closing.
 */
#pragma warning disable 109
namespace evranex.com.magic.WindowFormAndBrowser {
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using evranex.com.magic.config;

    public class PDFDialog : BaseDialog {
        private System.ComponentModel.IContainer components;
        private AxAcroPDFLib.AxAcroPDF reader;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDFDialog));
            this.reader = new AxAcroPDFLib.AxAcroPDF();
            ((System.ComponentModel.ISupportInitialize)(this.reader)).BeginInit();
            this.SuspendLayout();

            // 
            // reader
            // 
            this.reader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reader.Enabled = true;
            this.reader.Location = new System.Drawing.Point(0, 0);
            this.reader.Name = "reader";
            this.reader.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("reader.OcxState")));
            this.reader.Size = new System.Drawing.Size(884, 637);
            this.reader.TabIndex = 0;

            // PDFDialog
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 637);
            this.Controls.Add(this.reader);
            this.Name = "PDFDialog";
            this.Text = "PDFDialog";
            ((System.ComponentModel.ISupportInitialize)(this.reader)).EndInit();
            this.ResumeLayout(false);
        }

        public PDFDialog() {
            InitializeComponent();
            this.FormClosing += this.OnFormClosing;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e) {
            // Unsubscribing first makes the disposal run at most once, even if FormClosing is
            // raised again.
            this.FormClosing -= this.OnFormClosing;
            reader.Dispose();
        }

        public override void Open(string strURL) {
            reader.src = strURL;
            reader.setShowToolbar(false);
        }
    }
}
