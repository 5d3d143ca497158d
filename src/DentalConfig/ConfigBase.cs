/*
 * Holds process-wide static state and helpers. It tracks a one-way shutdown flag and can force the
 * process to exit. It detects OS bitness and version through Win32 calls. It checks file and
 * directory access against the current Windows identity's ACL rules, caches XmlSerializer
 * instances, and turns absolute paths into relative ones. The static constructor fills
 * RtlOSVersion, starts error reporting, and creates the default color and settings providers. The
 * permission checks show a SolverenMessageBox when verbose is true, and write checks on a missing
 * target move up to the nearest existing parent folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;

namespace DentalConfig
{
	public class ConfigBase
	{
		/// <summary>
		/// One-way latch: the getter only ever sets it to true, and the property setter rejects
		/// false, so once set it stays set for the life of the process.
		/// </summary>
		static private bool _HasHardShutdownStarted = false;

		/// <summary>
		/// True when this process runs 64-bit, since pointers are then 8 bytes. A 32-bit process on
		/// a 64-bit OS still gives false; Is64BitOperatingSystem covers that case.
		/// </summary>
		public static readonly bool Is64Bit = (IntPtr.Size == 8);
		/// <summary>
		/// Cached answer for Is64BitOperatingSystem; null until the first read.
		/// </summary>
		private static bool? _Is64BitOperatingSystem = null;

		/// <summary>
		/// Captured during type initialization, which runs on first use of ConfigBase because it
		/// has an explicit static constructor, so this records that moment rather than process
		/// start.
		/// </summary>
		private static readonly DateTime _TimeOfDentalConfigInitializationUtc = DateTime.UtcNow;
		public static CultureProvider CultureProvider = new CultureProvider();

		/// <summary>
		/// Used by the permission checks to return true for network paths without reading their
		/// ACLs.
		/// </summary>
		[DllImport("shlwapi.dll")]
		public static extern bool PathIsNetworkPath(string path);

		/// <summary>
		/// Resolves DisableProcessWindowsGhosting at run time through LoadLibrary and
		/// GetProcAddress, so a user32 without that export simply leads to no call instead of a
		/// load failure.
		/// </summary>
		public class Windows7OrLaterInterface
		{
			[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
			public static extern IntPtr LoadLibrary(string libraryName);

			[DllImport("kernel32", SetLastError = true)]
			public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

			public static void DisableProcessWindowsGhosting()
			{
				try
				{
					IntPtr user32Handle = GetProcAddress(LoadLibrary("user32.dll"), "DisableProcessWindowsGhosting");
					// A zero address means the export was not found, and the method returns having
					// done nothing.
					if (user32Handle.ToInt64() == 0)
					{
						return;
					}
					// Wraps the raw function pointer in a delegate so managed code can call it;
					// any exception on this path is swallowed.
					DisableProcessWindowsGhostingDelegateFunc funcToExecute = (DisableProcessWindowsGhostingDelegateFunc)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(user32Handle, typeof(DisableProcessWindowsGhostingDelegateFunc));
					if (funcToExecute != null)
					{
						funcToExecute();
					}
				}
				catch (Exception)
				{
				}
			}

			[UnmanagedFunctionPointer(CallingConvention.Winapi)]
			private delegate void DisableProcessWindowsGhostingDelegateFunc();
		}

		/// <summary>
		/// Returns an NTSTATUS, where 0 means success; it is called once, by the static
		/// constructor.
		/// </summary>
		[DllImport("ntdll.dll")]
		internal static extern int RtlGetVersion(ref OsVersionInfoEx info);

		public static bool HasHardShutdownStarted
		{
			get
			{
				if (_HasHardShutdownStarted)
				{
					return true;
				}
				// Each probe sits in its own try block, so a probe that throws does not stop the
				// later ones. Once any probe reports shutdown, the latch is set and later probes
				// are skipped.
				try
				{
					System.Windows.Application applicationCurrent = System.Windows.Application.Current;
					if (applicationCurrent != null && applicationCurrent.Dispatcher != null)
					{
						// Either state counts, so the flag is also caught after the dispatcher has
						// fully finished, not only while it is stopping.
						if (applicationCurrent.Dispatcher.HasShutdownStarted || applicationCurrent.Dispatcher.HasShutdownFinished)
						{
							_HasHardShutdownStarted = true;
						}
					}
				}
				catch
				{
				}
				try
				{
					if (!_HasHardShutdownStarted)
					{
						if (Environment.HasShutdownStarted)
						{
							_HasHardShutdownStarted = true;
						}
					}
				}
				catch
				{
				}
				try
				{
					if (!_HasHardShutdownStarted)
					{
						AppDomain currentDomain = AppDomain.CurrentDomain;
						if (currentDomain != null)
						{
							if (currentDomain.IsFinalizingForUnload())
							{
								_HasHardShutdownStarted = true;
							}
						}
					}
				}
				catch
				{
				}
				return _HasHardShutdownStarted;
			}
			set
			{
				// Only true is accepted; passing false throws, so no caller can clear the latch.
				if (value == true)
				{
					_HasHardShutdownStarted = value;
				}
				else
				{
					throw new ArgumentException("You cannot set that back to false");
				}
			}
		}

		/// <summary>
		/// Sets the latch and exit code, then closes the main window, or shuts the Application down
		/// when there is none. It then calls Environment.Exit so the process ends even if WPF
		/// shutdown stalls. With dispatchFinalInvokes, an empty delegate is Invoked at Input
		/// priority before and after; this blocks until the dispatcher reaches it, so queued work
		/// of higher priority runs first.
		/// </summary>
		public static void HardShutdownAndExit(int exitCode, bool dispatchFinalInvokes = false)
		{
			if (dispatchFinalInvokes)
			{
				try
				{
					if (System.Windows.Application.Current != null)
					{
						if (System.Windows.Application.Current.Dispatcher != null)
						{
							System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (ThreadStart)delegate ()
							{
							});
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
			try
			{
				// Latching first means code that polls HasHardShutdownStarted while the window
				// closes already sees the shutdown under way.
				HasHardShutdownStarted = true;
				System.Environment.ExitCode = exitCode;
			}
			catch
			{
			}
			try
			{
				if (System.Windows.Application.Current != null)
				{
					System.Environment.ExitCode = exitCode;
					if (System.Windows.Application.Current.MainWindow != null)
					{
						// Closing the main window may or may not end the application, depending on
						// its ShutdownMode; Shutdown(exitCode) is used only when no main window
						// exists.
						System.Windows.Application.Current.MainWindow.Close();
					}
					else
					{
						System.Windows.Application.Current.Shutdown(exitCode);
					}
				}
			}
			catch
			{
			}
			if (dispatchFinalInvokes)
			{
				try
				{
					if (System.Windows.Application.Current != null)
					{
						if (System.Windows.Application.Current.Dispatcher != null)
						{
							System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (ThreadStart)delegate ()
							{
							});
						}
					}
				}
				catch (System.Exception)
				{
				}
			}
			// Environment.Exit does not return to the caller.
			Environment.Exit(exitCode);
			throw new System.Exception("Exit");
		}

		public static bool Is64BitOperatingSystem
		{
			get
			{
				// Computed once and then cached. An exception during detection caches false, so a
				// failed probe is never retried.
				if (!_Is64BitOperatingSystem.HasValue)
				{
					try
					{
						_Is64BitOperatingSystem = Config64BitQueryClass.IsOS64Bit();
					}
					catch (Exception)
					{
						_Is64BitOperatingSystem = false;
					}
				}
				return _Is64BitOperatingSystem.GetValueOrDefault(false);
			}
		}

		public static DateTime TimeOfDentalConfigInitialization
		{
			// Converted to local time on each read, so the value follows any time-zone change made
			// after initialization.
			get { return _TimeOfDentalConfigInitializationUtc.ToLocalTime(); }
		}

		public static DateTime TimeOfDentalConfigInitializationUtc
		{
			get { return _TimeOfDentalConfigInitializationUtc; }
		}

		/// <summary>
		/// A 64-bit process implies a 64-bit OS. A 32-bit process is on a 64-bit OS only when
		/// IsWow64Process reports that it runs under WOW64.
		/// </summary>
		private class Config64BitQueryClass
		{
			private delegate bool IsWow64ProcessDelegate(IntPtr handle, out bool isWow64Process);

			[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
			public static extern IntPtr LoadLibrary(string libraryName);

			[DllImport("kernel32", SetLastError = true)]
			public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

			public static bool IsOS64Bit()
			{
				if (IntPtr.Size == 8 ||
					(IntPtr.Size == 4 && Is32BitProcessOn64BitProcessor()))
				{
					return true;
				}
				return false;
			}

			private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate()
			{
				// Looked up by name rather than bound statically, so a kernel32 without
				// IsWow64Process gives null, which Is32BitProcessOn64BitProcessor treats as not
				// WOW64.
				IntPtr handle = LoadLibrary("kernel32");

				if (handle != IntPtr.Zero)
				{
					IntPtr fnPtr = GetProcAddress(handle, "IsWow64Process");

					if (fnPtr != IntPtr.Zero)
					{
						return (IsWow64ProcessDelegate)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(IsWow64ProcessDelegate));
					}
				}

				return null;
			}

			private static bool Is32BitProcessOn64BitProcessor()
			{
				IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

				if (fnDelegate == null)
				{
					return false;
				}

				bool isWow64;
				bool retVal = fnDelegate.Invoke(Process.GetCurrentProcess().Handle, out isWow64);

				// A false return means the native call failed, so isWow64 is not relied on and the
				// answer is false.
				if (retVal == false)
				{
					return false;
				}

				return isWow64;
			}
		}

		/// <summary>
		/// Sequential layout mirrors the native version-info structure RtlGetVersion fills.
		/// CSDVersion is an inline, fixed 128-character buffer, and OSVersionInfoSize must hold the
		/// marshaled size before the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct OsVersionInfoEx
		{
			public uint OSVersionInfoSize;
			public uint MajorVersion;
			public uint MinorVersion;
			public uint BuildNumber;
			public uint PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string CSDVersion;
			public UInt16 ServicePackMajor;
			public UInt16 ServicePackMinor;
			public UInt16 SuiteMask;
			public byte ProductType;
			public byte Reserved;

			/// <summary>
			/// The Specified properties report whether a field holds a nonzero or non-empty value;
			/// OSVersionInfoSizeSpeicified always returns false.
			/// </summary>
			public bool ProductTypeSpecified
			{
				get { return (ProductType != 0); }
			}

			public bool ReservedSpecified
			{
				get { return (Reserved != 0); }
			}

			public bool SuiteMaskSpecified
			{
				get { return (SuiteMask > 0); }
			}

			public bool ServicePackMajorSpecified
			{
				get { return (ServicePackMajor > 0); }
			}

			public bool CSDVersionSpecified
			{
				get { return (!string.IsNullOrEmpty(CSDVersion)); }
			}

			public bool ServicePackMinorSpecified
			{
				get { return (ServicePackMinor > 0); }
			}

			public bool OSVersionInfoSizeSpeicified
			{
				get { return false; }
			}
		}

		/// <summary>
		/// Filled by the static constructor. Its fields are meaningful only when
		/// IsRtlOSVersionValid is true; otherwise they keep their defaults, apart from possibly the
		/// size field.
		/// </summary>
		public static readonly OsVersionInfoEx RtlOSVersion;
		public static readonly bool IsRtlOSVersionValid;
		/// <summary>
		/// Turned on when "/debug_XmlSerializer" appears anywhere in the command line, as a
		/// case-sensitive substring.
		/// </summary>
		static readonly bool debug_XmlSerializer = Environment.CommandLine.Contains("/debug_XmlSerializer");
		/// <summary>
		/// Cache for GetXmlSerializer, keyed by the type's full name plus the optional root and
		/// namespace; it also serves as that method's lock object.
		/// </summary>
		static Dictionary<string, System.Xml.Serialization.XmlSerializer> _XmlSerializerMap = new Dictionary<string, System.Xml.Serialization.XmlSerializer>();
		static public I18nProvider Translation = new I18nProvider();
		static public IconProvider Icon = new IconProvider();

		private static UserManualManager _UserManualManager;

		/// <summary>
		/// Only the version query is wrapped in try/catch, so a missing ntdll export just leaves
		/// IsRtlOSVersionValid false. An exception in the later steps would fail type
		/// initialization and make ConfigBase unusable.
		/// </summary>
		static ConfigBase()
		{
			try
			{
				// The size must be set before the call so the native side knows which structure
				// layout it was given.
				RtlOSVersion.OSVersionInfoSize = (uint)Marshal.SizeOf<OsVersionInfoEx>();
				IsRtlOSVersionValid = RtlGetVersion(ref RtlOSVersion) == 0;
			}
			catch
			{
			}
			ErrorReporting.OnConfigBaseInitializeErrorReporting();
			if (_ColorParams == null)
			{
				_ColorParams = new ColorProvider();
			}
			// Registers the RSA-SHA256 signature description with CryptoConfig under its XML
			// digital signature algorithm identifier, so signature code can resolve that algorithm
			// by name.
			CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), new string[] { "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256" });
			if (_ApplicationSettingsProviderBase == null)
			{
				_ApplicationSettingsProviderBase = new ApplicationSettingsProviderBase();
			}
		}

		/// <summary>
		/// Read access is checked with verbose on, so an ACL denial shows
		/// CheckDirectoryPermissions' own message before the one below.
		/// </summary>
		static public bool VerifyAccessRightsConfigDir()
		{
			string configDir = ApplicationSettings.ConfigDir;

			if (!Directory.Exists(configDir))
			{
				SolverenMessageBox.Show(String.Format("Config directory does not exists. It must be located in application directory {0} and named 'config'.", configDir));
				return false;
			}
			if (!CheckDirectoryReadPermission(configDir))
			{
				SolverenMessageBox.Show(String.Format("You do not have read access to config directory {0}. Please contact system administrator to obtain read access to config directory.", configDir));
				return false;
			}
			return true;
		}

		public static bool CheckReadPermission(string fileName)
		{
			return CheckReadPermission(fileName, true);
		}

		/// <summary>
		/// A missing file fails the check at once; it does not fall back to the parent folder as
		/// the write check does.
		/// </summary>
		public static bool CheckReadPermission(string fileName, bool verbose)
		{
			if (!File.Exists(fileName))
			{
				if (verbose)
					SolverenMessageBox.Show(String.Format("Cannot check read permissions for file {0}. Specified file does not exists.", fileName));
				return false;
			}
			return CheckFilePermissions(fileName, FileSystemRights.Read, verbose);
		}

		public static bool CheckWritePermissions(string fileName)
		{
			return CheckWritePermissions(fileName, true);
		}

		/// <summary>
		/// For a missing file, walks up with GetDirectoryName to the nearest existing ancestor and
		/// checks write rights there instead. Example: with only C:\a present, C:\a\b\new.txt is
		/// checked against C:\a. A root gives null and a bare relative name gives "", so if no
		/// ancestor exists the loop ends and the result is false.
		/// </summary>
		public static bool CheckWritePermissions(string fileName, bool verbose)
		{
			if (!File.Exists(fileName))
			{
				while (fileName != null && fileName != "")
				{
					fileName = System.IO.Path.GetDirectoryName(fileName);
					if (Directory.Exists(fileName))
					{
						break;
					}
				}
				if (fileName == null || fileName == "")
				{
					if (verbose)
						SolverenMessageBox.Show(String.Format("Cannot check write permissions for file {0}. Specified file path does not exists.", fileName));
					return false;
				}
				else
				{
					bool result = CheckDirectoryWritePermissions(fileName, verbose);
					if (result == false)
					{
						if (verbose)
							SolverenMessageBox.Show(String.Format("Cannot check write permissions for file {0}. Specified file path does not exists.", fileName));
					}
					return result;
				}
			}
			return CheckFilePermissions(fileName, FileSystemRights.Write, verbose);
		}

		/// <summary>
		/// Unlike CheckWritePermissions, a missing file counts as writable and no parent folder is
		/// examined.
		/// </summary>
		public static bool CheckExistingFileWritePermissions(string fileName, bool verbose)
		{
			if (!File.Exists(fileName))
			{
				return true;
			}
			return CheckFilePermissions(fileName, FileSystemRights.Write, verbose);
		}

		/// <summary>
		/// Scans explicit and inherited ACL rules whose identity is the current user or one of the
		/// user's groups. A rule counts only if it covers every bit of permission2Check;
		/// FileSystemRights.Write combines WriteData, AppendData, WriteExtendedAttributes and
		/// WriteAttributes, so a rule granting only WriteData does not match. Returns true only
		/// when a matching Allow exists and no matching Deny does. Network paths and unexpected
		/// exceptions give true; an unreadable ACL gives false.
		/// </summary>
		private static bool CheckFilePermissions(string fileName, FileSystemRights permission2Check, bool verbose)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(fileName);
				FileSecurity fileSecurity = null;

				bool isNetworkPath = PathIsNetworkPath(fileName);

				if (isNetworkPath == true)
				{
					return true;
				}

				try
				{
					fileSecurity = fileInfo.GetAccessControl(AccessControlSections.Access);
				}
				catch (UnauthorizedAccessException)
				{
					//E.g. network file
					return false;
				}

				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				bool deny = false;
				bool allow = false;

				foreach (FileSystemAccessRule rule in fileSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
				{
					// The cast holds because GetAccessRules was asked for SecurityIdentifier
					// references.
					if (identity.User.Equals(rule.IdentityReference) || principal.IsInRole((SecurityIdentifier)rule.IdentityReference))
					{
						// Deny is tested first, so a single rule never counts as both.
						if (rule.AccessControlType == AccessControlType.Deny && (rule.FileSystemRights & permission2Check) == permission2Check)
						{
							deny = true;
						}
						else if (AccessControlType.Allow.Equals(rule.AccessControlType) && (rule.FileSystemRights & permission2Check) == permission2Check)
						{
							allow = true;
						}
					}
				}
				identity.Dispose();
				if (verbose)
				{
					if (allow == false || deny == true)
					{
						SolverenMessageBox.Show(String.Format("You do not have read access to file {0}. Please contact system administrator and check file permissions.", fileName));
					}
				}

				return allow && !deny;
			}
			catch (Exception)
			{
				//E.g. network file
				return true;
			}
		}

		public static bool CheckDirectoryReadPermission(string dirName)
		{
			return CheckDirectoryReadPermission(dirName, true);
		}

		/// <summary>
		/// A missing directory fails at once and shows a message when verbose is true.
		/// </summary>
		public static bool CheckDirectoryReadPermission(string dirName, bool verbose)
		{
			if (!Directory.Exists(dirName))
			{
				if (verbose)
					SolverenMessageBox.Show(String.Format("Cannot check read permissions for directory {0}. Specified directory does not exists.", dirName));
				return false;
			}
			return CheckDirectoryPermissions(dirName, FileSystemRights.Read, verbose);
		}

		public static bool CheckDirectoryWritePermissions(string dirName)
		{
			return CheckDirectoryWritePermissions(dirName, true);
		}

		/// <summary>
		/// For a missing directory, moves up to the nearest existing ancestor and calls itself on
		/// it. That ancestor exists, so the call goes straight to CheckDirectoryPermissions; with
		/// verbose on, a failure can therefore show two messages.
		/// </summary>
		public static bool CheckDirectoryWritePermissions(string dirName, bool verbose)
		{
			if (!Directory.Exists(dirName))
			{
				while (dirName != null && dirName != "")
				{
					dirName = System.IO.Path.GetDirectoryName(dirName);
					if (Directory.Exists(dirName))
					{
						break;
					}
				}

				if (dirName == null || dirName == "")
				{
					if (verbose)
						SolverenMessageBox.Show(String.Format("Cannot check write permissions for directory {0}. Specified path does not exists.", dirName));
					return false;
				}
				else
				{
					bool result = CheckDirectoryWritePermissions(dirName, verbose);
					if (result == false)
					{
						if (verbose)
							SolverenMessageBox.Show(String.Format("You do not have write access to directory {0}. Please contact system administrator and check directory permissions.", dirName));
					}

					return result;
				}
			}
			return CheckDirectoryPermissions(dirName, FileSystemRights.Write, verbose);
		}

		/// <summary>
		/// Uses the same rule as CheckFilePermissions, with two differences. A null or empty name
		/// gives false. The ACL is read before the network-path test, so a network directory whose
		/// ACL cannot be read gives false, not true.
		/// </summary>
		private static bool CheckDirectoryPermissions(string directoryName, FileSystemRights permission2Check, bool verbose)
		{
			try
			{
				if (directoryName == null || directoryName == "")
				{
					return false;
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
				DirectorySecurity directorySecurity = null;

				try
				{
					directorySecurity = directoryInfo.GetAccessControl(AccessControlSections.Access);
				}
				catch (UnauthorizedAccessException)
				{
					//E.g. network file
					return false;
				}

				bool isNetworkPath = PathIsNetworkPath(directoryName);

				if (isNetworkPath == true)
				{
					return true;
				}

				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(identity);
				bool deny = false;
				bool allow = false;

				foreach (FileSystemAccessRule rule in directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
				{
					if (identity.User.Equals(rule.IdentityReference) || principal.IsInRole((SecurityIdentifier)rule.IdentityReference))
					{
						if (rule.AccessControlType == AccessControlType.Deny && (rule.FileSystemRights & permission2Check) == permission2Check)
						{
							deny = true;
						}
						else if (AccessControlType.Allow.Equals(rule.AccessControlType) && (rule.FileSystemRights & permission2Check) == permission2Check)
						{
							allow = true;
						}
					}
				}
				identity.Dispose();
				if (verbose)
				{
					if (allow == false || deny == true)
					{
						// The dialog title comes from the translation table's "Error" entry.
						SolverenMessageBox.Show(String.Format("You do not have read and/or write access to directory {0}. Please contact system administrator and check directory permissions.", directoryName), Translation["Error"]);
					}
				}

				return allow && !deny;
			}
			catch (Exception)
			{
				//E.g. network dir
				return true;
			}
		}

		public static System.Xml.Serialization.XmlSerializer GetXmlSerializer(Type typeOfSerializationObject)
		{
			return GetXmlSerializer(typeOfSerializationObject, null, null);
		}

		/// <summary>
		/// Holds the map's lock for the whole call, so each key's serializer is built once and
		/// every caller gets the same instance. The key is the type's full name, prefixed by
		/// "root#" and suffixed by "|namespace" when those are given; type A.B with root R and
		/// namespace n gives "R#A.B|n". A null type returns null and caches nothing.
		/// </summary>
		public static System.Xml.Serialization.XmlSerializer GetXmlSerializer(Type typeOfSerializationObject, string defaultNameSpace = null, string xmlRoot = null)
		{
			lock (_XmlSerializerMap)
			{
				if (typeOfSerializationObject == null)
				{
					return null;
				}

				System.Xml.Serialization.XmlSerializer xsf = null;
				string key = typeOfSerializationObject.FullName;
				if (!string.IsNullOrEmpty(xmlRoot))
				{
					key = string.Format("{0}#{1}", xmlRoot, key);
				}
				if (!string.IsNullOrEmpty(defaultNameSpace))
				{
					key = string.Format("{0}|{1}", key, defaultNameSpace);
				}

				if (_XmlSerializerMap.ContainsKey(key))
				{
					return _XmlSerializerMap[key];
				}

				if (BuildInfo.BuildNumberDay == 0 || debug_XmlSerializer)//Beta and dev environments can use the expensive Attribute lookup! But release NEVER
				{
					// This block only shows a message; serializer creation goes on whether or not
					// the attributes are present.
					if (!typeOfSerializationObject.FullName.StartsWith("DentalDB") || debug_XmlSerializer)
					{
						if (!typeOfSerializationObject.FullName.StartsWith("DentalScanner") || debug_XmlSerializer)
						{
							if (typeOfSerializationObject.GetCustomAttributes(typeof(System.Xml.Serialization.XmlTypeAttribute), true).Count() == 0 &&
								typeOfSerializationObject.GetCustomAttributes(typeof(System.Xml.Serialization.XmlRootAttribute), true).Count() == 0 &&
							typeOfSerializationObject.GetCustomAttributes(typeof(welnodor.GenerateXmlSerializerIncludeAttribute), true).Count() == 0
							&& typeOfSerializationObject.GetCustomAttributes(typeof(welnodor.GenerateXmlSerializerIgnoreAttribute), true).Count() == 0
							)
							{
								SolverenMessageBox.Show("Please define attribute welnodor.GenerateXmlSerializerInclude (preferred) or (welnodor.GenerateXmlSerializerIgnore deprecated) on the classes that you want to use with XML Serialization of type:" + typeOfSerializationObject.FullName);
							}
						}
					}
				}

				DateTime now = DateTime.Now;

				string configDir = ApplicationSettings.AppDir;
				Type t = typeOfSerializationObject;
				Assembly asm = t.Assembly;
				string searchLocation = asm.Location;


				// The test here is for null, not empty. A non-null root moves the search to
				// <assembly>.XmlRoots.dll, which the step below turns into
				// <assembly>.XmlRoots.XmlSerializers.dll.
				if (xmlRoot != null)
				{
					Trace.WriteLine("Processing alias " + xmlRoot);
					AssemblyName an = asm.GetName();
					{
						searchLocation = System.IO.Path.ChangeExtension(asm.Location, ".XmlRoots.dll");
					}
				}
				// Pregenerated serializers are looked up only for types whose assembly sits in the
				// same folder as the settings provider's assembly; other types always use run-time
				// generation.
				if (System.IO.Path.GetDirectoryName(searchLocation) == System.IO.Path.GetDirectoryName(ApplicationSettings.GetType().Assembly.Location))
				{
					searchLocation = System.IO.Path.ChangeExtension(searchLocation, ".XmlSerializers.dll");
					Trace.WriteLine("Looking for assembly " + searchLocation);
					if (System.IO.File.Exists(searchLocation))
					{
						Trace.WriteLine("Assembly found, loading assembly" + searchLocation);
						Assembly serializerAssembly = System.Reflection.Assembly.LoadFile(searchLocation);

						String name = typeOfSerializationObject.Name;
						if (!string.IsNullOrEmpty(xmlRoot))
						{
							name = string.Format("{0}_{1}", xmlRoot, name);
						}
						// Example: type Foo with root R gives
						// Microsoft.Xml.Serialization.GeneratedAssembly.R_FooSerializer.
						string serializerClassName = "Microsoft.Xml.Serialization.GeneratedAssembly." + name + "Serializer";

						Trace.WriteLine("Looking for type " + serializerClassName);
						try
						{
							Type serializerType = serializerAssembly.GetType(serializerClassName);
							if (serializerType != null)
							{
								object serializer = Activator.CreateInstance(serializerType);
								// If the found type is not an XmlSerializer, xsf stays null and
								// the fallback below builds one.
								xsf = serializer as System.Xml.Serialization.XmlSerializer;
								Trace.WriteLine("Using XMLSerializer: " + serializerClassName + ". Load time=" + (DateTime.Now - now).TotalMilliseconds);
							}
						}
						catch (Exception)
						{
							Trace.WriteLine("Invalid DLL-Serializer file:" + searchLocation + " for type:" + name);
						}
					}
				}
				// Fallback: generates a serializer at run time. With a root, it uses the overload
				// that takes an XmlRootAttribute, with no overrides or extra types.
				if (xsf == null)
				{
					if (!string.IsNullOrEmpty(xmlRoot))
					{
						xsf = new System.Xml.Serialization.XmlSerializer(typeOfSerializationObject, null, null, new System.Xml.Serialization.XmlRootAttribute(xmlRoot), defaultNameSpace);
					}
					else
					{
						xsf = new System.Xml.Serialization.XmlSerializer(typeOfSerializationObject, defaultNameSpace);
					}
					Trace.WriteLine("Missing XMLSerializer: " + typeOfSerializationObject.ToString() + ". Generation time=" + (DateTime.Now - now).TotalMilliseconds);
					if (debug_XmlSerializer)
					{
						SolverenMessageBox.Show("Missing XMLSerializer: " + typeOfSerializationObject.ToString() + ". Generation time=" + (DateTime.Now - now).TotalMilliseconds);
					}
				}
				// Stored even when generated at run time, so that cost is paid once per key per
				// process.
				_XmlSerializerMap[key] = xsf;

				return xsf;
			}
		}

		static public IconProvider IconProviderForBinding
		{
			get
			{
				// Returns the same object as the static Icon field.
				return Icon;
			}
		}

		protected static ColorProvider _ColorParams = null;
		/// <summary>
		/// Creates a default provider when none is set, including after it has been set to null;
		/// the setter replaces the provider for the whole process.
		/// </summary>
		static public ColorProvider ColorParams
		{
			get
			{
				if (_ColorParams == null)
				{
					_ColorParams = new ColorProvider();
				}
				return _ColorParams;
			}
			set
			{
				_ColorParams = value;
			}
		}

		protected static ApplicationSettingsProviderBase _ApplicationSettingsProviderBase = null;
		/// <summary>
		/// Recreated on demand in the same way. The permission and serializer helpers read
		/// ConfigDir, AppDir and the assembly location through this property, so replacing it
		/// changes where they look.
		/// </summary>
		static public ApplicationSettingsProviderBase ApplicationSettings
		{
			get
			{
				if (_ApplicationSettingsProviderBase == null)
				{
					_ApplicationSettingsProviderBase = new ApplicationSettingsProviderBase();
				}

				return _ApplicationSettingsProviderBase;
			}

			set
			{
				_ApplicationSettingsProviderBase = value;
			}
		}

		#region "User Manual"

		public static UserManualManager UserManualManager
		{
			get
			{
				// Created only when UseOfflineManual is true; otherwise null is returned and the
				// setting is checked again on each read, so enabling it later still takes effect.
				if (_UserManualManager == null)
				{
					if (ApplicationSettings.UseOfflineManual)
					{
						_UserManualManager = new UserManualManager(ApplicationSettings.AppDir, ApplicationSettings.UserManualName);
					}
				}
				return _UserManualManager;
			}
		}
		#endregion "User Manual"


		#region XML stuff
		/// <summary>
		/// Makes the specified path relative to the provided relativeToDirectory.
		/// </summary>
		/// <param name="pathToMakeRelativeTo">Path to convert to make relative. E.g. c:\a\b\file.txt</param>
		/// <param name="makeRelativeToThisDirectory"> E.g. c:\a</param>
		/// <returns>E.g. b\file.txt</returns>
		public static bool MakePathRelativeTo(ref string pathToMakeRelativeTo, string makeRelativeToThisDirectory)
		{
			// Returns false for null or blank inputs. The ref argument is written only on success.
			string relDir = makeRelativeToThisDirectory;
			string path = pathToMakeRelativeTo;

			if (path == null)
				return false;
			if (path.Trim() == "" || relDir == null || relDir.Trim() == "")
				return false;

			try
			{
				//avoids different equality checks due to C: vs c:
				// source path is the URI
				string pathFull = System.IO.Path.GetFullPath(path);
				pathFull.ToLowerInvariant();

				// target path is the current directory
				string baseDir = System.IO.Path.GetFullPath(relDir).ToLowerInvariant();
				// Trim strips backslashes from both ends, so "c:\a\" and "c:\a" compare the same;
				// a UNC base also loses its leading backslashes, which the next steps skip in the
				// path as well.
				baseDir = baseDir.Trim(new char[] { '\\' });
				// the base folder must start the path (after the leading backslashes of a UNC path) and end at a separator
				string pathLower = pathFull.ToLowerInvariant();
				// idx counts the path's leading backslashes, for example 2 for a UNC path and 0
				// for a drive path.
				int idx = pathLower.Length - pathLower.TrimStart('\\').Length;
				int end = idx + baseDir.Length;
				// The match must end at a separator or at the end of the string, so base c:\a does
				// not match c:\ab\file.txt. Example: for c:\a\b\file.txt with base c:\a, idx is 0,
				// end is 4, and path[4] is a backslash, so it matches.
				if (string.CompareOrdinal(pathLower, idx, baseDir, 0, baseDir.Length) != 0 || (end < pathLower.Length && pathLower[end] != '\\' && pathLower[end] != '/'))
					idx = -1;
				if (idx >= 0)
				{
					// Cuts from pathFull, so the relative part keeps its original casing; leading
					// backslashes are removed next. A path equal to the base gives "" and still
					// returns true.
					path = pathFull.Substring(idx + baseDir.Length);
					for (; path.StartsWith("\\"); path = path.Substring(1)) { }
					pathToMakeRelativeTo = path;
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				// Exceptions from GetFullPath, such as invalid characters, give false.
				return false;
			}
		}

		/// <summary>
		/// Makes the specified path relative to the provided relativeToDirectory or returns path unchanged.
		/// </summary>
		/// <param name="pathToMakeRelativeTo">Path to convert to make relative. E.g. c:\a\b\file.txt</param>
		/// <param name="makeRelativeToThisDirectory"> E.g. c:\a</param>
		/// <returns>E.g. b\file.txt or path (unchanged) if relative path cannot be made.</returns>
		public static string MakePathRelativeToOrReturnOriginal(string pathToMakeRelativeTo, string makeRelativeToThisDirectory)
		{
			string pathCopy = pathToMakeRelativeTo;
			bool wasMadeRelative = MakePathRelativeTo(ref pathCopy, makeRelativeToThisDirectory);

			if (wasMadeRelative)
			{
				return pathCopy;
			}
			return pathToMakeRelativeTo;
		}
		#endregion XML stuff
	}
	/// <summary>
	/// Empty subclass: every member is an inherited static, so Config.X and ConfigBase.X share the
	/// same state.
	/// </summary>
	public class Config : ConfigBase
	{ }
}
