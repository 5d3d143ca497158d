/*
 * Adds a scaled parameter to a bound number for WPF bindings and subtracts it again on the way
 * back, clamping both results at zero. Both directions parse the value and the parameter from
 * their ToString text, and input that fails to parse is returned unchanged.
 */
using System;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class AdditionConverter : IValueConverter
    {
        /// <summary>
        /// ParamFactor multiplies the parameter and defaults to 1, so the parameter is added as
        /// written.
        /// </summary>
        private Double _ParamFactor = 1;

        public Double ParamFactor
        {
            get { return _ParamFactor; }
            set { _ParamFactor = value; }
        }

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Double parsedDoubleValue;
            Double parsedDoubleParameter;
            if (value != null &&
                parameter != null &&
                Double.TryParse(value.ToString(), out parsedDoubleValue) &&
                Double.TryParse(parameter.ToString(), out parsedDoubleParameter))
            {
                // Example: value 120, parameter "-20" and ParamFactor 2 give 120 + (-40) = 80,
                // while value 30 with the same inputs gives -10, which is returned as 0. A NaN sum
                // also fails the > 0 test and becomes 0.
                var result = parsedDoubleValue + parsedDoubleParameter * ParamFactor;
                return result > 0 ? result : 0;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Double parsedDoubleValue;
            Double parsedDoubleParameter;
            if (value != null &&
                parameter != null &&
                Double.TryParse(value.ToString(), out parsedDoubleValue) &&
                Double.TryParse(parameter.ToString(), out parsedDoubleParameter))
            {
                // This reverses Convert only when no clamping happened. With parameter "-20" and
                // ParamFactor 2, a source of 30 converted to 0 comes back as 40.
                var result = parsedDoubleValue - parsedDoubleParameter * ParamFactor;
                return result > 0 ? result : 0;
            }
            return value;
        }

        #endregion
    }
}
