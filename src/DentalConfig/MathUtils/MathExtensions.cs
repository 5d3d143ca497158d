/*
 * Tests whether a float or double lies strictly within a tolerance of zero, with a default
 * tolerance for each type, and clamps any comparable value into a range.
 */
using System;

namespace DentalConfig.MathUtils
{
    public static class MathExtensions
    {
        public static bool IsAlmostZero(this float x)
        {
            return IsAlmostZero(x, FEpsilon);
        }

        public static bool IsAlmostZero(this double x)
        {
            return IsAlmostZero(x, DEpsilon);
        }

        public static bool IsAlmostZero(this float x, float epsilon)
        {
            return Math.Abs(x) < epsilon;
        }

        public static bool IsAlmostZero(this double x, double epsilon)
        {
            return Math.Abs(x) < epsilon;
        }

        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // If min is greater than max, a value below min still returns min, because that test
            // comes first.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        /// <summary>
        /// These are the standard machine epsilons, the gap between 1.0 and the next larger double
        /// or float.
        /// </summary>
        public static double DEpsilon { get { return 2.2204460492503131e-016; } }
        public static float FEpsilon { get { return 1.1920929E-07F; } }

        /// <summary>
        /// The argument is ignored; its type alone selects the double or float epsilon.
        /// </summary>
        public static double EpsilonNative(this double x) { return MathUtils.MathExtensions.DEpsilon; }
        public static float EpsilonNative(this float x) { return MathUtils.MathExtensions.FEpsilon; }
    }
}
