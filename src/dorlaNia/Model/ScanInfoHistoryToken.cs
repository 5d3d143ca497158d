/*
 * Records the product name, build-system string and engine build of the running application for a
 * scan's history.
 */
using System;
using System.Reflection;

namespace dorlaNia.Model
{
    public class ScanInfoHistoryToken
    {
        //Not optimized for speed.
        //Initialize only once, because these are unlikely to ever change while the app, after starting, remains open.
        static ScanInfoHistoryToken _NewTokenForCachingStaticInformation = GenerateNewTokenForCachingStaticInformation();

        static ScanInfoHistoryToken GenerateNewTokenForCachingStaticInformation()
        {
            ScanInfoHistoryToken token = new ScanInfoHistoryToken();
            int engineBuild = Assembly.GetEntryAssembly().GetName().Version.Build;
            // The engine build is the Build part of the entry assembly version. The 64-bit marker
            // is appended only on 64-bit, and 32-bit adds nothing.
            token.ProductName = DentalConfig.ConfigBase.ApplicationSettings.VendorProductName
                + " [Engine build " + engineBuild + "]"
                + (DentalConfig.ConfigBase.Is64Bit ? " [<64-Bit>] " : "");
            token.BuildInfo = DentalConfig.BuildInfo.BuildSystemString;
            token.EngineBuild = engineBuild;
            return token;
        }

        public static ScanInfoHistoryToken NewToken
        {
            get { return _NewTokenForCachingStaticInformation; }
        }

        public string ProductName;
        public string BuildInfo;
        public int EngineBuild;
        
        /// <summary>
        /// Lowercases BuildInfo and checks the markers in the order shown, so the first match wins.
        /// Most markers need the leading space. No match gives "Unknown/Internal", and a null
        /// BuildInfo gives "Legacy".
        /// </summary>
        public string DevelopmentTypeForDisplay
        {
            get
            {
                if (BuildInfo != null)
                {
                    string lower = BuildInfo.ToLowerInvariant();
                    if (lower.Contains(" dentalcad/verified@"))
                    {
                        return "Beta";
                    }
                    if (lower.Contains(" dentalcad/stable@"))
                    {
                        return "RC";
                    }
                    if (lower.Contains(" dentalcad/trunk@"))
                    {
                        return "Alpha";
                    }
                    if (lower.Contains(" dentalcad/review@"))
                    {
                        return "Beta";
                    }
                    if (lower.Contains(" dentalcad/release2.3@"))
                    {
                        return "RC";
                    }
                    if (lower.Contains("internalbuild"))
                    {
                        return "Internal";
                    }
                    return "Unknown/Internal";
                }
                else
                {
                    return "Legacy";
                }
            }

        }
    }
}
