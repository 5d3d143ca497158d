using System;
using System.Collections.Generic;

namespace DentalConfig
{
    /// <summary>
    /// One shade of a scheme with how well the shades of other schemes match it.
    /// </summary>
    [Serializable()]
    public class ToothColorSchemeLookupTableEntry
    {
        public string ColorName;
        public string SchemeName;
        public List<ToothColorSchemeLookupTableEntryMatch> MatchList = new List<ToothColorSchemeLookupTableEntryMatch>();

        /// <summary>
        /// The best match for colorName (ignoring case), or null with matching = double.MinValue.
        /// </summary>
        public ToothColorSchemeLookupTableEntryMatch FindBestMatch(string colorName, out double matching)
        {
            ToothColorSchemeLookupTableEntryMatch best = null;
            matching = double.MinValue;
            foreach (var m in MatchList)
            {
                if (string.Equals(m.ColorName, colorName, StringComparison.InvariantCultureIgnoreCase) && (best == null || m.Matching > matching))
                {
                    best = m;
                    matching = m.Matching;
                }
            }
            return best;
        }
    }

    [Serializable()]
    public class ToothColorSchemeLookupTableEntryMatch
    {
        public string ColorName { get; set; }
        public double Matching { get; set; }
    }
}
