namespace dorlaNia.Model
{
    /// <summary>
    /// Enum to determine type of registration.
    /// </summary>
    /// <remarks>
    /// Do not rename as it is used in the xml configuration.
    /// </remarks>
    public enum AdditionalScanRegistrationType
    {
        /// <summary>
        /// Registered against the antagonist
        /// </summary>
        Registered,

        /// <summary>
        /// Unregistered scans (stitching only in group)
        /// </summary>
        Unregistered,

        /// <summary>
        /// Preregistered scans (registration before scan against jaw)
        /// </summary>
        Preregistered
    }
}
