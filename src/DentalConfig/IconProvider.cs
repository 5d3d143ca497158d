/*
 * Maps icon keywords to WPF and GDI+ bitmaps. The first lookup builds, under a lock, a
 * case-insensitive index from the icons folder and from entry-assembly resources, and it may
 * preload every bitmap. Later lookups try the exact key first, then the keyword part of a sized
 * key. Sized renderings of XAML icons are cached per provider, while LoadIconByFileName keeps a
 * static cache shared by all providers. The indexer traces failures and returns null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DentalConfig
{
    /// <summary>
    /// Which icons come from the entry assembly's resources instead of the icons folder.
    /// Key absent: file only; false: embedded resource only; true: the file, or the resource when the file is missing.
    /// </summary>
    public static class IconProviderImageLoadRestrictions
    {
        /// <summary>
        /// Only the keys are read while an index is built, and a key gets a resource lookup only
        /// when no file in the icons folder supplied it.
        /// </summary>
        public static Dictionary<string, bool> LoadFromResourceNotFromFile = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Keyword to icon lookup over the files in "AppDir\icons" (".xaml" wins over ".png");
    /// a key "keyword_WxH" renders a ".xaml" icon in that size.
    /// </summary>
    public class IconProvider
    {
        private readonly object _lock = new object();
        private Dictionary<string, Icon> _icons;
        private readonly Dictionary<string, BitmapSource> _sizedIcons = new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _reportedUnknownKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, BitmapSource> _iconsByFileName = new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);

        public IconProvider()
        {
        }

        /// <summary>
        /// The index is built on first access and never rebuilt, so files added to the icons folder
        /// later are not seen by this instance.
        /// </summary>
        private Dictionary<string, Icon> Icons
        {
            get
            {
                lock (_lock)
                {
                    if (_icons == null)
                    {
                        _icons = BuildIndex();
                        // Preloading runs inside the lock, so when it is synchronous the first
                        // lookup waits for every bitmap to load.
                        PreloadIfRequested();
                    }
                    return _icons;
                }
            }
        }

        private static Dictionary<string, Icon> BuildIndex()
        {
            var icons = new Dictionary<string, Icon>(StringComparer.OrdinalIgnoreCase);
            List<string> extensions = ConfigBase.ApplicationSettings.ResourceImageExtensions;
            string dir = ConfigBase.ApplicationSettings.AppDir + @"\icons";
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    // Path.GetExtension keeps the dot, so the extensions setting is matched
                    // against lower-case values like ".png".
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (!extensions.Contains(ext))
                    {
                        continue;
                    }
                    string keyword = Path.GetFileNameWithoutExtension(file);
                    Icon existing;
                    // A .xaml entry, once in, is never replaced, while a .png gives way to a later
                    // file with the same keyword. So tooth.png and tooth.xaml leave the .xaml in
                    // either order.
                    if (icons.TryGetValue(keyword, out existing) && existing.Image.ToLowerInvariant().EndsWith(".xaml"))
                    {
                        continue;
                    }
                    icons[keyword] = new Icon { Keyword = keyword, Image = file };
                }
            }
            Assembly asm = Assembly.GetEntryAssembly();
            foreach (string keyword in IconProviderImageLoadRestrictions.LoadFromResourceNotFromFile.Keys)
            {
                // A keyword found on disk keeps its file, and without an entry assembly no
                // resources are looked at.
                if (icons.ContainsKey(keyword) || asm == null)
                {
                    continue;
                }
                foreach (string ext in new[] { ".xaml", ".png" })
                {
                    // Resource names take the form AssemblyName.keyword.ext, with .xaml tried
                    // before .png. Image then holds only the keyword plus extension, not a path.
                    if (asm.GetManifestResourceInfo(asm.GetName().Name + "." + keyword + ext) != null)
                    {
                        icons[keyword] = new Icon { Keyword = keyword, Image = keyword + ext };
                        break;
                    }
                }
            }
            return icons;
        }

        private void PreloadIfRequested()
        {
            if (!ConfigBase.ApplicationSettings.PreloadIconsOnStart)
            {
                return;
            }
            // A snapshot is taken because the background action may run after the lock has been
            // released.
            List<Icon> all = new List<Icon>(_icons.Values);
            Action preload = () =>
            {
                foreach (Icon icon in all)
                {
                    try
                    {
                        // Reading BitmapWPF loads the bitmap; a failure is traced and the loop
                        // moves on to the next icon.
                        var unused = icon.BitmapWPF;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("IconProvider: preloading " + icon.Keyword + " failed: " + ex.Message);
                    }
                }
            };
            // Background preloading needs a running WPF application; otherwise preloading happens
            // at once on the calling thread.
            if (ConfigBase.ApplicationSettings.PreloadIconsInBackground && Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(preload, DispatcherPriority.Background);
            }
            else
            {
                preload();
            }
        }

        /// <summary>
        /// Splits "keyword_WxH" into keyword and size; false for any other key.
        /// </summary>
        private static bool TrySplitSizedKey(string key, out string keyword, out double width, out double height)
        {
            keyword = null;
            width = height = 0;
            // LastIndexOf keeps underscores inside the keyword, so "crown_left_32x24" gives
            // "crown_left", 32 and 24. A key starting with the underscore, or a tail such as "big"
            // or "32x", gives false.
            int us = key.LastIndexOf('_');
            if (us <= 0)
            {
                return false;
            }
            string[] size = key.Substring(us + 1).Split('x');
            if (size.Length != 2 || !double.TryParse(size[0], out width) || !double.TryParse(size[1], out height))
            {
                return false;
            }
            keyword = key.Substring(0, us);
            return true;
        }

        private Icon Find(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            Icon icon;
            // The exact match comes first, so an icon file literally named like a sized key is
            // returned as it is.
            if (Icons.TryGetValue(key, out icon))
            {
                return icon;
            }
            string keyword;
            double w, h;
            if (TrySplitSizedKey(key, out keyword, out w, out h) && Icons.TryGetValue(keyword, out icon))
            {
                return icon;
            }
            return null;
        }

        public BitmapSource this[string key]
        {
            get
            {
                try
                {
                    Icon icon = Find(key);
                    if (icon == null)
                    {
                        // Each unknown key is traced only once per provider, and the lock guards
                        // the set shared across threads.
                        if (!string.IsNullOrEmpty(key) && ConfigBase.ApplicationSettings.IconProviderDebugCode)
                        {
                            lock (_lock)
                            {
                                if (_reportedUnknownKeys.Add(key))
                                {
                                    Trace.WriteLine("IconProvider: no icon for key " + key);
                                }
                            }
                        }
                        return null;
                    }
                    string keyword;
                    double w, h;
                    // Only a key that resolved through its keyword part and points at a .xaml icon
                    // is rendered to size. A sized key for a .png gets the unsized bitmap.
                    if (!Icons.ContainsKey(key) && TrySplitSizedKey(key, out keyword, out w, out h) && icon.Image.ToLowerInvariant().EndsWith(".xaml"))
                    {
                        lock (_lock)
                        {
                            BitmapSource sized;
                            // Cached by the full key, so "crown_32x24" and "crown_64x48" are
                            // rendered and stored separately.
                            if (!_sizedIcons.TryGetValue(key, out sized))
                            {
                                sized = icon.RenderXamlIcon(w, h);
                                _sizedIcons[key] = sized;
                            }
                            return sized;
                        }
                    }
                    return icon.BitmapWPF;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("IconProvider: loading icon " + key + " failed: " + ex.Message);
                    return null;
                }
            }
        }

        public bool ContainsIconForIndex(string key)
        {
            return Find(key) != null;
        }

        public System.Drawing.Bitmap GetBitmap(string key, bool copy)
        {
            Icon icon = Find(key);
            if (icon == null)
            {
                return null;
            }
            System.Drawing.Bitmap bmp = icon.Bitmap;
            if (bmp == null)
            {
                return null;
            }
            // With copy the caller gets a new Bitmap of its own; without it, the caller gets the
            // same object the icon holds.
            return copy ? new System.Drawing.Bitmap(bmp) : bmp;
        }

        public static BitmapSource LoadIconByFileName(string file, bool forceReload = false, int suggestedIconWidth = 0, int suggestedIconheight = 0)
        {
            // The suggested size is part of the key, so "a.xaml" at 0x0 and at 32x32 are cached
            // apart.
            string cacheKey = file + "|" + suggestedIconWidth + "x" + suggestedIconheight;
            lock (_iconsByFileName)
            {
                BitmapSource result;
                if (!forceReload && _iconsByFileName.TryGetValue(cacheKey, out result))
                {
                    return result;
                }
                Icon icon = new Icon { Keyword = Path.GetFileNameWithoutExtension(file), Image = file };
                if (file.ToLowerInvariant().EndsWith(".xaml"))
                {
                    // A size of 0 is passed as null, leaving that dimension to RenderXamlIcon.
                    result = icon.RenderXamlIcon(suggestedIconWidth > 0 ? suggestedIconWidth : (double?)null, suggestedIconheight > 0 ? suggestedIconheight : (double?)null);
                }
                else
                {
                    result = icon.BitmapWPF;
                }
                // forceReload skips the lookup but still replaces the cached value.
                _iconsByFileName[cacheKey] = result;
                return result;
            }
        }

        public static System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource bitmap)
        {
            return Icon.BitmapWPFToBitmap(bitmap);
        }
    }
}
