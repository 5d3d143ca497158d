using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DentalConfig.FileFilters
{
    [XmlType("FilterDefinition")]
    public class FilterDefinition
    {
        [XmlText]
        public string Expression { get; set; }

        [XmlAttribute("Required")]
        public bool IsRequired { get; set; }

        [XmlAttribute("Excluded")]
        public bool IsExluded { get; set; }

        /// <summary>
        /// Subdirectories shall be searched for matching files.
        /// </summary>
        [XmlAttribute]
        public bool IncludeSubdirectories { get; set; }

        /// <summary>
        /// Only the latest file will be considered even if more than one file matches.
        /// </summary>
        [XmlAttribute]
        public bool NewestOnly { get; set; }

        /// <summary>
        /// If true then upper and lower jaw are considerd as different data,
        /// all other data is considered to be both jaws
        /// </summary>
        [XmlAttribute]
        public bool ConsiderUpperAndLowerBeDifferentData { get; set; }

        /// <summary>
        /// If true then it is assumed that the file names are chronological sorted, thus
        /// the latest file is found faster
        /// </summary>
        [XmlAttribute]
        public bool AssumeChronologicalSorting { get; set; }

        /// <summary>
        /// Retrieving Files from directory based on "Include and Exclude" definition
        /// </summary>
        /// <param name="baseDir"> base directory</param>
        /// <param name="projectID">substitute for "%p"</param>
        /// <returns>Collection Files that match</returns>
        public IEnumerable<string> GetFiles(string baseDir, string projectID)
        {
            var matchesByDirSearch = new List<string>();

            /* %p can be used for a project id and this keyword will be exchanged 
             * with the current project id value.
             * FilterExpressionParser has the ability to evaluate those expressions an return something like this "*01*.meshes"
             * or "*01*.pointclouds"
             */
            var filesearchWithCorrectName = FilterExpressionParser.GetWildcards(Expression, projectID);
            foreach (var item in filesearchWithCorrectName)
            {
                /* Search file with specific extension based by expression/filter value
                 * and above parser
                 */
                matchesByDirSearch.AddRange(Directory.GetFiles(baseDir,
                                                               item,
                                                               IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
            }

            matchesByDirSearch = matchesByDirSearch
                .Distinct(System.StringComparer.InvariantCultureIgnoreCase)
                .ToList(); // make that syntactic there are no double entries

            if (NewestOnly && ConsiderUpperAndLowerBeDifferentData)
            {
                if (AssumeChronologicalSorting) // latest element is at the begin of the list
                {
                    matchesByDirSearch = matchesByDirSearch.OrderByDescending(k => k.ToLowerInvariant())
                                                           .ToList();
                }

                var afterCheckUpperJaw = matchesByDirSearch
                    .Where(f => Path.GetFileNameWithoutExtension(f)
                                    .ToLowerInvariant()
                                    .Contains("-upperjaw"))
                    .ToList();
                var afterCheckLowerJaw = matchesByDirSearch
                    .Where(f => Path.GetFileNameWithoutExtension(f)
                                    .ToLowerInvariant()
                                    .Contains("-lowerjaw"))
                    .ToList();
                var afterCheckOtherJawData = matchesByDirSearch
                    .Except(afterCheckUpperJaw.Union(afterCheckLowerJaw)).ToList();

                matchesByDirSearch = new List<string>();

                // take the newest file as valid data, check for upper and lower jaw separately
                string filterForUpper = afterCheckUpperJaw.FirstOrDefault();
                string filterForLower = afterCheckLowerJaw.FirstOrDefault();
                string filterForOthers = afterCheckOtherJawData.FirstOrDefault();

                if (filterForUpper != null || filterForLower != null)
                {
                    if (filterForOthers != null)
                    {
                        if (AssumeChronologicalSorting) // at begin of list are the newest files
                        {
                            if (filterForUpper != null && filterForLower != null
                                && filterForOthers.CompareTo(filterForUpper) > 0
                                && filterForOthers.CompareTo(filterForLower) > 0)
                            {
                                // when we have a filter for common data other data, then
                                // take it because this is newer than our jaw information filter
                                matchesByDirSearch.Add(filterForOthers);
                            }
                            else
                            {
                                // There is a filter for upper jaw data relevant
                                if (filterForUpper != null && filterForUpper.CompareTo(filterForOthers) > 0)
                                    matchesByDirSearch.Add(filterForUpper);

                                // There is a filter for lower jaw data relevant
                                if (filterForLower != null && filterForLower.CompareTo(filterForOthers) > 0)
                                    matchesByDirSearch.Add(filterForLower);
                            }
                        }
                    }
                    else
                    {
                        if (filterForUpper != null) matchesByDirSearch.Add(filterForUpper);
                        if (filterForLower != null) matchesByDirSearch.Add(filterForLower);
                    }
                }
            }

            return matchesByDirSearch;
        }
    }
}
