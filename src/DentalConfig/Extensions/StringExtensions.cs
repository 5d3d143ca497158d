using System.Text;

namespace DentalConfig.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Escapes backslashes and double quotes, for a value inside a quoted .reg string.
        /// </summary>
        public static string AddSlashes(this string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Every byte of the encoded string as two hex digits, each followed by separator ("ab" in UTF-16: "61,00,62,00,").
        /// </summary>
        public static string ToHex(this string s, Encoding enc, string separator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in enc.GetBytes(s))
            {
                sb.Append(b.ToString("x2")).Append(separator);
            }
            return sb.ToString();
        }
    }
}
