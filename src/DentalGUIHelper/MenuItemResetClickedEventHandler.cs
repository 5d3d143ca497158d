/*
 * Handler type for a routed event; it has the same shape as RoutedEventHandler but is not the same
 * type.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void MenuItemResetClickedEventHandler(object sender, RoutedEventArgs e);
}
