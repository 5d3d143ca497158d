using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    /// <summary>
    /// Handler for the ValueChanged in ValueSlider.
    /// </summary>
    /// <remarks>Carries nullable old and new values; UpdateSliderValue maps NaN to null, so null stands for
    /// an empty text box or an unknown previous value.</remarks>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ValueSliderChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
}
