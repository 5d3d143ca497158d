using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace DentalConfig.FileFilters
{
    /// <summary>
    /// Represents a filteritem. This is a file category that will be shown in the
    /// FileSelectionDialog. Each filtergroup has one or more filter definitions.
    /// A filter definition is accepted of a file matches any filter definitions. For
    /// each filter group at least one file is considered required. In case a file is
    /// NOT present error handling can take place.
    /// The keyword is the identifier used for translation and also for identifying
    /// the filter. All files that pass the keywords are stored with that keyword in
    /// the project file.
    /// All FilterDefinitions with IsRequired=true must yield at least one matching file,
    /// otherwise the project is considered invalid.
    /// </summary>
    [DebuggerDisplay("{Keyword}")]
    [XmlRoot("FilterGroup")]
    public class FilterGroup
    {
        [XmlElement("Keyword")]
        public string Keyword { get; set; }

        [XmlIgnore]
        public string Description
        {
            get
            {
                // No keywords always means Filter Keywords are all optional
                if (Keyword == null)
                    return "";

                return ConfigBase.Translation[Keyword];
            }
        }

        [XmlIgnore]
        public bool IsChecked { get; set; }          // This is stored in the project, not in the configuration

        [XmlAttribute("Preselected")]
        public bool IsPreselected { get; set; }

        [XmlElement("FilterDefinition")]
        public List<FilterDefinition> FilterDefinitions { get; set; }

        [XmlElement("CustomFunction")]
        public List<FilterCustomFunction> CustomFunctions { get; set; }

        /// <summary>
        /// if true  this filter entry means the related jaw data 
        /// could be provided as two seperated files (uppter and lower jaw)
        /// if false it provided only one file or the integration platform is 
        /// enhanced to process the provided model data, which may be seperated in uppter and lower jaw data
        /// </summary>
        public bool MayRequireSplitting
        {
            // If a single definition mentions upper and lower we allow "upper" and "lower" as info-flags
            // in filterinfo
            get
            {
                List<FilterDefinition> filterDefinitions = this.FilterDefinitions;
                if (filterDefinitions != null)
                {
                    return filterDefinitions.Any(i => i.NewestOnly && i.ConsiderUpperAndLowerBeDifferentData);
                }
                return false;
            }
        }

        public FilterGroupMatchInfo GetMatchingFilesWithRequiredInfo(string baseDirectory, string projectID)
        {
            if (string.IsNullOrEmpty(baseDirectory))
                throw new ArgumentNullException("baseDirectory");

            if (FilterDefinitions == null)
                return new FilterGroupMatchInfo(new List<string>(), new List<string>(), false);

            var requiredDefinitions = IncludeDefinitions.Where(fd => fd.IsRequired);
            var optionalDefinitions = IncludeDefinitions.Where(fd => !fd.IsRequired);
            var exclusions = ExcludeDefinitions;
            var requiredMissingDefinitions = false;

            var requiredFiles = new List<string>();
            var optionalFiles = new List<string>();
            foreach (var rfd in requiredDefinitions)
            {
                var filesForFilterdefinition = rfd.GetFiles(baseDirectory, projectID);
                requiredMissingDefinitions |= (!filesForFilterdefinition.Any());
                requiredFiles.AddRange(filesForFilterdefinition);
            }

            foreach (var ofd in optionalDefinitions)
            {
                optionalFiles.AddRange(ofd.GetFiles(baseDirectory, projectID));
            }

            // remove the exclusions
            var exclusionslist = new List<string>();
            foreach (var fd in exclusions)
            {
                exclusionslist.AddRange(fd.GetFiles(baseDirectory, projectID));
            }

            var completeOptionalFiles = new List<string>(optionalFiles.Distinct()
                                                                      .Except(requiredFiles.Distinct())
                                                                      .Except(exclusionslist.Distinct()));
            var completeRequiredFiles = new List<string>(requiredFiles.Distinct()
                                                                      .Except(exclusionslist.Distinct()));

            bool requiredMissing = requiredDefinitions.Any() && (requiredMissingDefinitions || !completeRequiredFiles.Any());

            // Sanity check: files may not be both optional and required
            return new FilterGroupMatchInfo(completeOptionalFiles, completeRequiredFiles, requiredMissing);
        }

        public IEnumerable<string> GetFiles(string directoryPath, string projectID)
        {
            return GetFiles(directoryPath, projectID, true);
        }

        public IEnumerable<string> GetFiles(string directoryPath, string projectID, bool throwOnMandatoryNotPresent)
        {
            IEnumerable<string> retval = null;
            IEnumerable<string> excludedfiles = null;
            retval = GetIncludedFiles(directoryPath, projectID, throwOnMandatoryNotPresent).Distinct(StringComparer.InvariantCultureIgnoreCase);
            excludedfiles = GetExcludedFiles(directoryPath, projectID).Distinct(StringComparer.InvariantCultureIgnoreCase);
            retval = retval.Except(excludedfiles);
            bool hasAnyRequiredDefinitions = IncludeDefinitions.Any(fd => fd.IsRequired);
            if (throwOnMandatoryNotPresent && !retval.Any())
            {
                if (hasAnyRequiredDefinitions)
                    throw new NoAvailableFilesException
                    {
                        MissingFiles = Description
                    };
            }
            return retval;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
                return true;

            FilterGroup other = obj as FilterGroup;
            if (other == null)
                return false;

            return string.Equals(Keyword, other.Keyword);
        }

        public override int GetHashCode()
        {
            if (Keyword != null)
                return Keyword.GetHashCode();
            return 0;
        }

        // Filter definitions that mean include the file
        private List<FilterDefinition> IncludeDefinitions
        {
            get { return FilterDefinitions.Where(fd => fd.IsExluded == false).ToList(); }
        }

        // Filter definitions that mean exclude the file
        private List<FilterDefinition> ExcludeDefinitions
        {
            get { return FilterDefinitions.Where(fd => fd.IsExluded == true).ToList(); }
        }

        private List<string> GetIncludedFiles(string path, string projectID, bool throwIfNotFound)
        {
            List<string> matches = new List<string>();
            IEnumerable<string> filesInPath;
            foreach (var filterDefinition in IncludeDefinitions)
            {
                filesInPath = filterDefinition.GetFiles(path, projectID);
                if (!filesInPath.Any() && filterDefinition.IsRequired)
                {
                    if (throwIfNotFound)
                    {
                        throw new NoAvailableFilesException
                        {
                            MissingFiles = Description
                        };
                    }
                }
                matches.AddRange(filesInPath);
            }
            return matches;
        }

        private List<string> GetIncludedFiles(string path, string projectID)
        {
            return GetIncludedFiles(path, projectID, true);
        }

        private List<string> GetExcludedFiles(string path, string projectID)
        {
            List<string> matches = new List<string>();
            foreach (var filterDefinition in ExcludeDefinitions)
            {
                matches.AddRange(filterDefinition.GetFiles(path, projectID));
            }
            return matches;
        }
    }

    public class NoAvailableFilesException : Exception
    {
        public string MissingFiles = "";
    }

    public static class FilterGroupExtensions
    {
        /// <summary>
        /// Add all the file datasources associated with the filter items in the collection we apply
        /// the extension to.
        /// </summary>
        public static IEnumerable<string> GetFiles(this IEnumerable<FilterGroup> items, string directoryPath, string projectID)
        {
            List<string> retval = new List<string>();
            foreach (FilterGroup item in items)
            {
                retval.AddRange(item.GetFiles(directoryPath, projectID));
            }

            return retval.Distinct(StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
