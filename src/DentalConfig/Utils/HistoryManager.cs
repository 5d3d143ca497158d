/*
 * Keeps a most-recent-first list of strings, loaded from the registry values under a location and
 * written back by Save. The constructor reads all values in the natural order of their names. Add
 * moves or inserts an entry at the front and trims the list to the size limit. Save replaces the
 * stored values with HE1, HE2 and so on in list order, so HE1 is the newest. Add and Save share
 * one lock per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;

namespace DentalConfig.Utils
{
    public class HistoryManager
    {
        private static object _creationLock = new object();
        private static IDictionary<string, HistoryManager> _cache = new Dictionary<string, HistoryManager>(StringComparer.InvariantCultureIgnoreCase);

        private string _location;
        private int _historySize;
        private List<string> _history = new List<string>();
        private RegistryEditorBase _regEditor;

        private object _lock = new Object();

        public IEnumerable<string> HistoryEntries
        {
           get
            {
                return _history.AsReadOnly();
            }
        }

        public static HistoryManager Create(string location, uint historySize)
        {
            return new HistoryManager(location, historySize);
        }

        private HistoryManager(string location, uint historySize)
        {

            _location = location;
            _historySize = (int)historySize;
            _regEditor = new RegistryEditorBase(_location);

            string[] valueNames = _regEditor.GetValueNames();

            if (valueNames != null)
            {
                // Natural ordering puts HE2 before HE10, which ordinal ordering would not, so the
                // saved order comes back intact.
                IDictionary<string, string> sortedHistory = new SortedDictionary<string, string>(new NaturalStringComparer());

                foreach (string historyEntryKey in valueNames)
                {
                    string historyEntryValue = _regEditor.GetString(historyEntryKey, "");
                    sortedHistory.Add(historyEntryKey, historyEntryValue);
                }

                _history.AddRange(sortedHistory.Values);
            }
        }

        /// <summary>
        /// Matches existing entries case-insensitively. With historySize 3 and [a, b, c], adding d
        /// removes index 2, giving [a, b], then inserts d, giving [d, a, b]. A size of zero removes
        /// a matching entry but adds nothing.
        /// </summary>
        public void Add(string entry2Add)
        {
            lock (_lock)
            {
                // remove entry add it again, 
                // this efficiently gives us a behaior where 
                // we always move the element to the top of the list
                var HistoryElement = _history.FirstOrDefault(he => he.Equals(entry2Add, StringComparison.InvariantCultureIgnoreCase));

                if (HistoryElement != null)
                    _history.Remove(HistoryElement);


                if (_historySize > 0)
                {
                    // A list loaded with more entries than the limit is also cut down here,
                    // because the loop repeats until the count is below the limit.
                    while (_history.Count >= _historySize)
                        _history.RemoveAt(_historySize - 1);

                    // Add the new entry in first position
                    _history.Insert(0, entry2Add);
                }
            }

        }

        /// <summary>
        /// Holding the lock keeps Add from changing the list while it is being written.
        /// </summary>
        public void Save()
        {
            // In the registry world this translates
            // to clearing the list and then adding all the values into the registry

            lock (_lock)
            {
                _regEditor.ClearKey(_location);
                int index = 1;
                foreach (string entry in _history)
                {
                    _regEditor.SetString("HE" + index, entry);
                    ++index;
                }
            }
        }
    }
}
