/*
 * Static helpers shared by the value converters: they check that binding inputs are booleans, turn
 * objects into bool and build a no-op ConvertBack result. The array form of CheckForBool rejects
 * empty and all-unset input and then applies the single-value check to each element.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class ConverterHelper
    {
        /// <summary>
        /// This returns true for a bool and for UnsetValue, and false for null and other types.
        /// With a debugger attached outside the designer, an UnsetValue throws instead.
        /// </summary>
        public static bool CheckForBool(Object value)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()) && System.Diagnostics.Debugger.IsAttached)
                {
                    throw new Exception("You have caught an UnsetValue value in converter. Please check the usage");
                }
            }
            else if (!(value is Boolean) && !(value is Boolean?))
            {
                return false;
            }
            return true;
        }

        public static bool CheckForBool(Object[] values)
        {
            if (values == null || values.Length == 0)
            {
                return false;
            }
            // This check runs before the loop, so an array of only unset values returns false even
            // though the per-value check would accept each one.
            if (values.All(e => e == DependencyProperty.UnsetValue))
            {
                return false;
            }
            for (var i = 0; i < values.Length; i++)
            {
                var v = values[i];
                if (!ConverterHelper.CheckForBool(v))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null, UnsetValue and any non-bool value become false.
        /// </summary>
        public static bool Object2Bool(object value)
        {
            bool result = false;
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is bool?)
            {
                var nullable = (bool?)value;
                result = nullable.HasValue ? nullable.Value : false;
            }
            return result;
        }

        /// <summary>
        /// Each slot holds Binding.DoNothing, which tells the binding engine to leave that source
        /// alone, and size must equal the number of target types.
        /// </summary>
        public static object[] DoNothingBindingArray(int size)
        {
            var result = new object[size];

            for (var i = 0; i < result.Length; i++)
            {
                result[i] = Binding.DoNothing;
            }

            return result;
        }
    }
}
