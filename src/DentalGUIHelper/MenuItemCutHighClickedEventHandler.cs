/*
 * Same signature as WPF's RoutedEventHandler, but a distinct delegate type that does not convert
 * to it.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void MenuItemCutHighClickedEventHandler(object sender, RoutedEventArgs e);
}
