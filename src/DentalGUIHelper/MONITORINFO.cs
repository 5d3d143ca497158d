/*
 * Sequential layout mirrors the Win32 MONITORINFO struct, and callers set cbSize to its byte size
 * before use.
 */
using System.Runtime.InteropServices;

namespace DentalGUIHelper
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MONITORINFO
    {
        public uint cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }
}
