/*
 * Describes one icon by keyword and image path and lazily turns it into a WinForms Bitmap or a WPF
 * BitmapSource. GetImageStream opens the image from a file or from an embedded resource of the
 * entry assembly, then keeps that one stream for every later read and rewinds it each time. Raster
 * images are decoded directly. XAML images are parsed once by LoadXaml into an element inside a
 * Viewbox and rendered by RenderXamlIcon at the screen DPI, and the WinForms path converts that
 * rendering through PNG. GetImageStream and RenderXamlIcon lock on the instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Runtime;
using System.Collections.Generic;

namespace DentalConfig
{
    /// <summary>
    /// Information class to store information about icons 
    /// </summary>
    [Serializable]
    public class Icon
    {

        /// <summary>
        /// Keyword names the icon for resource lookup and load restrictions. Image is the file
        /// path, and its extension decides between XAML and raster handling.
        /// </summary>
        public string Keyword;
        public string Image;

        /// <summary>
        /// Cached source stream shared by Bitmap, BitmapWPF and LoadXaml; GetImageStream rewinds it
        /// on each use.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public Stream readStream;

        /// <summary>
        /// Parsed XAML element, kept after the first load so RenderXamlIcon can render it again at
        /// other sizes; its parent is a Viewbox.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public System.Windows.FrameworkElement frameworkElement;

        public Icon()
        {
            Keyword = "";
            Image = "";

        }


        /// <summary>
        /// Cached WinForms bitmap, filled only for raster images.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private System.Drawing.Bitmap bmp;


        /// <summary>
        /// Cached WPF image; RenderInSize replaces it.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private BitmapSource bmpWPF;

        /// <summary>
        /// Returns the cached stream rewound to the start, or opens one. Entries in
        /// LoadFromResourceNotFromFile decide the source. A keyword mapped to false uses the
        /// embedded resource. A keyword mapped to true uses the file when it exists and the
        /// resource otherwise. An unlisted keyword opens the file.
        /// </summary>
        private Stream GetImageStream()
        {
            lock (this)
            {
                if (readStream != null)
                {
                    readStream.Seek(0, SeekOrigin.Begin);
                    return readStream;
                }


                Dictionary<string, bool> restrictions = IconProviderImageLoadRestrictions.LoadFromResourceNotFromFile;
                bool restrictionUsedAndHasInfo = restrictions.ContainsKey(Keyword);
                bool shouldLoadFromResource = restrictionUsedAndHasInfo && !restrictions[Keyword];
                if (shouldLoadFromResource || (restrictionUsedAndHasInfo && !File.Exists(Image)))
                {
                    Assembly asm = Assembly.GetEntryAssembly();
                    string name = asm.GetName().Name + "." + Keyword;
                    // The resource name is the entry assembly name, the keyword and ".xaml" or
                    // ".png" taken from the image extension, e.g. keyword "Save" with "save.XAML"
                    // in assembly "App" → "App.Save.xaml". A missing resource yields null, and
                    // Bitmap and BitmapWPF then return null.
                    name += Image.ToLowerInvariant().EndsWith(".xaml") ? ".xaml" : ".png";
                    Stream stream = asm.GetManifestResourceStream(name);
                    readStream = stream;
                }
                else
                {
                    // File.OpenRead throws if the file is missing; the opened stream stays held by
                    // the icon.
                    var fileStream = File.OpenRead(Image);
                    readStream = fileStream;
                }
                return readStream;
            }
        }

        /// <summary>
        /// Tries to load and provide the WinForm icon 
        /// </summary>
        public System.Drawing.Bitmap Bitmap
        {
            get
            {
                // Raster images are decoded once per icon. GDI+ needs the source stream for the
                // bitmap's lifetime, and the cached readStream stays referenced by the icon.
                if (bmp == null)
                {
                    Stream str = GetImageStream();
                    if (str != null)
                    {
                        // XAML icons go through BitmapWPF and a PNG conversion. That result is
                        // returned directly and not stored in bmp, so each read gives a new
                        // Bitmap.
                        if (Image.ToLowerInvariant().EndsWith(".xaml"))
                        {
                            //WinForm doesn't support vector grahpics -> Convert vector pipeline icon to low resolution bitmap
                            var bitmapWPF = BitmapWPF;
                            return bitmapWPF == null ? null : BitmapWPFToBitmap(bitmapWPF);
                        }


                        bmp = new System.Drawing.Bitmap(str);
                    }
                }

                return bmp;
            }
        }

        /// <summary>
        /// The only valid way to convert from BitmapSource to WinForms Bitmap
        /// you cannot use https://msdn.microsoft.com/en-us/library/system.drawing.bitmap.frombitmap%28v=vs.110%29.aspx directly 
        /// because the indexed pixelformat and the memory-lock force indiziesed pixel access,
        /// so better go this way-> converting using bmp in memory
        /// </summary>
        /// <returns></returns>

        public static System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource bitmap)
        {
            // Encodes the WPF image as PNG into memory, decodes it as a GDI+ bitmap and copies
            // that into a second Bitmap. The copy no longer depends on the MemoryStream, which is
            // disposed on return. The caller owns the returned bitmap.
            using (MemoryStream outStream = new System.IO.MemoryStream())
            {
                // no file saving required, use in memory cloning to keep it after MemoryStream gets disposed
                PngBitmapEncoder enc = new PngBitmapEncoder();

                System.Drawing.Bitmap out1 = null;
                System.Drawing.Bitmap out2 = null;

      
                        enc.Frames.Add(BitmapFrame.Create(bitmap));
                        enc.Save(outStream);
                        outStream.Seek(0, SeekOrigin.Begin);
                        out1 = new System.Drawing.Bitmap(outStream);
                        out2 = new System.Drawing.Bitmap(out1);
                        out1.Dispose();
                    
                

                return out2;
            }
        }

        /// <summary>
        /// Replaces the cached WPF image with a rendering at the given size in device-independent
        /// units. A null result clears the cache, so BitmapWPF builds the image again on its next
        /// read.
        /// </summary>
        public void RenderInSize(double width, double height)
        {
            bmpWPF = RenderXamlIcon(width, height);
        }

        public System.Windows.Media.Imaging.BitmapSource BitmapWPF
        {
            get
            {
                if (bmpWPF == null)
                {
                    Stream str = GetImageStream();
                    if (str != null)
                    {
                        // XAML images are rendered at the size declared on their own element.
                        if (Image.ToLowerInvariant().EndsWith(".xaml"))
                        {
                            bmpWPF = RenderXamlIcon();
                        }
                        else
                        {
                            BitmapImage img = new BitmapImage();
                            img.BeginInit();
                            // The image decodes from the shared stream and is frozen, which makes
                            // it read-only and usable from other threads.
                            img.CacheOption = BitmapCacheOption.None;
                            img.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            img.StreamSource = str;
                            img.EndInit();

                            if (img.CanFreeze)
                            {
                                img.Freeze();
                            }

                            bmpWPF = img;
                        }
                    }
                }
                return bmpWPF;
            }
        }

        /// <summary>
        /// Renders an WPF-XAML-Icon to an Bitmapsource ready for Image-Control or WinForm-Bitmap-Conversion
        /// </summary>
        /// <returns></returns>
        public System.Windows.Media.Imaging.BitmapSource RenderXamlIcon(double? width = null, double? height = null)
        {
            // Loads the XAML on first use, lays it out, sizes the parent Viewbox to the target and
            // renders it. Returns null when the element has no explicit Width and Height, or when
            // any step throws.
            lock (this)
            {
                try
                {
                    DateTime t = DateTime.Now;

                    bool shouldLoadXaml = false;

                    if (frameworkElement == null)
                    {
                        shouldLoadXaml = true;
                        if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
                        {
                            Trace.WriteLine("Loading non-cached XAML icon: " + Keyword);
                        }
                        LoadXaml();
                    }

                    if (frameworkElement == null || double.IsNaN(frameworkElement.Width) || double.IsNaN(frameworkElement.Height))
                    {
                        return null;
                    }

                    DateTime rt = DateTime.Now;

                    System.Windows.Size s = new System.Windows.Size(frameworkElement.Width, frameworkElement.Height);

                    // Lays the element out at its declared size before the Viewbox scales it.
                    frameworkElement.Measure(s);
                    frameworkElement.Arrange(new System.Windows.Rect(s));

                    rt = DateTime.Now;

                    double renderDpiX = 0;
                    double renderDpiY = 0;
                    SolverenSystemHelper.GetDPISettings(out renderDpiX, out renderDpiY);
                    double renderResolutionWidth = width == null ? frameworkElement.Width : width.Value;
                    double renderResolutionHeight = height == null ? frameworkElement.Height : height.Value;

                    // The Viewbox comes from LoadXaml. With Stretch.Fill the content is scaled to
                    // exactly the requested width and height, without keeping its aspect ratio.
                    System.Windows.Controls.Viewbox imageParent = frameworkElement.Parent as System.Windows.Controls.Viewbox;


                    imageParent.Width = renderResolutionWidth;
                    imageParent.Height = renderResolutionHeight;
                    imageParent.Stretch = System.Windows.Media.Stretch.Fill;
                    imageParent.InvalidateArrange();
                    imageParent.InvalidateMeasure();
                    imageParent.InvalidateVisual();
                    imageParent.Measure(new System.Windows.Size(renderResolutionWidth, renderResolutionHeight));
                    imageParent.Arrange(new System.Windows.Rect(new System.Windows.Size(renderResolutionWidth, renderResolutionHeight)));

                    // Pixel size follows the screen DPI, e.g. 32 units at 144 DPI → 32 × 144 / 96
                    // = 48 pixels; fractions are cut off.
                    int renderDestResolutionWidth = (int)((renderResolutionWidth * renderDpiX) / 96.0);
                    int renderDestResolutionHeight = (int)((renderResolutionHeight * renderDpiY) / 96.0);

                    rt = DateTime.Now;
                    RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(renderDestResolutionWidth, renderDestResolutionHeight, renderDpiX, renderDpiY, System.Windows.Media.PixelFormats.Pbgra32);
                    renderTargetBitmap.Render(imageParent);



                    // Frozen so the bitmap can be cached and shared across threads.
                    renderTargetBitmap.Freeze();
                    if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
                    {
                        // In these traces t measures the whole call and rt the time since the
                        // render target was created.
                        if (shouldLoadXaml)
                        {
                            Trace.WriteLine("IconProvider: Rendered icon from new XAML: " + Keyword + " time=" + (DateTime.Now - t).TotalMilliseconds + " rt=" + (DateTime.Now - rt).TotalMilliseconds);
                        }
                        else
                        {
                            Trace.WriteLine("IconProvider: Re-Renderered icon from existing XAML: " + Keyword + " time=" + (DateTime.Now - t).TotalMilliseconds + " rt=" + (DateTime.Now - rt).TotalMilliseconds);
                        }
                    }

                    return renderTargetBitmap;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        ///(do not remove from memory as this would cause trouble)
        /// </summary>
        public void LoadXaml()
        {
            // Parses the image stream as XAML into frameworkElement and makes sure that element's
            // parent is a Viewbox, which RenderXamlIcon resizes.
            DateTime t = DateTime.Now;
            if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
            {
                Trace.Write("IconProvider: LoadXaml ... " + Keyword);
            }

            using (MemoryStream memStream = new MemoryStream()) 
            {
                // Reads the whole shared stream into memory and parses the copy from its start.
                GetImageStream().CopyTo(memStream);
                memStream.Seek(0, SeekOrigin.Begin);

                try
                {
                    frameworkElement = System.Windows.Markup.XamlReader.Load(memStream) as System.Windows.FrameworkElement;
                }
                catch (Exception ex)
                {
                    // Parse errors are reported without stopping and replaced by an empty element.
                    // That element has no Width or Height, so RenderXamlIcon returns null for it.
                    ErrorReporting.HandleException(new Exception("Error loading Xaml Keyword=" + Keyword, ex), false);
                    frameworkElement = new System.Windows.FrameworkElement();
                }
            }

            // For a Viewbox root, its child becomes the element and stays parented by that
            // Viewbox. Any other root is placed into a new Viewbox.
            if (frameworkElement is System.Windows.Controls.Viewbox)
            {
                frameworkElement = ((System.Windows.Controls.Viewbox)(frameworkElement)).Child as System.Windows.FrameworkElement;
            }
            else
            {
                //create viewbox so that only child works
                System.Windows.Controls.Viewbox vb = new System.Windows.Controls.Viewbox();
                vb.Child = frameworkElement;
            }

            if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
            {
                Trace.WriteLine(" ... time=" + (DateTime.Now - t).TotalMilliseconds);
            }
        }
    }
}
