/*
 * Holds one scan's description and its file on disk, and serializes that description to XML. Enum,
 * list and nullable fields are excluded from XML and exposed instead through string properties
 * whose setters fall back to defaults on bad input. The file can be renamed once within its
 * directory and the rename undone, with OriginalFilename recording the state in between. IsEqual
 * and ToString compare and summarize a scan by its type, strategy, sorted teeth and origin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using DentalConfig;

namespace dorlaNia.Model
{
    //Per-scan data storage used by the DormeVio and associated UIs.

    public class ScanData
    {
        [XmlIgnore]
        public ScanDataType ScanDataType;
        [XmlIgnore]
        public ScanType Strategy;
        /// <summary>
        /// When built from a definition, the tooth numbers are sorted ascending. When read from
        /// XML, they keep the order given in the text.
        /// </summary>
        [XmlIgnore]
        public List<int> ToothNumber;
        [XmlIgnore]
        public Origin Origin;
        [XmlIgnore]
        public bool? IsDegraded;

        /// <summary>
        /// Holds the bare file name. RenameTo stores only the name part here.
        /// </summary>
        [XmlElement("Filename")]
        public string TemporaryFilename;

        /// <summary>
        /// A non-empty value marks the scan as renamed and holds the name to restore on undo.
        /// </summary>
        [XmlElement("OriginalFilename")]
        public string OriginalFilename;

        /// <summary>
        /// The full path is not serialized, so it must be set after loading before ScanDataExists,
        /// RenameTo or UndoRename can work.
        /// </summary>
        [XmlIgnore]
        public string TemporaryFilenameWithDir;


        //default constructor needed for serialization:
        public ScanData()
        {
        }


        /// <summary>
        /// esd must not be null. All filename fields stay null.
        /// </summary>
        public ScanData(ExtendedScanDefinition esd, Origin origin)
        {
            ScanDataType = esd.ScanDataType;
            Strategy = esd.Strategy;
            ToothNumber = Sorted(esd.Teeth);
            Origin = origin;
        }


        /// <summary>
        /// Empty or unparsable text becomes ScanDataType.Unknown.
        /// </summary>
        [XmlElement("ScanDataType")]
        public string XmlScanDataTypeString
        {
            get { return ScanDataType.ToString(); }
            set { ScanDataType = StringToEnum(value, ScanDataType.Unknown); }
        }

        [XmlElement("Strategy")]
        public string XmlStrategyString
        {
            get { return Strategy.ToString(); }
            set { Strategy = StringToEnum(value, ScanType.Undefined); }
        }

        /// <summary>
        /// Written as comma-separated numbers, for example "11,12,13". An empty list is written as
        /// null, so both empty and null read back as null.
        /// </summary>
        [XmlElement("Teeth")]
        public string XmlTeethString
        {
            get
            {
                return ToothNumber != null && ToothNumber.Count > 0 ? String.Join(",", ToothNumber.ToArray()) : null;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    ToothNumber = null;
                }
                else
                {
                    // A single non-integer entry, such as an empty one from "11,,12", discards the
                    // whole list and leaves null.
                    try
                    {
                        ToothNumber = new List<int>();
                        foreach (string az in value.Split(new char[] { ',' }))
                        {
                            ToothNumber.Add(Int32.Parse(az));
                        }
                    }
                    catch
                    {
                        ToothNumber = null;
                    }
                }
            }
        }

        [XmlElement("Origin")]
        public string XmlOriginString
        {
            get { return Origin.ToString(); }
            set { Origin = StringToEnum(value, Origin.Unknown); }
        }

        /// <summary>
        /// Parsed with Boolean.Parse, which accepts "True" or "False" in any casing. Anything else,
        /// including empty text, gives null.
        /// </summary>
        [XmlElement("Degraded")]
        public string XmlDegradedString
        {
            get { return IsDegraded == null ? null : IsDegraded.ToString(); }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    IsDegraded = null;
                }
                else
                {
                    try
                    {
                        IsDegraded = Boolean.Parse(value);
                    }
                    catch (Exception)
                    {
                        IsDegraded = null;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the file exists for scans with non-empty filenames
        /// </summary>
        [XmlIgnore]
        public bool ScanDataExists
        {
            // Checks the file system on every read. It is false when no full path has been set.
            get
            {
                var exists = false;
                if (!String.IsNullOrEmpty(TemporaryFilenameWithDir))
                {
                    exists = File.Exists(TemporaryFilenameWithDir);
                }
                return exists;
            }
        }

        [XmlIgnore]
        public bool WasRenamed
        {
            get
            {
                return !String.IsNullOrEmpty(OriginalFilename);
            }
        }

        /// <summary>
        /// The result has the form type/strategy[teeth]/origin: filename, optionally followed by "
        /// (exists)", " (was:old name)" and ", Degraded".
        /// </summary>
        public override string ToString()
        {
            string result = ScanDataType + "/" + Strategy;
            if (ScanDataType == ScanDataType.Overview)
            {
                // upper stays true only if no tooth is an upper-jaw tooth, which gives "[LJ]".
                // lower stays true only if every tooth is upper-jaw, which gives "[UJ]". A mixed
                // set lists the numbers. An empty or null list leaves both flags true and gives
                // "[LJ]".
                bool upper = true, lower = true;
                foreach (int i in ToothNumber ?? new List<int>())
                {
                    bool tf = ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(i);
                    upper &= !tf;
                    lower &= tf;
                }
                if (upper)
                {
                    result += "[LJ]"; //LJ=Lower Jaw
                }
                else if (lower)
                {
                    result += "[UJ]"; //UJ=Upper Jaw
                }
                else if (ToothNumber != null && ToothNumber.Count > 0)
                {
                    result += "[" + String.Join(",", ToothNumber) + "]";
                }
            }
            else if (Strategy != ScanType.VestibularRegistrationScan)
            {
                //DFF+ hack: We do not want to change the VestibularRegistrationScan file format
                if (ToothNumber != null && ToothNumber.Count > 0)
                {
                    result += "[" + String.Join(",", ToothNumber) + "]";
                }
            }
            result += "/" + Origin;
            result += ": " + (TemporaryFilename ?? "(no filename)");
            if (ScanDataExists)
            {
                result += " (exists)";
            }
            if (WasRenamed)
            {
                result += " (was:" + OriginalFilename + ")";
            }
            if (IsDegraded == true)
            {
                result += ", Degraded";
            }
            return result;
        }

        /// <summary>
        /// esd must not be null. The tooth comparison is order-sensitive against the sorted
        /// definition teeth, and null and empty lists count as equal.
        /// </summary>
        public bool IsEqual(ExtendedScanDefinition esd, Origin origin)
        {
            return ScanDataType == esd.ScanDataType
                && Strategy == esd.Strategy
                && (ToothNumber ?? new List<int>()).SequenceEqual(Sorted(esd.Teeth) ?? new List<int>())
                && Origin == origin;
        }

        /// <summary>
        /// Changes only the stored names. The file on disk is not touched.
        /// </summary>
        public void ChangeFileExtension(string newFileExtension)
        {
            TemporaryFilename = Path.ChangeExtension(TemporaryFilename, newFileExtension);
            TemporaryFilenameWithDir = Path.ChangeExtension(TemporaryFilenameWithDir, newFileExtension);
        }

        /// <summary>
        /// TemporaryFilenameWithDir must be set. A bare name is placed in the current directory. A
        /// path is accepted only if its directory string equals the current one exactly. The file
        /// is moved before any field changes, so a failed move leaves the object unchanged.
        /// </summary>
        public bool RenameTo(string newFilename)
        {
            //ignore successive renames (we only keep the first rename for the Undo)
            if (WasRenamed)
            {
                return false;
            }
            //if a full filename is given, it must be
            //a) for the renaming directory
            //b) different from the current filename
            string dir = Path.GetDirectoryName(newFilename);
            if (String.IsNullOrEmpty(dir))
            {
                newFilename = Path.Combine(Path.GetDirectoryName(TemporaryFilenameWithDir), newFilename);
            }
            else if (!Path.GetDirectoryName(TemporaryFilenameWithDir).Equals(dir))
            {
                return false;
            }
            if (!InternalRename(TemporaryFilenameWithDir, newFilename))
            {
                return false;
            }
            OriginalFilename = TemporaryFilename;
            TemporaryFilename = Path.GetFileName(newFilename);
            TemporaryFilenameWithDir = newFilename;
            return true;
        }

        /// <summary>
        /// Moves the file back to OriginalFilename in the same directory and clears it, which
        /// allows a new rename afterwards. The fields stay unchanged if the move fails.
        /// </summary>
        public bool UndoRename()
        {
            //only allow to undo renaming once
            if (!WasRenamed)
            {
                return false;
            }
            string filename = Path.Combine(Path.GetDirectoryName(TemporaryFilenameWithDir), OriginalFilename);
            if (!InternalRename(TemporaryFilenameWithDir, filename))
            {
                return false;
            }
            TemporaryFilename = OriginalFilename;
            TemporaryFilenameWithDir = filename;
            OriginalFilename = null;
            return true;
        }

        /// <summary>
        /// Any exception from File.Move, for example when the target already exists, is traced and
        /// turned into false.
        /// </summary>
        private bool InternalRename(string from, string to)
        {
            try
            {
                File.Move(from, to);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    "ScanManagerInfo: Failed to rename file from " + from
                    + " to " + Path.GetFileName(to) + "\n" + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the tooth numbers sorted ascending, or null when the input list is null.
        /// </summary>
        private List<int> Sorted(IList<Tooth> inList)
        {
            if (inList == null)
            {
                return null;
            }
            var outList = inList.Select(t => t.Number).ToList();
            outList.Sort();
            return outList;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and also accepts numeric strings. Empty text or any
        /// parse failure returns defaultValue.
        /// </summary>
        private T StringToEnum<T>(string stringValue, T defaultValue)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                try
                {
                    var value = (T)Enum.Parse(typeof(T), stringValue);

                    return value;
                }
                catch
                {
                }
            }
            return defaultValue;
        }
    }
}
