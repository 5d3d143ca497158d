/*
 * Combines several bound booleans into one Visibility for a MultiBinding.
 * ConverterHelper.CheckForBool checks the input first. The values are then reduced with OR, or
 * with AND when requested, optionally inverted, and mapped to Visible, Collapsed or Hidden. The
 * string parameter selects these options by the letters it contains.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class BooleanToVisibilityMultiConverter : IMultiValueConverter
    {
        #region converter
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool entry, or an array whose entries are all unset, yields
            // UnsetValue, so the binding uses its fallback.
            if (!ConverterHelper.CheckForBool(values))
            {
                return DependencyProperty.UnsetValue;
            }
            var parameterString = parameter == null ? "" : parameter.ToString().ToLowerInvariant();
            Func<bool, bool, bool> aggregator = OrAggregator;
            // Letters are tested with Contains on the lowercased parameter, so "C-H" means AND,
            // invert and Hidden. Example: true and false with "C-H" give false under AND, which is
            // inverted to true, so the result is Visible.
            if (parameterString.Contains("c"))
            {
                aggregator = AndAggregator;
            }
            var result = false;
            if (values != null)
            {
                // Unset entries count as false here, and Aggregate needs no seed because
                // CheckForBool has already rejected an empty array.
                result = values.Select(v => ConverterHelper.Object2Bool(v))
                    .Aggregate(aggregator);
            }
            if (parameterString.Contains("-"))
            {
                result = !result;
            }
            var falseCase = Visibility.Collapsed;
            if (parameterString.Contains("h"))
            {
                falseCase = Visibility.Hidden;
            }
            return result ? Visibility.Visible : falseCase;
        }

        private static bool AndAggregator(bool left, bool right)
        {
            return left && right;
        }

        private static bool OrAggregator(bool left, bool right)
        {
            return left || right;
        }

        #endregion

        #region convert back

        /// <summary>
        /// Binding.DoNothing is returned for each source, so no source is updated.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return ConverterHelper.DoNothingBindingArray(targetTypes.Length);
        }

        #endregion
    }
}
