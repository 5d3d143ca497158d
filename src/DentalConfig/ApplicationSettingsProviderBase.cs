using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using DentalConfig.Lookup;
using DentalConfig.Utils;
using welnodor;

namespace DentalConfig
{
    /// <summary>
    /// Internal Use.
    /// </summary>
    [Serializable]
    public class ApplicationSettingsProviderBase
    {
        #region CommandLine

        [DllImport("shell32.dll", SetLastError = true)]
        static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        /// <summary>
        /// The application currently running.
        /// </summary>
        public DentalApps CurrentApp;

        /// <summary>
        /// Gets the is visual studio2013.
        /// </summary>
        /// <value>The is visual studio2013.</value>
        public readonly bool IsVisualStudio2013 = Environment.Version.Major >= 4;
        /// <summary>
        /// Gets a value indicating whether this instance is internal build.
        /// Is internal if built during day 0 "welnodor exx.yy.0.0".
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is internal build; otherwise, <c>false</c>.
        /// </value>
        public static bool IsInternalBuild { get { return BuildInfo.BuildNumberDay == 0; } }
        /// <summary>
        /// Language-File name is e.g. english
        /// </summary>
        public string LanguageId = "english";

        /// <summary>
        /// Gets or sets a value indicating whether [language duplicate keyword check].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [language duplicate keyword check]; otherwise, <c>false</c>.
        /// </value>
        public bool LanguageDuplicateKeywordCheck = IsInternalBuild;

        /// <summary>
        /// Allow welnodor software to deny to start if language or one of the required languages are missing (return silently)
        /// </summary>
        public bool LanguageDenyMissingFiles;

        /// <summary>
        /// Gets or sets a value indicating whether [solveren message box blocks software only].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [solveren message box blocks software only]; otherwise, <c>false</c>.
        /// </value>
        public bool SolverenMessageBoxBlocksSoftwareOnly = true;

        /// <summary>
        /// Gets or sets the solveren message box transparency margin in %.
        /// </summary>
        /// <value>
        /// The solveren message box transparency margin.
        /// </value>
        public double SolverenMessageBoxMinTransparencyMargin = 30;

        /// <summary>
        /// Gets or sets the solveren message box minimum height in pixels.
        /// to prevent showing mesages when the windows size is too small
        /// </summary>
        /// <value>The solveren message box min message height.</value>
        public double SolverenMessageBoxMinMessageHeight = 300;

        /// <summary>
        /// Gets or sets the solveren message box minimum width in pixels.
        /// to prevent showing mesages when the windows size is too small
        /// </summary>
        /// <value>The solveren message box min message width.</value>
        public double SolverenMessageBoxMinMessageWidth = 500;

        /// <summary>
        /// Gets or sets the solveren notification hide after seconds.
        /// </summary>
        /// <value>The solveren notification hide after seconds.</value>
        public int SolverenNotificationHideAfterSeconds { get { return _solverenNotificationHideAfterSeconds; } set { _solverenNotificationHideAfterSeconds = value; } }
        private int _solverenNotificationHideAfterSeconds = 6;

        /// <summary>
        /// Is Set if variable synax of "languages" are invalid
        /// </summary>
        public bool ShowUnknownApplicationSettings = (CommandLine.Contains(" /ShowUnknownApplicationSettings"));

        /// <summary>
        /// Is Set if language keyword is not found in selected language
        /// </summary>
        public bool ShowStringsUntranslated = (CommandLine.Contains(" /ShowStringsUntranslated"));

        /// <summary>
        /// Is Set if language keyword is not found in english
        /// </summary>
        public bool ShowStringsMissing = (CommandLine.Contains(" /ShowStringsMissing"));

        /// <summary>
        /// If true help notifications are shown
        /// </summary>
        public bool ShowHelpNotifications = true;

        /// <summary>
        /// Marker to run automatically without user input
        /// </summary>
        public bool AutoRun;

        /// <summary>
        /// Marker to exit directly without user input
        /// </summary>
        public bool AutoExit;

        /// <summary>
        /// Exit code used if an important message box is shown
        /// in AutoRun-Mode
        /// </summary>
        public int AutoExitErrorCode = -475;

        /// <summary>
        /// Gets the unit test mode.
        /// </summary>
        /// <value>The unit test mode.</value>
        [NonSerialized]
        protected bool? _unitTestMode;

        /// <summary>
        /// Flag to run the software with unit test options ON
        /// </summary>
        [XmlIgnore]
        public bool UnitTestMode { get { if (!IsInternalBuild) return false; return (_unitTestMode ?? false); } set { _unitTestMode = value; } }

        /// <summary>
        ///  AsyncHelper is used to configure while waiting which options are to allow
        ///  Enabling this option will result in artificial updating of progress bar
        ///  Internal Use only. Just for debugging
        /// </summary>
        public bool AsyncHelperSimulateLongRunningTasks;

        /// <summary>
        /// The _ async simulate long running tasks_ sleep time
        /// </summary>
        public int AsyncHelperSimulateLongRunningTasks_SleepTime = 100000;

        /// <summary>
        /// If true a window as shown a please wait is shown, if waiting period
        /// is longer as 1.5 seconds
        /// </summary>
        public bool AsyncHelperAllowPleaseWaitWindow = true;

        /// <summary>
        /// If we are waiting for a loading task, allow just another transport layer to show the
        /// please wait window sooner and with a shorter delay option
        /// </summary>
        public bool AsyncHelperAllowPleaseWaitWindowSpecialForLoadingOperations = true;

        /// <summary>
        /// Opacity real value used to blend all controls behind the modal "PleaseWait" window
        /// </summary>
        public double AsyncHelperAllowPleaseWaitWindowOpacity = 0.5;

        /// <summary>
        /// Opacity real value used to blend all controls behind the modal "PleaseWait" window for "loading operations"
        /// has different settings for the switch
        /// </summary>
        public double AsyncHelperAllowPleaseWaitWindowOpacityForLoadingOperations = 0.7;

        /// <summary>
        /// If set the cancel operation stops waiting for task arbitary after the given timespan
        /// if a specific task does not respond
        /// If only one task does not cancel then the hole operation does not return.
        /// (internal use)
        /// </summary>
        public int AsyncCancelWaitTimeoutPerStep = 3000;

        /// <summary>
        /// If set an overal timeoup is stated for all tasks, after the hole task should be
        /// canceled. If this does not return, all other tasks running will be forced to cancel
        /// (internal use)
        /// </summary>
        public int AsyncCancelWaitTimeoutOverall = 30000;

        /// <summary>
        /// The _debug assert async cancel wait timeout
        /// </summary>
        public bool DebugAssertAsyncCancelWaitTimeout;

        /// <summary>
        /// The _async cancel wait timeout _try get stack trace.
        /// </summary>
        public bool AsyncCancelWaitTimeoutTryGetStackTrace = true;

        /// <summary>
        /// The _async cancel wait timeout _per step enabled.
        /// </summary>
        public bool AsyncCancelWaitTimeoutPerStepEnabled = true;

        /// <summary>
        /// If true the open intraoral scan button is shown
        /// </summary>
        public bool ScanManagerAdvancedShowOpenInExplorer = true;

        /// <summary>
        /// Gets or sets a value indicating whether [intraoral scanner enforce situ scan].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [intraoral scanner enforce situ scan]; otherwise, <c>false</c>.
        /// </value>
        public bool IntraoralScannerEnforceSituScan;

        /// <summary>
        /// Gets or sets a value indicating whether [intraoral scanner enforce registered jaws].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [intraoral scanner enforce registered jaws]; otherwise, <c>false</c>.
        /// </value>
        public bool IntraoralScannerEnforceRegisteredJaws;

        /// <summary>
        /// Gets or sets a value indicating whether [intraoral scanner enforce digital impression scan].
        /// </summary>
        public bool IntraoralScannerEnforceDigitalImpressionScan;
        
        /// <summary>
        /// Enforces an antagonist type
        /// in scan loading process
        /// </summary>
        public bool IsIntraoralScannerAntagonistTypeEnforced { get { return !string.IsNullOrEmpty(EnforcedIntraoralScannerAntagonistType); } }

        /// <summary>
        /// Backfield for EnforcedIntraoralScannerAntagonistType.
        /// </summary>
        private string _intraoralScannerEnforceAntagonistType = null;

        /// <summary>
        /// Gets or sets the type of the intraoral scanner antagonist.
        /// </summary>
        /// <value>
        /// The type of the intraoral scanner antagonist.
        /// </value>
        public string EnforcedIntraoralScannerAntagonistType
        {
            get
            {
                if (IntraoralScannerEnforceRegisteredJaws)
                    return "RegisteredJaws";
                if (IntraoralScannerEnforceDigitalImpressionScan)
                    return "DigitalImpressionScan";
                if (_intraoralScannerEnforceAntagonistType != null && _intraoralScannerEnforceAntagonistType.Trim() != "")
                    return _intraoralScannerEnforceAntagonistType;
                return null;
            }
            set
            {
                _intraoralScannerEnforceAntagonistType = value;
            }
        }

        /// <summary>
        /// Gets the translation of the enforced antagonist type
        /// </summary>
        public string EnforcedIntraoralScannerAntagonistTypeTranslation
        {
            get
            {
                string value = EnforcedIntraoralScannerAntagonistType;
                if (string.IsNullOrEmpty(value))
                    return null;
                string translation = value;
                ConfigBase.Translation.TryTranslate("AntagonistType.Value." + value, ref translation);
                return translation;
            }
        }

        /// <summary>
        /// Should the AntagonistType automatically set to DigitalImpressionScan during
        /// LoadDigitalImpressionScanFile()
        /// </summary>
        public bool ScannerWhenLoadingDigitalImpressionScanAntagonistTypeAutoSelectDigitalImpressionScan = true;

        /// <summary>
        /// each digital impression for bite registration calculated for STL format and needed .xyznb
        /// from it and calculate antag
        /// uses homemade algorithm
        /// </summary>
        public bool ScanManagerDigitalImpressionDesktopSpecialBiteRegistration = true;

        /// <summary>
        /// How many additional scans need to be performed
        /// when in desktop mode and digital impression scans are used
        /// for bite registration
        /// 0 = No other scans
        /// 1 = One additional scan (up to now needed for registration)
        /// 2 = Two additional scans (up to now needed for rgistration) 
        /// </summary>
        public int ScanManagerDigitalImpressionDesktopBiteRegistrationAdditionalScans = 0;

        /// <summary>
        /// Old XP windows compatibility mode. If not set, it is detected from the operating system version
        /// </summary>
        public bool?  ScanManagerWinXPWindowCompatMode = null;


        /// <summary>
        /// Developement testing if XP is off
        /// </summary>
        public bool ScannerInvertBiteImpressionScan;

        private string _ScanManagerMeshExtension;

        /// <summary>
        /// Gets or sets the ScanManagerMeshExtension.
        /// </summary>
        /// <value>The ScanManagerMeshExtension.</value>
        public string ScanManagerMeshExtension
        {
            get
            {
                if (string.IsNullOrEmpty(_ScanManagerMeshExtension))
                    return ".stl";
                return _ScanManagerMeshExtension;
            }
            set { _ScanManagerMeshExtension = value; }
        }

        private string _ScanManagerPointCloudExtension;

        /// <summary>
        /// Gets or sets the scan manager point cloud extension.
        /// </summary>
        /// <value>
        /// The scan manager point cloud extension.
        /// </value>
        public string ScanManagerPointCloudExtension
        {
            get
            {
                if (string.IsNullOrEmpty(_ScanManagerPointCloudExtension))
                    return ".xyznb";
                return _ScanManagerPointCloudExtension;
            }
            set { _ScanManagerPointCloudExtension = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is windows XP or earlier.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is windows XP or earlier; otherwise, <c>false</c>.
        /// </value>
        public bool IsWindowsXPOrEarlier
        {
            get
            {
                OperatingSystem os = System.Environment.OSVersion;
                if (os.Platform == PlatformID.Win32Windows)
                {
                    /* Not supported OS */
                    return true;
                }

                if ((os.Platform == PlatformID.Win32NT) && (os.Version.Major <= 5))
                {
                    /* Not supported OS */
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Forces the Windows XP file association mode
        /// </summary>
        public bool ForceWindowsXPFileAssociationMode;

        /// <summary>
        /// Some hardware has worse performance drawing transparent models
        /// </summary>
        public bool ScanManagerNoTransparancy { get { if ((ScanManagerWinXPWindowCompatMode ?? IsWindowsXPOrEarlier) == true) return true; return _ScanManagerNoTransparancy; } set { _ScanManagerNoTransparancy = value; } }

        /// <summary>
        /// Backfield
        /// </summary>
        private bool _ScanManagerNoTransparancy;

        /// <summary>
        /// force "scan" only, disable restore/reload feature
        /// </summary>
        public bool ScanManagerIntraOralOnly = false;

        /// <summary>
        /// force "implant positioning" only, disable all other capabilities
        /// </summary>
        public bool ScanManagerImplantPositionOnly = false;

        /// <summary>
        /// Use a separate application to send data to scanner program
        /// (Cerec iTero NOT SUPPORTED)
        /// </summary>
        public bool ScanManagerUseScanPerUnit = false;

        /// <summary>
        /// Automatically start scanning without pressing scan button
        /// </summary>
        public bool ScanManagerAutoRun = false;

        /// <summary>
        /// If true preparation-only scans are available as extra jaw scans
        /// </summary>
        public bool ScanManagerPreparationsOnlyAsExtraJawScan = false;

        /// <summary>
        /// sort preparations so that needs to be restored preps are next to each orher
        /// </summary>
        public bool ScanManagerPreparationSortSeparateNeighboring;

        /// <summary>
        /// Backfield for "ScanManagerScanWaxupBothWayOptionAvail" property.
        /// </summary>
        public bool ScanManagerScanWaxupBothWayOptionAvail = false;

        /// <summary>
        /// Backfield for "ScanManagerScanWaxupBothWayEnabledByDefault" property.
        /// </summary>
        public bool ScanManagerScanWaxupBothWayEnabledByDefault = false;

        /// <summary>
        /// Backfield for "ScanManagerScanPrepOnMultiDieOptionAvail" property.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieOptionAvail = true;

        /// <summary>
        /// Backfield for "ScanManagerScanPrepOnMultiDieEnabledByDefault" property.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieEnabledByDefault = false;

        /// <summary>
        /// Backfield for "ScanManagerScanPrepOnMultiDieScanDataDetectionEnabled" property.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieScanDataDetectionEnabled = true;

        /// <summary>
        /// Backfield for "ScanManagerScanPrepOnMultiDieMixUpperWithLowerJawPreps" property.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieMixUpperWithLowerJawPreps = false;

        /// <summary>
        /// Backfield for "ScanManagerUseSingleScanColoring" property.
        /// </summary>
        public bool ScanManagerUseSingleScanColoring = false;

       /// <summary>
        /// the flag to remain the use of "ScanManagerUseSingleScanColoring" flag after
        /// scanning is done
        /// </summary>
        public bool ScanManagerKeepUseSingleScanColoringAfterScanning = false;

        /// <summary>
        /// Backfield for "ScanManagerContactPointScanningStepEnabled" property.
        /// </summary>
        public bool ScanManagerContactPointScanningStepEnabled = false;

        /// <summary>
        /// Backfield for "ScanManagerScanDataMaxAgeDifference" property.
        /// </summary>
        public int ScanManagerScanDataMaxAgeDifference = 2;

        /// <summary>
        /// Backfield for "ScanManagerIsAutoConnectEnabled" property.
        /// </summary>
        public bool ScanManagerIsAutoConnectEnabled = true;

        /// <summary>
        /// Backfield for "ScanManagerOmitRegistrationMarkerOnPreparationForTactileScanner" property.
        /// </summary>
        public bool ScanManagerOmitRegistrationMarkerOnPreparationForTactileScanner = true;

        /// <summary>
        /// is set if the single instance mode is activated
        /// </summary>
        public bool IsSingleInstanceModeActivated;

        /// <summary>
        /// if set to false scan manager does not shows scan button when scan result is coming from current scan session
        /// </summary>
        public bool ScanManagerAllowScanAgainAutomatically = true;

        /// <summary>
        /// if set the scan data xml file is written
        /// </summary>
        public bool ScanManagerWriteScanDataXmlFile = true;

        /// <summary>
        /// enforces scanning again when scan data already exists
        /// </summary>
        public bool ScanManagerEnforceScanAgainWhenScanDataExists;

        /// <summary>
        /// allows articulator scanning
        /// </summary>
        public bool ScanManagerAllowArticulatorScanning = false;

        /// <summary>
        /// if one treatment is loaded when Scanmanager module is started
        /// the name of the loaded treatment needs to be known
        /// </summary>
        [XmlIgnore]
        public string ScanManagerCurrentlyLoadedTreatmentPath;

        /// <summary>
        /// If true, welnodor won't add leading underscore to end filename of unfinished scans that have been scanned.
        /// Unfinished scans are those of teeth not scanned completely because the tooth type was changed after already
        /// giving a scan path.
        /// </summary>
        public bool ScanManagerUseUnfinishedFileNames = false;

        /// <summary>
        /// if set it overrides dental base multi die plugin name
        /// </summary>
        public string MultiDiePluginName = "MultiDiePlugin.Demo";

        /// <summary>
        /// Multi Die Scanning plugin file name
        /// </summary>
        public string MultiDiePluginDLLName;

        /// <summary>
        /// Attribute name which needs to be added to each separate stl if AddDieNumberToEachParameterFile
        /// is set to true
        /// </summary>
        public string DieTextualParameterName = "DieDescription";

        /// <summary>
        /// Prefix of the dynamic update server
        /// </summary>
        public string DynamicUpdateServerPrefix = "http://addons.vendor.example";

        /// <summary>
        /// if true the offline dir is used for dynamic updates
        /// </summary>
        public bool DynamicUpdateUseOfflineDir;

        /// <summary>
        /// The _ dynamic update offline dir
        /// </summary>
        public string _DynamicUpdateOfflineDir;

        /// <summary>
        /// Gets or sets the dynamic update offline dir.
        /// </summary>
        /// <value>The dynamic update offline dir.</value>
        public string DynamicUpdateOfflineDir
        {
            get
            {
                if (!string.IsNullOrEmpty(_DynamicUpdateOfflineDir))
                {
                    if (!Path.IsPathRooted(_DynamicUpdateOfflineDir))
                        return ConfigBase.ApplicationSettings.AppDir + "\\" + _DynamicUpdateOfflineDir;
                    return _DynamicUpdateOfflineDir;
                }
                return ConfigBase.ApplicationSettings.AppDir + "\\packagesetups";
            }
            set { _DynamicUpdateOfflineDir = value; }
        }

        /// <summary>
        /// Backfield for "DynamicFileRetrieverDisabled" property.
        /// </summary>
        protected bool? _DynamicFileRetrieverDisabled = null;

        /// <summary>
        /// Backfield for "DynamicFileRetrieverPackageChecksDisabled" property.
        /// </summary>
        protected bool? _DynamicFileRetrieverPackageChecksDisabled = null;

        /// <summary>
        /// Gets or sets a value indicating whether the dynamic file retriever is disabled.
        /// </summary>
        public bool DynamicFileRetrieverDisabled
        {
            get { return _DynamicFileRetrieverDisabled ?? false; }
            set { _DynamicFileRetrieverDisabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the package checks of the dynamic file retriever are disabled.
        /// </summary>
        public bool DynamicFileRetrieverPackageChecksDisabled
        {
            get { return _DynamicFileRetrieverPackageChecksDisabled ?? false; }
            set { _DynamicFileRetrieverPackageChecksDisabled = value; }
        }

        /// <summary>
        /// Flag to turn Daccess lock debugging on
        /// </summary>
        public bool DAccessSynchronizerDebugMutex;

        /// <summary>
        /// Only required for Debugging - just to verify online if the server is running
        /// </summary>
        public bool DynamicFileRetrieverShowCertificateErrorInformation;

        /// <summary>
        /// if in DownloadAndInstallModel has missing dependecies show error message.
        /// </summary>
        public bool ShowAddonDownloadErrors;

        /// <summary>
        /// Is chairside build system.
        /// </summary>
        public readonly bool IsChairsideBuildSystem;
        /// <summary>
        /// Is Implant Planning build system.
        /// </summary>
        public readonly bool IsImplantPlanningBuildSystem = false;

        [NonSerialized, XmlIgnore]
        private int? _EngineBuild;

        /// <summary>
        /// Gets the engine build.
        /// </summary>
        /// <value>The engine build.</value>
        public int EngineBuild
        {
            get
            {
                if (!_EngineBuild.HasValue)
                {
                    _EngineBuild = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;
                }
                return _EngineBuild.Value;
            }
        }

        /// <summary>
        /// default is null/empty if the cad machine is not virtual in compiled code but still will be simulated
        /// </summary>
        public string CAMMachineInterfaceDebugSimulation;

        /// <summary>
        /// CAM plugin path
        /// </summary>
        string _CAMMachineInterfacePluginPath;

        /// <summary>
        /// Gets or sets path where CAM plugins are located
        /// </summary>
        public string CAMMachineInterfacePluginPath
        {
            get
            {
                if (_CAMMachineInterfacePluginPath != null)
                    return _CAMMachineInterfacePluginPath;

                // convention to the so called autoplugin path
                return AppDir + "\\plugins\\CAMMachines";
            }
            set { _CAMMachineInterfacePluginPath = value; }
        }


        /// <summary>
        /// Gets scanner plugin path. Plugins are searched there.
        /// </summary>
        public string DentalScannerPluginPath
        {
            get
            {
                // convention to the so called autoplugin path
                return AppDir + "\\plugins\\DentalScanners";
            }
        }
        
        /// <summary>
        /// Writes info about the connected scanner to the log
        /// </summary>
        public bool LaserScannerShowScannerInfo = false;

        public bool Debug_ScannerRegistrationSaveTemporaryFiles = false;

        public bool Debug_ScannerCreateModelSaveTemporaryFiles = false;

        public bool Debug_ScannerWriteLogFile = false;

        /// <summary>
        /// If true a post registration step is done after capturing all 3D points
        /// for each tooth or purposed tooth
        /// </summary>
        public bool LaserScannerDoPostRegistration = true;

        /// <summary>
        /// Not working - reserved for future use
        /// </summary>
        public bool LaserScannerStoreScansSeparately = false;

        /// <summary>
        /// If set each tooth is scanned as an unregistered extra jaw scan file (laser scanner).
        /// </summary>
        public bool? LaserScanner_ScanEachToothAsUnregisteredExtraJawScanFile = null;

        /// <summary>
        /// If set each tooth is scanned as an unregistered extra jaw scan file.
        /// </summary>
        public bool? ScanEachToothAsUnregisteredExtraJawScanFile = null;

        public double? ScanManagerBacksideColorParameter = null;

        /// <summary>
        /// If true runs the dentalbase command for all finished preps
        /// in a iTero type device during ScanFinished() call
        /// </summary>
        public bool PrepScanImmediateAfterOverview = true;

        /// <summary>
        /// If a tactile scanner returns more than one _welnodor job then tryh to merge results
        /// which should be possible in most cases.
        /// (Only for some hardware, e.g. Sirona)
        /// </summary>
        public bool TactileScannerMergeJobsOfSameType = true;

        /// <summary>
        /// Backfield
        /// </summary>
        private bool _grayOutIconOnDisabledButton = true;

        /// <summary>
        /// If true grayed out transparent icons are shown if the enclosing buttons are disabled
        /// If false all buttons will have clear icons even in disabled state
        /// </summary>
        public bool GrayOutIconOnDisabledButton
        {
            get { return _grayOutIconOnDisabledButton; }
            set { _grayOutIconOnDisabledButton = value; }
        }

        /// <summary>
        /// Default color of freeform elements
        /// </summary>
        public string DefaultFreeformColor = "#ffc001";

        /// <summary>
        /// Default color of selected elements
        /// </summary>
        public string DefaultSelectedColor = "#b4d7fb";

        /// <summary>
        /// Duration in milliseconds the supplier info is visible
        /// </summary>
        public int SupplierInfoVisibilityDuration = 5000;

        /// <summary>
        /// If true the user may close the supplier info
        /// </summary>
        public bool AllowUserCloseSupplierInfo = true;

        /// <summary>
        /// Fade in duration of auto closing windows in milliseconds
        /// </summary>
        public int AutoCloseWindow_FadeInDuration = 750;

        /// <summary>
        /// Fade out duration of auto closing windows in milliseconds
        /// </summary>
        public int AutoCloseWindow_FadeOutDuration = 750;

        /// <summary>
        /// Windows 8 GUI mode
        /// </summary>
        public bool Windows8GUIMode = true;

        /// <summary>
        /// Connector color of the tooth selection control in checked state
        /// </summary>
        [XmlIgnore]
        public Color ToothSelectionControl_ConnectorColorCheckedState = Color.FromRgb(0, 255, 0);

        /// <summary>
        /// Connector color of the tooth selection control in unchecked state
        /// </summary>
        [XmlIgnore]
        public Color ToothSelectionControl_ConnectorColorUncheckedState = Colors.Gray;

        /// <summary>
        /// Connector color of the tooth selection control in locked state
        /// </summary>
        [XmlIgnore]
        public Color ToothSelectionControl_ConnectorColorLockedState = Colors.Red;

        [ExpandPathVariablesToFullPath]
        public string DataStoragePath = @".\CAD-Data";

        public string DataStoragePathDefaultWithoutUserSettingFile;

        /// <summary>
        /// The _data storage path received
        /// </summary>
        private string _dataStoragePathReceived;

        /// <summary>
        /// Gets or sets a local default data path (coming from the server for example using DentalShare)
        /// </summary>
        /// <value>The data storage path received.</value>
        [ExpandPathVariablesToFullPath]
        public string DataStoragePathReceived
        {
            get
            {
                if (string.IsNullOrEmpty(_dataStoragePathReceived))
                    return this.DataStoragePath;
                return this._dataStoragePathReceived;
            }
            set { this._dataStoragePathReceived = value; }
        }

        /// <summary>
        /// Backfield for "PathTemplateReceived" property.
        /// </summary>
        private string _PathTemplateReceived = "%s@%g#%p";

        /// <summary>
        /// Gets or sets the received path template.
        /// </summary>
        public string PathTemplateReceived
        {
            get { return _PathTemplateReceived; }
            set { _PathTemplateReceived = value; }
        }

        /// <summary>
        /// If true the user name is kept on sign-out
        /// </summary>
        public bool DentalShareKeepUsernameOnSignout = true;

        [XmlIgnore]
        private string _SharedUserSettingsDirectory;

        public double? WinTop = null;

        public double? WinBottom = null;

        public double? WinLeft = null;

        public double? WinRight = null;

        /// <summary>
        /// Checks and corrects the position of windows which remember their position
        /// </summary>
        public bool CheckAndCorrectPositionOfPositionRememberingWindows = true;

        /// <summary>
        /// Gets or sets a value indicating whether the DPI scaling factor is ignored.
        /// </summary>
        public bool IgnoreDPIScalingFactor { get; set; }

        /// <summary>
        /// Disables fixed mode multi format resizing
        /// </summary>
        public bool AllowResizingInFixedSizeMode = false;

        /// <summary>
        /// Hides the taskbar when maximized
        /// </summary>
        public bool HideTaskbarOnMaximize;

        /// <summary>
        /// Resets the window positions
        /// </summary>
        public bool ResetWindowPositions;

        /// <summary>
        /// Shows the dongle serial on registration
        /// </summary>
        public bool DentalShareShowDongleSerialOnRegistration = false;

        private string _UserSettingsFileName;

        private static string _UserSettingsStorageDirName;

        static ApplicationSettingsProviderBase()
        {
            _CommandLine = null;

            {
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry != null)
                {
                    AssemblyProductAttribute[] attribs = (AssemblyProductAttribute[])entry.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                    if ((attribs != null) && (attribs.Length > 0))
                    {
                        UserSettingsStorageDirName = attribs[0].Product;
                    }
                }
                else
                {
                    if (!IsIDEDevelopment)
                    {
                        ErrorReporting.HandleException(new Exception("No entry assembly found"));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the name of the user settings storage dir.
        /// </summary>
        /// <value>The name of the user settings storage dir.</value>
        /// <exception cref="System.ArgumentNullException">AssemblyProductAttribute not set</exception>
        public static string UserSettingsStorageDirName
        {
            get
            {
                if (_UserSettingsStorageDirName == null)
                    throw new ArgumentNullException("AssemblyProductAttribute not set");
                return _UserSettingsStorageDirName;
            }
            set
            {
                _UserSettingsStorageDirName = value;
            }
        }

        /// <summary>
        /// Gets the user settings storage dir.
        /// </summary>
        /// <value>The user settings storage dir.</value>
        public string UserSettingsStorageDir { get { return UserSettingsDirectory + "\\" + UserSettingsStorageDirName; } }

        /// <summary>
        /// Gets the user settings file full name.
        /// </summary>
        /// <value>The user settings file full name.</value>
        public string UserSettingsFileFullName { get { return String.Format("{0}\\{1}\\{2}", UserSettingsDirectory, UserSettingsStorageDirName, UserSettingsFileName); } }
        
        public string WorkstationLicenseRequestFileNamePrefix = "welnodor_DentalCADApp_WorkstationLicenseRequest-";

        /// <summary>
        /// Forces forcing the creation of the workstation license file request (required for old hasp dongles)
        /// </summary>
        public bool ForceKeepWorkstationLicenseRequestFile = false;

        public string WorkstationLicenseRequestFileNamePrefixFullPath
        {
            get
            {
                string prefix = ConfigBase.ApplicationSettings.WorkstationLicenseRequestFileNamePrefix;
                if (string.IsNullOrEmpty(prefix))
                    return null;
                string storageDir = ConfigBase.ApplicationSettings.UserSettingsStorageDir;
                if (String.IsNullOrEmpty(storageDir))
                    return null;
                return System.IO.Path.Combine(storageDir, prefix);
            }
        }

        private string _FileCacheDirectory;

        /// <summary>
        /// Gets or sets the file cache directory.
        /// </summary>
        /// <value>The file cache directory.</value>
        public string FileCacheDirectory
        {
            get
            {
                if (!String.IsNullOrEmpty(_FileCacheDirectory))
                    return _FileCacheDirectory;
                return System.IO.Path.Combine(ConfigBase.ApplicationSettings.UserSettingsStorageDir, "Caches");
            }
            set
            {
                _FileCacheDirectory = value;
            }
        }        

        private static string _CommandLine;

        /// <summary>
        /// Gets the command line.
        /// </summary>
        /// <value>The command line.</value>
        public static string CommandLine
        {
            get
            {
                if (String.IsNullOrEmpty(_CommandLine))
                    return Environment.CommandLine;
                return _CommandLine;
            }
        }

        /// <summary>
        /// once parsed, the command line will be parsed again, so overrides what has been parsed earlier.
        /// </summary>
        /// <param name="overrideLine">The line.</param>
        public void CommandLineOverride(string overrideLine)
        {
            if (string.IsNullOrEmpty(overrideLine))
                overrideLine = Environment.CommandLine;

            string previousCommandLine = ErrorReporting.GetMetaData("CmdLine");
            if (!string.IsNullOrEmpty(previousCommandLine))
            {
                if (!previousCommandLine.Equals(overrideLine))
                {
                    if (string.IsNullOrEmpty(ErrorReporting.GetMetaData("CmdLineOriginal")))
                    {
                        ErrorReporting.AddMetaData("CmdLineOriginal", previousCommandLine);
                    }
                }
            }
            ErrorReporting.AddMetaData("CmdLine", overrideLine);
            _CommandLine = overrideLine;
            _CommandLineFiles = null;
            ApplyCommandLineToApplicationSettings(this);
        }

        /// <summary>
        /// args == null means reset to something unknown
        /// pays attention to whitespace ' ' characters in the args.
        /// </summary>
        /// <param name="overrideLineArgs">The line args.</param>
        /// <param name="firstIsExecutable">if first arg is the application name or not.</param>
        public void CommandLineOverrideArgs(string[] overrideLineArgs, bool firstIsExecutable)
        {
			if(overrideLineArgs == null)
			{
				CommandLineOverride(null);
				return;
			}

			string overrideLine = Environment.CommandLine;

			int index = 0;
			if(overrideLine.StartsWith("\"", StringComparison.InvariantCultureIgnoreCase))
				index = overrideLine.IndexOf("\"", 1, StringComparison.InvariantCultureIgnoreCase);
			else
				index = overrideLine.IndexOf(" ", 0, StringComparison.InvariantCultureIgnoreCase);

			if(index == -1)
				index = overrideLine.Length;
			else
				index += 1;

			if(index < overrideLine.Length)
			{
				overrideLine = overrideLine.Substring(0, index);
			}

			// iterate over all the args
			foreach(string s in overrideLineArgs)
			{
				// if first skip
				if(firstIsExecutable)
				{
					firstIsExecutable = false;
					continue;
				}

				// omit null or empty strings
				if(string.IsNullOrEmpty(s))
					continue;

				// local variable to hold a local copy of s
				string theArg = s;

				// append " if Arg does not start with " or ' and does not start with / either
				if(!s.StartsWith("\"") && !s.StartsWith("'") && !s.StartsWith("/"))
				{
					theArg = "\"" + s + "\"";
				}

				// add to overrideLine
				// we add a whitespace at the beginning to separate from previous arg
				overrideLine += " " + theArg;
			}

			// call override
			CommandLineOverride(overrideLine);
        }

        private string[] GetCommandLineArgs()
        {
            if (string.IsNullOrEmpty(_CommandLine))
            {
                return Environment.GetCommandLineArgs();
            }
            int argCount;
            IntPtr argv = CommandLineToArgvW(_CommandLine, out argCount);

            if (argv == IntPtr.Zero)
                throw new Win32Exception();
            try
            {
                var args = new string[argCount];
                for (var i = 0; i < args.Length; i++)
                {
                    var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }

                return args;
            }
            finally
            {
                Marshal.FreeHGlobal(argv);
            }
        }

        /// <summary>
        /// cut from appdir if it's one of these folders
        /// </summary>
        private static readonly string[] cutFromAppdir = new string[]{ "ReleaseWithDentalBase64", "DebugWithDentalBase64", "Debug", "Release", "DebugWithDentalBase", "ReleaseWithDentalBase", "Release64", "Debug64", "x64", "bin" };

        #region PrefetchAppDirFolderStructureToWindowsCache
        private static bool _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancel = false;
        
        private static object _RunPrefetchAppDirFolderStructureToWindowsCacheSyncObject = new object();
        
        private static Thread _RunPrefetchAppDirFolderStructureToWindowsCacheTask = null;

        /// <summary>
        /// If true the prefetching is not started while a debugger is attached
        /// </summary>
        public bool DisablePreloadInBackgroundWhenDebuggerIsAttached = true;

        public bool PrefetchAppDirFolderStructureToWindowsCacheOnStart = true;

        public bool PrefetchAppDirFolderStructureToWindowsCacheOnStartMainWindowWillCallRun = true;

        private static bool _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()
        {
            if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancel)
                return true;
            return false;
        }

        public static event EventHandler RunPrefetchAppDirFolderStructureToWindowsCache_RunTheseDelegateAtEndOfThread;

        private static void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancel = true;
        }

        /// <summary>
        /// Loads all files and popuplate the windows file system cache (for 2D saving/loading)
        /// after we load the full config we try to load the first 2 levels of the folder structure and the files in those folders
        /// so we at least have some gutarantee that this is in the windows cache
        /// </summary>
        public static bool RunPrefetchAppDirFolderStructureToWindowsCache()
        {
            return RunPrefetchAppDirFolderStructureToWindowsCache(ConfigBase.ApplicationSettings);
        }

        /// <summary>
        /// Works on the given settings, so that it can run while ap is still being built.
        /// </summary>
        private static bool RunPrefetchAppDirFolderStructureToWindowsCache(ApplicationSettingsProviderBase ap)
        {
            lock (_RunPrefetchAppDirFolderStructureToWindowsCacheSyncObject)
            {
                if (_RunPrefetchAppDirFolderStructureToWindowsCacheTask != null)
                {
                    return false;
                }
                if (ap == null || !Directory.Exists(ap.AppDir))
                    return false;

                if (Application.Current == null)
                    return false;
                if (Application.Current.Dispatcher == null)
                    return false;
                if (Application.Current.Dispatcher.HasShutdownStarted || ConfigBase.HasHardShutdownStarted)
                    return false;
                if (ap.DisablePreloadInBackgroundWhenDebuggerIsAttached)
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        return false;
                    }
                }

                Application.Current.Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);

                Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache starting ...");
                _RunPrefetchAppDirFolderStructureToWindowsCacheTask = new System.Threading.Thread(new ParameterizedThreadStart((object o) =>
                {
                    try
                    {
                        Stopwatch w = new Stopwatch();
                        w.Start();
                        Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache running ...");
                        string appdir = ap.AppDir;
                        if (ap == null || !Directory.Exists(ap.AppDir))
                            return;
                        List<string> dirs = new List<string>();
                        foreach (string d in Directory.EnumerateDirectories(appdir))
                        {
                            dirs.Add(d);
                            if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck())
                                break;

                            foreach (string d2 in Directory.EnumerateDirectories(d))
                            {
                                dirs.Add(d2);
                                if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck())
                                    break;
                            }
                        }

                        List<string> lvl2 = new List<string>();
                        List<string> files = new List<string>();
                        foreach (string dir in dirs)
                        {
                            foreach (string d in Directory.EnumerateDirectories(dir))
                            {
                                lvl2.Add(d);
                                if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck())
                                    break;
                            }
                            foreach (string d in Directory.EnumerateFiles(dir))
                            {
                                files.Add(d);
                                if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck())
                                    break;
                            }
                            if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck())
                                break;
                        }

                        if (RunPrefetchAppDirFolderStructureToWindowsCache_RunTheseDelegateAtEndOfThread != null)
                        {
                            RunPrefetchAppDirFolderStructureToWindowsCache_RunTheseDelegateAtEndOfThread(null, null);
                        }

                        w.Stop();
                        Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache finished ... prefetched trees for dirs=" + (dirs.Count + lvl2.Count) + " files=" + files.Count + " in " + w.ElapsedMilliseconds + " ms in " + appdir + " - cancled=" + _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck());
                    }
                    catch (Exception exc)
                    {
                        // a folder that goes away or cannot be read ends the prefetch, not the process
                        Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache failed: " + exc.Message);
                    }
                }));
                _RunPrefetchAppDirFolderStructureToWindowsCacheTask.Priority = System.Threading.ThreadPriority.Lowest;
                _RunPrefetchAppDirFolderStructureToWindowsCacheTask.Start();
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Allows the selective re-upload of dentalshare uploads
        /// </summary>
        public bool DentalshareUploadAllowSelectiveReupload;

        /// <summary>
        /// Name of user manual
        /// </summary>
        public string UserManualName;

        /// <summary>
        /// True if offline manual is used
        /// (aka user manual shall be shown instead of the standard web manual)
        /// </summary>
        public bool UseOfflineManual;

        /// <summary>
        /// If UseOfflineManual is set this option enables the offline button only for the given target-language-ids and implies the online
        /// button to work with all other language-ids (default). Specify multiple values with ; 
        /// </summary>
        public string EnableOfflineHelpButtonOnlyForTheseLanguageIDs;

        /// <summary>
        /// If UseOfflineManual is set this option can also hide the button and do nnot allow to open an online help
        /// </summary>
        public bool HideOfflineHelpButtonIfManualMissing;

        /// <summary>
        /// Hide online help
        /// </summary>
        public bool HideHelpButton;

        /// <summary>
        /// The _command line files
        /// </summary>
        private List<string> _CommandLineFiles;

        /// <summary>
        /// Use universal numbering system
        /// </summary>
        public bool UseUniversalNumberingSystem { get; set; }

        /// <summary>
        /// AccordingTo this values, various settings about numbering applications are adapted.
        /// For example the chart, preparationlimits, tooth 3d view etc.
        /// </summary>
        public DentalNotation DentalNotation
        {
            get
            {
                if (_dentalNotation.HasValue)
                {
                    return _dentalNotation.Value;
                }
                else if (UseUniversalNumberingSystem)
                {
                    return DentalConfig.DentalNotation.UniversalNumberingSystem;
                }
                return DentalConfig.DentalNotation.FDITwoDigit;
            }
            set { _dentalNotation = value; }
        }

        public string CommandLineUpperCase { get { return CommandLine.ToUpperInvariant(); } }

        /// <summary>
        /// Gets the command line files.
        /// reads all the words from the command line that does not start with "/".
        /// pays attention to whitespace ' ' characters.
        /// </summary>
        /// <value>The command line files.</value>
        public List<string> CommandLineFiles
        {
            get
            {
                if (_CommandLineFiles != null)
                {
                    return _CommandLineFiles;
                }

                List<string> list = new List<string>();
                bool isFirst = true;
                foreach (string arg in GetCommandLineArgs())
                {
                    if (isFirst)
                    {
                        //this is the application name - lets skip it
                        isFirst = false;
                        continue;
                    }
                    if (arg.StartsWith("/"))
                    {
                        //this is no file name, it is a command line option - lets skip it
                        continue;
                    }

                    //this should be a file name
                    list.Add(arg);
                }

                _CommandLineFiles = list;

                return list;
            }
            set { _CommandLineFiles = value; }
        }

        /// <summary>
        /// Removes the command line files.
        /// </summary>
        public void CommandLineFilesRemoveAll()
        {
            _CommandLineFiles = new List<string>();
        }

        /// <summary>
        /// Adds a command line file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public bool CommandLineFilesAdd(string file)
        {
            if (file == null)
                return false;
            if (CommandLineFiles.Contains(file))
                return true;
            if (_CommandLineFiles == null)
                _CommandLineFiles = new List<string>();
            this._CommandLineFiles.Add(file);
            return true;
        }

        /// <summary>
        /// Removes the command line file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public bool CommandLineFilesRemove(string file)
        {
            if (file == null)
                return false;
            if (!CommandLineFiles.Contains(file))
                return false;
            if (_CommandLineFiles == null)
                return false;
            return _CommandLineFiles.Remove(file);
        }
        #endregion

        #region Vendor Product

        /// <summary>
        /// The _productname default for all software by welnodor.
        /// </summary>
        protected static readonly string _productnameDefaultForAllSoftwareByWelnodor = "welnodor dental";

        /// <summary>
        /// The _productversion.
        /// </summary>
        protected string _productversion;

        /// <summary>
        /// If true the vendor product version is shown in the window title
        /// </summary>
        public bool ShowVendorProductVersionInWindowTitle = true;

        /// <summary>
        /// Extended vendor product version shown in the about box
        /// </summary>
        public string VendorProductVersionAboutBoxExtended = "";

        /// <summary>
        /// If true the full version number is shown
        /// </summary>
        public bool ShowFullVersionNumber = true;

        /// <summary>
        /// Gets or sets the ProductName.
        /// </summary>
        /// <value>The ProductName.</value>
        public virtual string VendorProductName
        {
            get { return _productname; }
            set { _productname = value; }
        }

        /// <summary>
        /// Gets or sets the ProductVersion.
        /// </summary>
        /// <value>The ProductVersion.</value>
        public virtual string VendorProductVersion
        {
            get { return _productversion; }
            set { _productversion = value; }
        }

        /// <summary>
        /// the vendor product name with the internal engine build like "* [Engine build #####]"
        /// </summary>
        public string VendorProductNameAndEngineBuild
        {
            get
            {
                return ConfigBase.ApplicationSettings.VendorProductName + " [Engine build " + Assembly.GetEntryAssembly().GetName().Version.Build + "]" + (ConfigBase.Is64Bit ? " [<64-Bit>] " : "");
            }
        }

        /// <summary>
        /// The _productname.
        /// </summary>
        protected string _productname = _productnameDefaultForAllSoftwareByWelnodor;

        /// <summary>
        /// proposal like "%Major.%Minor %MarketingName %EngineBuild"
        /// if %MarketingName is not availble/is empty, it the previous space will be removed
        /// </summary>
        public string GeneratedProductVersionTemplate = "%Major.%Minor %MarketingName %EngineBuild";

        protected string GeneratedProductVersion
        {
            get
            {
                string f = GeneratedProductVersionTemplate;
                if (string.IsNullOrWhiteSpace(f))
                    throw new Exception("Empty GeneratedProductVersionTemplate");
                if (!f.Contains("%"))
                {
                    throw new Exception("GeneratedProductVersionTemplate requires %:" + GeneratedProductVersionTemplate);
                }
                var version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

                f = f.Replace("%Major", "" + version.Major);
                f = f.Replace("%Minor", "" + version.Minor);
                f = f.Replace("%EngineBuild", "" + version.Build);

                if (!string.IsNullOrWhiteSpace(HardCodedMarketingName))
                {
                    f = f.Replace("%MarketingName", HardCodedMarketingName ?? "");
                }
                else
                {
                    f = f.Replace(" %MarketingName", "");
                    f = f.Replace("%MarketingName", "");
                }

                var CopyrightStartDate = new DateTime(2000, 1, 1);
                DateTime date = CopyrightStartDate.AddDays(version.Build);
                f = f.Replace("%YYYY", date.Year.ToString("D4"));
                f = f.Replace("%MM", date.Month.ToString("D2"));
                f = f.Replace("%DD", date.Day.ToString("D2"));

                if (f.Contains("%"))
                {
                    throw new Exception("GeneratedProductVersionTemplate could not resolve all % : " + GeneratedProductVersionTemplate);
                }
                if (IsInternalBuild)
                {
                    f += " Internal Developer Version";
                }
                return f;
            }
        }

        public virtual string HardCodedMarketingName
        {
            get { return "Matera"; }
        }

        public virtual string CopyrightYearTo
        {
            get
            {
                var CopyrightStartDate = new DateTime(2000, 1, 1);
                DateTime date = CopyrightStartDate.AddDays(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build);
                return date.Year + "";
            }
        }

        private static string _AppDirStatic = null;

        /// <summary>
        /// Gets or sets the AppDirStatic.
        /// </summary>
        /// <value>The AppDirStatic.</value>
        public static string AppDirStatic
        {
            get
            {
                if (_AppDirStatic != null)
                    return _AppDirStatic;

                String appDir = System.Windows.Forms.Application.StartupPath;
                foreach (var a in cutFromAppdir)
                {
                    var h = "\\" + a;
                    if (appDir.EndsWith(h))
                    {
                        var x = appDir.LastIndexOf(h);
                        appDir = appDir.Remove(x + 0);
                    }
                }
                return appDir;
            }
            set { _AppDirStatic = value; }
        }

        public string AppDirHashMD5
        {
            get
            {
                MD5 md5Hasher = new MD5CryptoServiceProvider();
                string h = BitConverter.ToString(md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(AppDir))).Replace("-", "").ToUpperInvariant();
                return h;
            }
        }

        public string AppDir
        {
            get { return AppDirStatic; }
        }

        /// <summary>
        /// Gets the application startup dir.
        /// </summary>
        /// <value>The application startup dir.</value>
        public string AppStartupDir
        {
            get { return System.Windows.Forms.Application.StartupPath; }
        }

        public string LanguageDir
        {
            get { return AppDir + "\\languages"; }
        }

        public string ConfigDir
        {
            get { return AppDir + "\\config"; }
        }

        public string SkinDir
        {
            get { return AppDir + "\\skins"; }
        }

        protected string LanguageFileName
        {
            get
            {
                string productName = GetProductIdentifierForLanguageLookup();
                return LanguageId + "\\" + productName + "-" + LanguageId + ".xml";
            }
        }

        /// <summary>
        /// Can be overwritten in derived classes (e.g. for ImplantPlanning product) to alter the language file lookup
        /// </summary>
        /// <returns></returns>
        protected internal virtual string GetProductIdentifierForLanguageLookup()
        {
            return System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
        }

        public string LanguageFileFullName { get { return String.Format("{0}\\{1}", ConfigBase.ApplicationSettings.LanguageDir, LanguageFileName); } }

        public string ImplantPlanningLanguageFileFullName
        {
            get
            {
                string LanguageFileName = (LanguageId) + "\\ImplantPlanning-" + (LanguageId) + ".xml";

                return String.Format("{0}\\{1}", ConfigBase.ApplicationSettings.LanguageDir, LanguageFileName);
            }
        }

        public string SurgicalGuideLanguageFileFullName
        {
            get
            {
                string LanguageFileName = (LanguageId) + "\\SurgicalGuide-" + (LanguageId) + ".xml";

                return String.Format("{0}\\{1}", ConfigBase.ApplicationSettings.LanguageDir, LanguageFileName);
            }
        }

        public string UserSettingsDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        public string SharedUserSettingsDirectory
        {
            get
            {
                if (!String.IsNullOrEmpty(_SharedUserSettingsDirectory))
                    return _SharedUserSettingsDirectory;
                return UserSettingsDirectory;
            }
        }

        public string SharedUserSettingsStorageDir { get { return SharedUserSettingsDirectory + "\\" + UserSettingsStorageDirName; } }

        /// <summary>
        /// Returns the 1 to 2 existing "Program Files" directories.
        /// eg. ["C:\Program Files (x86)", "C:\Program Files"] on 64bit
        /// The Folders are always in 64-Bit mode, 32-Bit-mode system dirs are avoid (calls for %x in env vars)
        /// </summary>
        public List<string> ProgramFilesFolders
        {
            get
            {
                List<string> list = new List<string>();
                string pf64 = Environment.GetEnvironmentVariable("ProgramW6432");
                if (pf64 != null)
                {
                    //"C:\Program Files", e.g.
                    if (Directory.Exists(pf64))
                    {
                        list.Add(pf64);
                    }
                }
                string pf86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (pf86 != null)
                {
                    if (!list.Contains(pf86))
                    {
                        //"C:\Program Files (x86)"
                        if (Directory.Exists(pf86))
                        {
                            list.Add(pf86);
                        }
                    }
                }
                string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (pf != null)
                {
                    if (!list.Contains(pf))
                    {
                        //"C:\Program Files"
                        if (Directory.Exists(pf))
                        {
                            list.Add(pf);
                        }
                    }
                }

                return list;
            }
        }
        #endregion

        #region Fixed Size
        #region ClippingCopied
#if true
        /// <summary>
        /// Uses the fixed size mode.
        /// </summary>
        /// <returns></returns>
        public bool UseFixedSizeMode()
        {
            double left = 0, top = 0, width = 0, height = 0;
            return GetFixedSizeDimensions(ref left, ref top, ref width, ref height);
        }

        /// <summary>
        /// Fixeds the size dimensions.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public bool GetFixedSizeDimensions(ref double left, ref double top, ref double width, ref double height)
        {
            if ((WinTop == null) || (WinBottom == null) || (WinLeft == null) || (WinRight == null))
                return false;
            top = WinTop.Value;
            left = WinLeft.Value;
            double right = WinRight.Value;
            double bottom = WinBottom.Value;
            if ((right > left) && (bottom > top))
            {
                width = right - left;
                height = bottom - top;
                return true;
            }
            return false;
        }
#endif
        #endregion
        #endregion

        #region HelperFunctions
        #region ClippingCopied
#if true

        /// <summary>
        /// a nice wrapper thats checks for a file and states exists or not if not
        /// </summary>
        /// <param name="filenameCanHavePlaceholderForProgramFilesFolder"></param>
        /// <returns></returns>
        public string DoesThisFileExist(String filenameCanHavePlaceholderForProgramFilesFolder)
        {
            if (filenameCanHavePlaceholderForProgramFilesFolder == null)
            {
                return "";
            }
            List<string> locations = new List<string>();
            filenameCanHavePlaceholderForProgramFilesFolder = Lookup.VariableSubstitutor.Environment.Replace(filenameCanHavePlaceholderForProgramFilesFolder);

            if (filenameCanHavePlaceholderForProgramFilesFolder.Contains("%x"))
            {
                // this fits to the %x Placeholder used by installedPlugin.xml entries
                foreach (var dir in ConfigBase.ApplicationSettings.ProgramFilesFolders)
                {
                    locations.Add(filenameCanHavePlaceholderForProgramFilesFolder.Replace("%x", dir));
                }
            }
            else
            {
                locations.Add(filenameCanHavePlaceholderForProgramFilesFolder);
            }
            foreach (string loc in locations)
            {
                if (File.Exists(loc))
                {
                    return loc;
                }
            }

            return null;
        }
#endif
        #endregion

        #region SettingsHandling

        #region ClippingCopied
#if true
        /// <summary>
        /// Gets or sets the user settings file name; it has to be set on start.
        /// </summary>
        public virtual string UserSettingsFileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_UserSettingsFileName))
                {
                    throw new Exception("You have to set UserSettingsFileName on start");
                }
                return _UserSettingsFileName;
            }
            set
            {
                _UserSettingsFileName = value;
            }
        }
#endif
        #endregion
        /// <summary>
        /// Returns true if software is started in IDE e.g. "devenv.exe"
        /// </summary>
        /// <value><c>true</c> if this instance is IDE development; otherwise, <c>false</c>.</value>
        public static bool IsIDEDevelopment { get { return Process.GetCurrentProcess().ProcessName.ToLowerInvariant().Contains("devenv"); } }

        /// <summary>
        /// Deserializes the specified f.
        /// </summary>
        /// <param name="f">The f.</param>
        /// <returns></returns>
        public ApplicationSettingsProviderBase Deserialize(System.IO.FileStream f)
        {
            return Deserialize(f, null);
        }

        /// <summary>
        /// Deserializes the specified f.
        /// </summary>
        /// <param name="f">The f.</param>
        /// <param name="aliases"></param>
        /// <returns></returns>
        public ApplicationSettingsProviderBase Deserialize(System.IO.FileStream f, ISet<string> aliases)
        {
            Type settingsType = GetType();
            return DeserializeCore(settingsType, f, aliases);
        }

        /// <summary>
        /// Deserializes the core.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="aliases"></param>
        /// <returns></returns>
        protected static ApplicationSettingsProviderBase DeserializeCore(Type settingsType, System.IO.FileStream stream, ISet<string> aliases)
        {
            var exceptions = new List<Exception>();

            var result = TryDeserializeDefault(settingsType, stream);
            if (result.Success)
            {
                return result.Result;
            }
            if (result.Errors != null)
                exceptions.AddRange(result.Errors);

            if (aliases != null)
            {
                foreach (var alias in aliases)
                {
                    stream.Seek(0, SeekOrigin.Begin);

                    result = TryDeserializeWithAlias(settingsType, stream, alias);
                    if (result.Success)
                    {
                        return result.Result;
                    }

                    Exception e = null;
                    if (result.Errors != null)
                    {
                        e = new AggregateException(alias + " failed", result.Errors);
                    }
                    else
                    {
                        e = new Exception(alias + " failed");
                    }
                    exceptions.Add(e);
                }
            }
            throw new AggregateException("failed to deserialize", exceptions);
        }

        /// <summary>
        /// Tries the type of the deserialize default.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private static OpResult<ApplicationSettingsProviderBase> TryDeserializeDefault(Type settingsType, System.IO.FileStream stream)
        {
            var result = new OpResult<ApplicationSettingsProviderBase>();
            try
            {
                XmlSerializer xs = ConfigBase.GetXmlSerializer(settingsType);
                result.Result = (ApplicationSettingsProviderBase)xs.Deserialize(stream);
                result.Success = true;
            }
            catch (Exception exc)
            {
                result.Errors = new List<Exception>() { exc };
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Tries the type of the deserialize.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="alias"></param>
        /// <returns></returns>
        private static OpResult<ApplicationSettingsProviderBase> TryDeserializeWithAlias(Type settingsType, System.IO.FileStream stream, string alias)
        {
            var result = new OpResult<ApplicationSettingsProviderBase>();
            try
            {
                XmlSerializer xs = ConfigBase.GetXmlSerializer(settingsType, null, alias);
                result.Result = (ApplicationSettingsProviderBase)xs.Deserialize(stream);
                result.Success = true;
            }
            catch (Exception exc)
            {
                result.Errors = new List<Exception>() { exc };
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Internal Use.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        /// <param name="MyApplicationSettings">My application settings.</param>
        /// <param name="defaultNameSpace"></param>
        public static void LoadOrUpdateApplicationSettings(string xmlFile, ApplicationSettingsProviderBase MyApplicationSettings, string defaultNameSpace)
        {
            LoadOrUpdateApplicationSettings(xmlFile, MyApplicationSettings, defaultNameSpace, null);
        }

        /// <summary>
        /// Loads the or update application settings.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        /// <param name="MyApplicationSettings">My application settings.</param>
        /// <param name="defaultNameSpace"></param>
        /// <param name="ignoreSettings">Application settings with the given name should be ignored</param>
        public static void LoadOrUpdateApplicationSettings(string xmlFile, ApplicationSettingsProviderBase MyApplicationSettings, string defaultNameSpace, HashSet<string> ignoreSettings)
        {
            LoadOrUpdateApplicationSettings(xmlFile, MyApplicationSettings, defaultNameSpace, ignoreSettings, null);
        }


        /// <summary>
        /// A dictionary of all settings loaded or updated with value and source(file loaded etc.)
        /// </summary>
        protected static Dictionary<string, KeyValuePair<string, object>> _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue = new Dictionary<string, KeyValuePair<string, object>>();

        public static Dictionary<string, KeyValuePair<string, object>> GetLoadedOrUpdatedApplicationSettingValuesToSourceAndValue()
        {
            lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
            {
                return new Dictionary<string, KeyValuePair<string, object>>(_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue);
            }
        }

        public static Dictionary<string, object> GetLoadedOrUpdatedApplicationSettingValues()
        {
            lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
            {
                Dictionary<string, object> list = new Dictionary<string, object>();
                foreach (var key in _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue.Keys)
                {
                    list[key] = _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[key].Value;
                }
                return list;
            }
        }

        /// <summary>
        /// Internal Use.
        /// </summary>
        /// <param name="xmlFile">The XML file.</param>
        /// <param name="MyApplicationSettings">My application settings.</param>
        /// <param name="defaultNameSpace"></param>
        /// <param name="ignoreSettings">Application settings with the given name should be ignored</param>
        /// <param name="rootAliases"></param>
        public static void LoadOrUpdateApplicationSettings(string xmlFile, ApplicationSettingsProviderBase MyApplicationSettings, string defaultNameSpace, HashSet<string> ignoreSettings, ISet<string> rootAliases)
        {
            if (!File.Exists(xmlFile))
            {
                return;
            }
            if (rootAliases == null)
                rootAliases = new HashSet<string>();

            string sourceFileName = Path.GetFileName(xmlFile);

            using (System.IO.FileStream f = new System.IO.FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {

                    //test if settings could be parsed as C# classe structure
                    var test = MyApplicationSettings.Deserialize(f, rootAliases);

                    //return to start to read as xml
                    f.Seek(0, SeekOrigin.Begin);
                    lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
                    {
                        using (XmlTextReader xmlTextRader = new XmlTextReader(f))
                        {
                            xmlTextRader.XmlResolver = null;

                            //get root element to xmlTextRader
                            Type settingsType = MyApplicationSettings.GetType();
                            string rootTagName = settingsType.Name;

                            rootAliases.Add(rootTagName);

                            List<string> AllelementF = new List<string>();
                            bool foundAtLeastOneOfTheAliasesAsRootElement = false;
                            int skipChildrenTotalCounter = -1;
                            while (xmlTextRader.Read())
                            {
                                switch (xmlTextRader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        {
                                            if (skipChildrenTotalCounter == -1)
                                            {
                                                if (rootAliases.Contains(xmlTextRader.Name))
                                                {
                                                    skipChildrenTotalCounter = 0;
                                                    //this is the root element - we skip it
                                                    foundAtLeastOneOfTheAliasesAsRootElement = true;
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                skipChildrenTotalCounter++;

                                                if (skipChildrenTotalCounter == 1)
                                                {//this is one of the child elemtnts of the root element - we add the parameter name to our list
                                                    string name = xmlTextRader.Name;

                                                    // put on TOP for "EnvironmentVariableDefaults" content
                                                    if ("EnvironmentVariableDefaults" == name)
                                                    {
                                                        AllelementF.Insert(0, name);
                                                    }
                                                    else
                                                    {
                                                        AllelementF.Add(name);
                                                    }
                                                }
                                                if (xmlTextRader.IsEmptyElement)
                                                    skipChildrenTotalCounter--;
                                            }

                                            break;
                                        }
                                    case XmlNodeType.EndElement:
                                        {
                                            if (skipChildrenTotalCounter >= 0)
                                                skipChildrenTotalCounter--;
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }

                            if (!foundAtLeastOneOfTheAliasesAsRootElement)
                                throw new Exception("Xml-ApplicationSettingsTag <" + rootTagName + "> not found!");

                            // adding fields
                            FieldInfo[] fields = test.GetType().GetFields();
                            PropertyInfo[] props = test.GetType().GetProperties();
                            List<MemberInfo> members = new List<MemberInfo>();
                            foreach (FieldInfo memb in fields)
                            {
                                members.Add(memb);
                            }
                            foreach (PropertyInfo memb in props)
                            {
                                members.Add(memb);
                            }


                            // read error
                            string ErrorText = "";
                            foreach (string s in AllelementF)
                            {
                                //we get the property or field via reflection api
                                if (ignoreSettings == null || !ignoreSettings.Contains(s))
                                {
                                    bool isKnownProperty = false;
                                    if (members != null)
                                    {
                                        foreach (MemberInfo member in members)
                                        {
                                            if (s == member.Name)
                                            {
                                                isKnownProperty = true;
                                                try
                                                {
                                                    bool applyEnvironmentVariablePlaceholders = false;
                                                    bool applyEnvironmentVariablePlaceholdersWithFullPath = false;
                                                    ExtractExpandVariableInfos(member, out applyEnvironmentVariablePlaceholdersWithFullPath, out applyEnvironmentVariablePlaceholders);

                                                    if (member is PropertyInfo)
                                                    {
                                                        PropertyInfo pi = test.GetType().GetProperty(member.Name);
                                                        var originalValue = pi.GetValue(test, null);
                                                        if (applyEnvironmentVariablePlaceholders || applyEnvironmentVariablePlaceholdersWithFullPath)
                                                        {
                                                            if (pi.PropertyType == typeof(string))
                                                            {
                                                                try
                                                                {
                                                                    originalValue = ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, (string)originalValue, applyEnvironmentVariablePlaceholdersWithFullPath);
                                                                }
                                                                catch (EnvironmentVariablePathExpansionException exc)
                                                                {
                                                                    throw new ApplicationSettingsPropertyExpandException(settingsType, member.Name, exc);
                                                                }
                                                            }
                                                        }
                                                        MyApplicationSettings.GetType().GetProperty(member.Name).SetValue(MyApplicationSettings, originalValue, null);

                                                        if (!s.ToLowerInvariant().Contains("passw") && !s.ToLowerInvariant().Contains("usern"))
                                                        {
                                                            _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[member.Name] = new KeyValuePair<string, object>(sourceFileName, originalValue);
                                                        }
                                                    }
                                                    else if (member is FieldInfo)
                                                    {
                                                        FieldInfo fi = test.GetType().GetField(member.Name);
                                                        var originalValue = fi.GetValue(test);
                                                        if (applyEnvironmentVariablePlaceholders || applyEnvironmentVariablePlaceholdersWithFullPath)
                                                        {
                                                            if (fi.FieldType == typeof(string))
                                                            {
                                                                try
                                                                {
                                                                    originalValue = ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, (string)originalValue, applyEnvironmentVariablePlaceholdersWithFullPath);
                                                                }
                                                                catch (EnvironmentVariablePathExpansionException exc)
                                                                {
                                                                    throw new ApplicationSettingsPropertyExpandException(settingsType, member.Name, exc);
                                                                }
                                                            }
                                                        }
                                                        MyApplicationSettings.GetType().GetField(member.Name).SetValue(MyApplicationSettings, originalValue);

                                                        if (!s.ToLowerInvariant().Contains("passw") && !s.ToLowerInvariant().Contains("usern"))
                                                        {
                                                            _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[member.Name] = new KeyValuePair<string, object>(sourceFileName, originalValue);
                                                        }
                                                    }
                                                }
                                                catch (ApplicationSettingsPropertyExpandException)
                                                {
                                                    throw;
                                                }
                                                catch (Exception exc)
                                                {
                                                    ErrorText += "Invalid parameter \"" + member.Name + "\" Error:" + exc.ToString() + Environment.NewLine;
                                                }
                                            }
                                        }
                                    }

                                    if (!isKnownProperty)
                                    {
                                        ErrorText += "Unknown parameter \"" + s + "\"" + Environment.NewLine;
                                    }
                                    else
                                    {
                                        if ("EnvironmentVariableDefaults" == s && MyApplicationSettings.EnvironmentVariableDefaults != null && MyApplicationSettings.EnvironmentVariableDefaults.Count > 0)
                                        {
                                            foreach (var x in MyApplicationSettings.EnvironmentVariableDefaults)
                                            {
                                                try
                                                {
                                                    if (Environment.GetEnvironmentVariable(x.Key) == null)
                                                    {
                                                        Environment.SetEnvironmentVariable(x.Key, x.Value);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    System.Windows.MessageBox.Show("Error setting environment variable:" + x.Value + " to " + x.Key);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (ErrorText != null && ErrorText.Length > 0 && MyApplicationSettings.ShowUnknownApplicationSettings)
                            {
                                SolverenMessageBox.Show("The following errors occurred during loading a configuration file:\"" + xmlFile + "\"" + Environment.NewLine + Environment.NewLine + ErrorText);
                            }
                        }

                    }
                    ApplyCommandLineToApplicationSettings(MyApplicationSettings);
                }
                catch (Exception exc)
                {
                    throw new Exception("Config file " + xmlFile + " has invalid format: " + exc, exc);
                }

            }
            ApplicationSettingsProviderBase ap = MyApplicationSettings;
            ErrorReporting.IsEnabled = ap.ErrorReportingEnabled;
            ErrorReporting.ReportURL = ap.ErrorReportingURL;
            ErrorReporting.ErrorEmail = ap.ErrorEmail;
            ErrorReporting.OnlyHandleExceptionsButDontShowWindow = ap.ErrorReportingOnlyHandleExceptionsButDontShowWindow;
            ErrorReporting.ReportURLCheckCertificate = ap.ErrorReportingURLCheckCertificate;
            ErrorReporting.IncludeLoadedOrUpdatedApplicationSettingValues = ap.ErrorReportingIncludeLoadedOrUpdatedApplicationSettingValues;
        }

        public string ErrorReportingWriteToFileAndExitForUnitTests = null;

        public bool ErrorReportingURLCheckCertificate = false;

        public bool ErrorReportingShowAllExceptions = false;

        public bool ErrorReportingOnlyHandleExceptionsButDontShowWindow = false;

        public System.Nullable<bool> ErrorReportingDebugBreak = null;

        /// <summary>
        /// to avoid the report application to hide/vanish we break after the webrequest in a breakpoint
        /// </summary>
        public System.Nullable<bool> ErrorReportingDebugBreakOnHandled = null;

        public bool ErrorReportingIncludeLoadedOrUpdatedApplicationSettingValues = true;

        public bool ErrorReportingTestShowReportDuringStart = false;

        /// <summary>
        /// Shows the error reporting window after startup
        /// </summary>
        public bool ShowErrorReportingWindowAfterStartup;

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <returns></returns>
        public Type GetValueType(string memberName)
        {
            Type typeIfExists;
            QueryValue(memberName, out typeIfExists);
            return typeIfExists;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <returns></returns>
        public object GetValue(string memberName)
        {
            Type typeIfExists;
            return QueryValue(memberName, out typeIfExists);

        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns></returns>
        public object SetValue(string memberName, object newValue)
        {
            Type typeIfExists;
            return QueryValue(memberName, out typeIfExists, true, newValue);
        }

        /// <summary>
        /// Converts the value to the target type, nullable types allowed.
        /// </summary>
        /// <param name="originalValue">The original value.</param>
        /// <param name="TargetType">Type of the target.</param>
        /// <returns></returns>
        public static object ConvertChangeTypeAllowNullable(object originalValue, Type TargetType)
        {
            return DentalConfig.Utils.Utils.ConvertChangeTypeAllowNullable(originalValue, TargetType);
        }

        /// <summary>
        /// Queries the value.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="TypeIfExists">if type non null this is the type of the field/property. if null non existing</param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        private object QueryValue(string memberName, out Type TypeIfExists, bool overwrite = false, object newValue = null)
        {
            TypeIfExists = null;
            if (memberName == null || memberName == "")
            {
                return null;
            }
            var s = this;

            FieldInfo[] fields = s.GetType().GetFields();
            PropertyInfo[] props = s.GetType().GetProperties();
            List<MemberInfo> members = new List<MemberInfo>();
            foreach (FieldInfo memb in fields)
            {
                members.Add(memb);
            }
            foreach (PropertyInfo memb in props)
            {
                members.Add(memb);
            }

            if (members != null)
            {
                foreach (MemberInfo member in members)
                {
                    if (memberName == member.Name)
                    {
                        try
                        {
                            if (member is PropertyInfo)
                            {
                                TypeIfExists = s.GetType().GetProperty(member.Name).PropertyType;
                                var originalValue = s.GetType().GetProperty(member.Name).GetValue(s, null);

                                if (overwrite)
                                {
                                    // add conversion step
                                    if (newValue != null && TypeIfExists != newValue.GetType())
                                    {
                                        newValue = ConvertChangeTypeAllowNullable(newValue, TypeIfExists);
                                    }

                                    s.GetType().GetProperty(member.Name).SetValue(s, newValue, null);
                                }
                                return originalValue;
                            }
                            else if (member is FieldInfo)
                            {

                                TypeIfExists = s.GetType().GetField(member.Name).FieldType;
                                var originalValue = s.GetType().GetField(member.Name).GetValue(s);

                                if (overwrite)
                                {
                                    // add conversion step
                                    if (newValue != null && TypeIfExists != newValue.GetType())
                                    {
                                        newValue = ConvertChangeTypeAllowNullable(newValue, TypeIfExists);
                                    }

                                    s.GetType().GetField(member.Name).SetValue(s, newValue);
                                }
                                return originalValue;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces environment variable placeholders in a path and calls Path.GetFullPath to return the full path, e.g. expanding relative path components.
        /// </summary>
        /// <param name="path">The path - can be null or empty returning the given path then. MAY CONTAIN WILDCARDS! Does not allow invalid chars for a path with the exception of wildcard characters and directory seperator in wrong env var expansions.</param>
        /// <param name="rootPathIfNotRooted"></param>
        /// <param name="showThisErrorMessageInsteadOfThrowingExceptions"></param>
        /// <returns></returns>
        public string ReplaceEnvironmentPlaceHoldersInPath(string path, bool rootPathIfNotRooted, string showThisErrorMessageInsteadOfThrowingExceptions = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            try
            {
                return ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, path, rootPathIfNotRooted);
            }
            catch (Exception exc)
            {
                if (showThisErrorMessageInsteadOfThrowingExceptions == null)
                {
                    throw;
                }
                System.Windows.Forms.MessageBox.Show("Environment Path Configuration Error " + showThisErrorMessageInsteadOfThrowingExceptions + Environment.NewLine + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Replaces environment variable placeholders in a path and calls Path.GetFullPath to return the full path, e.g. expanding relative path components.
        /// Relative paths are rooted at the AppDir.
        /// </summary>
        /// <param name="varSubstitutor">To replace variable placeholders in the path.</param>
        /// <param name="path">The path - can be null or empty returning the given path then. MAY CONTAIN WILDCARDS! Does not allow invalid chars for a path with the exception of wildcard characters and directory seperator in wrong env var expansions.</param>
        /// <param name="rootPathIfNotRooted"></param>
        /// <returns></returns>
        private static string ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor varSubstitutor, string path, bool rootPathIfNotRooted)
        {
            if (path == null)
                return null;
            if (string.IsNullOrWhiteSpace(path))
                return path;

            string expandedPath = path;
            {
                expandedPath = varSubstitutor.Replace(expandedPath);
                if (expandedPath.IndexOfAny(InvalidPathCharactersWithQuestionMarkAndAsterisk) > -1)
                {
                    throw new EnvironmentVariablePathExpansionException("expanded path contains invalid characters", path, expandedPath);
                }

                if (rootPathIfNotRooted && !Path.IsPathRooted(expandedPath))
                {
                    try
                    {
                        expandedPath = Path.GetFullPath(Path.Combine(AppDirStatic, expandedPath));
                    }
                    catch (Exception exc)
                    {
                        Trace.WriteLine("An error occurred resolving full path " + path + " # " + expandedPath + " # " + exc.Message);
                        if (!String.IsNullOrEmpty(path))
                        {
                            throw new EnvironmentVariablePathExpansionException("resolving full path for expanded path failed", path, expandedPath, exc);
                        }
                    }
                }
            }
            return expandedPath;
        }

        private static readonly char[] InvalidPathCharactersWithQuestionMarkAndAsterisk = new List<char>(Path.GetInvalidPathChars()) { '?', '*' }.ToArray();

        private static void ExtractExpandVariableInfos(MemberInfo memberInfo, out bool expandPathVariablesToFullPathAttributeDefined, out bool expandPathVariablesAttributeDefined)
        {
            expandPathVariablesAttributeDefined = false;
            expandPathVariablesToFullPathAttributeDefined = false;

            if (memberInfo != null)
            {
                expandPathVariablesToFullPathAttributeDefined = memberInfo.IsDefined(typeof(ExpandPathVariablesToFullPathAttribute), false);
                expandPathVariablesAttributeDefined = memberInfo.IsDefined(typeof(ExpandPathVariablesAttribute), false);


                if (expandPathVariablesToFullPathAttributeDefined)
                {
                    if (expandPathVariablesAttributeDefined && IsInternalBuild)
                    {
                        System.Windows.MessageBox.Show("Only one expand path variables attribute for field/property is allowed " + memberInfo.Name + " " + memberInfo.DeclaringType);
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Welnodor addons
        /// <summary>
        /// if true equal files are not ignored during dentalshare import
        /// </summary>
        public bool Debug_DentalShareImportDoNotIgnoreEqualFiles = false;
        #endregion

        #region EnvironmentVariables
        /// <summary>
        /// Add more environment variable defaults if they are nor available
        /// to use welnodor software in development mode.
        /// </summary>
        [XmlArrayItem("Variable")]
        public List<EnvironmentVariableDefault> EnvironmentVariableDefaults = new List<EnvironmentVariableDefault>();

        /// <summary>
        /// Show a notification to the user on unset variables e.g. for input or delay
        /// </summary>
        public bool EnvironmentVariablesShowMissing = true;
        #endregion

        /// <summary>
        /// AccordingTo this values, various settings about numbering applications are adapted.
        /// For example the chart, preparationlimits, tooth 3d view etc.
        /// </summary>
        private DentalNotation? _dentalNotation = null;

        #region temp
        /// <summary>
        /// Gets or sets a value indicating whether we have the context menues disabled during scan manager
        /// </summary>
        /// <value>
        /// <c>true</c> if [dental scanner disable context menus when scanning]; otherwise, <c>false</c>.
        /// </value>
        public bool DentalScanner_DisableContextMenusWhenScanning;

        /// <summary>
        /// If true scanner packages may be downloaded automatically
        /// </summary>
        public bool DentalScanners_AllowAutoDownload = true;

        /// <summary>
        /// File extension of automatically downloaded scanner packages
        /// </summary>
        public string DentalScanners_AutoDownloadFileExtension = ".welnodorPackageSet";

        /// <summary>
        /// Camera update interval in milliseconds
        /// </summary>
        public int DentalScanner_CameraUpdateMilliseconds = 100;

        /// <summary>
        /// Reference width for rendering the cameras
        /// </summary>
        public int DentalScanner_CamerasRenderReferenceWidth = 300;

        /// <summary>
        /// Maximum overexpose threshold of desktop scanner cameras
        /// </summary>
        public int DentalScanner_DesktopDefault_CamerasOverexposeThresholdMax = 255;

        /// <summary>
        /// Minimum overexpose threshold of desktop scanner cameras
        /// </summary>
        public int DentalScanner_DesktopDefault_CamerasOverexposeThresholdMin = 10;

        /// <summary>
        /// Maximum exposure range
        /// </summary>
        public double DentalScanner_SBL_MaxExposureRange = 200;

        /// <summary>
        /// Maximum resolution of the live image
        /// </summary>
        public int DentalScanner_SBL_LiveImageMaxResolution = 800;

        /// <summary>
        /// Maximum width of the live image
        /// </summary>
        public int DentalScanner_SBL_LiveImageMaxWidth = 300;

        /// <summary>
        /// Hours in advance to warn about replacing the filter pads
        /// </summary>
        public int DentalScanner_SBL_InAdvanceHoursForFilterPadsReplacementWarning = 24;

        /// <summary>
        /// Hours in advance to warn about replacing the lamp
        /// </summary>
        public int DentalScanner_SBL_InAdvanceHoursForLampReplacementWarning = 12;

        /// <summary>
        /// Local configuration directory of the scanner
        /// </summary>
        public string DentalScanner_SOLVEREN_LocalConfigurationDirectory = "DentalScannerSOLVEREN";

        /// <summary>
        /// Forces a texture scan
        /// </summary>
        public bool DentalScannerForceTextureScan;

        /// <summary>
        /// The dental scanner_ test scanner_ data directory
        /// </summary>
        public string DentalScanner_TestScanner_DataDirectory;

        /// <summary>
        /// The dental scanner_ test scanner_ config file
        /// </summary>
        public string DentalScanner_TestScanner_ConfigFile = AppDirStatic + @"\config\TestScanner.cfg";

        /// <summary>
        /// The dental scanner_ write debug output
        /// </summary>
        public bool? DentalScanner_WriteDebugOutput = null;

        /// <summary>
        /// The dental scanner_ write debug output directory
        /// </summary>
        public string DentalScanner_WriteDebugOutputDirectory = null;

        /// <summary>
        /// Number of normal filtering iterations of the point cloud
        /// </summary>
        public int DentalScanner_S3D_PointCloudNormalFileringIterations = 3;

        /// <summary>
        /// Distance used for normal filtering of the point cloud
        /// </summary>
        public double DentalScanner_S3D_PointCloudNormalFileringDistance = 0.5;

        /// <summary>
        /// The scanner un file reg bahavior implant reference marker present stl
        /// </summary>
        public bool DentalScanner_StoreImplantReferenceMarkerPreciseSTL = false;

        /// <summary>
        /// The scanner un file reg bahavior implant position marker present stl
        /// </summary>
        public bool DentalScanner_StoreImplantPositionMarkerPreciseSTL = false;

        /// <summary>
        /// Enables optical measurement of implant depth with remanium implant ABUTMENTS in non chairside build mode
        /// </summary>
        public bool DentalScanner_RNI_AllowOpticalAbutmentMeasure = false;

        /// <summary>
        /// The dental scanner_ mh t_ show distance indicator
        /// </summary>
        public bool DentalScanner_MHT_ShowDistanceIndicator = false;

        /// <summary>
        /// The dental scanner_ mh t_ use back button while scanning for backtrack stitching
        /// </summary>
        public bool DentalScanner_MHT_UseBackButtonWhileScanningForBacktrackStitching = true;

        /// <summary>
        /// The dental scanner_ mh t_ open CLL
        /// </summary>
        public bool DentalScanner_MHT_OpenCLEnabled = true;

        /// <summary>
        /// The dental scanner_ mh t_ use open GL list for rendering
        /// </summary>
        public bool DentalScanner_MHT_UseOpenGLListForRendering = false;

        /// <summary>
        /// The dental scanner_ mh t_ open CLL enabled ignored
        /// </summary>
        public bool DentalScanner_MHT_OpenCLEnabledIgnored;
        #endregion

        #region CAMMachine
        /// <summary>
        /// if cam machine is set to a virtual machine type (DLL in a specific place)
        /// the real plugin will be simulated with this debug string
        /// </summary>
        public String CAMMachine_CMAG_ConnectStringDefault;

        /// <summary>
        /// Connect and retrieve basic information in that period, MINIMUM timeout
        /// </summary>
        public Int32 CAMMachine_CMAG_ConnectTimeout;

        /// <summary>
        /// Not slower as x seconds for sending a list
        /// </summary>
        public int CAMMachine_CMAG_SendTimeout;

        /// <summary>
        /// Not slower as x seconds for receiving a list
        /// </summary>
        public int CAMMachine_CMAG_ReceiveTimeout;

        public String CAMMachine_CMAG_LocalProcessName;
        #endregion

        #region Debugging
        /// <summary>
        /// Shows API debug messages of dental scanners
        /// </summary>
        public bool DentalScanner_ShowAPIDebugMessages = false;

        /// <summary>
        /// The dental scanner_ hide development state.
        /// </summary>
        public bool ScannerPluginHideDevelopmentState = false;

        public bool ShowMessageBoxesWithOkOrYesButtonAsNotification = false;

        public bool IconProviderDebugCode = false;

        /// <summary>
        /// Disables the min/max error message boxes of value sliders
        /// </summary>
        public bool ValueSliderDisableMinMaxErrorMessageBoxes = false;

        public bool IconsThatAreMissingAreCollapsed = false;

        /// <summary>
        /// Debug: online help
        /// </summary>
        public bool OnlineHelpURLEncodeKeyword;

        /// <summary>
        /// Debug: online help
        /// </summary>
        public string OnlineHelpURLPrefix = "http://wiki.vendor.example/wiki/index.php?title=";

        /// <summary>
        /// Debug: online help
        /// </summary>
        public string OnlineHelpURLPostfix = "";
        #endregion


        public string ApplicationSettingsStoreCurrentToFile;

        #region Debug
        public bool DentalShareSkipUploadVersionCheck = false;
        #endregion

        #region HotkeySettings
        /// <summary>
        /// Number of stored values of value sliders
        /// </summary>
        public int ValueSliderStoredValueCount = 10;

        public double ValueSliderSmallChangeMaxSteps = 100;

        public double ValueSliderLargeChangeMaxSteps = 20;

        /// <summary>
        /// the ratio between the ValueSliderSmallChangeMaxSteps - ValueSliderLargeChangeMaxSteps
        /// e.g. 10 = bigger steps are 10 times as large as small steps
        /// </summary>
        public double ValueSliderLargeToSmallChangeRatio = 5;

        public double ValueSliderMouseWheelHotkeyFactorSlow = 5;

        public double ValueSliderMouseWheelHotkeyFactorFast = 5;

        /// <summary>
        /// is set becaouse double and integer hotkeys are used in the H3D program at the same time
        /// </summary>
        public bool HotkeyDisableNumPadHandlingForWPF = true;

        public int IgnoreButtonClickAfterClickForMilliseconds = 300;
        #endregion

        /// <summary>
        /// if set and StartSoftwareHidden is set to true the user might start
        /// plugins with a new window
        /// </summary>
        public bool AllowResizingInFixedSizeModeShowCloseSoftwareInContextMenu = true;

        public bool TouchScreenAutoShowKeyboard = false;

        /// <summary>
        /// Always shows the touch screen keyboard (debugging)
        /// </summary>
        public bool TouchScreenAutoShowKeyboardDebugAlways;

        public bool TouchScreenAutoShowKeyboardUseITipInvocation = true;

        /// <summary>
        /// if true then show the hourglass only if we are relying on touchscreen / pen input
        /// </summary>
        public bool TouchScreenHourglassHandling = true;

        public bool TouchScreenHourglassHandlingAlsoForBackground = true;

        public int TouchScreenHourglassHandlingOffsetX = 5;
        
        public int TouchScreenHourglassHandlingOffsetY = 5;

        /// <summary>
        /// Suppresses the uppercase conversion of texts
        /// </summary>
        public bool SuppressUppercaseConversion;

        /// <summary>
        /// see also SuppressUppercaseConversion - but for the labels in tabs
        /// </summary>
        public bool SuppressUppercaseConversionForTabs;

        /// <summary>
        /// see also SuppressUppercaseConversion - but for groups
        /// </summary>
        public bool SuppressUppercaseConversionForGroups;

        /// <summary>
        /// if true this is skinnable and transparent
        /// </summary>
        public bool AutoStyleTextBlock;

        /// <summary>
        /// if true this is skinnable and transparent
        /// </summary>
        public bool AutoStyleTabControlText;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSettingsProviderBase"/> class.
        /// </summary>
        public ApplicationSettingsProviderBase()
        {
            ApplyCommandLineToApplicationSettings(this);
        }

        /// <summary>
        /// Applies the command line to application settings.
        /// </summary>
        /// <param name="ap">The settings provider</param>
        private static void ApplyCommandLineToApplicationSettings(ApplicationSettingsProviderBase ap)
        {
            var apKeyValuePairs = _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue;

            var tCommandLine = CommandLine + " ";
            var tCommandLineUpperCase = tCommandLine.ToUpperInvariant().Replace("\xA0", " ");

            try
            {
                // adding fields
                FieldInfo[] fields = ap.GetType().GetFields();
                PropertyInfo[] props = ap.GetType().GetProperties();
                List<MemberInfo> members = new List<MemberInfo>();
                foreach (FieldInfo memb in fields)
                {
                    members.Add(memb);
                }
                foreach (PropertyInfo memb in props)
                {
                    members.Add(memb);
                }
                lock (apKeyValuePairs)
                {
                    foreach (MemberInfo member in members)
                    {
                        string key = member.Name.ToUpperInvariant().Trim();
                        string value = null;

                        var idx1 = tCommandLineUpperCase.IndexOf("/" + key + " ");
                        if (idx1 >= 0)
                        {
                            value = "true";
                        }
                        else
                        {
                            var idx2Key = "/" + key;
                            var idx2 = tCommandLineUpperCase.IndexOf(idx2Key+"=");

                            if (idx2 >= 0)
                            {
                                idx2 = idx2 + idx2Key.Length + 1;
                                var rest = tCommandLine.Substring(idx2).Trim();
                                if (rest == null || rest.Length == 0)
                                {
                                    continue;
                                }
                                var endMarker = " ";
                                int startIdx = 1;

                                if (rest.StartsWith("\""))
                                {
                                    endMarker = "\"";
                                }
                                else if (rest.StartsWith("'"))
                                {
                                    endMarker = "\'";
                                }
                                else
                                {
                                    startIdx = 0;
                                }
                                var idx3 = rest.IndexOf(endMarker, startIdx);
                                if (idx3 < 0) idx3 = rest.Length;
                                value = rest.Substring(0, idx3).Trim();
                                value = value.Trim('"');
                            }
                        }

                        if (value != null)
                        {
                            Object newValue = null;
                            Type typeOfProperty = null;
                            if (member is FieldInfo)
                            {
                                typeOfProperty = (member as FieldInfo).FieldType;

                            }
                            else if (member is PropertyInfo)
                            {
                                typeOfProperty = (member as PropertyInfo).PropertyType;
                            }
                            else
                            {
                                continue;
                            }

                            try
                            {

                                if (typeOfProperty == typeof(bool) || typeOfProperty == typeof(Nullable<bool>))
                                {
                                    value = value.ToUpperInvariant();
                                    bool target = false;
                                    if (value == "TRUE" || value=="YES" || value == "1")
                                        target = true;
                                    if (typeOfProperty == typeof(Nullable<bool>))
                                    {
                                        Nullable<bool> r = target;
                                        if (value == "NULL")
                                        {
                                            r = null;
                                        }
                                        newValue = r;
                                    }
                                    else
                                    {
                                        newValue = target;
                                    }
                                }
                                else if (typeOfProperty == "".GetType())
                                {
                                    var applyEnvironmentVariablePlaceholders = false;
                                    var applyEnvironmentVariablePlaceholdersWithFullPath = false;
                                    ExtractExpandVariableInfos(member, out applyEnvironmentVariablePlaceholdersWithFullPath, out applyEnvironmentVariablePlaceholders);
                                    if (applyEnvironmentVariablePlaceholders || applyEnvironmentVariablePlaceholdersWithFullPath)
                                    {
                                        try
                                        {
                                            newValue = ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, (string)value, applyEnvironmentVariablePlaceholdersWithFullPath);
                                        }
                                        catch (EnvironmentVariablePathExpansionException exc)
                                        {
                                            throw new ApplicationSettingsPropertyExpandException(ap.GetType(), member.Name, exc);
                                        }
                                    }
                                    else
                                    {
                                        newValue = value;
                                    }
                                }
                                else if (typeOfProperty == (1).GetType() || typeOfProperty == typeof(Nullable<int>))
                                {
                                    newValue = int.Parse(value);
                                }
                                else if (typeOfProperty == (1.0).GetType() || typeOfProperty == typeof(Nullable<double>))
                                {
                                    newValue = double.Parse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                }
                                else if (typeOfProperty == (1.0f).GetType() || typeOfProperty == typeof( Nullable<float>))
                                {
                                    newValue = float.Parse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                }
                                else
                                {
                                    newValue = System.ComponentModel.TypeDescriptor.GetConverter(typeOfProperty).ConvertFrom(value);
                                }
                            }
                            catch (ApplicationSettingsPropertyExpandException)
                            {
                                throw;
                            }
                            catch (Exception exc)
                            {
                                Trace.WriteLine("Error of Type in ApplicationSetting from CommandLine:" + member.Name + " exc=" + exc);
                                continue;
                            }

                            try
                            {
                                if (member is FieldInfo)
                                {
                                    (member as FieldInfo).SetValue(ap, newValue);
                                }
                                if (member is PropertyInfo)
                                {
                                    (member as PropertyInfo).SetValue(ap, newValue, null);
                                }
                                var lower = key;
                                if (!lower.ToLowerInvariant().Contains("passw") && !lower.ToLowerInvariant().Contains("usern"))
                                {
                                    apKeyValuePairs[member.Name] = new KeyValuePair<String, object>("CommandLine", newValue);
                                }
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine("" + exc);
                            }

                        }
                    }

                }
                ErrorReporting.IsEnabled = ap.ErrorReportingEnabled;
                ErrorReporting.ReportURL = ap.ErrorReportingURL;
                ErrorReporting.ReportURLCheckCertificate = ap.ErrorReportingURLCheckCertificate;
                ErrorReporting.ErrorEmail = ap.ErrorEmail;
                ErrorReporting.OnlyHandleExceptionsButDontShowWindow = ap.ErrorReportingOnlyHandleExceptionsButDontShowWindow;
                ErrorReporting.IncludeLoadedOrUpdatedApplicationSettingValues = ap.ErrorReportingIncludeLoadedOrUpdatedApplicationSettingValues;

                ErrorReporting.AddMetaData("VendorProductVersionAboutBoxExtended", ap.VendorProductVersionAboutBoxExtended);
                ErrorReporting.AddMetaData("GeneratedProductVersion", ap.GeneratedProductVersion);
                var mn = ap.HardCodedMarketingName;
                if (!string.IsNullOrWhiteSpace(mn))
                {
                    ErrorReporting.AddMetaData("MarketingName", ap.HardCodedMarketingName);
                }
            }
            catch (ApplicationSettingsPropertyExpandException)
            {
                throw;
            }
            catch (Exception)
            {
            }

            if (ap.ErrorReportingWriteToFileAndExitForUnitTests != null)
            {
                if (ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() == "false" || ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() == "0")
                {
                    ap.ErrorReportingWriteToFileAndExitForUnitTests = null;
                }
            }
            if (ap.ErrorReportingWriteToFileAndExitForUnitTests != null && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "true" && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "1" && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "stderr" && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "stdout")
            {
                try
                {
                    if (!System.IO.Path.IsPathRooted(ap.ErrorReportingWriteToFileAndExitForUnitTests))
                    {
                        ap.ErrorReportingWriteToFileAndExitForUnitTests = System.IO.Path.GetFullPath(ap.ErrorReportingWriteToFileAndExitForUnitTests);
                    }
                    if (System.IO.File.Exists(ap.ErrorReportingWriteToFileAndExitForUnitTests))
                    {
                        System.IO.File.Delete(ap.ErrorReportingWriteToFileAndExitForUnitTests);
                    }
                }
                catch (Exception exc)
                {
                    SolverenMessageBox.Show("ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests is invalid " + exc);
                    ap.ErrorReportingWriteToFileAndExitForUnitTests = null;
                }
            }

            if (ap.PrefetchAppDirFolderStructureToWindowsCacheOnStart && !ap.PrefetchAppDirFolderStructureToWindowsCacheOnStartMainWindowWillCallRun)
            {
                RunPrefetchAppDirFolderStructureToWindowsCache(ap);
            }

            DentalGUIHelper.HourGlassHolder.HandleIsCursorSupressedDueToTouchScreenOrPen = ap.TouchScreenHourglassHandling;
            DentalGUIHelper.HourGlassHolder.HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground = ap.TouchScreenHourglassHandlingAlsoForBackground;
            DentalGUIHelper.HourGlassHolder.TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseX = ap.TouchScreenHourglassHandlingOffsetX;
            DentalGUIHelper.HourGlassHolder.TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseY = ap.TouchScreenHourglassHandlingOffsetY;
        }

        /// <summary>
        /// configures the error reporting
        /// </summary>
        public bool ErrorReportingEnabled = true;

        /// <summary>
        /// URL used for error reporting
        /// </summary>
        public string ErrorReportingURL = "https://report.vendor.example/";

        /// <summary>
        /// Error reporting email adress
        /// </summary>
        public string ErrorEmail = "reports@vendor.example";

        public bool PreloadIconsOnStart = false;

        public bool PreloadIconsInBackground = true;

        public bool IconLoadBenchmark = false;

        /// <summary>
        /// Enables benchmarks
        /// </summary>
        public bool Benchmarks;

        /// <summary>
        /// File extensions of resource images
        /// </summary>
        public List<string> ResourceImageExtensions = new List<string>() { ".png", ".xaml" };
    }
}
