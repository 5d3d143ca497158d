namespace dorlaNia.Model
{
    /// <summary>
    /// Cofinition of Antagonists for database interaction
    /// </summary>
    public enum AntagonistType
    {
        /// <summary>
        /// Undefined antagonist type
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Unregistered
        /// </summary>
        MushBite = 1,

        /// <summary>
        /// Registered
        /// </summary>
        RegisteredJaws = 2,

        /// <summary>
        /// Registered and waxup using an articulator (computedone after design using the same articulation)
        /// </summary>
        ArticulatorPforzheim = 3,

        /// <summary>
        /// Registered and waxup using an articulator (computedone after design using the same articulation)
        /// </summary>
        ArticulatorPforzheimLegacy = 4,

        /// <summary>
        /// Registered and waxup using an articulator (computed during waxup)
        /// </summary>
        ArticulatorKoblach = 5,

        /// <summary>
        /// Registered and waxup using an articulator (computed during waxup)
        /// </summary>
        ArticulatorMunich = 6,

        /// <summary>
        /// Defines the articulator plate has been transferred to the lab and the articulation is not done yet. Registration
        /// will be made after design.
        /// </summary>
        ArticulatorBiberach = 7,

        /// <summary>
        /// Defines that the digial articulation will be done during design.
        /// </summary>
        SoftwareRegistration = 8,

        /// <summary>
        /// Defines that the articulation will be done during design with a differnt articulator (e.G 'AD'),
        /// not the one used for scanning.
        /// </summary>
        SoftwareRegistrationAD = 9,

        /// <summary>
        /// Defines that the articulation will be done automatic by the scanning and registration of a DIS.
        /// </summary>
        DigitalImpressionScan = 10,

        /// <summary>
        /// Registered and waxup using an articulator (computedone after design using the same articulation)
        /// </summary>
        ArticulatorBrazil = 11,

        /// <summary>
        /// Registered and waxup using an articulator (computedone after design using the same articulation)
        /// </summary>
        ArticulatorLouisville = 12,

        /// <summary>
        /// An error occured during evaluation, use the syslog
        /// </summary>
        Error = -1,

        /// <summary>
        /// An error occured during evaluation, use the syslog
        /// </summary>
        ArticulatorUndefined = -2
    }
}
