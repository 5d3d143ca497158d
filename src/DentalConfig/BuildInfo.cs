using System.IO;
using System.Reflection;

namespace DentalConfig
{
    /// <summary>
    /// Build facts written into the assembly by the project file (AssemblyMetadata "BuildNumberDay", "BuildSystemString").
    /// BuildNumberDay counts days since 2000-01-01; 0 means an internal or developer build.
    /// </summary>
    public static class BuildInfo
    {
        public static readonly int BuildNumberDay = ReadBuildNumberDay();
        public static readonly string BuildSystemString = ReadMetadata("BuildSystemString", "BuildSystem");

        private static string ReadMetadata(string key, string staticInfoKey)
        {
            try
            {
                foreach (AssemblyMetadataAttribute a in typeof(BuildInfo).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
                {
                    if (a.Key == key)
                    {
                        return a.Value;
                    }
                }
                return null;
            }
            catch (FileNotFoundException)
            {
                // Without WPF (e.g. under Mono) the assembly's attributes cannot be read, because its ThemeInfo
                // attribute needs PresentationFramework; the project file writes the same values into the
                // embedded build information.
                return ReadStaticInfo(staticInfoKey);
            }
        }

        private static string ReadStaticInfo(string key)
        {
            using (Stream s = typeof(BuildInfo).Assembly.GetManifestResourceStream("DentalConfig.ErrorReportingStaticInfo.txt"))
            {
                if (s == null)
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(s))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith(key + "="))
                        {
                            return line.Substring(key.Length + 1).Trim();
                        }
                    }
                }
            }
            return null;
        }

        private static int ReadBuildNumberDay()
        {
            int day;
            return int.TryParse(ReadMetadata("BuildNumberDay", "BuildNumberDay"), out day) ? day : 0;
        }
    }
}
