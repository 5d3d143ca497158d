using DentalConfig;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalGUIHelper
{
    /// <summary>
    /// only convert for 
    /// <see cref="ViewModel.VMThresholdTree2D.ActualGrayvalueAsStringExtended"/> and
    /// <see cref="ViewModel.VMThresholdTree3D.ActualGrayvalueAsStringExtended"/>
    /// 
    /// <para>use +1 and -1 for all conversions by the passed <paramref name="decimals"/></para>
    /// </summary>
    public class ValueConverterForTextBoxExtendedMode : IValueConverter
    {
        private int _Decimals;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConverterForTextBoxExtendedMode"/> class.
        /// </summary>
        public ValueConverterForTextBoxExtendedMode(int decimals)
        {
            _Decimals = decimals;
        }

        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The <see cref="T:System.Type"/> of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>
        /// The value to be passed to the target dependency property.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double dResult = double.NaN;
            if (value.GetType() == typeof(double?))
            {
                double? ddResult = (double?)value;
                if (ddResult == null) return null;
                dResult = (double)ddResult;
            }

            dResult = ((double)value) + 1;
            return dResult.ToString("F" + (parameter is int ? (int)parameter : _Decimals), CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.  This method is called only in <see cref="F:System.Windows.Data.BindingMode.TwoWay"/> bindings.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The <see cref="T:System.Type"/> of data expected by the source object.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>
        /// The value to be passed to the source object.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double dResult = double.NaN;

            if (culture == null)
                culture = CultureInfo.CurrentUICulture;
            if (value is string)
            {
                if (((string)value) == "")
                    dResult = 1;
                else if (!UserInputFloat.TryParse(value.ToString(), ref dResult) && !double.TryParse(value.ToString(), System.Globalization.NumberStyles.AllowDecimalPoint, culture, out dResult))
                {
                    return null;
                }
            }
            else
                dResult = (double)value;

            if (System.Double.IsNaN(dResult))
            {
                if (targetType == typeof(double?))
                    return default(double?);
                else
                    return dResult;
            }

            if (targetType == typeof(double?))
                return new double?(dResult - 1);
            else
                return dResult - 1;
        }
    }

    /// <summary>
    /// only convert for 
    /// <see cref="ViewModel.VMThresholdTree2D.ActualGrayvalueAsStringDifference"/> and
    /// <see cref="ViewModel.VMThresholdTree3D.ActualGrayvalueAsStringDifference"/>
    /// </summary>
    public class ValueConverterForTextBoxDifferenceMode : IValueConverter
    {
        private int _Decimals;
        private RangeSlider _RangeSlider;
        private bool _ConsiderLowerElseUpperSlider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConverterForTextBoxDifferenceMode"/> class.
        /// </summary>
        public ValueConverterForTextBoxDifferenceMode(int decimals, RangeSlider rangeSlider, bool considerLowerElseUpperSlider)
        {
            _Decimals = decimals;
            _RangeSlider = rangeSlider;
            _ConsiderLowerElseUpperSlider = considerLowerElseUpperSlider;
        }

        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The <see cref="T:System.Type"/> of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>
        /// The value to be passed to the target dependency property.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double dResult = double.NaN;
            if (value.GetType() == typeof(double?))
            {
                double? ddResult = (double?)value;
                if (ddResult == null) return null;
                dResult = (double)ddResult;
            }

            dResult = ((double)value);
            if (_RangeSlider != null)
            {
                if (this._ConsiderLowerElseUpperSlider)
                {
                    dResult = Math.Abs(dResult - _RangeSlider.MinSlider);
                }
                else
                {
                    dResult = Math.Abs(_RangeSlider.MaxSlider - dResult);
                }
            }

            return dResult.ToString("F" + (parameter is int ? (int)parameter : _Decimals), CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.  This method is called only in <see cref="F:System.Windows.Data.BindingMode.TwoWay"/> bindings.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The <see cref="T:System.Type"/> of data expected by the source object.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>
        /// The value to be passed to the source object.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double dResult = double.NaN;

            if (culture == null)
                culture = CultureInfo.CurrentUICulture;
            if (value is string)
            {
                if (((string)value) == "")
                    dResult = 1;
                else if (!UserInputFloat.TryParse(value.ToString(), ref dResult) && !double.TryParse(value.ToString(), System.Globalization.NumberStyles.AllowDecimalPoint, culture, out dResult))
                {
                    return null;
                }
            }
            else
                dResult = (double)value;

            if (System.Double.IsNaN(dResult))
            {
                if (targetType == typeof(double?))
                    return default(double?);
                else
                    return dResult;
            }

            if (_RangeSlider != null)
            {
                if (this._ConsiderLowerElseUpperSlider)
                {
                    dResult = _RangeSlider.MinSlider + dResult;
                }
                else
                {
                    dResult = _RangeSlider.MaxSlider - dResult;
                }
            }

            if (targetType == typeof(double?))
                return new double?(dResult);
            else
                return dResult;
        }
    }
}
