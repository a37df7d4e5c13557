/*
 * Lets a ComboBox cap its drop-down at a number of items rather than a pixel height, by measuring
 * the first item container when the list opens and setting MaxDropDownHeight to that height times
 * the attached MaxDropDownItems value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace NorvoNia.Dependency
{
    public class ComboBoxHelper : DependencyObject
    {
        public static readonly DependencyProperty MaxDropDownItemsProperty =
        DependencyProperty.RegisterAttached("MaxDropDownItems", typeof(int), typeof(ComboBoxHelper),
        new PropertyMetadata(propertyChangedCallback: (obj, e) =>
        {
            var comboBox = (ComboBox)obj;
            // The height is recalculated on each opening, and it is applied at once if the list is
            // already open when the property is set.
            comboBox.DropDownOpened += UpdateHeight;

            if (comboBox.IsDropDownOpen)
                UpdateHeight(comboBox, null);
        }));

        public static int GetMaxDropDownItems(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxDropDownItemsProperty);
        }

        public static void SetMaxDropDownItems(DependencyObject obj, int value)
        {
            obj.SetValue(MaxDropDownItemsProperty, value);
        }

        private static void UpdateHeight(object sender, System.EventArgs e)
        {
            var comboBox = (ComboBox)sender;

            // Deferred to Input priority so the item containers have been generated and measured
            // first. A missing or zero-height first container leaves the height unchanged; e.g.
            // 24-pixel items with a value of 5 give 120.
            comboBox.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(delegate
            {
                var firstItemContainer = comboBox.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
                if (firstItemContainer != null)
                {
                    if (firstItemContainer.RenderSize.Height > 0)
                        comboBox.MaxDropDownHeight = firstItemContainer.RenderSize.Height * GetMaxDropDownItems(comboBox);
                }
            }));
        }
    }

}
