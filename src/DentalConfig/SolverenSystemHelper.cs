/*
 * Reads the screen's horizontal and vertical DPI through GDI+.
 */
using System;
using System.Drawing;

namespace DentalConfig
{
    public static class SolverenSystemHelper
    {
        /// <summary>
        /// DPI of the screen, 96/96 when it cannot be read.
        /// </summary>
        public static void GetDPISettings(out double dpiX, out double dpiY)
        {
            try
            {
                // A null window handle gives a Graphics for the whole screen; any failure falls
                // back to 96, the DPI at 100 percent scaling.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpiX = g.DpiX;
                    dpiY = g.DpiY;
                }
            }
            catch
            {
                dpiX = 96;
                dpiY = 96;
            }
        }
    }
}
