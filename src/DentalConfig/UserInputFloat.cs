/*
 * Parses user-typed numbers that may use a comma or a period as the decimal separator, and formats
 * doubles rounded to a given number of decimals. The float overloads convert to double and back,
 * and the Parse helpers return the caller's default when parsing fails.
 */
using System;

namespace DentalConfig
{
	public static class UserInputFloat
	{
		public static bool TryParse(string str, ref double value)
		{
			if (str == null)
				return false;

			// Turning commas into points lets "1,5" parse as 1.5 under the invariant culture used
			// below.
			str = str.Replace(',', '.');

			// The value below include the following:
			const System.Globalization.NumberStyles allowWhite =
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite;

			const System.Globalization.NumberStyles allowSign =
				System.Globalization.NumberStyles.AllowLeadingSign |
				System.Globalization.NumberStyles.AllowTrailingSign;

			const System.Globalization.NumberStyles allowDecimalPoint = System.Globalization.NumberStyles.AllowDecimalPoint;

			const System.Globalization.NumberStyles allowThousands = System.Globalization.NumberStyles.AllowThousands;

			const System.Globalization.NumberStyles allowExponent = System.Globalization.NumberStyles.AllowExponent;

			const System.Globalization.NumberStyles floatStyle =
				allowWhite | allowSign | allowDecimalPoint | allowThousands | allowExponent;

			double parsed;
			if (!Double.TryParse(str, floatStyle, System.Globalization.NumberFormatInfo.InvariantInfo, out parsed))
				return false;
			// The ref value is written only on success, which is what lets Parse keep its default.
			value = parsed;
			return true;
		}

		public static string ToString(double value, int numberOfDecimals, bool showEachDigit = false)
		{
			double v = Math.Round(value, numberOfDecimals);
			// For example, 2.5 with 2 decimals gives "2.5", or "2.50" when showEachDigit is true;
			// the separator follows the current culture.
			return v.ToString("0." + new string(showEachDigit ? '0' : '#', numberOfDecimals));
		}

		public static double Parse(string str, double defaultValue)
		{
			double v = defaultValue; TryParse(str, ref v); return v;
		}

		public static bool TryParse(string str, ref float value)
		{
			if (str == null)
				return false;
			double v = value;
			bool ret = TryParse(str, ref v);
			if (ret)
				value = (float)v;
			return ret;
		}

		public static float Parse(string str, float defaultValue)
		{
			float v = defaultValue; TryParse(str, ref v); return v;
		}

		public static string ToString(float value, int numberOfDecimals)
		{
			return ToString(value, numberOfDecimals, false);
		}
	}
}
