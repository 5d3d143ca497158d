namespace dorlaNia.Model
{
    /// <summary>
    /// Enum for distinguishing preparation types.
    /// </summary>
    public enum PreparationTypes
    {
        /// <summary>
        /// Crown-preparation.
        /// </summary>
        Crown = 0,

        /// <summary>
        /// Inlay-preparation.
        /// </summary>
        Inlay = 1,

        /// <summary>
        /// Pontic-preparation.
        /// </summary>
        Pontic = 2,

        /// <summary>
        /// Gap / Missing.
        /// </summary>
        Missing = 3,

        /// <summary>
        /// Healthy
        /// </summary>
        Healthy = 4,

        /// <summary>
        /// Antagonist
        /// </summary>
        Antagonist = 5
    }
}
