namespace dorlaNia.Model
{
    /// <summary>
    /// Stores the listing options for the origins of prosthetics cases
    /// </summary>
    public enum Origin
    {
        /// <summary>
        /// unknown origin
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Unregistered preparation -> Mush Bite
        /// </summary>
        Unregistered = 1,

        /// <summary>
        /// File import preparation -> Scan not initiated from GUI, but as head part of bite scan
        /// </summary>
        Preregistered = 2,

        /// <summary>
        /// normal scanned preparation
        /// </summary>
        Registered = 3
    }
}
