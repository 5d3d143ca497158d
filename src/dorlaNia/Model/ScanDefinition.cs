/*
 * Describes one scan: where its result is written, its scan strategy and data type, the teeth
 * involved and the antagonist setting. Tooth-number views are recomputed from Teeth on every read,
 * and derived classes can raise change notifications through OnPropertyChanged.
 */
using System.Collections.Generic;
using DentalConfig;
using dorlaNia.Model;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace dorlaNia.Model
{
    public class ScanDefinition : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field of Antagonist, protected so derived types can read or set it directly.
        /// </summary>
        protected AntagonistType _Antagonist;

        public ScanDefinition()
        {
        }

        //See PostProcessScanDefinitionNaming
        public virtual string OutputFilename
        {
            get { return _outputFileName; }
            set { _outputFileName = value; }
        }
        /// <summary>
        /// Starts as an empty string, so OutputFilename stays non-null until a caller assigns null.
        /// </summary>
        protected string _outputFileName = "";
        public ScanType Strategy { get; set; }

        public ScanDataType ScanDataType { get; set; }

        // Legacy
        public bool? IsSingleDieInCenter { get; set; }

        // Set true for scans necessary for making CAD or gingiva, but which are not sufficient to display results when later uploaded to a result
        public bool FurtherScansRequiredInSameModel { get; set; }
        // Set true for scans made on a transfer plate, to make CAD which is mounted on a stump
        public bool ScanOnTransferPlate { get; internal set; }

        /// <summary>
        /// Projects Teeth to their numbers as a new read-only list on each read; null when Teeth is
        /// null and empty when Teeth is empty.
        /// </summary>
        public ReadOnlyCollection<int> ToothNumber
        {
            get
            {
                if (Teeth == null)
                    return null;
                return Teeth.Select(t => t.Number).ToList().AsReadOnly();
            }
        }
        public IList<Tooth> Teeth { get; set; }

        // See also Treatment.TeethInBothJaws
        public bool TeethInBothJaws
        {
            get
            {
                // Counts valid numbers in the upper jaw and valid numbers outside it; true only
                // when both counts are positive, so invalid numbers count for neither jaw.
                if (ToothNumber == null)
                    return false;
                var up = ToothNumber.Count(t => ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t) && ToothServices.VALID_TOOTH_NUMBER(t));
                var down = ToothNumber.Count(t => !ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t) && ToothServices.VALID_TOOTH_NUMBER(t));
                return up > 0 && down > 0;
            }
        }
        //See also Treatment 
        public bool OnlyUpperTeeth
        {
            get
            {
                // False for no teeth; otherwise true only if every number's tens digit is at most
                // 2, e.g. 11 and 27 give true, while adding 36 gives false.
                if (ToothNumber == null || ToothNumber.Count == 0)
                    return false;
                foreach (var t in ToothNumber)
                    if (t / 10 > 2)
                        return false;
                return true;
            }
        }

        //See also Treatment 
        public bool OnlyLowerTeeth
        {
            get
            {
                // False for no teeth; otherwise true only if every tens digit is 3 or 4, e.g. 35
                // and 46 pass, while 21 or 51 fails.
                if (ToothNumber == null || ToothNumber.Count == 0)
                    return false;
                foreach (var t in ToothNumber)
                {
                    var temp = t / 10;
                    if (temp > 4 || temp < 3)
                        return false;
                }
                return true;
            }
        }

        public AntagonistType Antagonist
        {
            get { return _Antagonist; }
            set { _Antagonist = value; }
        }

        public override string ToString() {
            string s = "";
            if (ToothNumber != null)
            {
                // Sorts a copy in ascending order, joins it with ", " and then cuts the trailing
                // separator, so teeth 21 and 11 give "11, 21".
                var sortedToothNumber = ToothNumber.ToList();
                sortedToothNumber.Sort();
                foreach(int i in sortedToothNumber) {
                    s += i + ", ";
                }
                if (s.Length > 0)
                    s = s.Substring(0, s.Length - 2);
            }
            return string.Format("File name: {0}; Strategy {1}; Teeth: {2}", OutputFilename, Strategy, s);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Raises the event only when a handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
