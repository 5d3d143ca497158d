using System;
using System.Runtime.InteropServices;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// The Windows version this process runs on, read with ntdll RtlGetVersion (not subject to manifest compatibility shims).
    /// </summary>
    public static class OSUtil
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OsVersionInfoEx
        {
            public uint OSVersionInfoSize;
            public uint MajorVersion;
            public uint MinorVersion;
            public uint BuildNumber;
            public uint PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CSDVersion;
            public ushort ServicePackMajor;
            public ushort ServicePackMinor;
            public ushort SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        private const byte VER_NT_WORKSTATION = 1;

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OsVersionInfoEx info);

        private static readonly Lazy<OSNames> _osVersion = new Lazy<OSNames>(DetermineOSVersion);

        public static OSNames GetOSVersion
        {
            get { return _osVersion.Value; }
        }

        public static bool IsWinXPOrLower
        {
            get
            {
                PlatformID p = Environment.OSVersion.Platform;
                if (p == PlatformID.Win32Windows)
                {
                    return true;
                }
                return p == PlatformID.Win32NT && GetOSVersion >= OSNames.WinNT40 && GetOSVersion <= OSNames.WinS2003;
            }
        }

        private static OSNames DetermineOSVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32Windows)
            {
                if (os.Version.Major != 4)
                {
                    return OSNames.Undetermined;
                }
                switch (os.Version.Minor)
                {
                    case 0: return OSNames.Win95;
                    case 10: return OSNames.Win98;
                    case 90: return OSNames.WinME;
                    default: return OSNames.Undetermined;
                }
            }
            if (os.Platform != PlatformID.Win32NT)
            {
                return OSNames.Unknown;
            }
            OsVersionInfoEx info = new OsVersionInfoEx();
            info.OSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OsVersionInfoEx));
            try
            {
                if (RtlGetVersion(ref info) != 0)
                {
                    return OSNames.Undetermined;
                }
            }
            catch (Exception)
            {
                return OSNames.Undetermined;
            }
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
