/*
 * Routed-event handler type; it has the same signature as RoutedEventHandler but does not convert
 * to it.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void MenuItemCutLowClickedEventHandler(object sender, RoutedEventArgs e);
}
