using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    /// <summary>
    /// Handler for the ValueChanged in ValueSlider.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ValueSliderChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
}
