/*
 * Loads an optional add-on assembly from the startup folder and accepts it only if its public key
 * matches this assembly's. It then copies public static values with matching names and types from
 * its customizing type onto ProductNameRestrictions. Init must run first, because
 * VerifyBrandingMatchOrDie and the splash lookup both depend on the static customizingAssembly it
 * sets. Splash images are found as keys in the add-on's compiled WPF resources. The class also
 * reads the build-system string to add internal-build or branch notes to titles.
 */
using System.Windows.Controls;
using System.Linq;
using System;
using DentalConfig.BuildInfoManual;

namespace DentalConfig
{
    public class AppHelper
    {

        // internal config for developer (useful to change motd behaviour or other things)
        static string CustomizingAssembyName = "DentalCustomizing.dll";
        /// <summary>
        /// Combined with the add-on's file name without its extension, this forms the type name
        /// that is looked up: DentalCustomizing.ProductNameRestrictions.
        /// </summary>
        static string CustomizingClassName = "ProductNameRestrictions";
        /// <summary>
        /// Set only by TryLoadAssembly. It stays null when the file is absent, fails to load, or
        /// has a different public key, and every other member treats null as meaning no
        /// customizing.
        /// </summary>
        static System.Reflection.Assembly customizingAssembly = null;

        // internal helper for splashscreen customization
        static System.Collections.Generic.List<int> customerIdSupportingCustomizing = new System.Collections.Generic.List<int> { 0, 6, 12, 24, 25, 26, 27, 28, 29, 90, 91 };
        // check for other branding (e.g. for image or info after splashscreen)
        public static bool IsCustomizingAllowed(int customerId)
        {
            // IDs 25 to 50 inclusive pass by range; any other ID passes only if it is in the list
            // above, so 6 passes and 7 does not.
            if (customerId >= 25 && customerId <= 50) // OEM welnodor (welnodor previewer is always allowed for customizing)
                return true;
            return customerIdSupportingCustomizing.Contains(customerId);
        }


        /// <summary>
        /// Errors during type lookup or copying are swallowed, so a broken add-on only means
        /// default naming. If copying fails partway, the members already overwritten keep their new
        /// values.
        /// </summary>
        public static void Init()
        {
            if (TryLoadAssembly())
            {
                // try retriving customizing
                System.Type customizingInfos = null; 
                // Passing false makes a missing type return null instead of throwing.
                try{ customizingInfos = customizingAssembly.GetType(System.IO.Path.GetFileNameWithoutExtension(CustomizingAssembyName) + "." + CustomizingClassName, false); }
                catch{}

                if (customizingInfos != null)
                {
                    try
                    {
                        OverwriteDefaultProductNaming(customizingInfos);
                    }catch { }
                }
            }
        }

        /// <summary>
        /// Acts only when OEMSignature demands a branding. In that case, a missing add-on or an
        /// applied name that differs shows an error box and ends the process. Call this after Init,
        /// since the applied name is read from ProductNameRestrictions after Init may have
        /// overwritten it.
        /// </summary>
        public static void VerifyBrandingMatchOrDie()      
        {
            var requiredCustomerBranding = OEMSignature.RequiredCustomerBranding;
            var appliedCustomerBranding = ProductNameRestrictions.CustomerBrandingName;

            if (requiredCustomerBranding != null)
            {
                if (customizingAssembly == null)
                {
                    System.Windows.MessageBox.Show("Missing Software OEM Branding Configuration", "Error");
                    // If killing the current process throws, the code falls back to
                    // Environment.Exit with code 0.
                    try {System.Diagnostics.Process.GetCurrentProcess().Kill();}catch(Exception){System.Environment.Exit(0);}
                }
                else if (requiredCustomerBranding != appliedCustomerBranding)
                {
                    System.Windows.MessageBox.Show("Invalid Software OEM Branding Configuration", "Error");
                    try {System.Diagnostics.Process.GetCurrentProcess().Kill();}catch(Exception){System.Environment.Exit(0);}
                }
            }
        }

        /// <summary>
        /// For each public static field or read-write property of ProductNameRestrictions, finds a
        /// member on the customizing type with the same name and declared type. It reads that
        /// member's value and writes it over the default. Members without a match keep their
        /// defaults, and a match whose read throws is skipped.
        /// </summary>
        private static void OverwriteDefaultProductNaming(System.Type customizingInfos)
        {
            var staticMembersOfProductSets = GetStaticSetablePropertiesAndMembers(typeof(ProductNameRestrictions));
            var staticMembersOfCustomizingSets = GetStaticSetablePropertiesAndMembers(customizingInfos);
            foreach (var memInfo in staticMembersOfProductSets)
            {

                // The declared type must match exactly, so a string member cannot override an int
                // one of the same name. A field can still override a property, and a property can
                // override a field.
                var mem = staticMembersOfCustomizingSets.FirstOrDefault(a => a.Name == memInfo.Name && MemberInfosHasSameType(a, memInfo));
                if (mem != null)
                {
                    // get cust value
                    object value = null;
                    bool valueReceived = false;

                    if (mem is System.Reflection.PropertyInfo)
                    {
                        value = null;
                        try
                        {
                            value = (mem as System.Reflection.PropertyInfo).GetValue(null, null);
                            valueReceived = true;

                        }catch { }
                    }
                    if (mem is System.Reflection.FieldInfo)
                    {
                        value = null;
                        try
                        {
                            // For a static field the instance argument is ignored, so passing the
                            // Type object has no effect.
                            value = (mem as System.Reflection.FieldInfo).GetValue(customizingInfos);
                            valueReceived = true;

                        }catch { }
                    }

                    // A value read as null is still written, which replaces the default with null.
                    if(valueReceived)
                    {
                        // set product value
                        if (memInfo is System.Reflection.PropertyInfo)
                        {
                            (memInfo as System.Reflection.PropertyInfo).SetValue(null, value, null);
                      }
                        else if(memInfo is System.Reflection.FieldInfo)
                          {
                            (memInfo as System.Reflection.FieldInfo).SetValue(null, value);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Two missing types count as equal, but both lists hold only fields and properties, so
        /// each side always has a type here.
        /// </summary>
        private static bool MemberInfosHasSameType(System.Reflection.MemberInfo mi1, System.Reflection.MemberInfo mi2)
        {
            var type1 = GetTypeFromMemberInfo(mi1);
            var type2 = GetTypeFromMemberInfo(mi2);
            if(type1 == null && type2 == null)
            {
                return true;
            }
            if(type1 == null && type2 != null || type1 != null && type2 == null)
            {
                return false;
            }
            return type1.Equals(type2);
        }

        private static Type GetTypeFromMemberInfo(System.Reflection.MemberInfo mi)
        {
            if(!(mi is System.Reflection.FieldInfo) && !(mi is System.Reflection.PropertyInfo))
            {
                return null;
            }
            if(mi is System.Reflection.FieldInfo)
            {
                return (mi as System.Reflection.FieldInfo).FieldType;
            }
            if(mi is System.Reflection.PropertyInfo)
            {
                return (mi as System.Reflection.PropertyInfo).PropertyType;
            }
            return null;
        }

        private static System.Collections.Generic.List<System.Reflection.MemberInfo> GetStaticSetablePropertiesAndMembers(System.Type typeToExplore)
        {

            var list = new System.Collections.Generic.List<System.Reflection.MemberInfo>();
            if (typeToExplore == null)
            {
                return list;
            }
            list.AddRange(typeToExplore.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public));
            // Only public static members are gathered, and properties must have both a getter and
            // a setter.
            list.AddRange(typeToExplore.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Where(a => a.CanRead && a.CanWrite).ToArray());
            return list;
        }



        /// <summary>
        /// For an educational license the educational image is tried first, then the regular image
        /// for the app. For example, DB looks for splashscreens/splash.DB_educational.png and then
        /// splashscreens/splash.DB.png. Returns null when there is no add-on or neither image
        /// exists.
        /// </summary>
        public static SolverenSplashScreen GetCustomizedSplashScreenOrNull(DentalApps currApp, bool isEducationalLicense = false)
        {
            if (customizingAssembly == null)
                return null;
            
            if(customizingAssembly != null)
            {
                System.String searchString;
                if(isEducationalLicense)
                {
                    searchString = "splashscreens/" + GetSplashFileName(currApp, true);
                    if (IsSplashScreenExistent(searchString))
                        return new SolverenSplashScreen(customizingAssembly, searchString, isEducationalLicense);
                }

                searchString = "splashscreens/" + GetSplashFileName(currApp, false);
                // The educational flag is passed on even when the regular image is the one found.
                if (IsSplashScreenExistent(searchString))
                    return new SolverenSplashScreen(customizingAssembly, searchString, isEducationalLicense);
            }
            return null;
        }

        /// <summary>
        /// Reads the keys of the add-on's resource named after its assembly plus ".g" and compares
        /// them case-insensitively. Any failure while opening the resources counts as not found.
        /// </summary>
        private static bool IsSplashScreenExistent(string splashScreenName)
        {
            System.Reflection.AssemblyName asmName = null;
            try{ asmName = new System.Reflection.AssemblyName(customizingAssembly.FullName); }catch {return false;}

            // a COM resource interface to the loaded resources
            System.Resources.ResourceManager mgr = null;
            try{ mgr = new System.Resources.ResourceManager(asmName.Name + ".g", customizingAssembly);}catch {return false;}

            // load resources set and release resources
            System.Resources.ResourceSet set = null;
            try { set = mgr.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, createIfNotExists: true, tryParents: true); } catch { return false; }


            System.Collections.Generic.List<string> assemblyResourceKeys = new System.Collections.Generic.List<string>();
            // output data
            foreach (System.Collections.DictionaryEntry entry in set)
            {
                // write the name
                assemblyResourceKeys.Add((string)entry.Key);
            }
            // Keys are copied into a list before the manager's cached sets are released, so the
            // comparison does not depend on the released set.
            mgr.ReleaseAllResources();

            return assemblyResourceKeys.Contains(splashScreenName, StringComparer.InvariantCultureIgnoreCase);

        }

        private static bool IsEmbeddedResourceExist(string resourceName)
        {
            return customizingAssembly != null && customizingAssembly.GetManifestResourceNames().Contains(resourceName);
        }

        private static System.Windows.Media.Imaging.BitmapSource GetImageFromAssembly(string imName)
        {
            if (customizingAssembly == null)
                return null;

            return null;
        }

        private static string GetSplashFileName(DentalApps currApp, bool isEducationalLicense)
        {           
            string res = "splash";
            res += "." + currApp;
            if (isEducationalLicense)
                res += "_educational";
            res += ".png";
            return res;
        }

        /// <summary>
        /// The file is expected next to the executable, found through the Windows Forms startup
        /// path. A public-key mismatch or any load error resets customizingAssembly to null. A
        /// rejected assembly has still been loaded into the process; only the reference to it is
        /// dropped.
        /// </summary>
        private static bool TryLoadAssembly()
        {
            var path = System.Windows.Forms.Application.StartupPath + "\\" + CustomizingAssembyName;
            if (System.IO.File.Exists(path))
            {
                System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                try
                {
                    customizingAssembly = System.Reflection.Assembly.LoadFrom(path);

                    // check for same assembly-root strong names
                    byte[] bytes1 = customizingAssembly.GetName().GetPublicKey();
                    byte[] bytes2 = executingAssembly.GetName().GetPublicKey();
                    if (System.Linq.Enumerable.SequenceEqual(bytes2, bytes1))
                        return true;
                    customizingAssembly = null;
                }
                catch(Exception)
                {
                    customizingAssembly = null;
                }
                return customizingAssembly != null;
            }
            return false;
        }




        /* app titles */
        private static bool _BuildInfo_CheckForBranch(string branchName, string overrideByThisBuildInfoString = null)
        {
            // Lower-cases the build string, then requires the branch name to appear as a whole
            // segment preceded by a slash or space and followed by a slash or "@". For example, "x
            // /trunk@123" matches trunk but "x /trunkfoo/" does not, and branch names must be
            // passed in lowercase to match.
            if(overrideByThisBuildInfoString == null)
            {
                overrideByThisBuildInfoString = BuildInfo.BuildSystemString;
            }
            var lowerBuildTitle = overrideByThisBuildInfoString.ToLowerInvariant();
            if (string.IsNullOrEmpty(branchName))
                return false;
            if (
                lowerBuildTitle.Contains("/" + branchName + "/") ||
                lowerBuildTitle.Contains(" " + branchName + "/") ||
                lowerBuildTitle.Contains("/" + branchName + "@") ||
                lowerBuildTitle.Contains(" " + branchName + "@")
                )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns genericText with a note appended. An empty, whitespace-only or
        /// InternalNoBuildSystem build string gets the internal-build note. Otherwise the first
        /// recognised branch gets a dev-branch note, and an unrecognised branch leaves the text
        /// unchanged.
        /// </summary>
        public static string BuildInfo_GenerateInternalOrPrototypeVersion(string genericText, string overrideByThisBuildInfoString = null)
        {
            
            string buildVersion = BuildInfo.BuildSystemString;
            if(overrideByThisBuildInfoString != null){buildVersion = overrideByThisBuildInfoString;}

            //  set feature branch name
            if (string.IsNullOrWhiteSpace(buildVersion) || buildVersion == "InternalNoBuildSystem")
            {
                // for self compiles, print INTERNAL BUILD
                if (genericText == null)
                    genericText = "";
                genericText += " INTERNAL BUILD ( confidential welnodor-internal only ) ";
            }
            else
            {

                // print custom branches only if they are in the list
                string branchText = "";
                // Branches are checked in priority order from instable down to trunk, so only the
                // first match is named. For example, ".../verified/..." yields " (dev-branch:
                // oldguiverified) ".
                if (_BuildInfo_CheckForBranch("instable", buildVersion))
                {
                    branchText += "instable";
                }
                else if (_BuildInfo_CheckForBranch("release2.3", buildVersion))
                {
                    branchText += "release2.3";
                }
                else if (_BuildInfo_CheckForBranch("review", buildVersion))
                {
                    branchText += "review";
                }
                else if (_BuildInfo_CheckForBranch("verified", buildVersion))
                {
                    branchText += "oldguiverified";
                }
                else if (_BuildInfo_CheckForBranch("trunk", buildVersion))
                {
                    branchText += "trunk";
                }
                if (branchText != "")
                {
                    if (genericText == null)
                        genericText = "";
                    genericText += " (dev-branch: " + branchText + ") ";
                }
            }
            return genericText;

        }


    }
}
