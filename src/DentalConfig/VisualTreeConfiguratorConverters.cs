/*
 * Value converters for XAML bindings: boolean to visibility and to cursor, a date to two-line
 * text, and rounding of floating-point numbers. The back conversions shown either cancel the
 * update with Binding.DoNothing or return the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalConfig
{
    /// <summary>
    /// Adds no members; it only exposes the base converter under this name.
    /// </summary>
    public class ConverterBooleanToVisibilityHidden : DentalGUIHelper.BooleanToVisibilityConverterHiddenInsteadOfCollapsed
    {
    }

    /// <summary>
    /// true gives the pen cursor, anything else the default cursor.
    /// </summary>
    public class ConverterBooleanToCursorPen : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null cursor lets the element fall back to its inherited or default cursor.
            return value is bool && (bool)value ? Cursors.Pen : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// A date as short date, new line, short time.
    /// </summary>
    public class ConvertDateToTwoLineCompactString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return "";
            }
            DateTime d = (DateTime)value;
            // The "d" and "t" formats follow the culture that the binding passes; any value that
            // is not a DateTime, null included, gives an empty string.
            return d.ToString("d", culture) + "\n" + d.ToString("t", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Rounds double, float and decimal values to the number of decimals given as parameter (default 0).
    /// </summary>
    public class ConverterRoundFloats : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is read with the invariant culture, e.g. "2". Math.Round rounds half
            // to even, so 2.5 with 0 decimals gives 2, and too many decimals throw
            // ArgumentOutOfRangeException.
            int decimals = parameter == null ? 0 : System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
            if (value is double)
            {
                return Math.Round((double)value, decimals);
            }
            if (value is float)
            {
                // The float is rounded as a double and narrowed back, so the result keeps its
                // float type.
                return (float)Math.Round((float)value, decimals);
            }
            if (value is decimal)
            {
                return Math.Round((decimal)value, decimals);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
