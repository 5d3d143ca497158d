/*
 * Maps a bound boolean to Visible or Hidden, never Collapsed, so a hidden element keeps its layout
 * space. A parameter containing "nullastrue", in any case, makes a null value visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class BooleanToVisibilityConverterHiddenInsteadOfCollapsed : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var parameterString = parameter == null ? "" : parameter.ToString().ToLowerInvariant();
            var nullAsTrue = parameterString.Contains("nullastrue");
            bool result = false;
            // Values of any other type, such as the string "True", fall through as false and give
            // Hidden.
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is bool?)
            {
                var nullable = (bool?)value;
                result = nullable.HasValue ? nullable.Value : nullAsTrue ? true : false;
            }
            else if (value == null)
            {
                if (nullAsTrue)
                {
                    result = true;
                }
            }
            return result ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible maps to true, while Hidden, Collapsed and non-Visibility values map to
            // false, so a null source shown as Visible with nullastrue comes back as true, not
            // null.
            return (value is Visibility && (Visibility)value == Visibility.Visible);
        }
    }
}
