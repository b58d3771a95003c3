/*
 * A user control whose optional ParticleColor brush replaces the ParticleFillColor entry in its
 * own Resources once the control has loaded, so resource lookups inside it pick up that brush.
 */
namespace evranex.com.magic.view
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for Animation.xaml
    /// </summary>
    public partial class Animation : UserControl
    {
        
        public static DependencyProperty ParticleColorProperty;

        public SolidColorBrush ParticleColor {
            get { return (SolidColorBrush) GetValue(ParticleColorProperty); }
            set { SetValue(ParticleColorProperty, value); }
        }

        public Animation()
        {
            this.InitializeComponent();

            // The first constructed instance registers the property, so the static field stays
            // null until one Animation has been created.
            if (ParticleColorProperty == null) {
                ParticleColorProperty = DependencyProperty.Register("ParticleColor", typeof(SolidColorBrush), typeof(Animation));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (ParticleColor != null)
            {
                this.Resources["ParticleFillColor"] = ParticleColor;
            }
        }
    }
}
