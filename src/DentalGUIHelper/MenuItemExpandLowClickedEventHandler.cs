/*
 * A delegate type taking a sender and RoutedEventArgs that does not interconvert with
 * RoutedEventHandler.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void MenuItemExpandLowClickedEventHandler(object sender, RoutedEventArgs e);
}
