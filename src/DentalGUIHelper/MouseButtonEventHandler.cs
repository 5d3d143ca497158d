/*
 * Within DentalGUIHelper this name shadows WPF's MouseButtonEventHandler, which has the same
 * signature.
 */
using System.Windows.Input;

namespace DentalGUIHelper
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
