/*
 * Stores, for each color name, a list of other color names with a matching score, and answers how
 * well two colors match. FetchEntries merges entries from another table or list into this one.
 * GetMatching looks for a direct score, then for the reverse direction, then for a chain through
 * intermediate colors whose score is capped by its weakest link.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{
    [Serializable()]
    public class ToothColorSchemeLookupTable
    {
        [System.Xml.Serialization.XmlArray("Entries")]
        [System.Xml.Serialization.XmlArrayItem("Entry")]
        public System.Collections.Generic.List<ToothColorSchemeLookupTableEntry> Entries = new System.Collections.Generic.List<ToothColorSchemeLookupTableEntry>();

        public void FetchEntries(ToothColorSchemeLookupTable lt, bool overwriteExisting)
        {
            if (lt == null) return;
            FetchEntries(lt.Entries, overwriteExisting);
        }
        public void FetchEntries(List<ToothColorSchemeLookupTableEntry> entries, bool overwriteExisting)
        {
            if (entries == null || entries.Count == 0) return;
            foreach (var e in entries)
            {
                FetchEntries(e, overwriteExisting);
            }
        }
        public void FetchEntries(ToothColorSchemeLookupTableEntry e, bool overwriteExisting)
        {
            if (e == null) return;

            // Entries are found by exact, case-sensitive ColorName, while the match list below
            // compares names ignoring case. A new entry copies ColorName and SchemeName, and an
            // existing entry keeps its own SchemeName.
            var thisEntry = Entries.FirstOrDefault(v => v.ColorName == e.ColorName);
            if (thisEntry == null)
            {
                thisEntry = new ToothColorSchemeLookupTableEntry();
                thisEntry.ColorName = e.ColorName;
                thisEntry.SchemeName = e.SchemeName;
                Entries.Add(thisEntry);
            }

            if (thisEntry != null)
            {
                foreach (var m in e.MatchList)
                {
                    var thisMatch = thisEntry.MatchList.FirstOrDefault(n => string.Equals(n.ColorName, m.ColorName, StringComparison.InvariantCultureIgnoreCase));
                    if (thisMatch != null)
                    {
                        // Overwriting replaces the score; otherwise the higher score is kept, so
                        // an existing 0.6 with an incoming 0.8 becomes 0.8, but an incoming 0.4
                        // leaves 0.6.
                        if (overwriteExisting)
                        {
                            thisMatch.Matching = m.Matching;
                        }
                        else if (thisMatch.Matching < m.Matching)
                        {
                            thisMatch.Matching = m.Matching;
                        }
                        
                    }
                    else
                    {
                        var newMatchEntry = new ToothColorSchemeLookupTableEntryMatch();
                        newMatchEntry.ColorName = m.ColorName;
                        newMatchEntry.Matching = m.Matching;
                        thisEntry.MatchList.Add(newMatchEntry);
                    }
                }
            }

        }

        /// <summary>
        /// Find the matching-percentage of color ColorNameFrom given ColorNameTo. If this 
        /// matching is not found, try to find the matching percentage of ColorNameTo given ColorNameFrom. 
        /// If nothing found, return NaN.
        /// </summary>
        public double GetMatching(string ColorNameFrom, string ColorNameTo, bool tryBackwards = true)
        {
            return GetMatching(ColorNameFrom, ColorNameTo, tryBackwards, null);
        }

        /// <summary>
        /// visitedColorNames holds the colours on the indirect search's current path, so mutual entries end the search.
        /// </summary>
        private double GetMatching(string ColorNameFrom, string ColorNameTo, bool tryBackwards, HashSet<string> visitedColorNames)
        {
            if (string.IsNullOrEmpty(ColorNameFrom)) return Double.NaN;
            if (string.IsNullOrEmpty(ColorNameTo)) return Double.NaN;

            // Identical names, ignoring case, count as a perfect match with double.MaxValue, and
            // this also ends a chain when an intermediate color reaches the target.
            if (string.Equals(ColorNameFrom, ColorNameTo, StringComparison.InvariantCultureIgnoreCase))
            {
                return Double.MaxValue;
            }

            // Each direction is searched separately with a fresh visited set, and the higher
            // result is returned; NaN comes back only when both fail, and a = NaN with b = 0.7
            // gives 0.7.
            if (tryBackwards)
            {
                var a = GetMatching(ColorNameFrom, ColorNameTo, false);
                var b = GetMatching(ColorNameTo, ColorNameFrom, false);
                if (Double.IsNaN(a)) return b;
                if (Double.IsNaN(b)) return a;
                return Math.Max(a, b);
            }
            
            if (visitedColorNames == null)
            {
                visitedColorNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            }

            var scheme =
                    Entries.FirstOrDefault(v => string.Equals(v.ColorName, ColorNameFrom, StringComparison.InvariantCultureIgnoreCase));
            if (scheme == null)
            {
                return Double.NaN;
            }

            if (scheme != null)
            {
                double bestResult = double.MinValue;
                ToothColorSchemeLookupTableEntryMatch bestEntry = scheme.FindBestMatch(ColorNameTo, out bestResult);
                // A direct match in From's list is returned without any indirect search.
                if (bestEntry != null) return bestResult;

                // If To has its own entry, its list is used below to reach intermediate colors
                // from the other side.
                ToothColorSchemeLookupTableEntry backRef = Entries.FirstOrDefault(v => string.Equals(v.ColorName, ColorNameTo, StringComparison.InvariantCultureIgnoreCase));
                
                // No best match found, do an intelligent indirect search though
                visitedColorNames.Add(ColorNameFrom);
                // Chains run through each color in From's list: if A lists B at 0.8 and B lists C
                // at 0.5, then A to C via B scores min(0.8, 0.5) = 0.5, and the best chain over
                // all intermediates wins.
                foreach (var entry in scheme.MatchList)
                {
                    var entryOfEntry = Entries.FirstOrDefault(v => string.Equals(v.ColorName, entry.ColorName, StringComparison.InvariantCultureIgnoreCase));
                    // Colors already on the current path are skipped, which stops cycles such as A
                    // to B to A.
                    if (entryOfEntry != null && !visitedColorNames.Contains(entryOfEntry.ColorName))
                    {
                        double result = GetMatching(entryOfEntry.ColorName, ColorNameTo, false, visitedColorNames);
                        if (!double.IsNaN(result))
                        {
                            result = Math.Min(entry.Matching, result);
                            if (result > bestResult)
                            {

                                bestResult = result;
                            }
                        }
                    }

                    // Also accepts the target's own score for the intermediate: if A lists B at
                    // 0.8 and C lists B at 0.6, the result is min(0.8, 0.6) = 0.6.
                    if (backRef != null)
                    {
                        double result2 = double.NaN;
                        var backRefEntry = backRef.FindBestMatch(entry.ColorName, out result2);
                        if (backRefEntry != null && !double.IsNaN(result2))
                        {
                            result2 = Math.Min(entry.Matching, result2);
                            if (result2 > bestResult)
                            {
                                bestResult = result2;
                            }
                        }
                    }
                }
                // Removing From after the loop keeps the visited set to the current path, so
                // another branch may pass through this color again.
                visitedColorNames.Remove(ColorNameFrom);

                // A value still at double.MinValue means no chain was found, which gives NaN.
                if (bestResult > double.MinValue) return bestResult;

            }

            return Double.NaN;
        }
    }
}
