using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalGUIHelper
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins prefix + toString(item) + suffix of each item with separator; "" for no items.
        /// </summary>
        public static string ToStringFormated<T>(this IEnumerable<T> items, string separator, string prefix, string suffix, Func<T, string> toString)
        {
            return string.Join(separator, items.Select(item => prefix + toString(item) + suffix));
        }
    }
}
