using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace evranex.com.magic.view
{
    /// <summary>
    /// A column that can be hidden. When Visible is false, its width is coerced to 0 and the first
    /// child placed in it is set to Hidden.
    /// </summary>
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        public static DependencyProperty VisibleProperty;
        static ColumnDefinitionExtended()
        {
            // Register a dependency property with the specified property name, 
            // property type, owner type, and property metadata. The property 
            // metadata includes a callback implementation that notifies the 
            // layout system of property changes.
            VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnDefinitionExtended), new PropertyMetadata(true, OnVisibleChanged));
            // For this type, Width defaults to 1* and every width value passes through
            // CoerceWidth.
            WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
        }

        public bool Visible
        {
            get
            {
                return (bool)GetValue(VisibleProperty);
            }
            set
            {
                SetValue(VisibleProperty, value);
            }
        }

        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }
        public static bool GetVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(VisibleProperty);
        }
        /// <summary>
        /// Notification from the Dependency Property system that the Visible property has changed
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Setting Visible changes no layout by itself. Re-running the Width coercion is what
            // applies it to the column and its child.
            obj.CoerceValue(WidthProperty);
        }
        /// <summary>
        /// Force the ColumnDefinition to be 0 wide when it is not visible
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="nValue"></param>
        /// <returns></returns>
        private static object CoerceWidth(DependencyObject obj, object nValue)
        {
            UIElement child = null;
            ColumnDefinitionExtended colDef = (ColumnDefinitionExtended)obj;
            Grid parent = (Grid)colDef.Parent;
            //If we have a parent grid - there should be one else our coersion is completely useless
            if (parent != null)
            {
                //Figure out the col index of the current column in the parent grids column definition collection
                int colIndex = parent.ColumnDefinitions.IndexOf(colDef);
                //iterate through all of the children of the parent grid - find the one oresnting in the column in question
                //and set its visibility to the incoming value
                for (int i = 0; i < parent.Children.Count; i++)
                {
                    // A child with no Grid.Column set reports column 0, so it matches the first
                    // column.
                    UIElement candidate = parent.Children[i];
                    int childColIndex = Grid.GetColumn(candidate);
                    if (childColIndex == colIndex)
                    {
                        child = candidate;
                        // Only the first matching child is updated. Later children in the same
                        // column keep their own visibility.
                        break;
                    }
                }
                if (child != null)
                    child.Visibility = colDef.Visible ? Visibility.Visible : Visibility.Hidden;
                //Coerce the width - if the extended column is not visible - width of 0 - else keep the incoming width - if the colum is not visviel then we don't want it to take up any space
                if (!colDef.Visible)
                    return new GridLength(0);
                else return nValue;
            }
            // XAML sets Width before the column is added to its Grid, so without a parent only
            // Visible decides: a visible column keeps the incoming width.
            return colDef.Visible ? nValue : new GridLength(0);
        }
    }
}
