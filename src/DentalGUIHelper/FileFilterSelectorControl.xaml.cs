/*
 * After the control loads, and again after each tree-view layout update, it passes itself to
 * VisualTreeConfigurator.Walk, so newly laid-out items are covered.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalGUIHelper
{
    public partial class FileFilterSelectorControl : UserControl
    {
        public FileFilterSelectorControl()
        {
            InitializeComponent();

            this.Loaded += delegate
            {
                VisualTreeConfigurator.Walk(this);
            };
            this.treeView.LayoutUpdated += delegate
            {
                VisualTreeConfigurator.Walk(this);
            };
        }
    }
}
