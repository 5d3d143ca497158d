namespace dorlaNia.Model
{
    /// <summary>
    /// Export enum
    /// </summary>
    public enum ScanType
    {
        /// <summary>
        /// Undefined scantype
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Scantype overviewscan needed for oversight-mode.
        /// </summary>
        OverviewScan = 1,

        /// <summary>
        /// Standardscan of singlejaw or jaws merged with articulatorregistration or bite-registration.
        /// </summary>
        StandardScan = 2,

        /// <summary>
        /// All preparation scans start as 'LowRes's (SITU) and are switched to 'Preparation' directly after continuing to the registration part of preparation scans from the low resolution part (Situ\Preview). In these cases no fullres antagonist is transferred and the preview is not overwritten
        /// </summary>
        PreparationScan = 3,

        /// <summary>
        /// Defines that the scan has contact against an antagonistmodel and it's main-purpose is the evaluation of the underbite-antagonist relation.
        /// </summary>
        BiteImpressionScan = 4,

        /// <summary>
        /// Defines that the scan's main-purpose is the scan of the prepared abutment by itself, without any jaw-part.
        /// </summary>
        ScanAbutmentScan = 5,

        /// <summary>
        /// Defines the low-resolution scan describes a lower fields of view (FOV) to prevent large polycounts and is only suited for view.
        /// </summary>
        PreviewScan = 6,

        /// <summary>
        /// One scan of the current view (WYSIWYS)
        /// </summary>
        SingleScanFromCurrentView = 7,

        /// <summary>
        /// pontic scan.
        /// </summary>
        Pontic = 8,

        /// <summary>
        /// scan of a bridge based on 2 or more implants
        /// </summary>
        ImplantBridge = 9,

        /// <summary>
        /// tooth model scan from e.g., plaster impression for strengthen vesctibular scan registration
        /// </summary>
        VestibularRegistrationScan = 10,

        /// <summary>
        /// Tactile Scan using a ball tip and scanning one location
        /// </summary>
        TactileScanOnePoint = 11,

        /// <summary>
        /// Tactile Scan using a tip with a bore to hold a Cylinder and scanning one location (cylinder placed)
        /// </summary>
        TactileScanOnePointWithCyl = 12,

        /// <summary>
        /// Tactile scan of a implant reference scan body for improved registration in case of short span or contact point scanning
        /// </summary>
        ImplantReferenceObjectForRegistration = 13,

        /// <summary>
        /// an impression scan
        /// </summary>
        Impression = 14,

        /// <summary>
        /// scan of contact point, values in MotSonReg-file will be set and used in dey as a first approx
        /// </summary>
        ContactPointScan = 15,

        /// <summary>
        /// Multidie scan, activates features in the scanner and brands the scan descriptions TSD as MultidieScan
        /// </summary>
        MultidieScan = 16,

        /// <summary>
        /// Scan of an articulatorPlate (either factory or lab-made)
        /// (Replaces All-types arculator: Plate-based articualtor, Pathfokus, DIS, Tray-based articulator etc.)
        /// </summary>
        ArticulatorPlate = 17,

        /// <summary>
        /// Digital impression scan
        /// </summary>
        DesktopDigitalImpressionBiteRegistrationScan = 18,

        /// <summary>
        /// A scan that is used to register more jaws, for instance the lower jaw and the upper jaw when a model scan is needed afterwards.
        /// </summary>
        ExtraBiteRegistrationScan = 19,

        /// <summary>
        /// substructure scan (generic scan not part of any prosthetics case)
        /// </summary>
        SubstructureScan = 20,

        /// <summary>
        /// Scan of full edentulous Jaw with multidie allowance for implant study model workflow
        /// </summary>
        EdentulousJawScan = 21,

        /// <summary>
        /// Scan of aesthetic plate
        /// </summary>
        AestheticPlateScan = 22
    }
}
