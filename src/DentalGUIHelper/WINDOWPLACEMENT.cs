/*
 * Mirrors the Win32 window placement record and wraps the user32 calls around it. Reading fills a
 * fresh struct after setting its length. Writing can first move normalPosition into the nearest
 * monitor's work area through ClampToScreen. It then sets length, hands this struct to
 * SetWindowPlacement and can force a repaint. The monitor functions are shared with
 * MaximizeBehavior.
 */
using System;
using System.Runtime.InteropServices;

namespace DentalGUIHelper
{
    /// <summary>
    /// Win32 WINDOWPLACEMENT with the user32 calls that read and write it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;

        /// <summary>
        /// Win32 flag that maps a rectangle or window lying off every screen to the closest monitor
        /// instead of to none.
        /// </summary>
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        private static extern bool NativeGetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        private static extern bool NativeSetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        private static extern bool NativeGetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        private static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        [DllImport("user32.dll")]
        private static extern bool UpdateWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromRect([In] ref RECT lprc, uint dwFlags);

        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        public static bool GetWindowPlacement(IntPtr hwnd, out WINDOWPLACEMENT wp)
        {
            wp = new WINDOWPLACEMENT();
            // user32 requires length to hold the structure size before the call;
            // SetWindowPlacement sets it again for structs built by hand.
            wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            return NativeGetWindowPlacement(hwnd, ref wp);
        }

        public static bool GetCursorPos(out POINT point)
        {
            return NativeGetCursorPos(out point);
        }

        public static void InvalidateAndUpdateWindow(IntPtr hwnd)
        {
            // A null rectangle invalidates the whole client area with erasing. UpdateWindow then
            // paints it at once instead of waiting for the message queue.
            InvalidateRect(hwnd, IntPtr.Zero, true);
            UpdateWindow(hwnd);
        }

        /// <summary>
        /// Moves normalPosition, keeping its size, into the work area of the nearest monitor.
        /// </summary>
        public void ClampToScreen()
        {
            IntPtr monitor = MonitorFromRect(ref normalPosition, MONITOR_DEFAULTTONEAREST);
            MONITORINFO mi = new MONITORINFO();
            mi.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFO));
            // Without a monitor or its information, normalPosition is left as it is.
            if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref mi))
            {
                return;
            }
            // normalPosition is in workspace coordinates, which are shifted by the primary monitor's task bar
            System.Drawing.Rectangle primary = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            System.Drawing.Rectangle primaryBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // A 48-pixel task bar on the left of the primary monitor gives dx = 48. Every work
            // rectangle is then moved left by 48 to match normalPosition's coordinates.
            int dx = primary.Left - primaryBounds.Left, dy = primary.Top - primaryBounds.Top;
            RECT work = new RECT(mi.rcWork.Left - dx, mi.rcWork.Top - dy, mi.rcWork.Right - dx, mi.rcWork.Bottom - dy);
            int width = normalPosition.Right - normalPosition.Left;
            int height = normalPosition.Bottom - normalPosition.Top;
            // The right edge is pulled in first and the left edge wins last. With a work area of
            // 0–1920 and width 800, left 1500 becomes min(1500, 1120) = 1120. A window 2000 wide
            // gets max(0, −80) = 0 and overhangs on the right.
            int left = Math.Max(work.Left, Math.Min(normalPosition.Left, work.Right - width));
            int top = Math.Max(work.Top, Math.Min(normalPosition.Top, work.Bottom - height));
            normalPosition = new RECT(left, top, left + width, top + height);
        }

        public bool SetWindowPlacement(IntPtr hwnd, bool clampToScreen, bool repaint)
        {
            if (clampToScreen)
            {
                ClampToScreen();
            }
            length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            // ref this hands this very struct to Windows, so the clamp just done is what gets
            // applied.
            bool result = NativeSetWindowPlacement(hwnd, ref this);
            if (repaint)
            {
                InvalidateAndUpdateWindow(hwnd);
            }
            return result;
        }
    }
}
