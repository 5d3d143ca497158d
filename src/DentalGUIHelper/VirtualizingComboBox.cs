using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    /// <summary>
    /// ComboBox whose drop-down list virtualises (and recycles) its item containers.
    /// </summary>
    public class VirtualizingComboBox : ComboBox
    {
        public VirtualizingComboBox()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
            VirtualizingPanel.SetIsVirtualizing(this, true);
            VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
            ScrollViewer.SetCanContentScroll(this, true);
        }
    }
}
