/*
 * Works out whether a scan's output file already exists on disk, and derives the variants of that
 * file's path. The stored output filename is the central state. Setting it, or setting the
 * treatment modification date, recomputes ScanDataExists through ScanRequired, which probes the
 * file system. The registered, "-unregistered" and "-preregistered" names are made by stripping a
 * marker from the stored name or inserting one before its extension. Each variant is then expanded
 * over the extensions from GetExtensionsToCheck before File.Exists is called. When the XML scan
 * data setting is on, existence is read from the attached ScanData or DowngradableScan instead of
 * the cached flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using dorlaNia.Model;

namespace dorlaNia
{
    public class ExtendedScanDefinition : ScanDefinition
    {
       /// <summary>
       /// Cached existence flag. The getter reads it only when the XML scan data setting is off,
       /// and the setter leaves it unchanged while ScanData is attached.
       /// </summary>
       private bool _scanDataExists;
       /// <summary>
       /// Backing field for LastTreatmentModDate. Only that property's getter reads it.
       /// </summary>
       DateTime? _lastTreatmentModDate = null;

        public string Description { get; set; }

        public string FileNameUserFriendly { get; set; }

        public string UserScanHelpImageString { get; set; }
        public bool CombineScanHelpImageWithTeeth { get; set; }
        public bool StoreAsPointCloud { get; set; }
        public bool EnforceMultiDiePlate { get; set; }      // specifies if the scan is Multidieplate if the originally planned scan was MultiDie

        public string ProjectName { get; set; }

        /// <summary>
        /// The setter writes both the local field and the base property, then refreshes
        /// ScanDataExists. A null or empty name always means no data. Any other name gives the
        /// negation of ScanRequired, so each assignment touches the disk.
        /// </summary>
        public override string OutputFilename
        {
            get { return _outputFileName; }
            set
            {
                // Assigned before ScanRequired runs, because every derived name below is computed
                // from _outputFileName.
                _outputFileName = value;
                base.OutputFilename = value;
                if (string.IsNullOrEmpty(_outputFileName))
                {
                    ScanDataExists = false;
                }
                else
                {
                    ScanDataExists = !ScanRequired();
                }
            } 
        }

        // For use by DorlaNia
        public bool IsImpressionScan { get; set; }
        public bool IsImplantPositionScan { get; set; }

        // needs to be kept for a while since the old WelnoDor versions use it !!!
        //  Therefore we need to work with the unregistered scan raw file name
        [Obsolete]
        public string OutputFilenameUnregistered
        {
            get
            {
                if (string.IsNullOrEmpty(_outputFileName))
                {
                    return _outputFileName;
                }

                // Scanners without Z-axis orientation and impression scans get the name with
                // "-unregistered" inserted before the extension. All other cases keep the stored
                // name unchanged.
                if (!DentalConfig.ScanManager.DentalProjectNaming.ScannerHasZAxisOrientation || IsImpressionScan)
                {
                    // return the raw Filename
                    return OutputFilenameUnregisteredRaw;
                }
                // return the input filename that have no "-unregistered" appended to them
                return _outputFileName;
            }
        }

        //=============== OutputFilenameIsUnregistered ===================

        public bool? OutputFilenameIsUnregistered
        {
            get
            {
                // Null rather than false when there is no filename, so callers can tell "unknown"
                // apart from "not unregistered".
                if (string.IsNullOrEmpty(_outputFileName))
                {
                    return null;
                }
                var fileName = Path.GetFileNameWithoutExtension(_outputFileName);
                // The test looks only at the end of the file name without extension and ignores
                // case, so "C:\p\scan-Unregistered.stl" gives true.
                if (fileName.ToLowerInvariant().EndsWith("-unregistered".ToLowerInvariant()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Example: "C:\p\scan.stl" becomes "C:\p\scan-unregistered.stl".
        /// "C:\p\scan-preregistered.stl" is first reduced to "C:\p\scan.stl" by
        /// OutputFilenameRegisteredRaw and then gives the same result.
        /// </summary>
        public string OutputFilenameUnregisteredRaw
        {
            get
            {
                return InsertMarkerIntoRegisteredFilename("-unregistered");
            }
        }

        //=============== OutputFilenameRegisteredRaw ===================

        public string OutputFilenameRegisteredRaw
        {
            get
            {
                if (string.IsNullOrEmpty(_outputFileName))
                {
                    return _outputFileName;
                }
                // The suffix checks guarantee the marker ends the file name, so removing its last
                // occurrence in the full path removes exactly that suffix and keeps the directory
                // and extension.
                if (this.OutputFilenameIsUnregistered == true)
                {
                    // return the registered filename - strip of the "-unregistered"   
                    return ExtractLastOccurenceOfString(_outputFileName, "-unregistered");
                }
                else if (this.OutputFilenameIsPreregistered == true)
                {
                    // return the registered filename - strip of the "-preregistered"   
                    return ExtractLastOccurenceOfString(_outputFileName, "-preregistered");
                }
                return _outputFileName;
            }
        }

        /// <summary>
        /// Removes only the last case-insensitive match and returns the input unchanged when there
        /// is none. For example, ("a-x-b-x.stl", "-x") gives "a-x-b.stl".
        /// </summary>
        private string ExtractLastOccurenceOfString(string str, string str2Search)
        {
            int idx = str.LastIndexOf(str2Search, StringComparison.InvariantCultureIgnoreCase);
            if (idx < 0)
            {
                return str;
            }
            else
            {
                return (str.Substring(0, idx) + str.Substring(idx + str2Search.Length));
            }

        }

        /// <summary>
        /// Always starts from the registered name, so markers never stack: an "-unregistered" name
        /// asked for its preregistered form gives "...-preregistered", not both markers. The path
        /// is rebuilt with a backslash between the directory and the file name.
        /// </summary>
        private string InsertMarkerIntoRegisteredFilename(string marker)
        {
            var registeredFile = OutputFilenameRegisteredRaw;
            if (string.IsNullOrEmpty(registeredFile))
            {
                return registeredFile;
            }

            string unregisteredDir = System.IO.Path.GetDirectoryName(registeredFile);
            var registeredFileWithoutExt = System.IO.Path.GetFileNameWithoutExtension(registeredFile);
            var ext = System.IO.Path.GetExtension(registeredFile);

            return string.Format(@"{0}\{1}{2}{3}", unregisteredDir, registeredFileWithoutExt, marker, ext);
        }

        //=============== Preregister ========================
        
        // Preregistered files
        //  are sent by dorlaNia to welnoDor to unregister
        //  and then to dorlaNia to register again
        //  to let it look as if the scanner was actually rotated
        //  when it is not really

        public bool? OutputFilenameIsPreregistered
        {
            get
            {
                if (string.IsNullOrEmpty(_outputFileName))
                {
                    return null;
                }
                // Same case-insensitive suffix test as OutputFilenameIsUnregistered, returning
                // null when there is no filename.
                var fileName = Path.GetFileNameWithoutExtension(_outputFileName);
                if (fileName.ToLowerInvariant().EndsWith("-preregistered".ToLowerInvariant()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Example: "C:\p\scan-unregistered.stl" becomes "C:\p\scan-preregistered.stl", because the
        /// existing marker is stripped before the new one is inserted.
        /// </summary>
        public string OutputFilenamePreregisteredRaw
        {
            get
            {
                return InsertMarkerIntoRegisteredFilename("-preregistered");
            }
        }
        //============= end Preregister ===================
        // ============  Public util methods ===========
            
        public DateTime? LastTreatmentModDate
        {
            get { return _lastTreatmentModDate; }
            // The date itself is never read by ScanRequired. Assigning it only re-checks the disk
            // and, through the ScanDataExists setter, raises the change notification.
            set 
            {
                _lastTreatmentModDate = value;
                if (string.IsNullOrEmpty(OutputFilename))
                {
                    ScanDataExists = false;
                }
                else
                {
                    ScanDataExists = !ScanRequired();
                }
            }
        }
        public string ColorKeyForAll { get; set; }

        /// <summary>
        /// When this is set, it takes precedence. ScanDataExists reads it under the XML setting,
        /// its setter ignores assignments, and ScanRequired checks its temporary file instead of
        /// the derived names.
        /// </summary>
        public ScanData ScanData;

        // Used by dormevio to check if the same scan exists downgradable
        //  e.g. a bite registration before a full bg antagonist scan
        public ScanData DowngradableScan;

        public bool ScanDataExists
        {
            get
            {
                // Under the XML setting, existence comes from ScanData, or from DowngradableScan
                // only when ScanData is null. The cached flag is not consulted in that mode.
                if (DentalConfig.ConfigBase.ApplicationSettings.ScanManagerWriteScanDataXmlFile)
                {
                    if (ScanData != null)
                    {
                        return ScanData.ScanDataExists;
                    }
                    else
                    {
                        return (DowngradableScan != null && DowngradableScan.ScanDataExists);
                    }
                }
                else // legacy code
                {
                    return _scanDataExists;
                }
            }

            set
            {
                // While ScanData is attached, assignments are dropped and no PropertyChanged is
                // raised, whatever the value.
                if (this.ScanData != null)
                {
                    return;
                }

                _scanDataExists = value;

                OnPropertyChanged("ScanDataExists");
            }
        }

        private Origin _forcedOrigin;
        public Origin ForcedOrigin
        {
            get { return _forcedOrigin; }
            set { _forcedOrigin = value; }
        }

        /// <summary>
        /// Lets outside code raise PropertyChanged for this object, since OnPropertyChanged is
        /// otherwise only reachable from inside the class hierarchy.
        /// </summary>
        public void TriggerPropertyChange(string propName)
        {
            OnPropertyChanged(propName);
        }

        /// <summary>
        /// Returns false as soon as any candidate file exists. The candidates are ScanData's
        /// temporary file, or DowngradableScan's when ScanData is null. Only if neither gives a
        /// name are all registered, unregistered and preregistered names checked across every
        /// extension. If nothing exists, implant outputs get a per-tooth check, and every other
        /// output needs a scan.
        /// </summary>
        public bool ScanRequired()
        {
            var conflictingFileNames = new List<string>();

            if (ScanData != null && !string.IsNullOrEmpty(ScanData.TemporaryFilenameWithDir))
            {
                conflictingFileNames.Add(ScanData.TemporaryFilenameWithDir);
            }
            
            if (ScanData == null && DowngradableScan != null && !string.IsNullOrEmpty(DowngradableScan.TemporaryFilenameWithDir))
            {
                conflictingFileNames.Add(DowngradableScan.TemporaryFilenameWithDir);
            }

            // Fallback path: each of the three name variants is combined with every entry of
            // GetExtensionsToCheck, so three times that list's length of paths are probed.
            if (conflictingFileNames.Count == 0)
            {
                conflictingFileNames.AddRange(GetPossibleOutputFileNamesUnregistered());
                conflictingFileNames.AddRange(GetPossibleOutputFileNamesRegistered());
                conflictingFileNames.AddRange(GetPossibleOutputFileNamesPreregistered());
            }


            // Check that these files do not exist
            foreach (var fileWithFileNameWithDir in conflictingFileNames)
            {
                if (System.IO.File.Exists(fileWithFileNameWithDir))
                {
                    return false;
                }
            }

            // IMPANT .stl files are special - they are either and implant screw or an implant head
            //   and have special filename ending --> treat these specially here !!
            var imp_ext = this.GetExistingOutputFileName();
            var imp_ext_list = new List<string>
            {
                DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_REFERENCE_EXT,
                DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_POSITION_EXT
            };
            if (!string.IsNullOrEmpty(imp_ext) &&
                imp_ext_list.Contains(Path.GetExtension(imp_ext), StringComparer.InvariantCultureIgnoreCase))
            {
                var poss_files = this.GetPossibleFileNamesForExt(imp_ext, GetExtensionsToCheck());
                // The scan is required as soon as one tooth has neither its registered nor its
                // "-unregistered" file. If every tooth has one of them, no scan is required.
                if (this.ToothNumber != null && this.ToothNumber.Count > 0) // For each tooth already registered in the teeth field
                {
                    foreach (var tooth in this.ToothNumber)
                    {
                        var f = DentalConfig.ScanManager.DentalProjectNaming.ReplaceJawMarkerInFileNameByToothId(imp_ext, tooth);

                        string f_reg = null;
                        string f_unreg = null;
                        // Example: "C:\p\x-unregistered.ext" gives f_reg "C:\p\x.ext". A plain
                        // "C:\p\x.ext" gives f_unreg "C:\p\x-unregistered.ext". The regex removes
                        // every occurrence of the marker, ignoring case.
                        if (f.IndexOf("-unregistered", StringComparison.InvariantCultureIgnoreCase) > -1)
                        {
                            f_reg = System.Text.RegularExpressions.Regex.Replace(f, @"-unregistered", "",
                                                                     System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            f_unreg = f;
                        }
                        else
                        {
                            f_reg = f;
                            var ext = Path.GetExtension(f_reg);
                            var dir = Path.GetDirectoryName(f_reg);
                            var file = Path.GetFileNameWithoutExtension(f_reg);
                            f_unreg = dir + "\\" + file + "-unregistered" + ext;
                        }

                        if (!System.IO.File.Exists(f_reg) && !System.IO.File.Exists(f_unreg)) // Implant already registered in the DentalProject but not found in the folder
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else // We have an implant screw or an empty implant head, but we do not have any tooth registered in the DentalProject
                {
                    return false; // We have no tooth and no implant, could be the empty part of an Artikulator like 4_4_Artikulator
                }
            }
            // A non-implant output with no existing candidate file always needs a scan.
            return true;
        }

        /// <summary>
        /// Two definitions are equal when their OutputFilename strings match exactly,
        /// case-sensitively. Two instances that both have a null filename therefore compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj is ExtendedScanDefinition == false)
            {
                return false;
            }

            var second = obj as ExtendedScanDefinition;

            return this.OutputFilename == second.OutputFilename;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Removes the registered raw file when it exists and differs, ignoring case, from the
        /// final OutputFilename. For example, an OutputFilename of "scan-unregistered.stl" deletes
        /// "scan.stl". A failed delete is shown to the user through a translated message box rather
        /// than thrown.
        /// </summary>
        public void PerformPostScanOperations()
        {
            if (string.IsNullOrEmpty(this.OutputFilename))
            {
                return;
            }

            //---- delete the temporary scanner file if it is existing and is not equal the final name -----

            if (System.IO.File.Exists(this.OutputFilenameRegisteredRaw) 
                && !this.OutputFilename.Equals(this.OutputFilenameRegisteredRaw, StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    File.Delete(this.OutputFilenameRegisteredRaw);
                }
                catch (Exception ex)
                {
                    DentalConfig.SolverenMessageBox.Show(
                        string.Format(DentalConfig.ConfigBase.Translation["ScanManager.ErrorDeletingFile"],
                                      this.OutputFilenameRegisteredRaw, ex.Message));
                }
            }
        }

        /// <summary>
        /// Search order: OutputFilename over all extensions; then, for an unregistered name, the
        /// registered name over all extensions; then, for vestibular registration scans under the
        /// XML setting, the bite scan of the other jaw. If nothing is found, OutputFilename itself
        /// is returned, even when it does not exist.
        /// </summary>
        public string GetExistingOutputFileName()
        {
            var conflictingFileNames = GetPossibleOutputFileNames();

            var fileFound = false;
            foreach (var fileName in conflictingFileNames)
            {
                fileFound |= File.Exists(fileName);
                if (fileFound)
                {
                    return fileName;
                }
            }

            if (!fileFound && this.OutputFilenameIsUnregistered == true)
            {
                //search for the registered filename with different extensions
                fileFound = false;
                foreach (var registeredFileName in this.GetPossibleOutputFileNamesRegistered())
                {
                    fileFound |= File.Exists(registeredFileName);
                    if (File.Exists(registeredFileName))
                    {
                        return registeredFileName;
                    }
                }
            }

            if (!fileFound
                && this.Strategy == ScanType.VestibularRegistrationScan
                && DentalConfig.ConfigBase.ApplicationSettings.ScanManagerWriteScanDataXmlFile)
            {
                // search for invariant files

                string name = null;
                // file is upper bite scan but lower file already exists
                if (OutputFilename.Contains("lowerjaw"))
                {
                    name = OutputFilename.Replace("-lowerjaw", "");
                }
                else // Check for the lowerjaw bite tool is only necessary because of the upper-registered-example in OnUpgradeIfNeccessary
                {
                    name = OutputFilename.Replace("biteregister", "lowerjaw-biteregister"); // file is lower bite scan but upper file already exists
                }
                var fileList = GetPossibleFileNamesForExt(name, this.GetExtensionsToCheck());
                foreach (var fl in fileList)
                {
                    fileFound |= File.Exists(fl);
                    if (File.Exists(fl))
                    {
                        return fl;
                    }
                }

                if (!fileFound)
                {
                    // Repeats the same jaw swap on the registered raw name when the output name
                    // carries "-unregistered".
                    if (OutputFilenameIsUnregistered == true)
                    {
                        if (OutputFilenameRegisteredRaw.Contains("lowerjaw"))
                        {
                            name = OutputFilenameRegisteredRaw.Replace("-lowerjaw", "");
                        }
                        else
                        {
                            name = OutputFilenameRegisteredRaw.Replace("biteregister", "lowerjaw-biteregister");
                        }
                        fileList = GetPossibleFileNamesForExt(name, this.GetExtensionsToCheck());
                        foreach (var fl in fileList)
                        {
                            fileFound |= File.Exists(fl);
                            if (File.Exists(fl))
                            {
                                return fl;
                            }
                        }
                    }
                }
            }

            return OutputFilename;
        }

        /// <summary>
        /// Puts the output's own extension first, followed by every other supported extension.
        /// Example: ".stl" with supported {".ply", ".stl"} gives {".stl", ".ply"}. An implant
        /// extension returns a list containing only itself, so implant names are never probed under
        /// other formats.
        /// </summary>
        private List<string> GetExtensionsToCheck()
        {
            var conflictingExtensions = new List<string>();
            var ext = Path.GetExtension(_outputFileName);
            var imp_ext_list = new List<string>
            {
                DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_REFERENCE_EXT,
                DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_POSITION_EXT
            };
            if (imp_ext_list.Contains(ext, StringComparer.InvariantCultureIgnoreCase))
            {
                return new List<string> { ext };
            }
            conflictingExtensions.AddRange(DentalConfig.ExtensionManager.GetAllSupportedExtensionsForQuadaRix());
            if (conflictingExtensions.Contains(ext))
            {
                conflictingExtensions.Remove(ext);
            }
            conflictingExtensions.Insert(0, ext);
            return conflictingExtensions;
        }

        private List<string> GetPossibleOutputFileNamesUnregistered()
        {
            var conflictingFileNames = GetPossibleFileNamesForExt(OutputFilenameUnregisteredRaw, GetExtensionsToCheck());
            return conflictingFileNames;
        }

        private List<string> GetPossibleOutputFileNamesRegistered()
        {
            var conflictingFileNames = GetPossibleFileNamesForExt(this.OutputFilenameRegisteredRaw, GetExtensionsToCheck());
            return conflictingFileNames;
        }

        private List<string> GetPossibleOutputFileNamesPreregistered()
        {
            var conflictingFileNames = GetPossibleFileNamesForExt(this.OutputFilenamePreregisteredRaw, GetExtensionsToCheck());
            return conflictingFileNames;
        }

        private List<string> GetPossibleOutputFileNames()
        {
            var conflictingFileNames = GetPossibleFileNamesForExt(this.OutputFilename, GetExtensionsToCheck());
            return conflictingFileNames;
        }

        /// <summary>
        /// Path.ChangeExtension replaces the existing extension or appends one if there is none. A
        /// null name yields null entries, which File.Exists treats as missing.
        /// </summary>
        private List<string> GetPossibleFileNamesForExt(string fileName, List<string> extList)
        {
            var conflictingFileNames = new List<string>();
            foreach (var ext in extList)
            {
                var fn = Path.ChangeExtension(fileName, ext);
                conflictingFileNames.Add(fn);
            }
            return conflictingFileNames;
        }

        /// <summary>
        /// Builds a short label in the form "Strategy-ScanDataType" plus a part and the extension.
        /// The part is a jaw marker or a run of tooth numbers. Example: teeth 14 and 15 build the
        /// pattern (-[0-9]{2}){2}, which matches "-14-15" in "...\case-14-15.stl". A first tooth
        /// number above 99 switches the pattern to three digits.
        /// </summary>
        public string Debug_FileName
        {
            get
            {
                string part = "";
                if (OutputFilename.Contains("upperjaw"))
                {
                    part = "-upperjaw";  // Maxima
                }
                else if (OutputFilename.Contains("lowerjaw"))
                {
                    part = "-lowerjaw"; // Mandibula
                }
                else if (Teeth != null && Teeth.Count > 0)
                {
                    // Build regular expression.
                    var r = new Regex(@"(-[0-9]{" + (Teeth[0].Number > 99 ? 3 : 2) + @"}){" + Teeth.Count + @"}");

                    // Find matches in the string
                    var matches = r.Matches(OutputFilename);

                    // Take the last match as we search in files, the fisrt part is from the folder!
                    if (matches.Count > 0)
                    {
                        var m = new ArrayList(matches)[matches.Count - 1] as Match;
                        part = m.Value;
                    }
                }

                return string.Format(@"{0}-{1}{2}{3}", Strategy.ToString(), ScanDataType.ToString(), part, Path.GetExtension(OutputFilename));
            }
        }
    }
}
