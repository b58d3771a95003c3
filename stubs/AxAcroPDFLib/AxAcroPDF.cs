// Stand-in for AxAcroPDFLib.AxAcroPDF, the Windows Forms wrapper of Adobe Reader's ActiveX control.
// It hosts no reader and shows nothing; its settings are only kept.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Control, ISupportInitialize
    {
        /// <summary>
        /// The path or URL of the PDF document; setting it would load the document.
        /// </summary>
        public string src { get; set; }

        /// <summary>
        /// The saved state of the ActiveX control, set by designer code from the form's resources.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public void setShowToolbar(bool bShowToolbar)
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
