/*
 * Converts a value to a requested type by trying, in this order, direct use, enum rules,
 * Convert.ChangeType and a TypeDescriptor converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DentalConfig.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Converts value to targetType; nullable targets take the underlying type, enums take names (ignoring case) or numbers.
        /// </summary>
        public static object ConvertChangeTypeAllowNullable(object value, Type targetType)
        {
            // Null stays null, even for a non-nullable value-type target.
            if (value == null)
            {
                return null;
            }
            Type t = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (t.IsInstanceOfType(value))
            {
                return value;
            }
            if (t.IsEnum)
            {
                string s = value as string;
                return s != null ? Enum.Parse(t, s, true) : Enum.ToObject(t, value);
            }
            try
            {
                // Invariant culture means "3.5" converts to 3.5 on every machine; errors other
                // than InvalidCastException, such as FormatException, propagate to the caller.
                return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                return TypeDescriptor.GetConverter(t).ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
        }
    }
}
