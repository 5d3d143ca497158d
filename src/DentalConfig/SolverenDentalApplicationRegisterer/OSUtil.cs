/*
 * Finds out once per process which Windows release is running and exposes it as an OSNames value.
 * DetermineOSVersion runs on the first read of GetOSVersion through Lazy, and its result,
 * including Unknown or Undetermined, is reused afterwards. It reads the major version, minor
 * version and product type from RtlGetVersion and maps them, telling servers from workstations for
 * 6.x and 10.x.
 */
using System;
using System.Runtime.InteropServices;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// The Windows version this process runs on, read with ntdll RtlGetVersion (not subject to manifest compatibility shims).
    /// </summary>
    public static class OSUtil
    {
        private const byte VER_NT_WORKSTATION = 1;

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref ConfigBase.OsVersionInfoEx info);

        private static readonly Lazy<OSNames> _osVersion = new Lazy<OSNames>(DetermineOSVersion);

        public static OSNames GetOSVersion
        {
            get { return _osVersion.Value; }
        }

        public static bool IsWinXPOrLower
        {
            get
            {
                // Compares the enum's underlying values, so the test covers every OSNames member
                // whose value lies between WinNT40 and WinS2003.
                return GetOSVersion >= OSNames.WinNT40 && GetOSVersion <= OSNames.WinS2003;
            }
        }

        private static OSNames DetermineOSVersion()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return OSNames.Unknown;
            }
            ConfigBase.OsVersionInfoEx info = new ConfigBase.OsVersionInfoEx();
            // The size field must be set before the call so that the function knows which
            // structure layout it receives.
            info.OSVersionInfoSize = (uint)Marshal.SizeOf(typeof(ConfigBase.OsVersionInfoEx));
            try
            {
                // A nonzero status means failure; the catch below also covers exceptions thrown by
                // the call itself, such as a missing entry point.
                if (RtlGetVersion(ref info) != 0)
                {
                    return OSNames.Undetermined;
                }
            }
            catch (Exception)
            {
                return OSNames.Undetermined;
            }
            // Any product type other than workstation counts as a server.
            bool server = info.ProductType != VER_NT_WORKSTATION;
            switch (info.MajorVersion)
            {
                case 4: return OSNames.WinNT40;
                case 5:
                    switch (info.MinorVersion)
                    {
                        case 0: return OSNames.Win2000;
                        case 1: return OSNames.WinXP;
                        case 2: return OSNames.WinS2003;
                    }
                    // A minor version that is not listed, e.g. 5.3 or 6.4, breaks out here and
                    // ends as Undetermined.
                    break;
                case 6:
                    switch (info.MinorVersion)
                    {
                        case 0: return server ? OSNames.WinS2008 : OSNames.WinVista;
                        case 1: return server ? OSNames.WinS2008R2 : OSNames.Win7;
                        case 2: return server ? OSNames.WinS2012 : OSNames.Win8;
                        case 3: return server ? OSNames.WinS2012R2 : OSNames.Win81;
                    }
                    break;
                case 10: return server ? OSNames.WinS2016 : OSNames.Win10;
            }
            return OSNames.Undetermined;
        }
    }
}
