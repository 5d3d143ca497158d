/*
 * Compares strings in natural order through native StrCmpLogicalW, so digit runs compare by value.
 */
using System.Collections.Generic;

namespace DentalConfig.Utils
{
    public sealed class NaturalStringComparer
       : IComparer<string>
    {
        public int Compare(
           string a,
           string b)
        {
            return SafeNativeMethods.StrCmpLogicalW(a, b);
        }
    }
}
