/*
 * Handler type that receives a sender and the old and new nullable double values of a property
 * change.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public delegate void ProcessMessageBoxDelegateHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
}
