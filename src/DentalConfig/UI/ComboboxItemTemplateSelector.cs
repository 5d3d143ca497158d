/*
 * Picks one template for a combo box's selection area and another for entries in its drop-down.
 * The choice depends on whether the container sits inside a ComboBoxItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig.UI
{
    public class ComboboxItemTemplateSelector : DataTemplateSelector
    {        
        public DataTemplate SelectedTemplate { get; set; }

        public DataTemplate DropDownTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only drop-down entries are wrapped in a ComboBoxItem. A null here means the item is
            // being shown as the selected value.
            var comboBoxItem = container.GetVisualParent<ComboBoxItem>();

            if (comboBoxItem == null)
            {
                return this.SelectedTemplate;
            }            

            // item is shown in drop-down list
            return this.DropDownTemplate;
        }
    }
}
