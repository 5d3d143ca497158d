/*
 * Hooks a window's message processing so that, when Windows asks for the window's maximised size
 * and position, the answer is the work area of the monitor under a reference window. Attach hooks
 * a window at most once and picks the reference window. It moves the window onto the reference
 * when the reference is already loaded. It installs the hook at once, or when SourceInitialized
 * fires if the window has no native handle yet. The monitor is looked up again on every
 * WM_GETMINMAXINFO, so the limit follows the reference window when it moves to another monitor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DentalGUIHelper
{
    /// <summary>
    /// Limits a maximised window to the work area of the monitor that holds its owner (else the main window,
    /// else the window itself), so a borderless maximised window leaves the task bar free.
    /// </summary>
    public static class MaximizeBehavior
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// Windows already hooked, held weakly so a closed window can still be collected; only
        /// whether a key is present counts. The lock makes the check and the add one step, so a
        /// repeated Attach returns before a second hook is added.
        /// </summary>
        private static readonly ConditionalWeakTable<Window, object> _attached = new ConditionalWeakTable<Window, object>();

        public static void Attach(Window window)
        {
            lock (_attached)
            {
                object unused;
                if (_attached.TryGetValue(window, out unused))
                {
                    return;
                }
                _attached.Add(window, null);
            }
            Window reference = window.Owner ?? (Application.Current != null ? Application.Current.MainWindow : null) ?? window;
            // Skipped when the window is its own reference or the reference isn't loaded yet. The
            // reference chosen here is the one the hook uses for the window's whole life.
            if (reference != window && reference.IsLoaded)
            {
                // start on the reference monitor, so maximising happens there
                window.Left = reference.Left;
                window.Top = reference.Top;
            }
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd != IntPtr.Zero)
            {
                Hook(window, hwnd, reference);
            }
            else
            {
                window.SourceInitialized += (s, e) => Hook(window, new WindowInteropHelper(window).Handle, reference);
            }
        }

        private static void Hook(Window window, IntPtr hwnd, Window reference)
        {
            HwndSource source = HwndSource.FromHwnd(hwnd);
            if (source == null)
            {
                return;
            }
            source.AddHook((IntPtr h, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                if (msg == WM_GETMINMAXINFO)
                {
                    IntPtr referenceHwnd = new WindowInteropHelper(reference).Handle;
                    // While the reference window has no handle, the monitor of the hooked window
                    // itself (h) is used instead.
                    IntPtr monitor = WINDOWPLACEMENT.MonitorFromWindow(referenceHwnd != IntPtr.Zero ? referenceHwnd : h, MONITOR_DEFAULTTONEAREST);
                    MONITORINFO mi = new MONITORINFO();
                    mi.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFO));
                    if (monitor != IntPtr.Zero && WINDOWPLACEMENT.GetMonitorInfo(monitor, ref mi))
                    {
                        MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                        // Position is relative to the monitor's top-left, and size is the work
                        // area. A 1920×1080 monitor with a 40-pixel task bar at the bottom gives
                        // position 0,0 and size 1920×1040.
                        mmi.ptMaxPosition.X = mi.rcWork.Left - mi.rcMonitor.Left;
                        mmi.ptMaxPosition.Y = mi.rcWork.Top - mi.rcMonitor.Top;
                        mmi.ptMaxSize.X = mi.rcWork.Right - mi.rcWork.Left;
                        mmi.ptMaxSize.Y = mi.rcWork.Bottom - mi.rcWork.Top;
                        Marshal.StructureToPtr(mmi, lParam, true);
                    }
                }
                return IntPtr.Zero;
            });
        }
    }
}
