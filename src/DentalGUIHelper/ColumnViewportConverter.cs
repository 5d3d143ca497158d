/*
 * Turns a width into a viewport rectangle one unit wide and twice the value tall; for example, 10
 * gives Rect(0,0,1,20). Bindings using it must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class ColumnViewportConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double blockWidth = System.Convert.ToDouble(value);
            return new Rect(0, 0, 1, blockWidth * 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Source shouldn't be updated");
        }
    }
}
