/*
 * Shows a splash image in a native layered popup window, created and painted with Win32 calls
 * rather than a WPF window. Show picks the image: when an educational licence is set, the
 * educational variant is tried first, then the regular one. Each is looked for as a XAML or image
 * file in the application's icons folder, then as an embedded resource. Show then registers a
 * window class, creates the window centred on a chosen monitor or over a given WPF window, and
 * paints it with UpdateLayeredWindow. Close(TimeSpan) runs on the dispatcher captured by Show and
 * starts a timer that lowers the window's constant alpha until a deadline, then destroys the
 * window and unregisters the class. The window handle, blend settings, timer and dispatcher are
 * instance state shared by these steps.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace DentalConfig {
  using ExtensionMethods;

  public class SolverenSplashScreen {
    #region native code
    private const uint GMEM_MOVEABLE = 0X0002;
    private const int SM_CXSCREEN = 0;
    const int SM_CYSCREEN = 1;
    const int CS_HREDRAW = 0x0001;
    const int CS_VREDRAW = 0x0002;
    /// <summary>
    /// Passed to CreateWindowEx as an extended style in Show; the value 8 is the Win32 topmost
    /// extended style.
    /// </summary>
    const uint CS_TOPMOST = 8;
    const uint WS_EX_LAYERED = 0x00080000;
    const uint WS_EX_TOOLWINDOW = 0x00000080;
    const uint WS_EX_PALETTEWINDOW = WS_EX_TOOLWINDOW | 0x00000100;
    const uint WS_POPUP = 0x80000000;
    const uint WS_VISIBLE = 0x10000000;
    const int BI_RGB = 0;
    static readonly IntPtr IDC_ARROW = new IntPtr(32512);
    /// <summary>
    /// Registered in Show and unregistered in DestroyResources; while it is still registered, a
    /// second registration fails and Show creates no window.
    /// </summary>
    const string SplashScreenClassName = "WpfSplashScreen";

    private enum Bool {
      False = 0,
      True = 1
    }

    private enum DibColorTableType {
      DIB_RGB_COLORS = 0,
      DIB_PAL_COLORS = 1
    }

    [DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadBitmapW")]
    private static extern IntPtr LoadBitmap(IntPtr hInstance, IntPtr lpBitmapName);

    [DllImport("Gdi32.dll", EntryPoint = "DeleteObject")]
    extern static Boolean DeleteObject(IntPtr hObject);

    [DllImport("Gdi32.dll", EntryPoint = "CreatePatternBrush")]
    extern static IntPtr CreatePatternBrush(IntPtr hbmp);

    [DllImport("gdi32", EntryPoint = "CreateDIBPatternBrush")]
    extern static IntPtr CreateDIBPatternBrush(IntPtr hPackedDIB, int wUsage);

    [DllImport("Gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetObjectW")]
    private static extern int GetBitmapInformation(
        IntPtr hgdiobj,
        int cbBuffer,
        ref BITMAP lpvObject);

    [DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateWindowExW")]
    private static extern IntPtr CreateWindowEx(
        uint dwExStyle,
        string lpClassName,
        string lpWindowName,
        uint dwStyle,
        int x, int y,
        int nWidth, int nHeight,
        IntPtr hWndParent,
        IntPtr hMenu,
        IntPtr hInstance,
        IntPtr lpParam);

    /// <summary>
    /// Holds the layered-window and device-context calls used by SetBackgroundBitmap and the fade
    /// timer tick.
    /// </summary>
    private class Win32 {
      public const int ULW_ALPHA = 0x02;
      public const byte AC_SRC_OVER = 0x00;
      public const byte AC_SRC_ALPHA = 0x01;

      /// <summary>
      /// Declared as a class so callers can pass null for a size argument; the fade tick does this
      /// to keep the window's current size.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public class Size {
        public int cx;
        public int cy;

        public Size() { }

        public Size(int cx, int cy) {
          this.cx = cx;
          this.cy = cy;
        }
      }
      /// <summary>
      /// A class for the same reason as Size: a null point keeps the window's current position
      /// during fading.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public class Point {
        public int x;
        public int y;

        public Point() { }

        public Point(int x, int y) {
          this.x = x;
          this.y = y;
        }
      }

      public enum Bool {
        False = 0,
        True = 1
      }

      /// <summary>
      /// SourceConstantAlpha scales the whole window's opacity, and AC_SRC_ALPHA makes the bitmap's
      /// per-pixel alpha apply as well.
      /// </summary>
      public struct BLENDFUNCTION {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
      }

      [DllImport("user32.dll")]
      public static extern Bool UpdateLayeredWindow(IntPtr handle, IntPtr hdcDst, Point pptDst, Size psize, IntPtr hdcSrc, Point pprSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);
      [DllImport("user32.dll")]
      public static extern IntPtr GetDC(IntPtr handle);
      [DllImport("user32.dll", ExactSpelling = true)]
      public static extern int ReleaseDC(IntPtr handle, IntPtr hDC);
      [DllImport("gdi32.dll")]
      public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
      [DllImport("gdi32.dll")]
      public static extern Bool DeleteDC(IntPtr hdc);
      [DllImport("gdi32.dll")]
      public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
      [DllImport("gdi32.dll")]
      public static extern Bool DeleteObject(IntPtr hObject);
    }

    [DllImport("User32.dll", EntryPoint = "DestroyWindow")]
    private static extern bool DestroyWindow(IntPtr hWnd);

    /// <summary>
    /// Matches ShowCallback and CloseInternal so they can be queued on or invoked through the
    /// Dispatcher with one argument.
    /// </summary>
    private delegate object DispatcherOperationCallback(object arg);

    private delegate IntPtr WindowProc(
      IntPtr hWnd,
      uint Msg,
      UIntPtr wParam,
      IntPtr lParam);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct BITMAP {
      public int bmType;
      public int bmWidth;
      public int bmHeight;
      public int bmWidthBytes;
      public short bmPlanes;
      public short bmBitsPixel;
      public IntPtr bmBits;
    }

    [DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegisterClassExW")]
    private static extern short RegisterClassEx(
        [In] WNDCLASSEX lpWndClass);

    [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool UnregisterClass(
        [MarshalAs(UnmanagedType.LPTStr)] string atomString,
        IntPtr hInstance);

    /// <summary>
    /// A class, so it is marshalled by reference as RegisterClassEx expects; cbSize is filled in
    /// from the managed layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class WNDCLASSEX {
      [MarshalAs(UnmanagedType.U4)]
      public int cbSize = Marshal.SizeOf(typeof(WNDCLASSEX));
      [MarshalAs(UnmanagedType.U4)]
      public int style;
      [MarshalAs(UnmanagedType.FunctionPtr)]
      public WindowProc lpfnWndProc;
      [MarshalAs(UnmanagedType.I4)]
      public int cbClsExtra;
      [MarshalAs(UnmanagedType.I4)]
      public int cbWndExtra;
      public IntPtr hInstance;
      public IntPtr hIcon;
      public IntPtr hCursor;
      public IntPtr hbrBackground;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszMenuName;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszClassName;
      public IntPtr hSmIcon;
    }

    /// <summary>
    /// Kept in a static field so the delegate whose function pointer is stored in the native window
    /// class is not garbage-collected while windows of that class exist.
    /// </summary>
    private static readonly WindowProc _splashWndProc = new WindowProc(DefWindowProc);

    [DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "DefWindowProcW")]
    private static extern IntPtr DefWindowProc(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

    [DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadCursorW")]
    private static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

    [DllImport("User32.dll", EntryPoint = "GetSystemMetrics")]
    private static extern int GetSystemMetrics(int nIndex);

    [DllImport("Kernel32.dll", EntryPoint = "Sleep")]
    private static extern void Sleep(int nIndex);

    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    private static extern IntPtr CopyMemory(IntPtr destination, IntPtr source, uint length);

    [DllImport("kernel32.dll", EntryPoint = "FindResource")]
    private static extern IntPtr FindResource(IntPtr hModule, int lpName, int lpType);

    [DllImport("kernel32.dll", EntryPoint = "FindResource")]
    private static extern IntPtr FindResource(IntPtr hModule, int lpName, string lpType);

    [DllImport("kernel32.dll", EntryPoint = "FindResource")]
    private static extern IntPtr FindResource(IntPtr hModule, string lpName, string lpType);

    [DllImport("kernel32.dll", EntryPoint = "GlobalAlloc")]
    private static extern IntPtr GlobalAlloc(uint uFlags, uint dwBytes);

    [DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
    private static extern IntPtr GlobalFree(IntPtr hMem);

    [DllImport("kernel32.dll", EntryPoint = "GlobalLock")]
    private static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
    private static extern IntPtr GlobalUnlock(IntPtr hMem);

    [DllImport("kernel32", EntryPoint = "ZeroMemory")]
    private static extern void ZeroMemory(IntPtr pointer, int size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr LoadResource(
        IntPtr hModule,
        IntPtr hResInfo);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LockResource(
        IntPtr hResData);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint SizeofResource(
        IntPtr hModule,
        IntPtr hResInfo);

    [DllImport("ole32.dll")]
    private static extern Int32 CreateStreamOnHGlobal(
        IntPtr hGlobal,
        bool fDeleteOnRelease,
        out System.Runtime.InteropServices.ComTypes.IStream ppstm);

    [DllImport("Gdi32.dll", EntryPoint = "GetStockObject")]
    private static extern IntPtr GetStockObject(int fnObject);
    #endregion // native code

#region fields

    Assembly _resourceAssembly;
    string _resourceName;
    /// <summary>
    /// Set to full opacity in SetBackgroundBitmap and then lowered on each fade tick.
    /// </summary>
    Win32.BLENDFUNCTION _blendFunc;
    /// <summary>
    /// Captured only after Show creates the window; when it is null, Close(TimeSpan) closes at once
    /// without fading.
    /// </summary>
    Dispatcher _dispatcher;
    /// <summary>
    /// Non-null only while a fade is running; CloseInternal uses it to ignore repeated fade
    /// requests.
    /// </summary>
    DispatcherTimer _dt;
    TimeSpan _fadeoutDuration;
    /// <summary>
    /// UTC deadline of the fade; the tick derives the remaining opacity from it.
    /// </summary>
    DateTime _fadeoutEnd;
    private readonly bool IsEducationalLicense = false;

    #endregion //fields


    /// <summary>
    /// Looks up resources in the process entry assembly.
    /// </summary>
    public SolverenSplashScreen(string resourceName, bool IsEducationalLicense = false) : this(Assembly.GetEntryAssembly(), resourceName, IsEducationalLicense) { }
    public SolverenSplashScreen(Assembly resourceAssembly, string resourceName, bool isEducationalLicense = false) {
      _resourceAssembly = resourceAssembly;
      _resourceName = resourceName;
      IsEducationalLicense = isEducationalLicense;
    }

    String _WindowPositionFileKeyword = null;
    /// <summary>
    /// An explicitly set value wins; otherwise the keyword comes from the resource assembly name,
    /// with two assembly names mapped to fixed keywords and every other name giving "MainWindow".
    /// </summary>
    public String WindowPositionFileKeyword {
      get {
        if (_WindowPositionFileKeyword != null) return _WindowPositionFileKeyword;
        var name = _resourceAssembly.GetName().Name;
        if (string.Equals(name, "DentalDB", StringComparison.InvariantCultureIgnoreCase)) {
          return "DentalDBMain";
        } else if (string.Equals(name, "SolverenViewer3D", StringComparison.InvariantCultureIgnoreCase)) {
          return "viewer3d";
        } else {
          return "MainWindow";
        }
      }

      set {
        _WindowPositionFileKeyword = value;
      }
    }

    string _WindowPositionFile = null;
    /// <summary>
    /// An explicit path wins; otherwise builds the roaming AppData path "&lt;settings
    /// dir&gt;\windowSettings\windowposition-&lt;keyword&gt;.xml". An empty keyword yields "",
    /// which makes GetActualScreenPosAndSize skip the file.
    /// </summary>
    public string WindowPositionFileFullPath {
      set
      {
        _WindowPositionFile = value;
      }
      get
      {
        if (_WindowPositionFile == null)
        {
          var type = WindowPositionFileKeyword;
          if (type == "") return "";
          return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ApplicationSettingsProviderBase.UserSettingsStorageDirName +  @"\windowSettings\windowposition-" + type + ".xml";
        } else {
          return _WindowPositionFile;
        }
      }
    }
    /// <summary>
    /// Shows the window without the topmost style.
    /// </summary>
    public void Show(bool autoClose) {
      Show(autoClose, false);
    }

    /// <summary>
    /// When this window is shown and has a layout, Show centres the splash over it and makes it the
    /// owner of the splash.
    /// </summary>
    public Window PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed = null;
    /// <summary>
    /// Returns the top-left corner of the monitor to centre on, and overwrites the ref width and
    /// height with that monitor's size. It uses the live window's left edge and width, or else the
    /// last Left and Width elements in the saved XML. If neither is available it returns (0,0) and
    /// leaves the caller's primary-screen metrics unchanged.
    /// </summary>
    private System.Drawing.Point GetActualScreenPosAndSize(ref int screenWidth, ref int screenHeight) {
      double left = double.NaN;
      double width = double.NaN;
      var w = this.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed;
      if (w != null) {
        var source1 = PresentationSource.FromVisual(w);
        if (source1 != null && !double.IsNaN(w.Left) && !double.IsNaN(w.Top) && w.ActualWidth > 0) {
          left = w.ActualLeft();
          width = w.ActualWidth;
        }
      }
      if (double.IsNaN(left)) {
        var filename = this.WindowPositionFileFullPath;
        if (string.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename)) {
          return new System.Drawing.Point(0, 0);
        }

        XmlReader reader = XmlReader.Create(filename);
        // Scans the whole document; if Left or Width occurs more than once, the last value read
        // wins.
        while (reader.Read()) {
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "Left") {
            left = reader.ReadElementContentAsDouble();
          } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Width") {
            width = reader.ReadElementContentAsDouble();
          }
        }
      }
      if (!double.IsNaN(left) && !double.IsNaN(width)) {
        var screen = GetScreenToShowOn(left);
        // Switches to the screen under the right edge when less than half the window lies on the
        // first screen. Example: left 1800, width 400, screen right 1920; 2200 >= 1920 and 120 <
        // 200, so the screen containing 2200 is used.
        if (left + width >= screen.Bounds.Right && screen.Bounds.Right - left < width / 2) {
          screen = GetScreenToShowOn(left + width); //alternative screen
        }
        screenWidth = screen.Bounds.Width;
        screenHeight = screen.Bounds.Height;
        return new System.Drawing.Point(screen.Bounds.Left, screen.Bounds.Top);
      }
      return new System.Drawing.Point(0, 0);
    }

    /// <summary>
    /// Returns the first screen whose horizontal span contains leftCorner. Otherwise it returns the
    /// leftmost screen if leftCorner lies at or left of it, or else the primary screen. Example:
    /// screens at X=-1920 and X=0, each 1920 wide. A leftCorner of -2500 matches neither, so the
    /// screen at -1920 is chosen; a leftCorner of 5000 gives the primary screen.
    /// </summary>
    private System.Windows.Forms.Screen GetScreenToShowOn(double leftCorner) {
      var leftmostscreen = System.Windows.Forms.Screen.PrimaryScreen; //Ecran cel mai din stanga
      foreach (var scr in System.Windows.Forms.Screen.AllScreens) {
        if (leftmostscreen.Bounds.X > scr.Bounds.X)
          leftmostscreen = scr;
        if (scr.Bounds.X <= leftCorner && scr.Bounds.X + scr.Bounds.Width > leftCorner) { //Mandatory sa fie in tot ecranul sa nu fie intre doua.
          return scr;
        }
      }
      if (leftCorner <= leftmostscreen.Bounds.X) return leftmostscreen;
      return System.Windows.Forms.Screen.PrimaryScreen;
    }

    /// <summary>
    /// Renders the XAML at a suggested third of the primary screen size, so 1920x1080 suggests
    /// 640x360, and converts the result to a GDI+ bitmap.
    /// </summary>
    static private System.Drawing.Bitmap LoadXamlSplash(string bitmapXaml) {
      var screenWidth = GetSystemMetrics(SM_CXSCREEN);
      var screenHeight = GetSystemMetrics(SM_CYSCREEN);
      var icon = IconProvider.LoadIconByFileName(bitmapXaml, forceReload: false, suggestedIconWidth: screenWidth / 3, suggestedIconheight: screenHeight / 3);
      var ib = DentalConfig.IconProvider.BitmapWPFToBitmap(icon);

      return ib;
    }
    public void Show(bool autoClose, bool topMost) {
      try {
        System.Drawing.Bitmap bm = null;
        bool isEducationalLoaded = false;
        bool? isEducationalValid = null;

        //first try to load the educational version, if that fails load the regular splash.jpg
        //if we fail we kill welnodor.
        for (var i = IsEducationalLicense ? 1 : 0; i >= 0; i--) {
          try {
            String resourceName = this._resourceName;
            // Example: "splash.jpg" becomes "splash_educational.jpg"; names already containing
            // "edu" are used as they are. Any directory part of the name is dropped.
            if (i == 1 && !resourceName.Contains("edu")) {
              resourceName = System.IO.Path.GetFileNameWithoutExtension(resourceName) + "_educational" + System.IO.Path.GetExtension(resourceName);
            }
            // A file in the icons folder takes priority over an embedded resource of the same
            // name.
            var resouceFilename = ConfigBase.ApplicationSettings.AppDir + @"\icons\" + resourceName;

            if (System.IO.File.Exists(resouceFilename)) {
              // The educational file has to pass the signature check against the embedded public
              // key; if the check fails or throws, a message box is shown and Environment.Exit
              // ends the process.
              if (i == 1) {
                //check the validity of the file first to avoid that this can be replaced
                string educationalSplashPublicKey = @"<RSAKeyValue><Modulus>zqcJsiy/N7WEfpgPudNbVLw/91zAebcWMdrSQOg+ukmEFxBrWDyRD4pQvWmE6394kRZ4z0yX8ss/LpOKLXeTYctgIHO1qdUbI/PlNul4O4h6T4T4MF33a8pkS8dnfOvtlsmZCB9vIIsvMs+bvcMvXcJ10d1RHa7P5LlHZrUxT2U=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                try {
                  if (Utils.DigitalSignature.CheckDigitalSignatureOfFile(resouceFilename, educationalSplashPublicKey) != true) {
                    throw new Exception("CheckDigitalSignatureOfFile failed");
                  }
                  isEducationalValid = false;
                } catch (Exception ex) {
                  isEducationalValid = true;
                  System.Windows.Forms.MessageBox.Show("Educational Splash Screen is not correctly digitally signed:" + resouceFilename + " msg=" + ex.Message);
                  Environment.Exit(-834343);
                  throw;
                }
              }
              try {
                // A .xaml file with the same base name is preferred over the image file itself.
                var xamlFile = System.IO.Path.ChangeExtension(resouceFilename, ".xaml");

                if (System.IO.File.Exists(xamlFile)) {
                  bm = LoadXamlSplash(xamlFile);
                } else {
                  bm = new System.Drawing.Bitmap(resouceFilename);
                }
              } catch (Exception) {
                // A failed educational load falls through to the resource lookup; a failed regular
                // load propagates to the loop's catch.
                if (i == 1) {
                  bm = null; //load alternative
                } else {
                  throw;
                }
              }
            }
            if (bm == null) {
              // First tries the manifest name "<AssemblyName>.<resourceName>", then asks a
              // ResourceManager for each ".resources" set, ignoring case, and stops at the first
              // stream found.
              var stream = this._resourceAssembly.GetManifestResourceStream(_resourceAssembly.GetName().Name + "." + resourceName);
              if (stream == null) {
                var names = this._resourceAssembly.GetManifestResourceNames();
                foreach (var name in names) {
                  if (name.Contains(".resources")) {
                    var rm = new global::System.Resources.ResourceManager(name.Replace(".resources", ""), _resourceAssembly);
                    rm.IgnoreCase = true;
                    stream = rm.GetStream(resourceName);
                    if (stream != null) {
                      break;
                    }
                  }
                }
              }
              // A missing educational resource moves on to the regular image rather than failing.
              if (stream == null && i == 1) {
                continue;
              }
              // The assert only fires in debug builds; in release builds a null stream makes the
              // Bitmap constructor throw, which reaches the outer catch and Close.
              Debug.Assert(stream != null, "Could not locate splash.jpg!");
              bm = new System.Drawing.Bitmap(stream);
            }
            if (bm != null) {
              if (i == 1) isEducationalLoaded = true;
              break; // if we loaded the bitmap, break out of the educational loop
            }
          } catch {
            if (i == 1 && isEducationalValid != true) {
              continue; //in case the splace screen was corrupt or defective we need to load a alternative image
            } else {
              throw;
            }
          }
        }
        int bitmapWidth = bm.Width;
        int bitmapHeight = bm.Height;

        // Empty or 1x1 images show no window at all.
        if (bitmapWidth == 0 || bitmapHeight == 0 || (bitmapWidth <= 1 && bitmapHeight <= 1)) {
          return;
        }

        IntPtr hInstance = Marshal.GetHINSTANCE(typeof(SolverenSplashScreen).Module);

        // Draws a grey label when the licence is educational but the regular image was loaded. The
        // text goes in a 100x100 box at the top-right corner: width 600 gives x 500, and width 60
        // clamps x to 0. Drawing failures are swallowed.
        if (IsEducationalLicense && !isEducationalLoaded && !_resourceName.ToLowerInvariant().Contains("educational")) {
          try {
            var r = new System.Drawing.RectangleF(Math.Max(0f, bitmapWidth - 100f), 0, 100f, 100);

            var g = System.Drawing.Graphics.FromImage(bm);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            var font = new System.Drawing.Font("Verdana", 10);
            {
              g.DrawString("Educational License powered by welnodor GmbH", font, System.Drawing.Brushes.Gray, r);
            }
            g.Flush();
          } catch {
            //Turns out this can cause crashes some times, for example when the screen height is to low
          }
        }
        var wndClassEx = new WNDCLASSEX();
        wndClassEx.lpfnWndProc = _splashWndProc;
        wndClassEx.cbClsExtra = 0;
        wndClassEx.cbWndExtra = 0;
        wndClassEx.hInstance = hInstance;
        wndClassEx.hCursor = IntPtr.Zero;
        wndClassEx.lpszClassName = SplashScreenClassName;
        wndClassEx.lpszMenuName = string.Empty;
        // RegisterClassEx returns 0 on failure, for example while a previous splash still holds
        // the class. In that case no window is created and _dispatcher stays unchanged.
        if (RegisterClassEx(wndClassEx) != (0)) {
          var screenWidth = GetSystemMetrics(SM_CXSCREEN);
          var screenHeight = GetSystemMetrics(SM_CYSCREEN);


          var coods = GetActualScreenPosAndSize(ref screenWidth, ref screenHeight);

          // Centres on the chosen monitor. Example: monitor at (1920,0), sized 1920x1080, with a
          // 640x360 bitmap gives x = 1920 + 640 = 2560 and y = 360.
          int x = coods.X + ((screenWidth - bitmapWidth) / 2);
          int y = coods.Y + ((screenHeight - bitmapHeight) / 2);

          IntPtr owner = IntPtr.Zero;
          var a = this.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed;
          // A laid-out owner window overrides monitor centring: the splash is centred over it and
          // owned by it, which keeps it above that window.
          if (a != null) {
            var source1 = PresentationSource.FromVisual(a);
            if (source1 != null && !double.IsNaN(a.Left) && !double.IsNaN(a.Top) && a.ActualWidth > 0 && a.ActualHeight > 0) {
              owner = new WindowInteropHelper(a).Handle;
              x = (int)(this.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed.ActualLeft() + this.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed.ActualWidth / 2.0 - bitmapWidth / 2);
              y = (int)(this.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed.ActualTop() + this.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed.ActualHeight / 2.0 - bitmapHeight / 2);
            }
          }
          // Layered, so UpdateLayeredWindow controls its pixels and opacity; as a tool window it
          // gets no taskbar button.
          _splashScreenHwnd = CreateWindowEx(WS_EX_LAYERED | (topMost ? CS_TOPMOST : 0) | WS_EX_TOOLWINDOW,
            SplashScreenClassName,
            string.Empty,
            WS_POPUP | WS_VISIBLE,
            x,
            y,
            bitmapWidth,
            bitmapHeight,
            owner,
            IntPtr.Zero,
            hInstance,
            IntPtr.Zero);
          // Has to follow CreateWindowEx because painting needs the new handle; the window shows
          // no content until this call.
          SetBackgroundBitmap(x, y, bm);
          if (autoClose) {
            // Queued at Loaded priority, so the fade starts only after pending higher-priority
            // work on this dispatcher has run.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new DispatcherOperationCallback(ShowCallback), this);
          }
          // Recorded so that Close(TimeSpan) can reach this thread from any other thread.
          _dispatcher = Dispatcher.CurrentDispatcher;
        }
      } catch {
        // Any failure while loading or creating the window releases whatever was already created.
        Close();
      }
    }

    /// <summary>
    /// Runs CloseInternal on the Show thread, directly or through a synchronous Invoke. The result
    /// is compared by reference with the shared TrueBox, so if Show never captured a dispatcher the
    /// window is closed at once.
    /// </summary>
    public void Close(TimeSpan fadeoutDuration) {
      object retVal = null;
      if (_dispatcher != null) {
        if (_dispatcher.CheckAccess()) {
          retVal = CloseInternal(fadeoutDuration);
        } else {
          retVal = _dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(CloseInternal), fadeoutDuration);
        }
      }
      if (retVal != BooleanBoxes.TrueBox) {
        Close();
      }
    }


    /// <summary>
    /// A zero or negative duration closes at once, and a fade already running is left alone. If
    /// SetActiveWindow returns zero, the window also closes at once. Otherwise a timer starts that
    /// fades the window until the deadline.
    /// </summary>
    private object CloseInternal(object fadeOutArg) {
      var fadeOut = (TimeSpan)fadeOutArg;
      if (fadeOut <= TimeSpan.Zero) {
        Close();
        return BooleanBoxes.TrueBox;
      }

      if (_dt != null) {
        return BooleanBoxes.TrueBox;
      }

      IntPtr hwndPrevActive = SetActiveWindow(new HandleRef(null, _splashScreenHwnd));
      if (hwndPrevActive == IntPtr.Zero) {
        Close();
        return BooleanBoxes.TrueBox;
      }
      _dt = new DispatcherTimer();
      // Ticks about every 30 ms, so the 0.3 s auto-close fade gets roughly ten opacity steps.
      _dt.Interval = TimeSpan.FromMilliseconds(30);
      _fadeoutDuration = fadeOut;
      _fadeoutEnd = DateTime.UtcNow + _fadeoutDuration;
      _dt.Tick += dispatcherTimer_Tick;
      _dt.Start();
      return BooleanBoxes.TrueBox;
    }

    /// <summary>
    /// Opacity follows the remaining fraction of the fade: with 300 ms total and 120 ms left, the
    /// ratio is 0.4 and alpha is 102. The null arguments keep the window's position, size and
    /// content, so only the alpha changes.
    /// </summary>
    void dispatcherTimer_Tick(object unused, EventArgs args) {
      var now = DateTime.UtcNow;
      if (now >= _fadeoutEnd) {
        Close();
        return;
      }
      double ratio = (_fadeoutEnd - now).TotalMilliseconds / (_fadeoutDuration.TotalMilliseconds);
      _blendFunc.SourceConstantAlpha = (byte)((double)(255) * ratio);
      Win32.UpdateLayeredWindow(_splashScreenHwnd, IntPtr.Zero, null, null, IntPtr.Zero, null, 0, ref _blendFunc, Win32.ULW_ALPHA);
    }
    public void Close() {
      DestroyResources();
    }

    /// <summary>
    /// Stops the timer first so that no tick uses the destroyed handle. It then destroys the window
    /// and unregisters the class, so a later Show can register it again. It also clears the
    /// assembly reference.
    /// </summary>
    private void DestroyResources() {
      if (_dt != null) {
        _dt.Stop();
        _dt = null;
      }


      DestroyWindow(_splashScreenHwnd);
      _splashScreenHwnd = IntPtr.Zero;
      _resourceAssembly = null;
      UnregisterClass(SplashScreenClassName, Marshal.GetHINSTANCE(typeof(SolverenSplashScreen).Module));
    }

    /// <summary>
    /// Static because the instance arrives through the Dispatcher argument; it starts a 0.3-second
    /// fade.
    /// </summary>
    static object ShowCallback(object arg) {
      // Force 'this' to the correct type.
      SolverenSplashScreen splashScreen = (SolverenSplashScreen)arg;
      splashScreen.Close(TimeSpan.FromSeconds(0.3));
      return null;
    }

    private IntPtr _splashScreenHwnd;
    [DllImport("User32.dll", EntryPoint = "SetActiveWindow", SetLastError = true)]
    private static extern IntPtr SetActiveWindow(HandleRef hWnd);

    /// <summary>
    /// Converts the GDI+ bitmap to an HBITMAP whose background is fully transparent and selects it
    /// into a memory DC compatible with the screen. UpdateLayeredWindow then copies it to the
    /// window at the given position and bitmap size. The finally block restores the previous
    /// selection, deletes the HBITMAP and both DCs, and releases the screen DC.
    /// </summary>
    private void SetBackgroundBitmap(int Left, int Top, System.Drawing.Bitmap bitmap) {
      IntPtr oldBits = IntPtr.Zero;
      IntPtr hBitmap = IntPtr.Zero;
      var screenDC = Win32.GetDC(IntPtr.Zero);
      var hBitmapDC = Win32.CreateCompatibleDC(screenDC);
      try {
        hBitmap = bitmap.GetHbitmap(System.Drawing.Color.FromArgb(0));
        oldBits = Win32.SelectObject(hBitmapDC, hBitmap);

        Win32.Size size = new Win32.Size(bitmap.Width, bitmap.Height);
        Win32.Point pointSource = new Win32.Point(0, 0);
        Win32.Point topPos = new Win32.Point(Left, Top);

        _blendFunc.BlendOp = Win32.AC_SRC_OVER;
        _blendFunc.BlendFlags = 0;
        // Full opacity is the starting value that the fade tick scales down from.
        _blendFunc.SourceConstantAlpha = 255;
        _blendFunc.AlphaFormat = Win32.AC_SRC_ALPHA;

        Win32.UpdateLayeredWindow(_splashScreenHwnd, screenDC, topPos, size, hBitmapDC, pointSource, 0, ref _blendFunc, Win32.ULW_ALPHA);
      } catch (Exception e) {
        throw e;
      } finally {
        Win32.ReleaseDC(IntPtr.Zero, screenDC);
        if (hBitmap != IntPtr.Zero) {
          Win32.SelectObject(hBitmapDC, oldBits);
          Win32.DeleteObject(hBitmap);
        }
        Win32.DeleteDC(hBitmapDC);
      }
    }


    /// <summary>
    /// CloseInternal returns TrueBox and Close(TimeSpan) compares against it by reference, so only
    /// this shared boxed instance counts as handled.
    /// </summary>
    private static class BooleanBoxes {
      public static object TrueBox = true;
      public static object FalseBox = false;
      public static object Box(bool value) {
        return value ? TrueBox : FalseBox;
      }
    }

    internal struct BITMAPINFOHEADER {
      internal uint biSize;
      internal Int32 biWidth;
      internal Int32 biHeight;
      internal UInt16 biPlanes;
      internal UInt16 biBitCount;
      internal uint biCompression;
      internal uint biSizeImage;
      internal Int32 biXPelsPerMeter;
      internal Int32 biYPelsPerMeter;
      internal uint biClrUsed;
      internal uint biClrImportant;
    }
  }
}
