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
        public static readonly string BuildSystemString = ReadMetadata("BuildSystemString");

        private static string ReadMetadata(string key)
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

        private static int ReadBuildNumberDay()
        {
            int day;
            return int.TryParse(ReadMetadata("BuildNumberDay"), out day) ? day : 0;
        }
    }
}
