/*
 * Turns plain text into a sequence of WPF inlines for a text block. Each URL the regex finds
 * becomes a Hyperlink, the text between matches stays as plain runs, and everything keeps its
 * original order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace DentalConfig
{
    public static class InTextUrlReplacer
    {
        private static readonly Regex _url = new Regex(@"(https?://|www\.)[^\s]*[^\s.,;:)]", RegexOptions.IgnoreCase);

        /// <summary>
        /// Splits text into runs and clickable hyperlinks for the URLs in it (http://, https://, www.).
        /// </summary>
        public static IEnumerable<Inline> GenerateClickableTextBlockContent(string text, RoutedEventHandler linkClick)
        {
            List<Inline> inlines = new List<Inline>();
            if (string.IsNullOrEmpty(text))
            {
                return inlines;
            }
            int pos = 0;
            foreach (Match m in _url.Matches(text))
            {
                if (m.Index > pos)
                {
                    inlines.Add(new Run(text.Substring(pos, m.Index - pos)));
                }
                string url = m.Value;
                Hyperlink link = new Hyperlink(new Run(url));
                link.NavigateUri = new Uri(url.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + url : url, UriKind.Absolute);
                if (linkClick != null)
                {
                    link.Click += linkClick;
                }
                inlines.Add(link);
                pos = m.Index + m.Length;
            }
            if (pos < text.Length)
            {
                inlines.Add(new Run(text.Substring(pos)));
            }
            return inlines;
        }
    }
}
