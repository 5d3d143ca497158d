using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using DentalConfig.Utils;
using Microsoft.Win32;
using Application = System.Windows.Application;
using ExceptionHelper = DentalConfig.Utils.ExceptionHelper;

namespace DentalConfig {
    public class ErrorReporting {
        public class MyTextWriterTraceToLogListener : TraceListener
        {
            public MyTextWriterTraceToLogListener(string name) : base(name) { }
            public override void Fail(string message)
            {
                Fail(message, "");
            }
            public override void Fail(string message, string detailMessage)
            {
                var str = "TraceFail[" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) + "]: " +
                          message + " FailDetails:" + detailMessage;
                if (LogFileExternalWriterActionDelegate != null) {
                    LogFileExternalWriterActionDelegate.Invoke(str);
                } else {
                    InternalLogFileWriterOutput(str);
                }
            }
            public override void Write(string message)
            {
                var str = message;
                if (LogFileExternalWriterActionDelegate != null) {
                    LogFileExternalWriterActionDelegate.Invoke(str);
                } else {
                    InternalLogFileWriterOutput(str);
                }
            }
            public override void WriteLine(string message)
            {
                var str = "TraceLine[" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) + "]: " +
                          message;
                if (LogFileExternalWriterActionDelegate != null) {
                    LogFileExternalWriterActionDelegate.Invoke(str);
                } else {
                    InternalLogFileWriterOutput(str);
                }
            }
        }

        #region Static Interop

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll")]
        private static extern IntPtr FindResource(IntPtr hModule, string lpName, IntPtr lpType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SizeofResource(IntPtr hModule, IntPtr hResInfo);

        #endregion
        public class WindowsErrorReportingInterface {
            private static RecoveryDelegate _recoveryCallback;

            public delegate int RecoveryDelegate(string parameterData);
            [DllImport("kernel32.dll")]
            public static extern int RegisterApplicationRecoveryCallback(RecoveryDelegate recoveryCallback, string parameterData, uint pingInterval, uint flags);
            [DllImport("kernel32.dll")]
            public static extern int ApplicationRecoveryInProgress(out bool canceled);
            [DllImport("kernel32.dll")]
            public static extern void ApplicationRecoveryFinished(bool success);
            [DllImport("kernel32.dll")]
            public static extern int UnregisterApplicationRecoveryCallback();
            [DllImport("kernel32.dll")]
            public static extern int GetApplicationRecoveryCallback(IntPtr processHandle, out RecoveryDelegate recoveryCallback, out string parameter, out uint pingInterval, out uint flags);
            [DllImport("kernel32.dll")]
            public static extern int RegisterApplicationRestart([MarshalAs(UnmanagedType.BStr)] string commandLineArgs, int flags);

            internal static void RegisterForRecovery() {
                if(Environment.CommandLine.Contains("/NoWindowsErrorReportingInterface")) {
                    return;
                }
                if(Debugger.IsAttached && !Environment.CommandLine.Contains("/WindowsErrorReportingInterface")) {
                    return;
                }

                _recoveryCallback = RecoveryProcedure;
                var pingInterval = (uint) 150000;
                uint flags = 0;
                RegisterApplicationRecoveryCallback(_recoveryCallback, null, pingInterval, flags);
            }
            private static bool _RecoveryProcedureRunning;
            public static bool RecoveryProcedureRunning { get { return _RecoveryProcedureRunning; } }
            private static int RecoveryProcedure(string parameter) {
                if(_RecoveryProcedureRunning) {
                    return 0;
                }
                Console.WriteLine("WERRecoveryProcedure...");
                var bError = false;
                _RecoveryProcedureRunning = true;
                try {
                    if(_pinger != null) {
                        _pinger.Stop();
                        _pinger = null;
                    }
                    _pinger = new System.Timers.Timer(4000);
                    _pinger.Elapsed += PingSystem;
                    _pinger.Enabled = true;

                    HandleException(new solverenWERShutdownException(), false, "WERShutDown.RecoveryProcedure");

                    // successfully saved
                    if(_pinger != null) {
                        _pinger.Stop();
                        _pinger = null;
                    }
                    _RecoveryProcedureRunning = false;
                } catch(Exception) {
                    bError = true;
                } finally {
                    Console.WriteLine("WERRecoveryProcedure... finished");
                    ApplicationRecoveryFinished(!bError);
                }
                return 0;
            }
            private static System.Timers.Timer _pinger;
            private static void PingSystem(object source, ElapsedEventArgs e) {
                bool cancelled;
                ApplicationRecoveryInProgress(out cancelled);
                if (cancelled)
                {
                    if (_pinger != null)
                    {
                        if ((source == null) || object.ReferenceEquals(source, _pinger))
                        {
                            _pinger.Stop();
                            _pinger = null;
                        }
                    }
                    Console.WriteLine("WERRecoveryProcedure... canceled");
                    return;
                }
                Console.WriteLine("WERRecoveryProcedure... pinged");
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct EXCEPTION_POINTERS
        {
            public IntPtr pExceptionRecord;
            public IntPtr pContext;
        }

        private const int EXCEPTION_MAXIMUM_PARAMETERS = 15; // maximum number of exception parameters

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct EXCEPTION_RECORD32
        {
            public uint ExceptionCode;
            public uint ExceptionFlags;
            public IntPtr pExceptionRecord;
            public IntPtr ExceptionAddress;
            public uint NumberParameters;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = EXCEPTION_MAXIMUM_PARAMETERS)]
            public IntPtr[] ExceptionInformation;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct EXCEPTION_RECORD64
        {
            public uint ExceptionCode;
            public uint ExceptionFlags;
            public IntPtr pExceptionRecord;
            public IntPtr ExceptionAddress;
            public uint NumberParameters;
            public uint __unusedAlignment;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = EXCEPTION_MAXIMUM_PARAMETERS)]
            public IntPtr[] ExceptionInformation;
        }

        public static ErrorReportingFetchAdditonalExceptionsHelper ErrorReportingFetchAdditonalExceptionsHelper = null;

        public static string ErrorReportHeader = "Error Report";
        public static string ErrorAdditionalInfo = "Any additional info you'd like to provide us (e.g. your email address)";
        public static string ErrorOccured = "Sorry, but the system encountered an internal error!";
        public static string ErrorReportSendQuestion = "Do you want to send Error Report Information by Internet?";
        public static string ErrorReportCopyToClipboard = "Copy";
        public static string ErrorReportEmailButton = "Email";
        public static string ErrorReportClose = "Close";
        public static string ErrorReportOpenInExplorer = "Show report crash file  ...";
        private static bool _IsEnabled = true;
        public static bool IsEnabled {
            get {
                return _IsEnabled;
            }
            set {
                if(_IsEnabled == value) {
                    return;
                }
                _IsEnabled = value;
            }
        }
        public static string ErrorEmail = "reports@welnodor.example";
        public static string ErrorCorruptedDataHint = "";
        public static MemoryStream WarningImageStream = null;
        public static MemoryStream ErrorOccuredInCurrentSessionImageStream = null;
        public static bool OnlyHandleExceptionsButDontShowWindow = false; // used for invisible exception handling
        public static bool ThrowUnhandledAfterHandleExceptionIfErrorReportingIsDisabledForUnitTests = false; // used in unit tests, where UI is disabled and instead of showing the action we want to throw an exception to mark the unit test as failed automatically

        public static string ReportURL = null;
        public static bool ReportURLCheckCertificate = true;
        public static bool SendURLCheckedByDefault = true;
        // SBFD - SUPER BIG FRICKIN DEBUG
        public static bool SBFD = Environment.CommandLine.Contains("/ErrorReportingSBFD");

        private static DateTime StartTime = DateTime.Now;

        public static bool OnApplicationStartup_DoRegisterForRecovery = true;
        private static bool m_Current_MainWindowActivatedOnce = false;
        public static void OnApplicationStartup() {
            Console.WriteLine("ErrorReporting.OnApplicationStartup");
            if(Application.Current != null) {
                AddMetaData("Application", Application.Current.ToString());
                Application.Current.Activated -= Current_Activated; Application.Current.Activated += Current_Activated;
            } else {
                AddMetaData("Application", ".NET 2.0 Application");
            }
            if(OnApplicationStartup_DoRegisterForRecovery) {
               try {
                   WindowsErrorReportingInterface.RegisterForRecovery();
                } catch(Exception) {
               }
            }
            try {
                UpdateCrashMetaData();
            } catch(Exception) {
            }
            try
            {
                LoadCustomerBrandingInformation();
            }
            catch (Exception)
            {
            }
        }

        static void Current_Activated(object sender, EventArgs e) {
            if(m_Current_MainWindowActivatedOnce) {
                return;
            }
            if(Application.Current.MainWindow == null) {
                return;
            }
            m_Current_MainWindowActivatedOnce = true;
            ApplicationCurrent_LoadCompleted(null, null); // force to wpf scaling detection
        }

        private static void ApplicationCurrent_LoadCompleted(System.Object sender, NavigationEventArgs e) {
            if(Application.Current != null && Application.Current.MainWindow != null) {
                double wpfXScale = 0.0, wpfYScale = 0.0;
                var pSource = PresentationSource.FromVisual(Application.Current.MainWindow);
                if(pSource != null) {
                    var deviceTransform = pSource.CompositionTarget.TransformFromDevice;
                    wpfXScale = deviceTransform.M11;
                    wpfYScale = pSource.CompositionTarget.TransformFromDevice.M22;
                }
                if(wpfXScale != wpfYScale) {
                    AddMetaData("WPFDpiScalingX", wpfXScale.ToString("##0.00", CultureInfo.InvariantCulture));
                    AddMetaData("WPFDpiScalingY", wpfYScale.ToString("##0.00", CultureInfo.InvariantCulture));
                } else {
                    AddMetaData("WPFDpiScaling", wpfXScale.ToString("##0.00", CultureInfo.InvariantCulture));
                }
                if(Environment.CommandLine.Contains("/ErrorReportingTestShowReportDuringStart") || ConfigBase.ApplicationSettings.ErrorReportingTestShowReportDuringStart) {
                    Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => { ReportError("ErrorReportingTestShowReportDuringStart"); }), DispatcherPriority.ApplicationIdle);
                }

            }
        }

        public static string LogFileName {
            get {
                if(_LogFileName == null) {
                    var benchVal = Environment.GetCommandLineArgs().FirstOrDefault(arg => arg.ToLowerInvariant().StartsWith("/logfilename="));
                    if(benchVal != null) {
                        benchVal = benchVal.Substring("/LogFileName=".Length).Trim(' ', '"');
                    }
                    _LogFileName = benchVal;
                }
                return _LogFileName;
            }
            set {
                if(_LogFileName != value) {
                    _LogFileName = value;
                    if(_LogFileWriter != null) {
                        try {
                            LogFileForceFlush();
                            _LogFileWriter.WriteLine("Changing log file to:" + _LogFileName);
                            LogFileForceFlush();
                            _LogFileWriter.Close();
                        } catch {
                        }
                        _LogFileWriter = null;
                        InitLogFileWriter();
                    } else if(_LogFileExternalWriterActionDelegate == null) {
                        InitLogFileWriter();
                    }
                }
            }
        }

        private static string _LogFileName = null;
        private static TextWriter _LogFileWriter = null;

        private static void InitTraceListenerForLogFileWriter() {
            if(_LogFileWriter != null || _LogFileExternalWriterActionDelegate != null) {
                var debugListeners = System.Diagnostics.Debug.Listeners;
                if(debugListeners == null) {
                    debugListeners = System.Diagnostics.Trace.Listeners;
                }
                if(debugListeners != null) {
                    if(_MyTextWriterTraceToLogListener != null) {
                        debugListeners.Remove(_MyTextWriterTraceToLogListener);
                    }
                    _MyTextWriterTraceToLogListener = new MyTextWriterTraceToLogListener("ErrorReportingLogFile");
                    debugListeners.Add(_MyTextWriterTraceToLogListener);
                    System.Diagnostics.Trace.WriteLine("ErrorReporting trace listener for log file initialized: " + LogFileName);
                }
            }
        }
        private static MyTextWriterTraceToLogListener _MyTextWriterTraceToLogListener = null;
        private static Action<string> _LogFileExternalWriterActionDelegate = null;
        public static Action<string> LogFileExternalWriterActionDelegate {
            get {
                return _LogFileExternalWriterActionDelegate;
            }
            set {
                if(value != null && _LogFileWriter != null && _LogFileExternalWriterActionDelegate == null) {
                    try {
                        LogFileForceFlush();
                        _LogFileWriter.Close();
                        _LogFileWriter = null;
                    } catch {
                    }
                }
                if(!ReferenceEquals(_LogFileExternalWriterActionDelegate, value)) {
                    LogFileForceFlush();
                    _LogFileExternalWriterActionDelegate = value;
                }
                if(value != null) {
                    InitTraceListenerForLogFileWriter();
                }
            }
        }

        public static void LogFileForceFlush() {
            if(_LogFileExternalWriterActionDelegate != null) {
                return;
            }
            if(_LogFileWriter != null) {
                try {
                    _LogFileWriter.Flush();
                    var sw = _LogFileWriter as StreamWriter;
                    if(sw != null) {
                        var fs = sw.BaseStream as FileStream;
                        if(fs != null) {
                            fs.Flush(true);
                        }
                    }
                } catch {
                }
            }
        }

        private static void InitLogFileWriter() {
            if(_LogFileWriter != null) return;
            if(_LogFileExternalWriterActionDelegate != null) {
                InitTraceListenerForLogFileWriter();
                return;
            }
            var fileName = LogFileName;
            if(String.IsNullOrWhiteSpace(fileName)) return;
            try {
                var streamBufferSize = 0x1000; // default is: 1024

                FileStream fs = new FileStream(
                    fileName,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite /* allow others to read so we can do live log analysation in log files */,
                    streamBufferSize /* set stream buffer size, a reasonable one */,
                    FileOptions.WriteThrough /* no system caching is used so file is immediatelly written to disk */
                );
                var lfw = new StreamWriter(fs, System.Text.Encoding.ASCII, streamBufferSize, false /* leaveopen == false */);
                _LogFileWriter = lfw;
            } catch(Exception e) {
                try {
                    var s = "ErrorReporting.InitLogFileWriter for \"" + fileName + "\"  crashed, exc = " + e;
                    Console.WriteLine(s);
                    System.Diagnostics.Trace.WriteLine(s);
                } catch {
                }
            }
            if(_LogFileWriter != null) {
                InternalLogFileWriterOutput(
                    "Initialized ErrorReporting Log File on " +
                    DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) +
                    " for LogFileName=" + LogFileName);
                InitTraceListenerForLogFileWriter();
            }
        }
        public static void LogFileWriteLine(string str) {
            InternalLogFileWriterOutput(str);
        }
        private static void InternalLogFileWriterOutput(string output) {
            try {
                if(LogFileExternalWriterActionDelegate != null) {
                    LogFileExternalWriterActionDelegate.Invoke(output);
                    return;
                }
                if(_LogFileWriter != null) {
                    _LogFileWriter.WriteLine(output);
                    _LogFileWriter.Flush();
                }
            } catch {
            }
        }

        private static List<String> _sessionEventLog = new List<string>();
        public static string SessionEventLogString {
            get {
                string text;
                if (_sessionEventLog != null && _sessionEventLog.Count > 0) {
                    lock (_sessionEventLog) {
                        text = "";
                        for (var i = 0; i < _sessionEventLog.Count; i++) {
                            var log = _sessionEventLog[i];
                            text += (i + 1) + ": " + log + Environment.NewLine;
                        }
                    }
                    return text;
                }
                return "SessionLogEmpty";
            }
        }

        public static List<String> SessionEventLog {
            get {
                List<string> l;
                lock (_sessionEventLog) {
                    l = new List<string>(_sessionEventLog);
                }
                return l;
            }
            set {
                if (value == null) {
                    _sessionEventLog.Clear();
                    return;
                }
                _sessionEventLog = value;
            }
        }

        static NameValueCollection _standardMetaData = new NameValueCollection();
        private static bool AddSessionEventHighPrecision = Environment.CommandLine.Contains("/Benchmark") || Environment.CommandLine.Contains("/AutoRunBenchmark");
        private static DateTime _lastSessionEvent = DateTime.MinValue;
        private static void WriteSessionEventLogHeader() {
            lock (_sessionEventLog) {
                Trace.WriteLine("WriteSessionEventLogHeader...");
                AddSessionEvent("SessionLogInit");
                AddSessionEvent("SessionLogInitCommandLine(" + Environment.CommandLine + ")");
                if (_standardMetaData != null) {
                    try {
                        var hasLock = Monitor.TryEnter(_standardMetaData, 10000);
                        try {
                            _sessionEventLog.Add("SessionProductNameOnStart(" + _standardMetaData["ProductNameOnStart"] + ")");
                            _sessionEventLog.Add("SessionEngineBuildString(" + _standardMetaData["EngineBuildString"] + ")");
                            _sessionEventLog.Add("SessionBuildSystemString(" + BuildInfo.BuildSystemString + ")");
                        } finally {
                            if (hasLock) {
                                Monitor.Exit(_standardMetaData);
                            }
                        }
                    } catch (Exception) {
                    }
                }
            }
        }
        public static void ClearSessionEvents() {
            lock(_sessionEventLog) {
                _lastSessionEvent = DateTime.MinValue;
                Trace.WriteLine("ClearSessionEvents(" + _sessionEventLog.Count + ")");
                _sessionEventLog.Clear();
                WriteSessionEventLogHeader();
            }
        }
        public static void AddSessionEvent(string eventDescription) {
            if(eventDescription == null || eventDescription == "") {
                return;
            }
            lock(_sessionEventLog) {
                if(_sessionEventLog.Count == 0 && !string.Equals(eventDescription, "SessionLogInit")) {
                    WriteSessionEventLogHeader();
                }
                var tooutText = "";
                if(AddSessionEventHighPrecision) {
                    if(_lastSessionEvent != DateTime.MinValue) {
                        var now = DateTime.Now;
                        tooutText = "+" + Math.Round((now - _lastSessionEvent).TotalSeconds, 2).ToString("G", NumberFormatInfo.InvariantInfo) + "s ";
                        _lastSessionEvent = now;
                    } else {
                        tooutText = "(init) ";
                        _lastSessionEvent = DateTime.Now;
                    }
                }
                var logTxt = "[" + tooutText + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) + "] " + eventDescription;
                Trace.WriteLine("SessionEvent:" + logTxt);
                _sessionEventLog.Add(logTxt);
            }
        }

        public static void AddSessionEvents(IEnumerable<string> eventDescriptions) {
            if(eventDescriptions == null) {
                return;
            }
            lock(_sessionEventLog) {
                _sessionEventLog.AddRange(eventDescriptions);
            }
        }

        static bool DebuggerIsPresent = Debugger.IsAttached && !Environment.CommandLine.Contains("/DebugExceptionHandling");

        public static readonly string DateTimeStampStringFormat = "yyyy-MM-dd-HH:mm:ss.ffff";

        static ErrorReporting() {
            try {
                if(!string.IsNullOrWhiteSpace(LogFileName)) {
                    InitLogFileWriter();
                }
            } catch {
            }

            AddMetaData("ErrorReportingInvariantCulture", "1");
            AddMetaData("StartTime", StartTime.ToString(CultureInfo.InvariantCulture));
            ErrorReportingStaticInfo.AddMetaData();

            AddMetaData("Application", System.Windows.Forms.Application.ProductName);
            AddMetaData("CultureInfo", CultureInfo.CurrentCulture.ToString());
            AddMetaData("CultureInfoUI", CultureInfo.CurrentUICulture.ToString());
            AddMetaData("CultureInfoSystem", CultureInfo.InstalledUICulture.ToString());

            AddMetaData("_OSVersion", Environment.OSVersion.ToString());

            AddMetaData("Is64BitSoftware", (IntPtr.Size == 8) ? "True" : "False");
            AddMetaData("Is64BitOperatingSystem", ConfigBase.Is64BitOperatingSystem ? "True" : "False");
            AddMetaData("IsWin8StyleUI", "True");
            AddMetaData("IsModernUI", "True");
            AddMetaData("_RuntimeVersion", Environment.Version.ToString());
            AddMetaData("MemoryStatusOnStart", MemoryStatus.Current.ToString());
            AddMetaData("ApplicationProductName", System.Windows.Forms.Application.ProductName);
            AddMetaData("CmdLine", Environment.CommandLine.ToString());
            AddMetaData("WorkingDirectory", Environment.CurrentDirectory);
            AddMetaData("DentalConfigBuildInfo", BuildInfo.BuildSystemString);
            AddMetaData("DentalConfigBuildNumberDay", BuildInfo.BuildNumberDay.ToString());
            AddMetaData("TimeOfDentalConfigInitializationUtc", ConfigBase.TimeOfDentalConfigInitializationUtc.ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture));
            AddMetaData("TimeOfDentalConfigInitialization", ConfigBase.TimeOfDentalConfigInitialization.ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture));
            if (!ConfigBase.IsRtlOSVersionValid) {
                AddMetaData("RtlOSVersion", "Invalid");
            } else {
                var vi = ConfigBase.RtlOSVersion;
                AddMetaData("RtlOS.MajorVersion", "" + vi.MajorVersion);
                AddMetaData("RtlOS.MinorVersion", "" + vi.MinorVersion);
                AddMetaData("RtlOS.BuildNumber", "" + vi.BuildNumber);
                AddMetaData("RtlOS.PlatformId", "" + vi.PlatformId);
                if (vi.ServicePackMajor != 0) {
                    AddMetaData("RtlOS.ServicePackMajor", "" + vi.ServicePackMajor);
                }
                if (vi.ServicePackMinor != 0) {
                    AddMetaData("RtlOS.ServicePackMinor", "" + vi.ServicePackMinor);
                }
            }
            AddMetaDataAssemblyInfo(typeof (ErrorReporting));
        }
        internal static void OnConfigBaseInitializeErrorReporting() {
            AddMetaData("ConfigBaseInitialized", "true");
        }

        public static string GetMetaData(string key) {
            if(key == null) {
                return null;
            }
            var hasLock = false;
            String v;
            try {
                Monitor.Enter(_standardMetaData, ref hasLock);
                v = _standardMetaData[key];
            } finally {
                if(hasLock) {
                    Monitor.Exit(_standardMetaData);
                }
            }
            return v;
        }

        public static void AddMetaData(string key, string value) {
            if(key == null) {
                return;
            }
            var hasLock = false;
            try {
                Monitor.Enter(_standardMetaData, ref hasLock);
                _standardMetaData[key] = value;
            } finally {
                if(hasLock) {
                    Monitor.Exit(_standardMetaData);
                }
            }
            InternalLogFileWriterOutput("ErrorReporting.AddMetaData." + key + "=" + value);
        }
        /// <summary>
        /// If separatorOrDefault==null, defaultValue==Environment.NewLine
        /// </summary>
        public static void AddOrAppendToExistingMetaData(string key, string value, string separatorOrDefault = null) {
            if(key == null) {
                return;
            }
            var hasLock = false;
            try {
                Monitor.Enter(_standardMetaData, ref hasLock);
                var old = (String)null;
                try {
                    old = _standardMetaData.Get(key);
                } catch (Exception) {
                }
                if (old != null) {
                    if (separatorOrDefault == null) {
                        separatorOrDefault = Environment.NewLine;
                    }
                    _standardMetaData[key] = old + separatorOrDefault + value;
                } else {
                    _standardMetaData[key] = value;
                }
            } finally {
                if(hasLock) {
                    Monitor.Exit(_standardMetaData);
                }
            }
        }

        public static void AddMetaDataAssemblyInfo(object o) {
            if(o == null) {
                return;
            }
            if(o is Assembly) {
                AddMetaDataAssemblyInfo(o as Assembly);
                return;
            }
            if(o is Type) {
                AddMetaDataAssemblyInfo(Assembly.GetAssembly(o as Type));
                return;
            }
            AddMetaDataAssemblyInfo(Assembly.GetAssembly(o.GetType()));
        }
        public static void AddMetaDataAssemblyInfo(Assembly a) {
            if(a == null) {
                return;
            }
            var hasLock = false;
            try {
                Monitor.Enter(_standardMetaData, ref hasLock);
                var n = a.GetName().Name;
                var newlineChar = n.IndexOf(';');
                if(newlineChar > 0 && newlineChar < n.Length - 1) {
                    n = n.Substring(0, newlineChar - 1);
                }
                var cn = "Assembly_" + n;
                var v = a.FullName;
                AddMetaData(cn, v);
            } finally {
                if(hasLock) {
                    Monitor.Exit(_standardMetaData);
                }
            }
        }

        public static void ErrorReportingWriteToFileAndExitForUnitTests(string message) {
            try {
                var sMessage = "DentalCAD-ErrorException:" + Environment.NewLine + message;
                Console.Error.WriteLine(sMessage);
                if (
                    (ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests != null) &&
                    (ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "true") &&
                    (ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "1")
                    ) {
                    if(ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() == "stdout") {
                        Console.Out.WriteLine("DentalCAD-ErrorException:" + Environment.NewLine + message);
                    } else if(ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "stderr") {
                        using (FileStream fs = File.Open(ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            using (StreamWriter writer = new StreamWriter(fs))
                            {
                                writer.WriteLine(sMessage);
                            }
                        }
                    }
                }
            } catch(Exception)  {
            }
            ConfigBase.HardShutdownAndExit(-100, true);
        }

        #region DisplayAdapter Info
        private static int _nDisplayScreenLast = 0;

        public static void AddMetaDataDisplayAdapterInfo() {
            if(_DisplayAdapterInfo == null) {
                AddMetaData("DisplayAdapterInfo", DisplayAdapterInfo);
            }
            try {
                if(System.Windows.Forms.Screen.AllScreens.Count() <= 0) {
                    return;
                }
                var screens = System.Windows.Forms.Screen.AllScreens.ToList();
                try {
                    var sbScreenInfo = new StringBuilder();
                    int s = 0;
                    foreach(var screen in screens) {
                        var sName = "DisplayScreen" + (s + 1);
                        AddMetaData(sName, string.Format(NumberFormatInfo.InvariantInfo, "Screen(Id={0}, Name={1}, Size={2}, Primary={3}, WorkingArea={4}, BPPX={5})", s + 1, screen.DeviceName, screen.Bounds, screen.Primary, screen.WorkingArea, screen.BitsPerPixel));
                        s++;
                    }
                    for(var n = s; n < _nDisplayScreenLast; n++) {
                        var sName = "DisplayScreen" + (n + 1);
                        AddMetaData(sName, "ScreenRemoved");
                    }
                    _nDisplayScreenLast = s;
                    AddMetaData("DisplayScreenCount", _nDisplayScreenLast.ToString(NumberFormatInfo.InvariantInfo));
                    try {
                        double wpfScale = 1.0;
                        var pSource = (Application.Current != null && Application.Current.MainWindow != null)
                            ? PresentationSource.FromVisual(Application.Current.MainWindow)
                            : null;
                        if(pSource != null) {
                            wpfScale = pSource.CompositionTarget.TransformToDevice.M11;
                        }
                        try {
                            AddMetaData("DisplayScreenMainWindowWpfPixelScaling",
                                wpfScale.ToString(NumberFormatInfo.InvariantInfo));
                        } catch { }
                   } catch {
                    }
                } catch {
                }
            } catch {
            }
        }

        private static string _DisplayAdapterInfo = null;
        public static string DisplayAdapterInfo {
            get {
                if(_DisplayAdapterInfo != null) {
                    return _DisplayAdapterInfo;
                }
                ManagementObjectCollection moc_videoctrl = null;
                try {
                    using (var mosearcher_videoCtrl = new ManagementObjectSearcher("Select * From Win32_VideoController")) {
                        moc_videoctrl = mosearcher_videoCtrl.Get();
                    }
                    if(moc_videoctrl != null) {
                        try {
                            string r = "";
                            foreach(ManagementObject mo in moc_videoctrl) {
                                foreach(var p in new List<string>() {
                                    "Description", "DeviceID", "Name", "DriverVersion", "DriverDate", "SpecificationVersion", "VideoProcessor", "AdapterRAM", "Availability", "StatusInfo"
                                    }) {
                                    try {
                                        var prop = mo.GetPropertyValue(p);
                                        if(prop == null) {
                                            continue;
                                        }
                                        var format = prop as IFormattable;
                                        string values;
                                        if(format != null) {
                                            try {
                                                values = format.ToString(null, CultureInfo.InvariantCulture);
                                            } catch {
                                                values = prop.ToString();
                                            }
                                        } else {
                                            values = prop.ToString();
                                        }
                                        if(!string.IsNullOrEmpty(values)) {
                                            r += values.Trim().Replace(' ', '_') + "#";
                                        }
                                    } catch {
                                    }
                                }
                                r += Environment.NewLine;
                            }
                            _DisplayAdapterInfo = r;
                        } finally {
                            if(moc_videoctrl != null) {
                                moc_videoctrl.Dispose();
                            }
                        }
                    }
                } catch(Exception) {
                }

                if(_DisplayAdapterInfo == null) {
                    try {
                        ManagementObjectCollection moc_displayConfig = null;
                        using (var mosearcher_displayConfig = new ManagementObjectSearcher("Select * From Win32_DisplayConfiguration")) {
                            moc_displayConfig = mosearcher_displayConfig.Get();
                        }
                        if(moc_displayConfig != null) {
                            try {
                                string r = "";
                                foreach(ManagementObject mo in moc_displayConfig) {
                                    var l = new List<string>();
                                    l.Add("DeviceName");
                                    l.Add("Description");
                                    l.Add("DriverVersion");
                                    l.Add("SpecificationVersion");
                                    foreach(var p in l) {
                                        try {
                                            var prop = mo.GetPropertyValue(p);
                                            if(prop == null) {
                                                continue;
                                            }
                                            var format = prop as IFormattable;
                                            string values;
                                            if(format != null) {
                                                try {
                                                    values = format.ToString(null, CultureInfo.InvariantCulture);
                                                } catch {
                                                    values = prop.ToString();
                                                }
                                            } else {
                                                values = prop.ToString();
                                            }
                                            if(!string.IsNullOrEmpty(values)) {
                                                r += values.Trim().Replace(' ', '_') + "#";
                                            }
                                        } catch {
                                        }
                                    }
                                    r += Environment.NewLine;
                                }
                                _DisplayAdapterInfo = r;
                            } finally {
                                if(moc_displayConfig != null) {
                                    moc_displayConfig.Dispose();
                                }
                            }
                        }
                    } catch(Exception) {
                    }
                }
                if(_DisplayAdapterInfo == null) {
                    _DisplayAdapterInfo = "ErrorFetchingDisplayAdapterInfo";
                }
                return _DisplayAdapterInfo;
            }
        }
        #endregion

        public static object _HandleExceptionLocker = new object();
        static string EXTRACT_SEH_EXCEPTION_STRING(Exception e) {
            var ec = e;
            if(CONVERT_EXCEPTION_FROM_SEH(ref ec)) {
                return ec.Message;
            }
            return null;
        }
        public static bool CONVERT_EXCEPTION_FROM_SEH(ref Exception e)
        {
            if(e == null) return false;
            if(e is SEHException) {
                var seh = e as SEHException;
                if(seh != null) {
                    var code = Marshal.GetExceptionCode();
                    Trace.WriteLine("SEHException:" + code + ". "+ seh);
                    try {
                        IntPtr exceptionPtr = Marshal.GetExceptionPointers();
                        IntPtr[] info = null;
                        uint nParams = 0;

                        // exceptionptr could be invalid. in this case do not crash.
                        if(exceptionPtr.ToInt64() != 0) {
                            EXCEPTION_POINTERS ep = (EXCEPTION_POINTERS) Marshal.PtrToStructure(exceptionPtr, typeof (EXCEPTION_POINTERS));
                            if(UIntPtr.Size == 4) {
                                EXCEPTION_RECORD32 er = (EXCEPTION_RECORD32) Marshal.PtrToStructure(ep.pExceptionRecord, typeof (EXCEPTION_RECORD32));
                                info = er.ExceptionInformation;
                                nParams = er.NumberParameters;
                            } else {
                                Trace.Assert(UIntPtr.Size == 8);
                                EXCEPTION_RECORD64 er = (EXCEPTION_RECORD64) Marshal.PtrToStructure(ep.pExceptionRecord, typeof (EXCEPTION_RECORD64));
                                info = er.ExceptionInformation;
                                nParams = er.NumberParameters;
                            }
                        }
                        if(code == 229712811) {
                            var str = (String) null;
                            if(nParams > 0 && info != null) {
                                try {
                                    str = Marshal.PtrToStringAnsi(info[0]);
                                } catch(Exception) {
                                }
                            }
                            if(string.IsNullOrEmpty(str)) {
                                str = "UNKNOWN ASSERT_THROWING_MESSAGE";
                            }
                            e = new InternalErrors.ASSERT_THROWING_EXCEPTION(e, str);
                            return true;
                        }
                    } catch(Exception exc) {
                        Trace.WriteLine("Error processing SEHException Details:" + exc);
                    }
                }
            }
            return false;
        }

        public static event OnHandleExceptionEventHandler OnHandleExceptionEvent;
        public static event OnHandleExceptionGatherAdditionalMetaDataHandler OnHandleExceptionGatherAdditionalMetaData;

        private static bool _OnHandleExceptionEventRunning = false;

        private static int _HandleExceptionIsRunning = 0;
        public static bool IsExceptionHandlingRunningNow {
            get {
                return (_HandleExceptionIsRunning > 0) || WindowsErrorReportingInterface.RecoveryProcedureRunning;
            }
        }

        internal static void InvokeOnHandleExceptionActionDelegate(System.Exception e, bool wasHandled, string exceptionText, out Action out_do_thisCustomSaveActionASAP) {
            out_do_thisCustomSaveActionASAP = null;
            var oheh = OnHandleExceptionEvent;
            if(oheh != null) {
                Console.WriteLine("InvokeOnHandleExceptionActionDelegate..." + e + " wasHandles=" + wasHandled);
                var entered = Monitor.TryEnter(oheh, 1000);
                if(entered && _OnHandleExceptionEventRunning) { // re-entered on the running handler's thread
                    Monitor.Exit(oheh);
                } else if(entered) {
                    try {
                        _OnHandleExceptionEventRunning = true;
                        try {
                            Action do_thisCustomSaveActionASAP = null;
                            oheh.Invoke(e, wasHandled, exceptionText, out do_thisCustomSaveActionASAP);
                            if(do_thisCustomSaveActionASAP != null) {
                                var exc = (Exception) e;
                                if(((exc is solverenWERShutdownException)) ||
                                   
                                    WindowsErrorReportingInterface.RecoveryProcedureRunning ||
                                    Application.Current == null ||
                                    Application.Current.Dispatcher == null ||
                                    Application.Current.Dispatcher.HasShutdownStarted ||
                                    ConfigBase.HasHardShutdownStarted
                                   ) { // error occured while windows saves us or this is another exception in durign  saving
                                    try {
                                        do_thisCustomSaveActionASAP.Invoke();
                                    } catch(Exception) {
                                    }
                                } else {
                                    out_do_thisCustomSaveActionASAP = do_thisCustomSaveActionASAP;
                                }
                            }
                        } catch(Exception) {
                        }
                    } finally {
                        _OnHandleExceptionEventRunning = false;
                        Monitor.Exit(oheh);
                    }
                }
            }
        }

        public static void HandleException(System.Exception e, bool wasHandled) {
            HandleException(e, wasHandled, null);
        }
        public static void HandleException(Exception exc) {
            HandleException(exc, false);
        }
        public static void HandleException(Exception exc, string additionalInformation) {
            HandleException(exc, false, additionalInformation);
        }

        private static DateTime _ShowErrorLastTime = DateTime.MinValue;
        public static void HandleException(System.Exception e, bool wasHandled, string additionalInformation) {
            Interlocked.Increment(ref _HandleExceptionIsRunning);
            try {
                if(!IsEnabled && !SBFD) {
                    return;
                }
                if(e == null) {
                    return;
                }
                var isWER = e is solverenWERShutdownException;
                if(_OnHandleExceptionEventRunning && !isWER) {
                    wasHandled = true;
                }

                var showAllExceptions = false;
                try {
                    showAllExceptions = ConfigBase.ApplicationSettings.ErrorReportingShowAllExceptions;
                } catch(Exception) {
                }
                var doNotIgnoreExceptions = !wasHandled || showAllExceptions;

                var isSEHException = CONVERT_EXCEPTION_FROM_SEH(ref e);
                doNotIgnoreExceptions |= isSEHException;

                var isBrokenHandledException_In2_4_1 = false;
                if(!isSEHException && !isWER && (e.InnerException == null) && (e.TargetSite == null) &&
                   (e.StackTrace == null)) {
                    /* this only happens in 2.4.1! example:
				    <E PaketId="E213">
					    <E_MetaName>ExceptionType</E_MetaName>
					    <E_MetaValue>System.IO.FileNotFoundException</E_MetaValue>
				    </E>
				    <E PaketId="E214">
				      <E_MetaName>ExceptionStack</E_MetaName>
				      <E_MetaValue />
				    </E>
				    <E PaketId="E215">
				      <E_MetaName>ErrorCodeFromStack</E_MetaName>
				      <E_MetaValue />
				    </E>
                   */
                    isBrokenHandledException_In2_4_1 = true;
                }

                

                var dt2 = DateTime.Now;
                var dt2s = dt2.ToString("yyyy-MM-dd-HH-mm-ss-fff", CultureInfo.InvariantCulture);

                var errorData = "";
                if(!string.IsNullOrWhiteSpace(additionalInformation)) {
                    errorData = "ExceptionHandlerInformation:" + additionalInformation + Environment.NewLine + Environment.NewLine;
                    AddMetaData("ExceptionHandlerInformation(" + dt2s + ")",
                        additionalInformation.Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                }

                try {
                    Exception innerTrace = null;
                    for(var eTrace = e; eTrace != null; eTrace = innerTrace) {
                        innerTrace = eTrace.InnerException;
                        var typeLine = "";
                        var sourceLine = "";
                        var messageLine = "";
                        var stackLine = "";
                        var codeLine = "";
                        var codeWithMessageLine = "";
                        doNotIgnoreExceptions |= CONVERT_EXCEPTION_FROM_SEH(ref eTrace);

                        typeLine = "ExceptionType: " + eTrace.GetType().ToString();

                        if(eTrace.Message != null) {
                            messageLine = "ExceptionMessage: " + eTrace.Message;
                        }

                        if(eTrace is ReflectionTypeLoadException) {
                            var sb = new StringBuilder();
                            var lx = ((ReflectionTypeLoadException)eTrace).LoaderExceptions;
                            if(lx != null && lx.Length > 0) {
                                foreach(var lex in lx) {
                                    sb.AppendLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(lex));
                                    sb.AppendLine("------------------------------------------------------------------------------------");
                                }
                            } else {
                                sb.AppendLine("No LoaderExceptions found");
                            }
                            messageLine = messageLine + Environment.NewLine + "LoaderExceptions:" + sb.ToString();
                        }

                        if(eTrace.StackTrace != null) {
                            stackLine = "ExceptionStack: " + eTrace.StackTrace;
                            codeLine = "ErrorCodeFromStack: " + FormErrorCodeFromStack(eTrace, false);
                            codeWithMessageLine = "ErrorCodeFromStackAndMessage: " + FormErrorCodeFromStack(eTrace, true);
                        } else if(isBrokenHandledException_In2_4_1) {
                            var stTrace = new System.Diagnostics.StackTrace();
                            stackLine = "ExceptionStack: " + stTrace;
                            codeLine = "ErrorCodeFromStack: " + FormErrorCodeFromStack(eTrace, false, stTrace);
                            codeWithMessageLine = "ErrorCodeFromStackAndMessage: " + FormErrorCodeFromStack(eTrace, true, stTrace);
                        }

                        errorData += typeLine + Environment.NewLine;
                        errorData += sourceLine + Environment.NewLine;
                        errorData += messageLine + Environment.NewLine;
                        errorData += stackLine + Environment.NewLine;
                        errorData += codeLine + Environment.NewLine;
                        errorData += codeWithMessageLine + Environment.NewLine;
                    }
                    try {
                        if(ErrorReportingFetchAdditonalExceptionsHelper != null) {
                            var additionalExceptions = ErrorReportingFetchAdditonalExceptionsHelper.ErrorReportingFetchAdditonalExceptions(20);
                            if(additionalExceptions != null && additionalExceptions.Count > 0) {
                                var lastEx = e.Message + (e.StackTrace != null ? e.StackTrace.ToString() : "");
                                int i = 1;
                                foreach(var eTrace in additionalExceptions) {
                                    var currEx = eTrace.Message + (eTrace.StackTrace != null ? eTrace.StackTrace.ToString() : "");
                                    if(currEx != lastEx && !lastEx.ToLowerInvariant().Contains(currEx.ToLowerInvariant())) {
                                        errorData += Environment.NewLine + "OLD_EXCEPTION_" + i + ":" + Environment.NewLine + currEx + Environment.NewLine;
                                        errorData += "ErrorCodeFromStackOld_" + i + ":" + Environment.NewLine + FormErrorCodeFromStack(eTrace, false) + Environment.NewLine;
                                        errorData += "ErrorCodeFromStackAndMessageOld_" + i + ":" + Environment.NewLine + FormErrorCodeFromStack(eTrace, true) + Environment.NewLine;
                                        lastEx = currEx;
                                        i++;
                                    }
                                }
                            }
                        }
                    } catch(Exception) {
                    }
                } catch(Exception acc) {
                    errorData += " Crash during error reporting exception retrieval. " + acc;
                    Trace.WriteLine(errorData);
                    if(DebuggerIsPresent && !isWER) {
                        if (ConfigBase.ApplicationSettings.ErrorReportingDebugBreak ?? DebuggerIsPresent) {
                            Debugger.Break();
                        }
                    }
                }
                try {
                    var st = isWER ? "WERCrash" : (wasHandled ? "Handled" : "Unhandled");
                    Trace.WriteLine("ErrorReportingException(" + st + "):" + Environment.NewLine + errorData);
                } catch {
                }

                if(!isWER) {
                    if(!wasHandled || (ConfigBase.ApplicationSettings.ErrorReportingDebugBreakOnHandled ?? ((DebuggerIsPresent && ApplicationSettingsProviderBase.IsInternalBuild)))) {
                        if(DebuggerIsPresent || (ConfigBase.ApplicationSettings.ErrorReportingDebugBreak ?? false)) {
                            if(ConfigBase.ApplicationSettings.ErrorReportingDebugBreak ?? DebuggerIsPresent) {
                                Debugger.Break();
                            }
                            Trace.WriteLine("PLEASE LOOK ON VISUAL STUDIO TRACE-OUTPUT FOR EXCEPTION ...");
                        }
                    }
                }
                try {
                    if(wasHandled) {
                        AddSessionEvent("ErrorReportingHandledException: " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e).Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                        AddSessionEvent("ErrorReportingHandledExceptionDetails(" + dt2s + "): " + errorData.Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                        AddMetaData("ErrorReportingHandledException(" + dt2s + ")", errorData.Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                    } else {
                        AddSessionEvent("ErrorReportingException: " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e).Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                        AddSessionEvent("ErrorReportingExceptionDetails(" + dt2s + "): " + errorData.Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                        AddMetaData("ErrorReportingException(" + dt2s + ")", errorData.Replace("\n", "<newline>").Replace('\a', ' ') + " on " + dt2s);
                    }
                    UpdateCrashMetaData();
                } catch(Exception) {
                }

                // write ouput 
                try
                {
                    var veryShortTextReport =
                        GenerateReportErrorInfoString(errorData, null, e,
                            wasHandled);
                    if (veryShortTextReport != null)
                    {
                        var veryShortTextFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(Environment.GetCommandLineArgs()[0])) + "-crashreport-" + dt2s + ".txt";
                        File.WriteAllText(veryShortTextFile, veryShortTextReport);
                        OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindow(veryShortTextFile, null);
                    }
                }
                catch (Exception)
                {
                }

                System.Action do_thisCustomSaveActionASAP = null;
                InvokeOnHandleExceptionActionDelegate(e, wasHandled, errorData, out do_thisCustomSaveActionASAP);

                if (isWER)
                {
                    // we do not show exceptions here for Windows Crashes
                    if (do_thisCustomSaveActionASAP != null)
                    {
                        try
                        {
                            do_thisCustomSaveActionASAP.Invoke();
                        }
                        catch (Exception)
                        {
                        }
                        do_thisCustomSaveActionASAP = null;
                    }
                }
                else
                {
                    bool locked = false;
                    try
                    {
                        locked = Monitor.TryEnter(_HandleExceptionLocker);
                        if (locked == true)
                        {
                            bool sent_do_thisCustomSaveActionASAP = false;
                            try
                            {
                                if (e is AccessViolationException)
                                {
                                    doNotIgnoreExceptions = true; // but always send as crashed!
                                }
                                if (e is DllNotFoundException)
                                {
                                    doNotIgnoreExceptions = false;
                                    if (ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests != null)
                                    {
                                        ErrorReportingWriteToFileAndExitForUnitTests(e.Message);
                                    }
                                    else
                                    {
                                        SolverenMessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                        Application.Current.Shutdown();
                                    }
                                }
                                else if (e is UnauthorizedAccessException)
                                {
                                    if (ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests != null)
                                    {
                                        ErrorReportingWriteToFileAndExitForUnitTests(e.Message);
                                        return;
                                    }
                                    doNotIgnoreExceptions = false;
                                    SolverenMessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                if (doNotIgnoreExceptions)
                                {
                                    try
                                    {
                                        if (ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests != null)
                                        {
                                            ErrorReportingWriteToFileAndExitForUnitTests(errorData);
                                        }
                                        else
                                        {
                                            sent_do_thisCustomSaveActionASAP = true;
                                            ReportError(errorData, null, do_thisCustomSaveActionASAP);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            finally
                            {
                                if (!sent_do_thisCustomSaveActionASAP)
                                {
                                    if (do_thisCustomSaveActionASAP != null)
                                    {
                                        sent_do_thisCustomSaveActionASAP = true;
                                        try
                                        {
                                            do_thisCustomSaveActionASAP.Invoke();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                Monitor.Exit(_HandleExceptionLocker);
                            }
                        }
                        else
                        {
                            // another thread's report is showing: save now, the action is not shown with it
                            InvokeActionToDoASAP(do_thisCustomSaveActionASAP);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            } finally {
                Interlocked.Decrement(ref _HandleExceptionIsRunning);
                if(!IsEnabled && !wasHandled && ThrowUnhandledAfterHandleExceptionIfErrorReportingIsDisabledForUnitTests) {
                    throw new Exception(("HandleException triggering exception: " + e) ?? "null", e);
                }
            }
        }

        private static string FormErrorCodeFromStack(Exception eTrace, bool withMessage, System.Diagnostics.StackTrace overrideByThisStackTraceOrNull = null) {
            string errorCode = "";
            try {
                var n = eTrace.GetType().ToString();
                var isSEH = n.ToLowerInvariant().Equals("dentalbasedotnet.se_exceptiondotnet");
                var cueErr = n;
                if(withMessage) {
                    cueErr += eTrace.Message;
                }
                System.Diagnostics.StackTrace st = null;
                if(overrideByThisStackTraceOrNull != null) {
                    st = (System.Diagnostics.StackTrace) overrideByThisStackTraceOrNull;
                } else {
                    if(!isSEH) {
                        try {
                            st = new System.Diagnostics.StackTrace(eTrace);
                            if(st.FrameCount == 0 && eTrace.InnerException != null) {
                                st = new System.Diagnostics.StackTrace(eTrace.InnerException);
                            }
                        } catch(Exception stex) {
                            if(Debugger.IsAttached) {
                                Trace.WriteLine("Stack generation error:" + stex);
                            }
                        }
                    }
                }
                var stackProcessed = false;
                if(st != null && st.FrameCount > 0) {
                    try {
                        foreach(var frame in st.GetFrames()) {
                            var m = frame.GetMethod();
                            cueErr += (m.DeclaringType != (Type)null ? m.DeclaringType.FullName.ToString(CultureInfo.InvariantCulture) + "." : "") + m.Name;

                            string paramList = "";
                            foreach(var param in m.GetParameters()) {
                                if(!string.IsNullOrEmpty(paramList)) {
                                    paramList += ", ";
                                }
                                paramList += param.ParameterType.Name;
                            }
                            cueErr += "(" + paramList + ")";
                            stackProcessed = true;
                        }
                    } catch(Exception stex) {
                        if(Debugger.IsAttached) {
                            Trace.WriteLine("Stack traversal error:" + stex);
                        }
                    }
                }
                if(!stackProcessed) {
                    string s = eTrace.StackTrace;
                    if(string.IsNullOrEmpty(s) && eTrace.InnerException != null) {
                        s = eTrace.InnerException.StackTrace;
                    }
                    if(isSEH) {
                        var r = new Regex(@"^Current\sStack\:\s(?<stack>.*)\sOld\sStack\:\s.*$", RegexOptions.Singleline | RegexOptions.CultureInvariant);
                        var m = r.Match(s);
                        if(m.Success) {
                            s = m.Groups["stack"].Value;
                        }
                    }
                    cueErr += s;
                }
                // remove control and separator characters
                var builder = new StringBuilder(cueErr.Length);
                foreach(var s in cueErr) {
                    if(!Char.IsControl(s) && !Char.IsSeparator(s)) builder.Append(s);
                }

                errorCode = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()))).Replace("-", "");
            } catch(Exception e) {
                errorCode = "<error while creating errorcode from exception stack>";
                if(Debugger.IsAttached) {
                    Trace.WriteLine(errorCode + e);
                }
            }
            return errorCode;
        }

        public static void ReportError(string errorText, params string[] arguments) {
            var args = new Dictionary<string, object>();
            if(arguments != null) {
                int i = 0;
                foreach(string arg in arguments) {
                    args["Arg" + i] = arg;
                    i++;
                }
            }
            ReportError(errorText, args);
        }
        public static void ReportErrorWithObjects(string errorText, params object[] arguments) {
            var args = new Dictionary<string, object>();
            if(arguments != null) {
                int i = 0;
                foreach(var arg in arguments) {
                    args["Arg" + i] = arg;
                    i++;
                }
            }
            ReportError(errorText, args);
        }

        private static void ThreadProcPostError(object o) {
            if(o == null) {
                return;
            }
            var erb = o as ErrorReportBox;
            var nv = erb != null ? erb.nvData : o as NameValueCollection;
            if(nv == null || nv.Count == 0) {
                return;
            }
            if(string.IsNullOrWhiteSpace(ReportURL)) {
                if(SBFD) {
                    ReportURL = "https://report.welnodor.example/";
                }
            }
            if(DoPostError(nv, ReportURL) == false) {
                if(!SBFD) {
                    if(!string.IsNullOrWhiteSpace(ReportURL)) {
                        try {
                            if(erb != null) {
                                erb.SendURL = null;
                                erb.SendURLChecked = false;
                                erb.Text = string.Concat(erb.Text, " ", ConfigBase.Translation["ErrorReportSendFailed"]);
                                erb.ShowDialog();
                            }
                        } catch {
                        }
                    }
                }
            }
        }
        private static void ThreadProcPostError2(object o) {
            if(o == null) {
                return;
            }
            var erb = o as ErrorReportBox;
            var nv = erb != null ? erb.nvData : o as NameValueCollection;
            if(nv == null || nv.Count == 0) {
                return;
            }
            if(!string.Equals(ReportURL, "https://report.welnodor.example/")) { // work around for old versions on report server
                DoPostError(nv, "https://report.welnodor.example/");
            }
        }
        private static void ThreadProcPostError3(object o) {
            if(o == null) {
                return;
            }
            var erb = o as ErrorReportBox;
            var nv = erb != null ? erb.nvData : o as NameValueCollection;
            if(nv == null || nv.Count == 0) {
                return;
            }
            // load balancing via random
            var i = new Random().Next(1, 1024);
            DoPostError(nv, "https://report" + i + ".welnodor.example/");
        }

        private static bool DoPostError(NameValueCollection nv, string ReportURL) {
            if(String.IsNullOrWhiteSpace(ReportURL)) {
                return false;
            }
            try {
                var post = new PostSubmitter(ReportURL, nv);
                try {
                    if(string.Equals(ReportURL, ErrorReporting.ReportURL)) {
                        nv["ErrorReportingPostURL"] = ReportURL;
                    }
                } catch {
                }
                post.UrlCheckCertificate = ReportURLCheckCertificate;
                post.Url = ReportURL;
                post.Type = PostSubmitter.PostTypeEnum.Post;
                string r = post.Post();
                if(r != "OK") {
                    throw new Exception("POST_RESULT=" + r);
                }
                return true;
            } catch(Exception e) {
                Trace.WriteLine("ErrorReporting.DoPostError failed. " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
            }
            return false;
        }

        private static bool _ShowErrorIsRunning = false;
        private static void InvokeActionToDoASAP(Action actionToDoASAP) {
            if(actionToDoASAP != null) {
                try {
                    actionToDoASAP.Invoke();
                } catch(Exception) {
                }
            }
        }

        private static void ShowError(NameValueCollection nv, Action actionToDoASAP) {
            if(_ShowErrorIsRunning) {
                InvokeActionToDoASAP(actionToDoASAP);
                return;
            }
            if(nv == null || OnlyHandleExceptionsButDontShowWindow) {
                if(actionToDoASAP != null) {
                    try {
                        actionToDoASAP.Invoke();
                    } catch(Exception) {
                    }
                    actionToDoASAP = null;
                }
                return;
            }
            if((DateTime.Now - _ShowErrorLastTime).TotalMilliseconds < 1000 * 5) { // max every 5 seconds
                InvokeActionToDoASAP(actionToDoASAP);
                return;
            }
            _ShowErrorLastTime = DateTime.Now;
            _ShowErrorIsRunning = true;
            try {
                var cannotShowForCriticalError = false;
                if(IsEnabled || SBFD) {
                    var errorReportBox = new ErrorReportBox();
                    try {
                        if(SBFD) {
                            nv["ErrorSBFD"] = "true";
                            ErrorEmail = "reports@welnodor.example";
                        }
                        errorReportBox.ActionToDoASAP = actionToDoASAP;
                        errorReportBox.SendURL = ReportURL;
                        errorReportBox.ErrorText = nv.Get("ErrorText");
                        errorReportBox.nvData = nv;
                        errorReportBox.UpdateErrorContent();
                        errorReportBox.SendURLChecked = SendURLCheckedByDefault;
                        _LastErrorReportBoxRef = new WeakReference(errorReportBox);
                        if(SBFD) {
                            try {
                                var t = new Thread(ThreadProcPostError);
                                t.Start(errorReportBox);
                            } catch(Exception) {
                            }
                            try {
                                var t = new Thread(ThreadProcPostError2);
                                t.Start(errorReportBox);
                            } catch(Exception) {
                            }
                            try {
                                var t = new Thread(ThreadProcPostError3);
                                t.Start(errorReportBox);
                            } catch(Exception) {
                            }
                        }
                        if (_OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastCrashReportFile != null) {
                            errorReportBox.ShowWrittenCrashReportFileLocation(
                                _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastCrashReportFile,
                                _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastSaveIsStillRunning);
                        }
                        var r = errorReportBox.ShowDialog();
                        _LastErrorReportBoxRef = null;
                        _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastCrashReportFile = null;
                        _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastSaveIsStillRunning = null;
                        if(r == System.Windows.Forms.DialogResult.Yes) {
                            if(errorReportBox.UserText != null) {
                                nv["UserText"] = errorReportBox.UserText;
                            }
                            try {
                                var t = new Thread(ThreadProcPostError);
                                t.Start(errorReportBox);
                            } catch(Exception) {
                            }
                        }
                    } catch(Exception) {
                        cannotShowForCriticalError = true;
                    } finally {
                        if(actionToDoASAP != null && errorReportBox != null && errorReportBox.ActionToDoASAP == null) {
                            actionToDoASAP = null;
                        }
                    }
                }
                if(!IsEnabled || cannotShowForCriticalError) {
                    if(actionToDoASAP != null) {
                        try {
                            actionToDoASAP.Invoke();
                        } catch(Exception) {
                        }
                        actionToDoASAP = null;
                    }
                    var str = nv.Get("ErrorText");
                    str = str + "\n\n";
                    for(var i = 0; i < nv.Count; i++) str += nv.GetKey(i) + ":" + nv.Get(i) + "\n";
                    SolverenMessageBox.Show(ErrorOccured + "\n\n" + str, ErrorReportHeader);
                }
            } finally {
                if(actionToDoASAP != null) {
                    try {
                        actionToDoASAP.Invoke();
                    } catch(Exception) {
                    }
                    actionToDoASAP = null;
                }
                _ShowErrorLastTime = DateTime.Now;
                _ShowErrorIsRunning = false;
            }
        }

        private static WeakReference _LastErrorReportBoxRef = null;

        private static string _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastCrashReportFile = null;
        private static bool? _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastSaveIsStillRunning = null;

        public static void OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindow(
            string crashReportFile, bool? saveIsStillRunning) {
            try {
                _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastCrashReportFile = crashReportFile;
                _OnHandleExceptionEventHandlerShowWrittenCrashReportFileLocationForCurrentOrUpcomingShowErrorWindowLastSaveIsStillRunning = saveIsStillRunning;
                var lastRef = _LastErrorReportBoxRef;
                if (lastRef != null) {
                    var errorReportBox = _LastErrorReportBoxRef.Target as ErrorReportBox;
                    if (errorReportBox != null) {
                        errorReportBox.ShowWrittenCrashReportFileLocation(crashReportFile, saveIsStillRunning);
                    }
                }
            } catch {
            }
        }

        public static void UpdateCrashMetaDataForLoadedOrUpdatedApplicationSettingValuesToSourceAndValue() {
            try {
                if(IncludeLoadedOrUpdatedApplicationSettingValues) {
                    var dict = ApplicationSettingsProviderBase.GetLoadedOrUpdatedApplicationSettingValues();
                    if (dict != null) {
                        foreach (var key in dict.Keys) {
                            var obj = dict[key];
                            if (obj != null) {
                                string txt = null;
                                var format = obj as IFormattable;

                                if (format != null) {
                                    try {
                                        txt = format.ToString(null, CultureInfo.InvariantCulture);
                                    } catch {
                                        txt = obj.ToString();
                                    }
                                } else {
                                    txt = obj.ToString();
                                }

                                AddMetaData("ApplicationSetting_" + key, txt);
                            }
                        }
                    }
                }
            } catch(Exception) {
            }
        }
        public static bool IncludeLoadedOrUpdatedApplicationSettingValues = false;

        private static void UpdateCrashMetaData() {
            var nowDt = DateTime.Now;
            AddMetaData("Now", nowDt.ToString(CultureInfo.InvariantCulture));
            AddMetaData("NowUtc", nowDt.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
            AddMetaData("NowTimeStamp", nowDt.ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture));
            AddMetaData("NowTimeStampUtc", nowDt.ToUniversalTime().ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture));
            AddMetaData("TimeSinceStart (ms)", (nowDt - StartTime).TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
            AddMetaData("TimeSinceStart", ((TimeSpan)(nowDt - StartTime)).ToString((string)null, CultureInfo.InvariantCulture));
            AddMetaData("MemoryStatus", MemoryStatus.Current.ToString());
            try {
                if(IncludeLoadedOrUpdatedApplicationSettingValues) {
                    UpdateCrashMetaDataForLoadedOrUpdatedApplicationSettingValuesToSourceAndValue();
                }
            } catch (Exception) {
            }
            if(SBFD) {
                AddMetaData("ErrorSBFD", "true");
            }
            try {
                AddMetaDataDisplayAdapterInfo();
            } catch(Exception) {
            }
        }

        public static string GenerateReportErrorInfoString(string errorText,
            Dictionary<string, object> customarguments = null, System.Exception exc = null, bool? wasHandled = null)
        {
            var r = "";
            try
            {
                r += MemoryStatus.Current.ToStringInMegabytesVirtualMemory();
                r += Environment.NewLine;
            }
            catch (Exception) { }
            r += Environment.NewLine;
            r += Environment.NewLine;
            r += Environment.NewLine;
            r += "------------- START OF DETAILED INFO---------------------------";
            r += Environment.NewLine;
            var nv = GenerateReportErrorInfo(errorText ?? "Show SystemInformation in Settings Window (No Error)", customarguments, exc, wasHandled);
            if (nv != null) {
                foreach(var key in nv.AllKeys) {
                    r += key + " : " + nv.Get(key) + Environment.NewLine;
                }
            }
            r += Environment.NewLine;
            r += Environment.NewLine;
            r += "------------- END OF DETAILED INFO ---------------------------";
            r += Environment.NewLine;
            return r;
        }

        public static NameValueCollection GenerateReportErrorInfo(string errorText, Dictionary<string, object> arguments, System.Exception exc, bool? wasHandled)
        {
            var nv = new NameValueCollection();
            UpdateCrashMetaData();
            try {
                AddMetaData("GCTotalMemory", "" + GC.GetTotalMemory(false));
            } catch (Exception) {
            }
            nv["SessionEventLog"] = SessionEventLogString;
            try {
                var lockTaken = Monitor.TryEnter(_standardMetaData, 5000);
                try {
                    foreach (string key in _standardMetaData.Keys)
                    {
                        nv[key] = _standardMetaData[key];
                    }
                } finally {
                    if(lockTaken) {
                        Monitor.Exit(_standardMetaData);
                    }
                }
            } catch(Exception) {
            }
            try {
                nv["ApplicationURI:"] = Application.Current.StartupUri.AbsolutePath.ToString();
                if(Application.Current.MainWindow != null) {
                    nv["MainWindow:"] = Application.Current.MainWindow.Title;
                }
            } catch(Exception) {
            }

            try {
                var aapk = OnHandleExceptionGatherAdditionalMetaData;
                if(aapk != null) {
                    OnHandleExceptionGatherAdditionalMetaData(errorText, exc, wasHandled, nv);
                }
            } catch {
            }

            if(errorText != null)
            {
                nv["ErrorText"] = errorText;
            }
            if (arguments != null)
            {
                foreach (var name in arguments.Keys)
                {
                    var valo = arguments[name];
                    string txt = null;
                    if (valo != null) {
                        var format = valo as IFormattable;

                        if(format != null) {
                            try {
                                txt = format.ToString(null, CultureInfo.InvariantCulture);
                            } catch {
                                txt = valo.ToString();
                            }
                        } else {
                            txt = valo.ToString();
                        }
                    }
                    if (txt == null)
                        txt = "";
                    nv[name] = txt;
                }
            }
            return nv;
        }

        public static void ReportError(string errorText, Dictionary<string, object> arguments, Action actionToDoASAP = null) {
            if(IsEnabled || SBFD) {
                if(Application.Current != null) {
                    var dispatcher = Application.Current.Dispatcher;
                    if(dispatcher != null && !dispatcher.CheckAccess()) {
                        dispatcher.BeginInvoke(new Action(() => { ReportError(errorText, arguments, actionToDoASAP); }));
                        return;
                    }
                }
                var nv = GenerateReportErrorInfo(errorText, arguments, null, null);
                ShowError(nv, actionToDoASAP);
            }
        }

        private static bool _ShowErrorReportingWindowAfterStartupDone = false;
        public static void IfShowErrorReportingWindowAfterStartupIsEnabledDoItNowAndOnlyOnce(string additionalInformationOrNull = null) {
            if(_ShowErrorReportingWindowAfterStartupDone) {
                return;
            }
            if((ConfigBase.ApplicationSettings != null && ConfigBase.ApplicationSettings.ShowErrorReportingWindowAfterStartup) || Environment.CommandLine.Contains("/ShowErrorReportingWindowAfterStartup")) {
                _ShowErrorReportingWindowAfterStartupDone = true;
                ReportError("ShowErrorReportingWindowAfterStartup", additionalInformationOrNull);
            }
        }

        private static void LoadCustomerBrandingInformation()
        {
            const uint ERROR_SUCCESS = 0x0;
            const int RT_TOOLINFORMATION = 10;
            const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;

            var resourceNames = new string[]
            {"CustomerBrandingString", "CustomerBrandingName", "CustomerBrandingDate"};

            var args = Environment.GetCommandLineArgs();
            var exePath = args[0];
            var hLib = ErrorReporting.LoadLibraryEx(exePath, IntPtr.Zero,
                LOAD_LIBRARY_AS_DATAFILE);
            var x1 = ErrorReporting.GetLastError();
            if (x1 != ERROR_SUCCESS) {
                return;
            }
            var hData = ErrorReporting.FindResource(hLib, "CUSTOMERBRANDINGTOOLINFORMATION",
                (IntPtr) RT_TOOLINFORMATION);
            x1 = ErrorReporting.GetLastError();
            if (x1 != ERROR_SUCCESS) {
                return;
            }
            var loadResource = ErrorReporting.LoadResource(hLib, hData);
            x1 = ErrorReporting.GetLastError();
            if (x1 != ERROR_SUCCESS) {
                return;
            }
            var dwSize = ErrorReporting.SizeofResource(hLib, hData);
            x1 = ErrorReporting.GetLastError();
            if (((dwSize == 0) || (x1 != ERROR_SUCCESS))) {
                return;
            }

            var managedArray = new byte[dwSize];
            Marshal.Copy(loadResource, managedArray, 0, (int) dwSize);
            var customerBrandingString = Encoding.UTF8.GetString(managedArray);
            var regex = @"(?<key>\w+)\s*?=\s*?(?<val>.*)\s*";
            var mmRes = Regex.Matches(customerBrandingString.Replace("\x000D", ""), regex);
            foreach (Match m in mmRes) {
                if (!m.Success) {
                    continue;
                }
                var key = m.Groups["key"].Value;
                var val = m.Groups["val"].Value;
                if (resourceNames.Contains(key)) {
                    AddMetaData(key, val);
                }
            }

        }

    }
}
