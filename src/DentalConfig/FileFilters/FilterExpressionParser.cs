/*
 * Turns a filter expression into a set of wildcard patterns for a directory search. GetWildcards
 * first replaces every %p with the project ID, or with nothing when the ID is null. It then looks
 * for the first %{keyword} placeholder. A known keyword is expanded by Expand into one pattern for
 * each extension that ExtensionManager lists for it. An unknown keyword, or no placeholder at all,
 * leaves the expression as the single result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DentalConfig.FileFilters
{
    public class FilterExpressionParser
    {
        /// <summary>
        /// Captures an optional dot right before the placeholder, the whole %{...} token and the
        /// word inside the braces; "*.%{meshes}" gives leadingDot ".", extensionPlaceholder
        /// "%{meshes}" and keyword "meshes".
        /// </summary>
        private static Regex _extensionPlaceholderRegex =
            new Regex(@"(?<leadingDot>[.]?)(?<extensionPlaceholder>%{(?<keyword>\w+)})");

        public static ISet<string> GetWildcards(string filterExpression, string projectID)
        {
            ISet<string> result = new HashSet<string>();

            // Replace %p with project ID
            filterExpression = Regex.Replace(filterExpression, "%p", projectID ?? "");

            // Only the first placeholder is looked at; a later placeholder with a different
            // keyword stays in the pattern as literal text.
            var m = _extensionPlaceholderRegex.Match(filterExpression);

            if (m.Success)
            {
                string extensionPlaceholder = m.Groups["extensionPlaceholder"].Value;

                // Lowercasing makes keyword matching case-insensitive, so "%{Meshes}" selects the
                // same list as "%{meshes}".
                string keyword = m.Groups["keyword"].Value.ToLowerInvariant();

                // Check if the match contains a leading dot, which we can't keep when we have more than one extension
                bool removeDot = !string.IsNullOrEmpty(m.Groups["leadingDot"].Value);

                IEnumerable<string> extensions = null;

                switch (keyword)
                {
                    /* Check in XML Definition that keywords are same */
                    case "meshes":
                        extensions = ExtensionManager.GetExtensionsForAllMeshes();
                        break;
                    case "meshes_cad":
                        extensions = ExtensionManager.GetExtensionsForCADMeshes();
                        break;
                    case "meshes_scan":
                        extensions = ExtensionManager.GetExtensionsForScanMeshes();
                        break;
                    case "pointclouds":
                        extensions = ExtensionManager.GetExtensionsForAllPointclouds();
                        break;
                    case "pointcloudsn":
                        extensions = ExtensionManager.GetExtensionsForPointcloudsWithNormals();
                        break;
                }

                if (extensions != null)
                {
                    if (removeDot)
                    {
                        // The dot before the placeholder is not part of extensionPlaceholder and
                        // stays in the expression, so the first character of each listed extension
                        // is dropped instead.
                        extensions = extensions.Select(s => s.Substring(1));
                    }

                    result = Expand(filterExpression, extensionPlaceholder, extensions);
                }
                else
                {
                    // An unknown keyword is returned unchanged, so the search runs with the
                    // literal %{...} text.
                    result.Add(filterExpression);
                }
            }
            else
            {
                result.Add(filterExpression);
            }

            return result;
        }

        /// <summary>
        /// Builds one pattern per value by replacing every occurrence of the placeholder; duplicate
        /// values collapse in the set, and an empty value list gives an empty set, so the caller
        /// searches nothing.
        /// </summary>
        private static ISet<string> Expand(string filterExpression, string pattern, 
            IEnumerable<string> replaceValues)
        {
            // Add one result value for each replaceValue
            // Replace pattern with replaceValue
            var result = new HashSet<string>();
            foreach (var replaceValue in replaceValues)
            {
                // Escape makes the placeholder match as literal text rather than as regex syntax.
                result.Add(Regex.Replace(filterExpression, Regex.Escape(pattern), replaceValue));
            }
            return result;
        }
    }
}
