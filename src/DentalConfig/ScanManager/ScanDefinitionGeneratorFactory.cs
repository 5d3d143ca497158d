/*
 * Builds the scan-planning generator for each scanner kind: desktop, intraoral camera,
 * implant-only and tactile. Each method packs its arguments into a settings object or constructor
 * call and returns the new generator through the IScanDefinitionGenerator interface. The two
 * static articulator plate properties are shared state: their values are copied onto a desktop
 * generator when it is built. They must therefore be set before the call, and later changes do not
 * reach generators already made. The tactile path also reads an application setting at build time.
 */
using System;
using System.Linq;
using dorlaNia.Model;
using dorlaNia;

namespace DentalConfig.ScanManager
{
    /// <summary>
    /// The product experts provide useful information about the targeted scanner jobs. But they often lead to strange special cases which can't be
    /// included to the main logic without sacrifice the quality or readability of the code. So we implemeting it in this ScanDefinitionGenerator
    ///  Factory to put this special logic at once place. So the "main solution" isn't polluted so much.
    /// 
    /// These feeatures implement are based on a discussion wiht the operator about the way the scans should be generated, 
    ///  they include notices to the deisgners and engineers and should only be code which is assumed to be allowed from our side.
    /// 
    /// </summary>
    public static class ScanDefinitionGeneratorFactory
    {
        #region Enums

        /// <summary>
        /// Copied onto every desktop generator when it is created; generators made earlier keep the
        /// value they got.
        /// </summary>
        public static ArtiPlateForScan ArticulatorPlateScanningUpperOrLower { get; set; }

        /// <summary>
        /// Like the plate choice above, this is read only when a desktop generator is built.
        /// </summary>
        public static bool ArticulatorPlateScanningIncludeVestibulaer { get; set; }

        #endregion

        #region Special Desktop

        [Obsolete]
        public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit)
        {
            // Forwards with no die id converter, so the display id conversion on the settings is
            // left null.
            return GetScanDefinitionGeneratorDesktop(treatment, overviewScanSupported, singleScanForPontic, useSingleScanPerUnit, null);
        }

        [Obsolete]
        public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit, IDieIdToDieDisplayIdConverter dieIdToDisplayStringConverter)
        {
            // Forwards with the extra jaw scan marker for scan per unit switched off.
            return GetScanDefinitionGeneratorDesktop(treatment, overviewScanSupported, singleScanForPontic, useSingleScanPerUnit, false, dieIdToDisplayStringConverter);
        }

        public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit, bool useExtraJawScanMarkerForScanPerUnit, IDieIdToDieDisplayIdConverter dieIdToDisplayStringConverter)
        {
            // singleScanForPontic goes to SeparateScanForPontic and useSingleScanPerUnit goes to
            // UseScanPerUnit. The parameter order differs from the property order, so match by
            // name when adding arguments.
            var settings = new ScanDefinitionGeneratorSettingsDesktop
            {
                Treatment = treatment,
                OverviewScanSupported = overviewScanSupported,
                SeparateScanForPontic = singleScanForPontic,
                UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit,
                DieIdConverter = dieIdToDisplayStringConverter,
                UseScanPerUnit = useSingleScanPerUnit
            };

            var instance = new ScanDefinitionGeneratorDesktop(settings);
            instance.ArticulatorPlateScanningIncludeVestibulaer = ArticulatorPlateScanningIncludeVestibulaer;
            instance.ArticulatorPlateScanningUpperOrLower = ArticulatorPlateScanningUpperOrLower;
            return instance;
        }

        /// <summary>
        /// For callers that fill the settings themselves; only the two articulator plate values are
        /// added here, from the static properties.
        /// </summary>
        public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(ScanDefinitionGeneratorSettingsDesktop settings)
        {
            var instance = new ScanDefinitionGeneratorDesktop(settings);
            instance.ArticulatorPlateScanningIncludeVestibulaer = ArticulatorPlateScanningIncludeVestibulaer;
            instance.ArticulatorPlateScanningUpperOrLower = ArticulatorPlateScanningUpperOrLower;

            return instance;
        }
        #endregion


        #region Special I/O Camera

        public static IScanDefinitionGenerator GetScanDefinitionGeneratorIO(Treatment treatment, bool IsDesktopScanner)
        {
            var instance = new ScanDefinitionGeneratorIO(treatment, IsDesktopScanner); 
            return instance;
        }

        #endregion

        #region Special ImplantOnly

        public static IScanDefinitionGenerator GetScanDefinitionGeneratorImplantOnly(Treatment treatment, ScanType scanType, bool makeImplantReferenceScan)
        {
            // The fourth constructor argument is always false from this factory, so callers cannot
            // choose it.
            var instance = new ScanDefinitionGeneratorImplantOnly(treatment, scanType, makeImplantReferenceScan, false);
            return instance;
        }

        #endregion


        #region Special Tactile

        public static IScanDefinitionGenerator GetScanDefinitionGeneratorTactile(Treatment treatment, bool useExtraJawScanMarkerForScanPerUnit, bool mergeJobsOfSameType)
        {
            // UseScanPerUnit is the inverse of mergeJobsOfSameType: true turns scan per unit off,
            // and false turns it on.
            var settings = new ScanDefinitionGeneratorSettingsTactile
            {
                Treatment = treatment,
                UseScanPerUnit = (mergeJobsOfSameType == false),
                UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit
            };

            var instance = new ScanDefinitionGeneratorTactile(settings);
            // Read from the application settings each time a tactile generator is built, so a
            // settings change applies to the next one.
            instance.OmitRegistrationMarkerForPreparations = ConfigBase.ApplicationSettings.ScanManagerOmitRegistrationMarkerOnPreparationForTactileScanner;

            return instance;
        }

        public static IScanDefinitionGenerator GetScanDefinitionGeneratorTactilePreparationsOnly(Treatment treatment)
        {
            // Scan per unit and the extra jaw marker flag are not set here, so both keep the
            // settings class defaults. The registration marker setting is not applied either.
            var settings = new ScanDefinitionGeneratorSettingsTactile
            {
                ForcePreparationsAsExtraJawScanOnly = true,
                Treatment = treatment,
            };

            var instance = new ScanDefinitionGeneratorTactile(settings);
            return instance;
        }
        #endregion

    }
}
