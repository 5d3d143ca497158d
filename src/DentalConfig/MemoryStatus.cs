/*
 * Takes a one-time snapshot of system memory through GlobalMemoryStatusEx and formats it as text.
 * Current fills a private struct and records whether the call succeeded. Both string methods check
 * that flag and return a fixed marker instead of numbers when it is false.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace DentalConfig
{
    /// <summary>
    /// A snapshot of the system's memory (kernel32 GlobalMemoryStatusEx); never throws, an unreadable snapshot says so.
    /// </summary>
    public class MemoryStatus
    {
        /// <summary>
        /// Field order and types must match the native MEMORYSTATUSEX layout, because the struct is
        /// passed by reference to the native call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        private const string Unavailable = "MemoryStatus unavailable";
        /// <summary>
        /// Divisor for whole megabytes; integer division truncates, so 8589934592 bytes shows as
        /// 8192 and 1572864 bytes as 1.
        /// </summary>
        private const ulong MB = 1024 * 1024;
        private MEMORYSTATUSEX _status;
        private bool _valid;

        public static MemoryStatus Current
        {
            get
            {
                MemoryStatus m = new MemoryStatus();
                try
                {
                    // The API needs dwLength set to the struct size before the call; a failed call
                    // or a marshalling exception leaves _valid false.
                    m._status.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
                    m._valid = GlobalMemoryStatusEx(ref m._status);
                }
                catch (Exception)
                {
                    m._valid = false;
                }
                return m;
            }
        }

        public override string ToString()
        {
            if (!_valid)
            {
                return Unavailable;
            }
            return string.Format(CultureInfo.InvariantCulture, "Load={0}% Physical={1}/{2}MB PageFile={3}/{4}MB Virtual={5}/{6}MB (available/total)",
                _status.dwMemoryLoad, _status.ullAvailPhys / MB, _status.ullTotalPhys / MB, _status.ullAvailPageFile / MB, _status.ullTotalPageFile / MB,
                _status.ullAvailVirtual / MB, _status.ullTotalVirtual / MB);
        }

        public string ToStringInMegabytesVirtualMemory()
        {
            if (!_valid)
            {
                return Unavailable;
            }
            // Used is total minus available, computed in bytes before dividing, so 2147483648
            // total and 536870912 available report used=1536MB.
            return string.Format(CultureInfo.InvariantCulture, "VirtualMemory used={0}MB total={1}MB",
                (_status.ullTotalVirtual - _status.ullAvailVirtual) / MB, _status.ullTotalVirtual / MB);
        }
    }
}
