/*
 * Win32 POINT layout: two 32-bit ints, X then Y, for marshalled structs and P/Invoke calls.
 */
using System.Runtime.InteropServices;

namespace DentalGUIHelper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
