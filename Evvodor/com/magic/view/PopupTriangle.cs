using System.Windows.Controls;

namespace evranex.com.magic.view
{
    /// <summary>
    /// Interaction logic for PopupTriangle.xaml
    /// </summary>
    public partial class PopupTriangle : UserControl
    {
        /// <summary>
        /// No logic here; its look comes entirely from its XAML.
        /// </summary>
        public PopupTriangle()
        {
            InitializeComponent();
        }
    }
}
