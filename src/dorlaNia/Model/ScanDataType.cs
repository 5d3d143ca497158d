namespace dorlaNia.Model
{
    /// <summary>
    /// Datatype for distinguishing the different scan-datatypes.
    /// </summary>
    public enum ScanDataType
    {
        /// <summary>
        /// Default value for not-assigned scan-datafiles
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Lowres-scan to evaluate size settings or startposition of the jaws due to automated articulation and is not used in design.
        /// </summary>
        Preview = 1,

        /// <summary>
        /// Standardscan with full jaw and all preparations.
        /// </summary>
        Situ = 2,

        /// <summary>
        /// ScanAbutmentScan with the abutment which realizes an implant.
        /// </summary>
        ScanAbutment = 3,

        /// <summary>
        /// Upperview of scanobject, one step before a full overview-scan.
        /// </summary>
        Overview = 4,

        /// <summary>
        /// Gingiva material
        /// </summary>
        Gingiva = 5,

        /// <summary>
        /// Scan of articulator-entity (jaw-scan bite)
        /// </summary>
        Antagonist = 6,

        /// <summary>
        /// Existing waxup 3D-STL-file (3DWaxup)
        /// </summary>
        Waxup = 7,

        /// <summary>
        /// Scan of the preparation without antagonist and also without the ID-1
        /// </summary>
        Preparation = 8,

        /// <summary>
        /// Registration-scan
        /// </summary>
        Registration = 9,

        /// <summary>
        /// Healthy scan
        /// </summary>
        Healthy = 10,

        /// <summary>
        /// Scan of pontic preparation
        /// </summary>
        Pontic = 11,

        /// <summary>
        /// A waxup which has been defined as both sided(internal and external surfaces available) shell scan
        /// </summary>
        WaxupBothWay = 12
    }
}
