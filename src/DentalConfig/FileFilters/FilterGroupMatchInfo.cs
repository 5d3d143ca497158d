/*
 * Holds the result of matching a filter group: its optional files, its required files and whether
 * a required definition found nothing. Clone builds a filtered copy: it drops the files in
 * without, puts back any of them named in filesForAdd, runs both lists through extraFilter and
 * keeps RequiredMissing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig.FileFilters
{
    /// <summary>
    /// a filtergroup may there are optional and required files.   
    /// </summary>
    public class FilterGroupMatchInfo
    {
        public IEnumerable<string> OptionalFiles { get; private set; }
        public IEnumerable<string> RequiredFiles { get; private set; }
        public bool RequiredMissing { get; private set; }

        public bool HasMatch
        {
            get { return OptionalFiles.Any() || RequiredFiles.Any(); }
        }

        public FilterGroupMatchInfo(IEnumerable<string> optionalFiles, IEnumerable<string> requiredFiles, bool requiredMissing)
        {
            // Null lists become empty, so HasMatch and Clone can call Any and Except without null
            // checks.
            OptionalFiles = optionalFiles ?? new List<string>();
            RequiredFiles = requiredFiles ?? new List<string>();
            RequiredMissing = requiredMissing;
        }

        public FilterGroupMatchInfo Clone(IEnumerable<string> without, Func<IEnumerable<string>, IEnumerable<string>> extraFilter, params string[] filesForAdd)
        {
            without = without ?? new List<string>();
            filesForAdd = filesForAdd ?? new string[] { };

            // Only files already present can be re-added; with optional {a, b}, without {a} and
            // filesForAdd {a, z}, the result is {b, a}.
            var reAddOptional = OptionalFiles.Intersect(filesForAdd).ToList();
            var reAddRequired = RequiredFiles.Intersect(filesForAdd).ToList();

            var newOptional = OptionalFiles.Except(without).Union(reAddOptional);
            var newRequired = RequiredFiles.Except(without).Union(reAddRequired);

            if (extraFilter == null)
                extraFilter = files => files;

            return new FilterGroupMatchInfo(new List<string>(extraFilter(newOptional)),
                new List<string>(extraFilter(newRequired)),
                RequiredMissing);
        }
    }
}
