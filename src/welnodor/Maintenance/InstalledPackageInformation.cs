namespace welnodor.Maintenance
{
    /// <summary>
    /// Structure for holding a scanner package's name and version.
    /// Realized as a struct because the evel-module must be free of welnodor references and the evel directive
    /// ensures its usability only in maintenance mode, so it must be defined either in a sharepoint dependent
    /// file or here.
    /// </summary>
    public struct InstalledPackageInformation
    {
        /// <summary>
        /// The installed versions version and date string
        /// </summary>
        public string VersionDateString;

        /// <summary>
        /// The display packages name (including possible racvision configuration information)
        /// </summary>
        public string PackageName;
    }
}
