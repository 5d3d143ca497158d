namespace welnodor.Maintenance
{
    using DentalConfig;

    using Microsoft.Win32;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Text;
    using System.Reflection;

    /// <summary>
    /// Dental software runtime information.
    /// </summary>
    [GenerateXmlSerializerInclude]
    public class SolverenAppInfo
    {
        #region field(s)

        #region public

        public const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

        // combined info strings
        public string PCInfo;
        public string DisplayAdapterInfo;
        public string ApplicationSettingsBase64;

        // language infos
        public string LanguageId;
        public string SystemLanguage;

        // operating system infos
        // may include numeric information but is a text string
        public string OperatingSystem;

        public uint USBStatus;

        // raw OS version information
        public DentalConfig.ConfigBase.OsVersionInfoEx RtlOSVersion;
        public bool IsRtlOSVersionValid;

        public uint LastTimeOfServerResponseSecondsSinceFirstJanuaryOf2000UTC;
        public uint DFLAGS;

        // welnodor dental software allowed
        public bool DentalCADAllowed;
        /// <summary>
        /// available for welnodor modelmanager
        /// </summary>
        public bool DentalCADAllowedM;

        public bool DentalCADAllowedRequired;

        /// <summary>
        /// extracted module information from the dongle
        /// </summary>
        public ulong ActivatedModules64;

        /// <summary>
        /// extracted module information from the dongle, only for welnodor ModelManager to allow or disallow function
        /// </summary>
        public ulong ActivatedModules64M;

        /// <summary>
        /// extracted module information from the server
        /// </summary>
        public ulong ActivatedModules64Server;

        /// <summary>
        /// extended dongle serial, e.g. "100312345;ef27h" is modular dongle
        /// </summary>
        public string ExtendedDongleSerial;

        // the read out max build that should be usabled
        public int MaxEngineBuild;
        public int ContractBegin;
        public int GroupID;
        public string BuildSystemString;
        public int BuildNumberDay;
        public int BuildSystemDongleType;
        public int DongleTypeWithBranding;

        // is PPU activated with dongle
        public bool IsPPU;

        // is demo version of software
        public bool IsDemo;

        // is a demo version based on 'Dongle Expire' or missing dongle
        public bool IsDemoVersion;

        // is a scan software dongle
        public bool IsScanDongle;

        // contains the nesting module
        public bool HasNesting;

        // contains the trusmile module
        public bool HasTruSmile;

        // contains the welnodor Dental CAD module
        public bool HasDentalCad;

        // contains the scan management module
        public bool HasScanManager;

        // contains the model creator module
        public bool HasModelCreator;

        // contains the model repair module
        public bool IsMR;

        /// <summary>
        /// is in safety mode, 1-30 indicates the number of days the software is still operable in safety mode
        /// </summary>
        public int? IsSafetyModeDays;

        public int EngineBuild;

        // engine build string with separator for dots
        public string EngineBuildString { get; set; }

        // from HKLM/VendorProduct
        public string VendorProductName;
        public string VendorProductVersion;

        public string CustomerBrandingString;
        public string CustomerBrandingName;
        public string CustomerBrandingDate;

        /// <summary>
        /// special reason when software starts, e.g. "welnodor ImplantStudio.bat", an empty content indicates that
        /// the standard desktop or shortcut starting was used
        /// </summary>
        public string RequestReason;

        public int CustomerId { get; set; }
        public string MachineGuid { get; set; }
        public string MachineGuidL { get; set; }
        public string MachineGuidId { get; set; }
        public string MachineGuidHW { get; set; }
        public bool? SilentOrCommandLineMode;
        public int? MKVID { get; set; }

        /// <summary>
        /// has the "about box" been shown once already
        /// </summary>
        public bool? AboutBoxWasOpenOnce;
        public string LastShowUpdateDate;
        public int? LastShowUpdateInt;

        public bool AllowKeysFromServer;

        public string USBDInfo;

        public string Input3DMouseDescriptor;

        public string AlternativeRecentDNGLS;
        public string CU;
        public string OInfo;

        /// <summary>
        /// excplict loaded Software settings = DP_VO.config, DP_VU.config and DP_VOM.config
        /// </summary>
        public string LoadedAppSettings;

        public string RInfo;

        #endregion

        #endregion

        public static int StatisticsLogUsage(string FeatureName)
        {
            return StatisticsLogUsageWithCount(FeatureName, 1);
        }

        private static object _StatisticsLogLockObject = new object();
        public static string _StatisticsLogUsageKey = null;
        public static bool DebugTraceOutputStatisticsLogUsage = Environment.CommandLine.Contains(@"/DebugTraceOutputStatisticsLogUsage");

        private static string _StatisticsLogMaskFeatureName(string FeatureName)
        {
            /* http://stackoverflow.com/questions/15800365/remove-all-nonalpha-numeric-characters-from-a-string */
            /* symbols used: http://stackoverflow.com/questions/408064/c-sharp-string-replace-removing-weird-characters-not-using-regex?noredirect=1&lq=1 */

            if (string.IsNullOrEmpty(FeatureName))
            {
                return FeatureName;
            }

            /* convert to ASCII only */
            FeatureName = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.ASCII, (Encoding.UTF8.GetBytes(FeatureName))));

            StringBuilder sb = new StringBuilder();
            char[] allowedSymbols = new char[] { '!', '#', '%', '-', '_', '.', '?', '$' };

            for (int i = 0; i < FeatureName.Length; ++i)
            {
                char c = FeatureName[i];

                bool allowed = false;
                if (c >= 'A' && c <= 'Z')
                {
                    allowed = true;
                }
                else if (c >= 'a' && c <= 'z')
                {
                    allowed = true;
                }
                else if (c >= '0' && c <= '9')
                {
                    allowed = true;
                }
                else if (Enumerable.Contains(allowedSymbols, c))
                {
                    allowed = true;
                }

                if (!allowed)
                {
                    sb.Append('_');
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Trim(new char[] { ' ', '"' });
        }

        /// <summary>
        /// Log statistics values to the registry
        /// </summary>
        /// <param name="FeatureName">Name of the feauture</param>
        /// <returns>always 0</returns>
        public static int StatisticsLogUsageWithCount(string FeatureName, uint count)
        {
            bool DebugOut = false;
            try
            {
                if (string.IsNullOrEmpty(_StatisticsLogUsageKey))
                {
                    return 0;
                }

                if (string.IsNullOrEmpty(FeatureName))
                {
                    return 0;
                }

                FeatureName = _StatisticsLogMaskFeatureName(FeatureName);

                if (string.IsNullOrEmpty(FeatureName))
                {
                    return 0;
                }

                if (count <= 0)
                {
                    return 0;
                }

                try
                {
                    lock (_StatisticsLogLockObject)
                    {
                        RegistryEditorBase reb = new RegistryEditorBase(_StatisticsLogUsageKey);

                        uint current = reb.GetUInt32(FeatureName) ?? 0;
                        reb.SetUInt32(FeatureName, current + count);

                        if (DebugTraceOutputStatisticsLogUsage && !DebugOut)
                        {
                            System.Diagnostics.Trace.WriteLine("StatisticsLogUsageWithCount(" + FeatureName + "," + count + ", old=" + current + ")");
                            DebugOut = true;
                        }
                    }
                }
                catch (Exception)
                {
                    _StatisticsLogUsageKey = null;
                }

                return 0;
            }
            finally
            {
                if (DebugTraceOutputStatisticsLogUsage && !DebugOut)
                {
                    System.Diagnostics.Trace.WriteLine("StatisticsLogUsageWithCount(" + FeatureName + "," + count + ")");
                    DebugOut = true;
                }
            }
        }


        public static uint? GetStatisticsLogUsage(string FeatureName)
        {
            if (string.IsNullOrEmpty(_StatisticsLogUsageKey))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(FeatureName))
            {
                return 0;
            }

            FeatureName = _StatisticsLogMaskFeatureName(FeatureName);

            if (string.IsNullOrEmpty(FeatureName))
            {
                return 0;
            }

            try
            {
                lock (_StatisticsLogLockObject)
                {
                    RegistryEditorBase reb = new RegistryEditorBase(_StatisticsLogUsageKey);

                    uint? result = reb.GetUInt32(FeatureName);

                    return result;
                }
            }
            catch (Exception)
            {
                _StatisticsLogUsageKey = null;
            }

            return 0;
        }

        private static readonly string SoftwareEULAInformationKey = @"Software\DentalCAD\Statistics";
        private static readonly string SoftwareEULAInformationKeyFeatureName = @"SoftwareEULAInformationMessageBoxPresentedv1";

        public static int GetSoftwareEULAInformationMessageBoxPresented()
        {
            try
            {
                string FeatureName = SoftwareEULAInformationKeyFeatureName;

                if (string.IsNullOrEmpty(FeatureName))
                {
                    return 0;
                }

                RegistryEditorBase reb = new RegistryEditorBase(SoftwareEULAInformationKey);
                return reb.GetInt32(FeatureName) ?? 0;
            }
            catch (Exception err)
            {
                ErrorReporting.HandleException(err);
                return -1;
            }
        }

        public static int SetSoftwareEULAInformationMessageBoxPresented()
        {
            try
            {
                string FeatureName = SoftwareEULAInformationKeyFeatureName;

                if (string.IsNullOrEmpty(FeatureName))
                {
                    return 0;
                }

                RegistryEditorBase reb = new RegistryEditorBase(SoftwareEULAInformationKey);
                int count = reb.GetInt32(FeatureName) ?? 0;

                int wnew = Math.Max(count, 0);
                ++wnew;

                reb.SetInt32(FeatureName, wnew);

                return wnew;
            }
            catch (Exception err)
            {
                ErrorReporting.HandleException(err);
                return -1;
            }
        }

        #region collections

        /// <summary>
        /// All loaded processes
        /// </summary>
        public List<string> Procs = new List<string>();

        /// <summary>
        /// Information about installed packages
        /// </summary>
        [XmlArray("InstalledPackages")]
        [XmlArrayItem("Package")]
        public List<InstalledPackageInformation> InstalledPackageInformation = new List<InstalledPackageInformation>();

        #endregion

        #region public fields

        // full path to the executable
        public string Executable = Assembly.GetEntryAssembly().Location;

        // assembly filename of this assembly
        public string SolverenAppInfoAssembly = Assembly.GetExecutingAssembly().Location;

        public int? DongleVersion = null;
        public uint? RawUID = null;
        public bool Is64BitSystem = DentalConfig.ConfigBase.Is64Bit;
        public bool Is64BitOperatingSystem = DentalConfig.ConfigBase.Is64BitOperatingSystem;
        public bool? IsVMGuest = null;
        public bool? IsOpenedSoftware = null;
        public bool? ImplantPlanningMode = null;
        public bool? EducationalLicenseMode = null;
        public string AppId = Assembly.GetEntryAssembly().FullName;
        public bool? DateTimeInvariantCulture = null;
        public string TimeZone = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public string TimeZoneStandardName = System.TimeZone.CurrentTimeZone.StandardName;
        public string TimeZoneDaylightName = System.TimeZone.CurrentTimeZone.DaylightName;
        public string TimeUTC = DateTime.UtcNow.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
        public string TimeLocal = DateTime.Now.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
        public string TimeOfSoftwareStartUtc = DentalConfig.ConfigBase.TimeOfDentalConfigInitializationUtc.ToString("yyyy-MM-dd-HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
        public string TimeOfSoftwareStartLocal = DentalConfig.ConfigBase.TimeOfDentalConfigInitialization.ToString("yyyy-MM-dd-HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);

        // number of times the software EULA information message box was presented
        public int SoftwareEULAInformationMessageBoxPresented = GetSoftwareEULAInformationMessageBoxPresented();

        public List<FileInfo> Modules = new List<FileInfo>();
        public List<FileInfo> ScannerPlugins = new List<FileInfo>();
        public List<FileInfo> CAMPlugins = new List<FileInfo>();
        public List<FileInfo> AuthorizationFiles = new List<FileInfo>();
        #endregion

        public SolverenAppInfo()
        {
            // Application Branding strings we will put in the struct
            CustomerBrandingString = DentalConfig.ErrorReporting.GetMetaData("CustomerBrandingString");
            CustomerBrandingName = DentalConfig.ErrorReporting.GetMetaData("CustomerBrandingName");
            CustomerBrandingDate = DentalConfig.ErrorReporting.GetMetaData("CustomerBrandingDate");
        }

        public SolverenAppInfo(bool queryData, string ExtendedDongleSerial)
            : this()
        {
            this.ExtendedDongleSerial = ExtendedDongleSerial;

            // this Bool is set to true as by convention of Windows,
            // only a few calls are really culture dependent, but this is not
            // really implemented everywhere here in the code, so
            // we consider only locale-independent calls
            DateTimeInvariantCulture = true;
        }

        [XmlIgnore]
        public bool IsRawUIDSpecified
        {
            get { return RawUID != null; }
        }

        #region property "request date"

        [XmlIgnore]
        public DateTime RequestDate
        {
            get;
            set;
        }

        [XmlElement("RequestDate")]
        public string RequestDateString
        {
            get
            {
                return this.RequestDate.ToUniversalTime().ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                System.DateTime result = DateTime.MinValue;
                if (System.DateTime.TryParseExact(
                    value,
                    DATE_FORMAT,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                    out result))
                {
                    this.RequestDate = result;
                }
            }
        }

        #endregion

        /// <summary>
        /// formats the contents of this instance into XML
        /// </summary>
        /// <returns>string with XML format</returns>
        public string ToXML()
        {
            var xmlSerializer = DentalConfig.ConfigBase.GetXmlSerializer(typeof(SolverenAppInfo));
            using (var ms = new MemoryStream())
            {
                xmlSerializer.Serialize(ms, this);
                ms.Seek(0, SeekOrigin.Begin);
                using (var reader = new StreamReader(ms))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// File Details
        /// </summary>
        public class FileInfo
        {
            #region public fields

            /// <summary>
            /// file name incl. path
            /// </summary>
            public string FileName;

            /// <summary>
            /// file hash
            /// </summary>
            public string Hash;

            public bool IsLoaded;

            /// <summary>
            /// certificate public key (optional, only filled when IsCertified isn't 0)
            /// </summary>
            public string CertificatePublicKeyString;

            /// <summary>
            /// is a certificate available, if it's != 0, then demands a filled out CertificatePublicKeyString
            /// </summary>
            public int IsCertified;

            /// <summary>
            /// is information about certificate if available
            /// </summary>
            public string CertificateInfo;
            #endregion

            #region property "specified"

            public bool FileNameSpecified
            {
                get { return !string.IsNullOrEmpty(this.FileName); }
            }

            public bool HashSpecified
            {
                get { return !string.IsNullOrEmpty(this.Hash); }
            }

            public FileInfo()
            {
            }

            public FileInfo(string fileName, string hash, bool IsLoaded)
            {
                this.FileName = fileName;
                this.Hash = hash;
                this.IsLoaded = IsLoaded;
            }


            public bool IsLoadedSpecified
            {
                get { return this.IsLoaded; }
            }

            public bool CertificatePublicKeyStringSpecified
            {
                get { return !string.IsNullOrEmpty(this.CertificatePublicKeyString); }
            }

            public bool IsCertifiedSpecified
            {
                get { return this.IsCertified != 0; }
            }

            public bool IsCertificateInfoSpecified
            {
                get { return !string.IsNullOrEmpty(this.CertificateInfo); }
            }

            #endregion
        }
    }
}
