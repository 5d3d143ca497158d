/*
 * Internal delegate type that maps a WPF input element to a Point.
 */
using System.Windows;

namespace DentalGUIHelper
{
    internal delegate Point GetPositionDelegate(IInputElement element);
}
