/*
 * Applies WPF skins by merging resource dictionaries into Application.Current.Resources and
 * remembering each one, so the next ApplySkin can remove them. ApplySkin first clears what this
 * instance merged. It then prefers a Skin.dll beside the executing assembly, and otherwise
 * resolves a skin folder under the skin root, optionally merging the generic skin before it as a
 * fallback. LoadSkin turns a skin name into a Theme.xaml path, or a postfixed
 * Theme-{postfix}.xaml, and prefers a Skin.dll in that folder over the XAML file. Load failures
 * are shown in message boxes and returned as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;


namespace DentalGUIHelper
{
    public class SkinManager
    {
        /// <summary>
        /// Overload with no postfix, so the default Theme.xaml name is used.
        /// </summary>
        public SkinManager(string skinDir, bool autoLoadGeneric) : this(skinDir, autoLoadGeneric, null){}

        /// <summary>
        /// Root folder of the skins; each subfolder is one skin, and skin names are combined with
        /// this path.
        /// </summary>
        private string _skinDir;

        /// <summary>
        /// Every dictionary this instance has merged, kept so UnloadSkins removes exactly these and
        /// leaves other merged dictionaries in place.
        /// </summary>
        private IList<ResourceDictionary> _loadedDictionary = new List<ResourceDictionary>();

        private bool _autoLoadGeneric;

        /// <summary>
        /// Optional theme file suffix; it is used only when it consists solely of word characters
        /// (letters, digits, underscore), otherwise the plain Theme.xaml name is kept.
        /// </summary>
        private string _postfix;
        public SkinManager(string skinDir, bool autoLoadGeneric, string postfix)
        {
            // A null or empty root throws here, so every later Path.Combine has a base.
            if (String.IsNullOrEmpty(skinDir)) { throw new ArgumentNullException("skinDir", "skinDir is null or empty."); }
            _postfix = postfix;
            _skinDir = skinDir;
            _autoLoadGeneric = autoLoadGeneric;
        }

        /// <summary>
        /// all skins that are available via the given skin dir
        /// </summary>
        public IList<string> AvailableSkins
        {
            get
            {
                List<string> skins = new List<string>();
                try
                {
                    // Any exception from listing, such as a missing folder or denied access, is
                    // swallowed and yields an empty list, which makes a random pick in ApplySkin
                    // return false.
                    var dirs = Directory.GetDirectories(_skinDir);
                    foreach (var d in dirs)
                    {
                        // Keeps only the last path segment, e.g. C:\Skins\dark gives dark.
                        var skinName = d.Split(Path.DirectorySeparatorChar).Last();
                        skins.Add(skinName);
                    }
                }
                catch
                {
                }

                return skins;
            }
        }

        public bool AutoLoadGeneric
        {
            get { return _autoLoadGeneric; }
        }
        /// <summary>
        /// tryes to load the skin via the given skinname
        /// </summary>
        /// <param name="skinName">name or 'random'</param>
        /// <returns>true if skin is successfully loaded, false if not</returns>
        public bool ApplySkin(string skinName)
        {
            // Earlier skin dictionaries are removed first, so repeated calls replace the theme
            // instead of stacking themes.
            UnloadSkins();

            // if skin binary is present embed it
            string skinDLLName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Skin.dll");

            // A Skin.dll next to the executing assembly wins over everything, and skinName is then
            // ignored.
            if (LoadSkinDll(skinDLLName))
            {
                return true; // successfully loaded
            }

            // no binary skin was given, load dictionaries
            if (skinName == "random")
            {
                var skins = AvailableSkins;
                if (skins.Count == 0)
                {
                    return false;
                }
                // Random.Next(Count) gives an index from 0 to Count-1, so with three folders each
                // has the same chance; the picked name may itself be generic.
                skinName = skins.ElementAt((new Random()).Next(skins.Count));
            }
            
            // load generic one
            if (AutoLoadGeneric && (skinName == null || !skinName.Contains("generic")))
            {
                LoadSkin("generic");
            }

            // Reached with a null or empty name; the result is false even when generic was merged
            // above.
            if (String.IsNullOrEmpty(skinName))
            {
                return false; // skin is undefined, but generic is added
            }

            // if selected skin is NOT successfully loaded, load generic one
            bool success = LoadSkin(skinName);
            // On failure generic is merged unless the name already refers to it, so base styles
            // stay available; the result remains false.
            if (!success)
            {
                if (!skinName.Contains("generic"))
                {
                    LoadSkin("generic");
                }
                return false;
            }

            return true;
        }

        private bool LoadSkin(string skinName)
        {
            if (String.IsNullOrEmpty(skinName))
            {
                return false;
            }

            // Plain names are treated as skin folders: dark becomes dark\Theme.xaml, or
            // dark\Theme-print.xaml with postfix print. Names already ending in .xaml are used as
            // a file path relative to the skin root.
            if (!skinName.EndsWith(".xaml"))
            {
                string themeDictionaryFilename = "Theme.xaml";
                try
                {
                    if (!String.IsNullOrEmpty(_postfix) && Regex.IsMatch(_postfix, @"^\w+$"))
                    {
                        themeDictionaryFilename = String.Format("Theme-{0}.xaml", _postfix);
                    }
                }
                catch
                {
                }
                skinName = Path.Combine(skinName, themeDictionaryFilename);
            }

            string skinFilename = Path.Combine(_skinDir, skinName);

            // A Skin.dll in the same folder as the theme file takes precedence; when it is absent,
            // LoadSkinDll returns false without a message and the XAML file is used.
            string skinDLLName = Path.Combine(Path.GetDirectoryName(skinFilename), "Skin.dll");

            if (LoadSkinDll(skinDLLName))
            {
                return true; // successfully loaded
            }

            try
            {
                if (!File.Exists(skinFilename))
                {
                    DentalConfig.SolverenMessageBox.Show("SkinFileMissing:" + Environment.NewLine + skinFilename, "Error loading skin file");
                    return false;
                }

                ResourceDictionary skinDictionary = new ResourceDictionary();
                // The path is parsed as an absolute URI, so a relative skin root makes this throw,
                // and the catch below reports it.
                skinDictionary.Source = new Uri(skinFilename, UriKind.Absolute);

                // Recorded before merging so the next ApplySkin can remove it.
                _loadedDictionary.Add(skinDictionary);
                Application.Current.Resources.MergedDictionaries.Add(skinDictionary);

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are reported and turned into false, which lets ApplySkin fall back to
                // generic.
                DentalConfig.ErrorReporting.HandleException(ex);
                DentalConfig.SolverenMessageBox.Show(ex.ToString(), "Error loading skin file");
                return false;
            }



        }

        /// <summary>
        /// removes all known styles from the application
        /// </summary>
        private void UnloadSkins()
        {
            foreach (var d in _loadedDictionary)
            {
                // Dictionaries that other code has already removed from the merged list are
                // skipped.
                if (Application.Current.Resources.MergedDictionaries.Contains(d))
                {
                    Application.Current.Resources.MergedDictionaries.Remove(d);
                }
            }

            _loadedDictionary.Clear();
        }

        //http://blogs.msdn.com/b/smellegante/archive/2007/05/24/load-embedded-resources-and-register-uri-schemes-in-wpf.aspx


        private bool LoadSkinDll(string skinDLL)
        {
            // A missing DLL is the normal case, so it returns false without any message.
            if (!File.Exists(skinDLL))
            {
                return false;
            }

            try
            {
                // Loads the skin assembly so that the component URI below can resolve against the
                // assembly named Skin.
                Assembly dll = Assembly.LoadFile(skinDLL);

                //load resource
                string themeDictionaryFilename = "Skin;component/Theme.xaml";
                try
                {
                    if (!String.IsNullOrEmpty(_postfix) && Regex.IsMatch(_postfix, @"^\w+$"))
                    {
                        themeDictionaryFilename = String.Format("Skin;component/Theme-{0}.xaml", _postfix);
                    }
                }
                catch
                {
                }
                // The relative pack-style URI names the assembly Skin and a Theme.xaml, or
                // Theme-{postfix}.xaml, compiled into it, using the same postfix rule as LoadSkin.
                ResourceDictionary skinDictionary =  Application.LoadComponent(new Uri(themeDictionaryFilename, UriKind.Relative)) as ResourceDictionary;
                
                _loadedDictionary.Add(skinDictionary);
                Application.Current.Resources.MergedDictionaries.Add(skinDictionary);
 
                return true;
            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(ex);
                DentalConfig.SolverenMessageBox.Show(ex.ToString(), "Error loading BINARY skin file:" + skinDLL);
                return false;
            }
        }
    }
}
