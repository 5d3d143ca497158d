/*
 * Finds the monitor that shows a window and converts the horizontal edges of its working area from
 * device pixels to WPF device-independent units, using the window's composition target.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace DentalConfig.Utils
{
    /// <summary>
    /// The monitor that holds a window, with its working area's left and right edge in WPF units.
    /// </summary>
    public class WPFScreen
    {
        public string DeviceName { get; private set; }
        public double LeftBoundary { get; private set; }
        public double RightBoundary { get; private set; }

        public static WPFScreen GetScreenFrom(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // A window that has no handle yet is treated as being on the primary screen.
            System.Windows.Forms.Screen screen = hwnd == IntPtr.Zero ? System.Windows.Forms.Screen.PrimaryScreen : System.Windows.Forms.Screen.FromHandle(hwnd);
            Matrix fromDevice = Matrix.Identity;
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                // Without a presentation source, the identity matrix leaves the edges in pixels.
                // Otherwise the edges are scaled, e.g. at 150 percent scaling a right edge of 2880
                // pixels becomes 1920.
                fromDevice = source.CompositionTarget.TransformFromDevice;
            }
            Point left = fromDevice.Transform(new Point(screen.WorkingArea.Left, screen.WorkingArea.Top));
            Point right = fromDevice.Transform(new Point(screen.WorkingArea.Right, screen.WorkingArea.Bottom));
            return new WPFScreen { DeviceName = screen.DeviceName, LeftBoundary = left.X, RightBoundary = right.X };
        }
    }
}
