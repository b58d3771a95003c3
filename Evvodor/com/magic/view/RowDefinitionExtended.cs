using System.Windows;
using System.Windows.Controls;

namespace evranex.com.magic.view
{
    /// <summary>
    /// When you have many rows, and you want to Toggle the Visibility of them,
    /// its ideal to use the Row Definition Extended, because you'll hide the
    /// row and the simple row definition cant do it, you need this one.
    /// </summary>
    public class RowDefinitionExtended : RowDefinition
    {
        public static DependencyProperty VisibleProperty;
        /// <summary>
        /// Set the Row Height to hide
        /// </summary>
        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// Static Constructor
        /// </summary>
        static RowDefinitionExtended()
        {
            VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(RowDefinitionExtended), new PropertyMetadata(true, OnVisibleChanged));
            // Height defaults to one star and is always passed through CoerceHeight. A hidden row
            // therefore reports zero height, while the height that was set stays stored.
            RowDefinition.HeightProperty.OverrideMetadata(typeof(RowDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceHeight));
        }

        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }
        public static bool GetVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(VisibleProperty);
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only coercion is re-run here; Height itself is not changed. When Visible becomes
            // true again, the stored height is returned as before.
            obj.CoerceValue(RowDefinition.HeightProperty);
        }

        /// <summary>
        /// Besides the height, this sets the Visibility of the first child whose Grid.Row equals
        /// this row's index. Other children in the same row are left as they are.
        /// </summary>
        private static object CoerceHeight(DependencyObject obj, object nValue)
        {
            UIElement objControl = null;
            RowDefinitionExtended objRowDef = (RowDefinitionExtended)obj;
            Grid objGrid = (Grid)objRowDef.Parent;

            if (objGrid != null)
            {
                var objRowDefs = objGrid.RowDefinitions;
                var nIndex = objRowDefs.IndexOf(objRowDef);
                var nCount = objGrid.Children.Count;

                // Get the correct control to hide
                for (int i = 0; i < nCount; i++)
                {
                    objControl = objGrid.Children[i];
                    int iRow = Grid.GetRow(objControl);
                    if (iRow == nIndex)
                        break;
                    objControl = null;
                }
                if (objControl != null)
                    objControl.Visibility = objRowDef.Visible ? Visibility.Visible : Visibility.Hidden;
                if (!objRowDef.Visible)
                    return new GridLength(0);
                return nValue;
            }
            // XAML sets Height before the row is added to its Grid, so without a parent only
            // Visible decides: a visible row keeps the incoming height.
            return objRowDef.Visible ? nValue : new GridLength(0);
        }
    }
}
