/*
 * Reads a window's position from GetWindowRect in device pixels and converts it to WPF units;
 * ActualLeft and ActualTop each return one coordinate of that point.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DentalGUIHelper;

namespace ExtensionMethods
{
    /// <summary>
    /// The real on-screen top-left of a window in device independent units, also while it is maximised
    /// (then Left/Top hold the restore bounds). A minimised window gives -32000.
    /// </summary>
    public static class WindowExtensions
    {
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        private const int MinimizedPosition = -32000;

        public static double ActualLeft(this Window window)
        {
            return ActualTopLeft(window).X;
        }

        public static double ActualTop(this Window window)
        {
            return ActualTopLeft(window).Y;
        }

        private static Point ActualTopLeft(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            RECT r;
            if (hwnd == IntPtr.Zero || !GetWindowRect(hwnd, out r))
            {
                // Before the window has a handle, or if the call fails, Left/Top are returned
                // unchanged.
                return new Point(window.Left, window.Top);
            }
            if (r.Left <= MinimizedPosition || r.Top <= MinimizedPosition)
            {
                // Returned in raw device pixels, so the minimised marker stays -32000 at any DPI
                // scale.
                return new Point(r.Left, r.Top);
            }
            Point p = new Point(r.Left, r.Top);
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                // TransformFromDevice undoes the DPI scale: at 150 %, a device x of 300 becomes
                // 200.
                p = source.CompositionTarget.TransformFromDevice.Transform(p);
            }
            return p;
        }
    }
}
