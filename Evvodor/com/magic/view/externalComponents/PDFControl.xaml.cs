/*
 * Embeds an Adobe PDF ActiveX viewer in a WPF panel through a WindowsFormsHost. The control
 * listens for the component manager's show event. The first PDF event builds the host and viewer,
 * and later events reuse that same viewer. Each event points the viewer at PDFManager's current
 * source and hides its toolbar. Events for other component types are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using AxAcroPDFLib;
using evranex.com.magic.enums;
using evranex.com.magic.events;
using evranex.com.magic.vm.externalComponents;

namespace evranex.com.magic.view.externalComponents
{
    /// <summary>
    /// Interaction logic for PDFControl.xaml
    /// </summary>
    public partial class PDFControl : System.Windows.Controls.UserControl
    {
        private AxAcroPDF _objViewer = null;

        public PDFControl()
        {
            InitializeComponent();
            ComponentViewManager.ShowComponentEvent += new EventHandler<ShowComponentEventArgs>(OnShowComponentEvent);
        }

        private void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {            
            if(e.Type == Component.PDF)
            {
                // Built only once, so repeated show events do not stack more hosts in
                // WFHContainer.
                if(_objViewer == null)
                {
                    WindowsFormsHost wfHost = new WindowsFormsHost();
                    _objViewer = new AxAcroPDFLib.AxAcroPDF();
                    _objViewer.Dock = System.Windows.Forms.DockStyle.Fill;
                    wfHost.Child = _objViewer;
                    WFHContainer.Children.Add(wfHost); 
                }                               
                // Reloads from the current source on every PDF event, even when that source has
                // not changed.
                _objViewer.src = PDFManager.Instance.Source;
                _objViewer.setShowToolbar(false);                
            }
        }
    }
}
