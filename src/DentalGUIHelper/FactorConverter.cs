using System;
using System.Globalization;
using System.Windows.Data;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// Text-box converter for a ValueSlider that shows the value multiplied by Factor; the parameter is the number of decimals.
    /// </summary>
    public class FactorConverter : IValueConverter
    {
        public double Factor { get; set; } = 1;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int decimals = parameter is int ? (int)parameter : 0;
            return UserInputFloat.ToString(System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * Factor, decimals);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = 0;
            if (UserInputFloat.TryParse(value as string, ref d))
            {
                return d / Factor;
            }
            return null;
        }
    }
}
