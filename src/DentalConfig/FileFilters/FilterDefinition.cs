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

            if (NewestOnly)
            {
                // the newest file: the highest name when file names are chronological, else the latest write time
                System.Func<IEnumerable<string>, string> newest = files => AssumeChronologicalSorting
                    ? files.OrderByDescending(f => Path.GetFileName(f), System.StringComparer.OrdinalIgnoreCase).FirstOrDefault()
                    : files.OrderByDescending(f => File.GetLastWriteTimeUtc(f)).FirstOrDefault();

                if (!ConsiderUpperAndLowerBeDifferentData)
                {
                    string newestFile = newest(matchesByDirSearch);
                    matchesByDirSearch = newestFile == null ? new List<string>() : new List<string> { newestFile };
                }
                else
                {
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

                    // for each jaw the newest of its own files and the data of both jaws
                    string filterForUpper = newest(afterCheckUpperJaw.Concat(afterCheckOtherJawData));
                    string filterForLower = newest(afterCheckLowerJaw.Concat(afterCheckOtherJawData));
                    matchesByDirSearch = new[] { filterForUpper, filterForLower }
                        .Where(f => f != null)
                        .Distinct(System.StringComparer.InvariantCultureIgnoreCase)
                        .ToList();
                }
            }

            return matchesByDirSearch;
        }
    }
}
