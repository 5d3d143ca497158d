namespace dorlaNia.Model
{
    /// <summary>
    /// Definition of articulation options for database interaction
    /// </summary>
    public enum ArticulationOption
    {
        /// <summary>
        /// Undefined articulation option
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Defines that the articulation plate has been shipped to the lab
        /// </summary>
        ArticulatorPlate = 1,

        /// <summary>
        /// Defines that a transferplate (tray) has been scanned with attached jaws and has been shipped to the lab
        /// </summary>
        TransferPlate = 2,

        /// <summary>
        /// Defines that an articulatorJig has been scanned and shipped to the lab
        /// </summary>
        ArticulatorJig = 3,

        /// <summary>
        /// Defines that the preparation is an unregistered model
        /// </summary>
        Unregistered = 4
    }
}
