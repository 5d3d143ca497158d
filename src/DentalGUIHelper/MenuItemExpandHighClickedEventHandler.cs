/*
 * A separate handler type for routed events, which cannot be assigned from a RoutedEventHandler.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void MenuItemExpandHighClickedEventHandler(object sender, RoutedEventArgs e);
}
