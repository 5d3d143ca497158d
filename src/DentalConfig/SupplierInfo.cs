/*
 * Shows supplier details (logo, caption, description, and a warning when a component is not known
 * to be signed) either as a separate window placed beside a parent window or as a bare control for
 * tooltip use. The window path builds and displays the window, then uses the parent's screen to
 * put it to the right of the parent, else to its left, aligned with the parent's top.
 */
using DentalConfig.Utils;
using DentalGUIHelper;
using ExtensionMethods;
using System.Windows;
using System.Windows.Media;

namespace DentalConfig
{
    public static class SupplierInfo
    {
        public static Window Show(Window parentWindow, bool allowUserToCloseMe, int duration_ms, ImageSource logo, string caption, string description, bool? IsSigned)
        {
            // NaN width and height pass through to the overload that takes explicit sizes.
            return Show(parentWindow, allowUserToCloseMe, duration_ms, logo, caption, description, double.NaN, double.NaN, IsSigned);
        }

        public static Window Show(Window parentWindow, bool allowUserToCloseMe, int duration_ms, ImageSource logo, string caption, string description, double width, double height, bool? IsSigned)
        {
            SupplierInfoWindow win = new SupplierInfoWindow(duration_ms, allowUserToCloseMe, logo, caption, description, IsSigned);
            // NaN means automatic size, as for the tooltip.
            win.supplierInfoContol.Width = width;
            win.supplierInfoContol.Height = height;
            // Showing before positioning lets the placement below read win.ActualWidth.
            win.Show();
            if (parentWindow != null)
            {
                win.Owner = parentWindow;
                WPFScreen currentScreen = WPFScreen.GetScreenFrom(parentWindow);
                double screenWidth = currentScreen.RightBoundary - currentScreen.LeftBoundary;
                // Side placement is tried only when parent and info window fit side by side within
                // the screen width; otherwise only Top is set.
                if (screenWidth >= parentWindow.ActualWidth + win.ActualWidth)
                {
                    // The free space is measured on the parent's monitor. Example: monitor 1920..3840,
                    // parent left 2020 and width 1200, info width 400: 3840 - 3220 = 620 ≥ 400, so left
                    // becomes 3220.
                    double testLeftRight = currentScreen.RightBoundary - (parentWindow.ActualLeft()  + parentWindow.ActualWidth);
                    double testLeftLeft = parentWindow.ActualLeft() - currentScreen.LeftBoundary;
                    double left = currentScreen.LeftBoundary;
                    if (testLeftRight >= win.ActualWidth)
                    {
                        left = parentWindow.ActualLeft() + parentWindow.ActualWidth;
                    }
                    else if (testLeftLeft >= win.ActualWidth)
                    {
                        left = parentWindow.ActualLeft() - win.ActualWidth;
                    }
                    // If neither side has room, the info window starts at the monitor's left edge.
                    win.Left = left;
                }
                win.Top = parentWindow.ActualTop();
            }

            return win;
        }


        private static SupplierInfoControl CreateAndInitializeSupplierInfo(ImageSource logo, string caption, string description, double width, double height, bool? IsSigned)
        {

            SupplierInfoControl si = new SupplierInfoControl();
            si.Width = width;
            si.Height = height;
            si.MinWidth = 350;
            // A null IsSigned counts as unsigned, so the warning shows unless signing is confirmed
            // true.
            if (!IsSigned.GetValueOrDefault(false))
            {
                si.ShowUnsignedWarning = true;
            }
            si.Margin = new System.Windows.Thickness(5);
            si.Logo = logo;
            si.Caption = caption;
            si.Text = description;
            return si;
        }


        public static SupplierInfoControl GetAsToolTip(ImageSource logo, string caption, string description, bool? IsSigned)
        {
            // NaN sizes leave the WPF control to size itself to its content, with MinWidth 350 as
            // the floor.
            return CreateAndInitializeSupplierInfo(logo, caption, description, double.NaN, double.NaN, IsSigned);
        }

    }
}
