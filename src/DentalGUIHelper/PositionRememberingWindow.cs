/*
 * Saves a window's normal bounds, maximized state and, for DockableWindow, its anchor to a
 * per-keyword XML file when it closes, and restores them once its native handle exists.
 * KeywordWindowPosition picks the file and can ask for the old file to be deleted first; without a
 * keyword nothing is loaded or saved. Placement is read and applied through the Win32
 * WINDOWPLACEMENT structure, so a restored position can be clamped to the screens. A placement
 * applied after rendering is followed by a delayed repaint through RefreshAfterWindowPlacement.
 * Owned modal dialogs are never repositioned.
 */
using DentalConfig;
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Management;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    using HWND = IntPtr;
    using System.Windows.Threading;

    public class PositionRememberingWindow : OptionalCloseButtonWindow
    {
        /// <summary>
        /// Win32 ShowWindow codes used in WINDOWPLACEMENT.showCmd; SW_SHOWNOACTIVATE restores the
        /// window without activating it.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;

        /// <summary>
        /// Created on first need and reused; it works as a one-shot because each tick stops it.
        /// </summary>
        private DispatcherTimer _refreshtimer = null;
        /// <summary>
        /// Forces a repaint. It invalidates the content and the window and asks
        /// WINDOWPLACEMENT.InvalidateAndUpdateWindow to update the native window. It then
        /// synchronously runs an empty delegate at Render priority, so pending operations at that
        /// priority or higher run before the tick ends. All failures are swallowed.
        /// </summary>
        private void _refreshtimer_Tick(object sender, EventArgs e)
        {
            if (_refreshtimer != null)
            {
                _refreshtimer.Stop();
            }
            try
            {
                var frameworkElement = Content as FrameworkElement;
                try
                {
                    if (frameworkElement != null)
                    {
                        frameworkElement.InvalidateVisual();
                    }
                    InvalidateVisual();
                    var handle = new WindowInteropHelper(this).Handle;
                    WINDOWPLACEMENT.InvalidateAndUpdateWindow(handle);
                }
                catch (Exception) { }
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(delegate { })); //empty
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Cursor position in screen coordinates, obtained through GetCursorPos on WINDOWPLACEMENT.
        /// </summary>
        public static POINT CursorPosOnScreen
        {
            get
            {
                POINT point;
                WINDOWPLACEMENT.GetCursorPos(out point);
                return point;
            }
        }

        /// <summary>
        /// Converts the cursor into this window's coordinates. Returns NaN on both axes when the
        /// window has no presentation source yet, which PointFromScreen needs, or when the
        /// conversion fails.
        /// </summary>
        public System.Windows.Point CursorPosOnWindow
        {
            get
            {
                try
                {
                    var pointOnScreen = CursorPosOnScreen;
                    if (PresentationSource.FromVisual(this) == null)
                    {
                        return new System.Windows.Point(double.NaN, double.NaN);
                    }

                    return PointFromScreen(new System.Windows.Point(pointOnScreen.X, pointOnScreen.Y));
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    return new System.Windows.Point(double.NaN, double.NaN);
                }
            }
        }
        /// <summary>
        /// Call this when you SetWindowPlacement was called after window was rendered --> SetWindowPlacement can change content (e.g. position of other windows and contents) without repainting
        /// </summary>
        public void RefreshAfterWindowPlacement()
        {
            // Before the first ContentRendered there is nothing painted to refresh, so the call
            // does nothing.
            if (!_PositionRememberingWindowContentRenderedOnce)
            {
                return;
            }
            try
            {
                // The 100 ms delay lets the placement settle; calling again while the timer is
                // pending adds no second tick.
                if (_refreshtimer == null)
                {
                    _refreshtimer = new DispatcherTimer();
                    _refreshtimer.Interval = TimeSpan.FromMilliseconds(100);
                    _refreshtimer.Tick += new EventHandler(_refreshtimer_Tick);
                }
                _refreshtimer.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// True when this window or its owner is minimized; saving is skipped in that state.
        /// </summary>
        protected bool PositionRememberingWindowMinimized
        {
            get
            {
                return WindowState == WindowState.Minimized || Owner != null && Owner.WindowState == WindowState.Minimized;
            }
        }

        private const string m_noFileDefinedExceptionText = "Property WindowPositionFile is not set. Please set it appropriately (e.g. from the constructor of the class that is derived from PositionRememberingWindow)";
        /// <summary>
        /// Set by the first ContentRendered; a reload uses it to decide whether to set a manual
        /// startup location, and RefreshAfterWindowPlacement uses it to decide whether to repaint.
        /// </summary>
        private bool _PositionRememberingWindowContentRenderedOnce = false;

        protected override void OnContentRendered(EventArgs e)
        {
            _PositionRememberingWindowContentRenderedOnce = true;
            base.OnContentRendered(e);
        }

        /// <summary>
        /// Null or false: resizable windows get their saved size and fixed-size ones keep their
        /// current size. True: after clamping, the saved size is also written to Width and Height.
        /// </summary>
        private bool? m_WindowPositionFileRestoresOriginalSizes = null;
        public bool? WindowPositionFileRestoresOriginalSizes
        {
            get
            {
                return m_WindowPositionFileRestoresOriginalSizes;
            }
            set
            {
                m_WindowPositionFileRestoresOriginalSizes = value;
            }
        }

        private string m_WindowPositionFile = null;
        /// <summary>
        /// Built from KeywordWindowPosition alone; keyword Main gives
        /// ...\windowSettings\windowposition-Main.xml under the user settings storage directory,
        /// and null is returned without a keyword.
        /// </summary>
        public string WindowPositionFile
        {
            get
            {
                if (KeywordWindowPosition == null)
                {
                    return null;
                }
                return ConfigBase.ApplicationSettings.UserSettingsDirectory + @"\" + ApplicationSettingsProviderBase.UserSettingsStorageDirName + @"\" + @"windowSettings\" + @"windowposition-" + KeywordWindowPosition + ".xml";
            }
            private set
            {
                m_WindowPositionFile = value;
            }
        }

        /// <summary>
        /// Derived classes set this so a reload can pull a fixed-size window's saved left edge back
        /// onto the screens; the application setting must also allow it.
        /// </summary>
        protected bool IsCheckAndCorrectPositionIfNecessary = false;
        public PositionRememberingWindow()
        {

        }

        /// <summary>
        /// Initialised from the ResetWindowPositions setting; a keyword ending in ! also sets it.
        /// </summary>
        public bool recreateFileOnStartup = ConfigBase.ApplicationSettings.ResetWindowPositions;

        /// <summary>
        /// Shared by all instances. A keyword gets an entry on its first recreate request, so its
        /// file is deleted at most once per process; the value is true only when a file was
        /// actually deleted.
        /// </summary>
        public static Dictionary<string, bool> RecreateWindowPositionForThisKeyword = new Dictionary<string, bool>();
        private string _KeywordWindowPosition = null;
        public string KeywordWindowPosition
        {
            get
            {
                return _KeywordWindowPosition;
            }
            set
            {
                if (value == null)
                {
                    _KeywordWindowPosition = null;
                    return;
                }
                _KeywordWindowPosition = value;
                if (_KeywordWindowPosition != null)
                {
                    // The ! is stripped before WindowPositionFile is used, because that path is
                    // built from the stored keyword. "Editor!" stores Editor and deletes
                    // windowposition-Editor.xml, which only affects the first load if the keyword
                    // is set before OnSourceInitialized.
                    if (_KeywordWindowPosition.EndsWith("!"))
                    {
                        _KeywordWindowPosition = _KeywordWindowPosition.Substring(0, _KeywordWindowPosition.Length - 1);
                        recreateFileOnStartup = true;
                    }

                    if (recreateFileOnStartup
                        )
                    {
                        if (!RecreateWindowPositionForThisKeyword.ContainsKey(_KeywordWindowPosition))
                        {
                            RecreateWindowPositionForThisKeyword[_KeywordWindowPosition] = false;
                            try
                            {
                                if (File.Exists(WindowPositionFile))
                                {
                                    File.Delete(WindowPositionFile);
                                    RecreateWindowPositionForThisKeyword[_KeywordWindowPosition] = true;
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Truncates toward zero, so 10.7 becomes 10.
        /// </summary>
        public void SetWindowPlacement(double left, double top)
        {
            SetWindowPlacement((int)left, (int)top);
        }

        /// <summary>
        /// Moves the window to left and top at its current actual size and state, clamped to the
        /// screens, then schedules a repaint; owned modal dialogs are left alone.
        /// </summary>
        public void SetWindowPlacement(int left, int top)
        {
            if (Owner != null && IsModal)
            {
                return;
            }
            SetWindowPlacement(this, left, top, (int)ActualWidth, (int)ActualHeight, PositionRememberingWindowMinimized, true);
            RefreshAfterWindowPlacement();
        }
        /// <summary>
        /// Fills a WINDOWPLACEMENT whose normal rectangle is built from position and size: left
        /// 100, top 50 and 800 by 600 give 100,50,900,650. Minimized takes priority over maximized;
        /// any other state is restored without activation. The min and max positions are set to the
        /// same corner.
        /// </summary>
        public static void SetWindowPlacement(Window w, int left, int top, int width, int height, bool PositionRememberingWindowMinimized, bool clampToScreen)
        {
            WINDOWPLACEMENT wp;
            wp = new WINDOWPLACEMENT();
            wp.showCmd = PositionRememberingWindowMinimized ? SW_SHOWMINIMIZED : w.WindowState == WindowState.Maximized ? SW_SHOWMAXIMIZED : SW_SHOWNOACTIVATE;
            wp.flags = 0;
            wp.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            wp.normalPosition = new RECT(left, top, left + width, top + height);
            wp.minPosition = new POINT(left, top);
            wp.maxPosition = new POINT(left, top);
            var hwnd = new WindowInteropHelper(w).Handle;
            wp.SetWindowPlacement(hwnd, clampToScreen, true);
        }

        /// <summary>
        /// Runs after the base class has attached its hook; this is the first point with a native
        /// handle to apply a placement to.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (WindowPositionFile == null)
            {
                return;
            }

            PositionRememberingWindow_ReloadFromFile();
        }

        /// <summary>
        /// Loads the token while holding a lock on this window and applies it. Every failure is
        /// caught: a file that vanishes between the existence check and opening is ignored
        /// silently, and other errors are traced and added as session events.
        /// </summary>
        public virtual void PositionRememberingWindow_ReloadFromFile()
        {
            if (WindowPositionFile == null)
            {
                return;
            }
            if (Owner != null && IsModal)
            {
                return;
            }
            lock (this)
            {
                try
                {
                    XmlSerializer formatter = ConfigBase.GetXmlSerializer(typeof(WindowPositionToken));
                    try
                    {
                        if (File.Exists(WindowPositionFile))
                        {
                            FileStream fileReadStream = new FileStream(WindowPositionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            try
                            {
                                // Before the first render, a manual startup location keeps WPF
                                // from moving the window after the placement has been applied.
                                if (!_PositionRememberingWindowContentRenderedOnce)
                                {
                                    WindowStartupLocation = WindowStartupLocation.Manual;
                                }
                                WindowPositionToken wt = (WindowPositionToken)formatter.Deserialize(fileReadStream);
                                WINDOWPLACEMENT wp = new WINDOWPLACEMENT();

                                if (!(WindowPositionFileRestoresOriginalSizes).GetValueOrDefault(false))//default in normal window (where only left,top is restored, forever until window position is deleted)
                                {
                                    // Fixed-size windows keep their current ActualWidth and
                                    // ActualHeight and take only the saved corner; this is the
                                    // only branch where the left edge can be corrected.
                                    if (WindowStyle == WindowStyle.ToolWindow || ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize)
                                    {
                                        if (IsCheckAndCorrectPositionIfNecessary && ConfigBase.ApplicationSettings.CheckAndCorrectPositionOfPositionRememberingWindows)
                                        {
                                            CheckAndCorrectPositionIfNecessary(ref wt);
                                        }
                                        wp.normalPosition = new RECT(wt.Left, wt.Top, wt.Left + (int)ActualWidth, wt.Top + (int)ActualHeight);//ActualWidth Heights for panels with non left/top alignment
                                    }
                                    else
                                    {
                                        wp.normalPosition = new RECT(wt.Left, wt.Top, wt.Left + wt.Width, wt.Top + wt.Height); //width, heigth can change (repeated loading, rendering, saving...), so not same as ActualWidth, ActualHeight here
                                    }
                                }
                                else
                                {
                                    wp.normalPosition = new RECT(wt.Left, wt.Top, wt.Left + wt.Width, wt.Top + wt.Height);
                                }

                                wp.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                                wp.flags = 0;
                                wp.showCmd = wt.maximized ? SW_SHOWMAXIMIZED : SW_SHOWNOACTIVATE;
                                var hwnd = new WindowInteropHelper(this).Handle;
                                wp.ClampToScreen();
                                wp.SetWindowPlacement(hwnd, true, _PositionRememberingWindowContentRenderedOnce);
                                // Width and Height are set from the clamped rectangle only when
                                // the setting is explicitly true, and only for sides longer than
                                // 50: 100..900 gives Width 800, while a 40-wide rectangle leaves
                                // Width alone.
                                if (WindowPositionFileRestoresOriginalSizes != null)
                                {
                                    if (WindowPositionFileRestoresOriginalSizes.GetValueOrDefault(true))
                                    {
                                        int width = Math.Abs(wp.normalPosition.Right - wp.normalPosition.Left);
                                        if (width > 50)
                                        {
                                            Width = width;
                                        }
                                        int height = Math.Abs(wp.normalPosition.Bottom - wp.normalPosition.Top);
                                        if (height > 50)
                                        {
                                            Height = height;
                                        }
                                    }
                                }

                                if (wt.maximized)
                                {
                                    WindowState = WindowState.Maximized;
                                }
                                else
                                {
                                    WindowState = WindowState.Normal;
                                }

                                // A saved anchor other than None switches docking on and
                                // re-derives the anchor from the restored position.
                                if (this is DockableWindow)
                                {
                                    var dw = this as DockableWindow;
                                    dw.AnchorPositon = wt.AnchorPosition;
                                    if (wt.AnchorPosition != AnchorPositon.None)
                                    {
                                        dw.DockingAllowed = true;
                                        dw.UpdateAnchorFromWindowPosition(false);
                                    }
                                }

                                RefreshAfterWindowPlacement();
                            }
                            finally
                            {
                                fileReadStream.Dispose();
                            }
                        }
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (Exception e2)
                    {
                        Trace.WriteLine("PositionRememberingWindowLoadError:" + e2);
                        ErrorReporting.AddSessionEvent("PositionRememberingWindowLoadError:" + e2.Message);
                    }
                }
                catch (Exception e3)
                {
                    Trace.WriteLine("PositionRememberingWindowLoadError:" + e3);
                    ErrorReporting.AddSessionEvent("PositionRememberingWindowLoadError:" + e3.Message);
                }
            };

        }
        /// <summary>
        /// Keeps the window horizontally within the span of all screens. Screens are sorted left to
        /// right, then top to bottom. The window width is converted to device pixels with the main
        /// window's scale, and the left edge is adjusted against the leftmost or rightmost working
        /// area. Top is never changed.
        /// </summary>
        private void CheckAndCorrectPositionIfNecessary(ref WindowPositionToken wt)
        {
            try
            {
                if (Screen.AllScreens.Count() > 0)
                {
                    var listOfScreensLeftToRight = Screen.AllScreens.ToList();
                    listOfScreensLeftToRight.Sort((s1, s2) =>
                        {
                            if (s1.Bounds.X < s2.Bounds.X)
                            {
                                return -1;
                            }
                            if (s1.Bounds.X > s2.Bounds.X)
                            {
                                return +1;
                            }
                            if (s1.Bounds.Y < s2.Bounds.Y)
                            {
                                return -1;
                            }
                            if (s1.Bounds.Y > s2.Bounds.Y)
                            {
                                return +1;
                            }
                            return 0;
                        }
                    );

                    // Uses the main window's scale, or 1.0 when there is no main window; this
                    // window's own scale is only recorded in error-reporting metadata and compared
                    // with it.
                    double scalingToMainWindowToSet = 1.0;
                    PresentationSource presentationSource = System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null ? PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) : null;
                    if (presentationSource != null)
                    {
                        scalingToMainWindowToSet = presentationSource.CompositionTarget.TransformToDevice.M11;
                    }
                    try
                    {
                        ErrorReporting.AddMetaData("PRWWpfPixelScaling_MainWindow", scalingToMainWindowToSet.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    }
                    catch { }
                    double scalingToMainWindow = scalingToMainWindowToSet;
                    PresentationSource thisPresentationSource;
                    try
                    {
                        thisPresentationSource = PresentationSource.FromVisual(this);
                        if (thisPresentationSource != null)
                        {
                            scalingToMainWindow = thisPresentationSource.CompositionTarget.TransformToDevice.M11;
                            try
                            {
                                ErrorReporting.AddMetaData("PRWWpfPixelScaling_" + KeywordWindowPosition, scalingToMainWindow.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                            }
                            catch { }
                            if (scalingToMainWindow != scalingToMainWindowToSet)
                            {
                                ErrorReporting.AddMetaData("PRWWpfPixelScalingConsistent_" + KeywordWindowPosition, "DifferentDPIScalingToMainWindow");
                            }
                            else
                            {
                                ErrorReporting.AddMetaData("PRWWpfPixelScalingConsistent_" + KeywordWindowPosition, "Consistent");
                            }
                        }
                    }
                    catch { }

                    // ActualWidth 400 at scale 1.5 is 600 px; with the rightmost working area
                    // ending at 3840, a saved left of 3500 becomes 3240.
                    int widthInDevicePixels = (int)(ActualWidth * scalingToMainWindowToSet);
                    // Only one correction is applied: a left edge before the leftmost screen is
                    // moved onto it, otherwise an overflow past the rightmost screen shifts the
                    // window left.
                    if (wt.Left < listOfScreensLeftToRight[0].WorkingArea.Left)
                    {
                        wt.Left = listOfScreensLeftToRight[0].WorkingArea.Left;
                    }
                    else if (wt.Left + widthInDevicePixels > listOfScreensLeftToRight[listOfScreensLeftToRight.Count - 1].WorkingArea.Right)
                    {
                        wt.Left = listOfScreensLeftToRight[listOfScreensLeftToRight.Count - 1].WorkingArea.Right - widthInDevicePixels;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("PositionRememberingWindowCheckAndCorrectPositionIfNecessaryError:" + e);
                ErrorReporting.AddSessionEvent("PositionRememberingWindowCheckAndCorrectPositionIfNecessaryError:" + e.Message);
            }
        }

        /// <summary>
        /// Lets other code tell whether this window's OnClosing is still running.
        /// </summary>
        private bool _IsClosingEventRunning = false;
        public virtual bool IsClosingEventRunning { get { return _IsClosingEventRunning; } }

        /// <summary>
        /// While VisualTreeConfigurator.DoWPFRedrawEventsActive is set, the close is cancelled
        /// outright and nothing is saved. Otherwise the position is saved before base.OnClosing
        /// raises Closing, so it is written even if a handler then cancels. The finally block still
        /// raises Closing and refocuses the owner if saving throws.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (VisualTreeConfigurator.DoWPFRedrawEventsActive)
            {
                e.Cancel = true;
                return;
            }

            lock (this)
            {
                try
                {
                    _IsClosingEventRunning = true;
                    PositionRememberingWindow_SaveToFile();
                }
                finally
                {
                    base.OnClosing(e);
                    try
                    {
                        if (Owner != null)
                        {
                            Owner.Focus();
                        }
                    }
                    catch (Exception) { }
                    _IsClosingEventRunning = false;
                }
            };
        }

        /// <summary>
        /// Returns true only when the token was serialized; returns false when minimized, without a
        /// keyword, when the directory cannot be created, or on any error.
        /// </summary>
        public virtual bool PositionRememberingWindow_SaveToFile()
        {
            if (PositionRememberingWindowMinimized)
            {
                return false;
            }
            var WindowPositionFile = this.WindowPositionFile;
            if (string.IsNullOrWhiteSpace(WindowPositionFile))
            {
                return false;
            }
            WINDOWPLACEMENT wp;
            wp = new WINDOWPLACEMENT();
            var hwnd = new WindowInteropHelper(this).Handle;
            // The normal position holds the restored bounds, so a maximized window saves its
            // restore size: a normal rectangle of 100,50,900,650 gives Left 100, Top 50, Width 800
            // and Height 600.
            WINDOWPLACEMENT.GetWindowPlacement(hwnd, out wp);
            try
            {
                System.Xml.Serialization.XmlSerializer formatter =
                    ConfigBase.GetXmlSerializer(typeof(WindowPositionToken));

                var directoryInWhichDependentFileShouldBe = Path.GetDirectoryName(WindowPositionFile);
                if (!(Directory.Exists(directoryInWhichDependentFileShouldBe)))
                {
                    try
                    {
                        Directory.CreateDirectory(directoryInWhichDependentFileShouldBe);
                    }
                    catch
                    {
                        return false;
                    }
                }
                // FileMode.Create truncates any existing file.
                FileStream fileWriteStream = new FileStream(WindowPositionFile, FileMode.Create);
                try
                {
                    WindowPositionToken wt;
                    wt = new WindowPositionToken();
                    wt.Left = wp.normalPosition.Left;
                    wt.Top = wp.normalPosition.Top;
                    wt.Width = wp.normalPosition.Right - wt.Left;
                    wt.Height = wp.normalPosition.Bottom - wt.Top;
                    try
                    {
                        // 3 is SW_SHOWMAXIMIZED; WPF's own window state is checked as well.
                        wt.maximized = (wp.showCmd) == 0x00000003 || WindowState == WindowState.Maximized;
                    }
                    catch { }
                    // The anchor is only stored when docking is allowed; otherwise the token keeps
                    // its default.
                    if (this is DockableWindow)
                    {
                        var dw = this as DockableWindow;
                        if (dw.DockingAllowed)
                        {
                            wt.AnchorPosition = dw.AnchorPositon;
                        }
                    }
                    formatter.Serialize(fileWriteStream, wt);
                    return true;
                }
                finally
                {
                    fileWriteStream.Dispose();
                }
            }
            catch { }
            return false;
        }
    }
}
