/*
 * Extension that shortens a string to at most maxLength characters, ending it with a suffix when
 * there is room for it.
 */
using System;

namespace DentalConfig
{
    public static class StringEx
    {
        /// <summary>
        /// Text is returned unchanged when maxLength is zero or negative, when text is null, or
        /// when text already fits. A null suffix counts as empty.
        /// </summary>
        public static string Truncate(this string text, int maxLength, string suffix = "…")
        {
            if (suffix == null)
            {
                suffix = "";
            }
            var result = text;
            if (maxLength > 0)
            {
                // This is the room left for text once the suffix is reserved. For example,
                // maxLength 7 with "…" leaves 6.
                var truncatedTextLength = maxLength - suffix.Length;
                if (truncatedTextLength <= 0)
                {
                    // When the suffix leaves no room, the text is hard-cut to maxLength with no
                    // suffix added.
                    return text != null && text.Length > maxLength ? text.Substring(0, maxLength) : result;
                }
                if (text != null && text.Length > maxLength)
                {
                    // Trailing whitespace is trimmed before the suffix is added, so the result can
                    // be shorter than maxLength. For example, "Hello World" with maxLength 7 cuts
                    // to "Hello ", trims to "Hello" and returns "Hello…".
                    return text.Substring(0, truncatedTextLength).TrimEnd() + suffix;
                }
            }
            return result;
        }
    }
}
