/*
 * Collects library entries from the XML files of one folder. Each file is loaded as a generic root
 * entry, which BuildLibrary flattens into leaf entries, and these are appended to one list while
 * duplicates are kept apart. The same CAM descriptor set and top-keyword set are passed to the
 * build of every file until ResetLibrary clears them, and the first keyword of each loaded file is
 * added to the top-keyword set. Listeners hear about Entries through PropertyChanged once per
 * folder load or reset, not once per file.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DentalConfig.GenericLibrary;

namespace Example
{
    /// <summary>
    /// The library files of a folder, flattened into leaf entries, as the main application hands them to FilteredLibrary.
    /// </summary>
    public class FolderLibrary : IGenericLibrary<LibraryEntry>
    {
        /// <summary>The library kind; it is hashed into the V3 signature.</summary>
        public const string LibraryTypeString = "ExampleLibrary";

        private List<LibraryEntry> _entries = new List<LibraryEntry>();
        private readonly HashSet<string> _camDescriptors = new HashSet<string>();
        private readonly HashSet<string> _topKeywords = new HashSet<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<LibraryEntry> Entries => _entries;
        public List<LibraryEntry> Duplicates { get; } = new List<LibraryEntry>();
        public KeywordAndDisplayInformation LastLoaded { get; private set; }

        public bool LoadFromFile(string path)
        {
            // Appends straight to Entries and raises no PropertyChanged; LoadFolder raises it once
            // after its loop.
            return Load(path, _entries);
        }

        private bool Load(string path, List<LibraryEntry> target)
        {
            var root = new GenericLibraryEntry<LibraryEntry>(LibraryTypeString);
            // A file that fails to load or holds nothing returns false and leaves every list, set
            // and LastLoaded untouched.
            if (!root.LoadFromFile(path) || root.IsEmpty)
                return false;
            List<LibraryEntry> duplicates;
            target.AddRange(root.BuildLibrary(out duplicates, _camDescriptors, _topKeywords));
            // The keyword is added only after BuildLibrary has run, so a file's own top keyword is
            // not yet in the set while that file is built.
            string keyword0 = root.TargetDataStructure.Keywords[0];
            _topKeywords.Add(keyword0);
            foreach (var d in duplicates)
                Trace.WriteLine("Duplicate library entry " + d.DisplayInformationDescriptorForSelected + " in " + path);
            Duplicates.AddRange(duplicates);
            LastLoaded = new KeywordAndDisplayInformation(keyword0, root.DisplayInformation);
            return true;
        }

        private static IEnumerable<string> LibraryFiles(string path)
        {
            // Only .xml files at the top level of the folder are taken, sorted by path so the load
            // order repeats between runs.
            return Directory.GetFiles(path, "*.xml").OrderBy(f => f);
        }

        public void LoadFolder(string path)
        {
            foreach (string file in LibraryFiles(path))
                LoadFromFile(file);
            RaiseEntriesChanged();
        }

        public async Task LoadFolderAsync(string path)
        {
            // The worker thread fills its own list, and Entries grows only after the await, so a
            // reader never sees a half-filled folder. Load still updates the shared sets,
            // Duplicates and LastLoaded from the worker thread.
            var loaded = new List<LibraryEntry>();
            await Task.Run(() =>
            {
                foreach (string file in LibraryFiles(path))
                    Load(file, loaded);
            });
            _entries.AddRange(loaded);
            RaiseEntriesChanged();
        }

        public void ResetLibrary()
        {
            // The list is replaced instead of cleared, so an enumeration taken from Entries
            // earlier keeps its old contents.
            _entries = new List<LibraryEntry>();
            _camDescriptors.Clear();
            _topKeywords.Clear();
            Duplicates.Clear();
            RaiseEntriesChanged();
        }

        private void RaiseEntriesChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Entries"));
        }
    }
}
