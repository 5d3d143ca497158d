using dorlaNia.Model;

namespace dorlaNia
{
	/// <summary>
	/// This class contains all the information needed to generate scan definition xml files
	/// </summary>
	public class ScanDefinitionGeneratorSettingsDesktop
	{
		/// <summary>
		/// Gets or sets the treatment.
		/// </summary>
		public Treatment Treatment { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether overview scan is supported.
		/// </summary>
		public bool OverviewScanSupported { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether separate scan for pontic is required.
		/// </summary>
		public bool SeparateScanForPontic { get; set; }

		/// <summary>
		/// Gets or sets the tooth id converter.
		/// </summary>
		public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }

		/// <summary>
		/// Die count
		/// </summary>
		public int? DieCount { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether scan preps on multi die.
		/// </summary>
		public bool ScanPrepsOnMultiDie { get; set; }

		/// <summary>
		/// Projects are multi die; all lower jaw units are antagonist; need to insert extra jaw scans to separate scans per unit.
		/// </summary>
		public bool UseExtraJawScanMarkerForScanPerUnit { get; set; }

		/// <summary>
		/// Projects are multi die; all teeth are preparations; need to insert extra jaw scans to overcome optimization in chairside and extended support scanners.
		/// </summary>
		public bool ForceExtraJawScanMarkerForOptimizedPreparations { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether scan should be in scan per unit mode.
		/// </summary>
		public bool UseScanPerUnit { get; set; }

		/// <summary>
        /// Gets or sets a value indicating whether the scanner is an implant reference scanner (e.g. needs to find a particular dental object in the scan volume)
        /// </summary>
        public bool IsImplantReferenceScanner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner is an implant position scanner (e.g. scans an implant with a smart scanbody)
        /// </summary>
        public bool IsImplantPositionScanner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether scanner delivers trianlge patches instead of single point clouds.
        /// </summary>
        public bool ScannerDeliversTrianglePatchesInsteadOfPointClouds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner needs two ways per default aka. wax up usually scanned from both ways.
        /// </summary>
        public bool ScanWaxupFromBothWay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether treat artic as registered jaws.
        /// </summary>
        public bool TreatArticulatorAsRegisteredJaws { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether vestibular scans are required to identify an articulator registration.
        /// </summary>
        public bool VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether scanner needs to know upon UTP scanning wether preps are registered.
        /// </summary>
	    public bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans { get; set; }

	    /// <summary>
	    /// Gets or sets a value indicating whether articulator is or is not defined
	    /// </summary>
	    public ArticulationOption ArticulationOptionForScanning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a pre registered inlay registration marker must be scanned  for preparations.
        /// </summary>
        public bool EnforcePreRegisteredRegistrationMarkerForPreparations { get; set; }

        /// <summary>
       /// Gets or sets the scanner name
       /// </summary>
       public string ScannerName { get; set; }
    }
}
