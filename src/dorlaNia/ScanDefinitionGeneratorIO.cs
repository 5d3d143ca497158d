/*
 * Builds the ordered list of scan definitions for one treatment, with one entry per scan and jaw.
 * Each entry carries an output path, scan strategy, teeth, translated description, user-facing
 * file name and data type. GetScanDefinitions runs the Create helpers in a fixed order; each reads
 * the Treatment and application settings and appends to one shared list, while a second list
 * records the data-type order. Every entry then gets the project name and its naming is
 * post-processed. Except for multi-die treatments, the list is finally sorted using the recorded
 * type order. The desktop flag given at construction only changes how the bite registration is
 * scanned.
 */
using DentalConfig;
using DentalConfig.ScanManager;
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace dorlaNia
{
    public class ScanDefinitionGeneratorIO : IScanDefinitionGenerator
    {
        /// <summary>
        /// Read only while building bite registrations: with a DigitalImpressionScan antagonist and
        /// the matching setting, true selects the desktop bite registration and its extra scans
        /// instead of the vestibular scan.
        /// </summary>
        bool IsDesktopScanner = false;

        /// <summary>
        /// Stores the treatment that every helper reads; only this assembly and derived types can
        /// construct the generator.
        /// </summary>
        protected internal ScanDefinitionGeneratorIO(Treatment treatment, bool IsDesktopScanner)
            : base()
        {
            this.Treatment = treatment;
            this.IsDesktopScanner = IsDesktopScanner;
        }

        /// <summary>
        /// Returns a new list on every call; if no helper adds an entry, the empty list still goes
        /// through naming and, unless multi-die, sorting.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {
            // Cleared on every call so that errors appended during this run, such as an
            // unsupported antagonist type, do not mix with those of an earlier run.
            Warnings = "";

            List<ExtendedScanDefinition> scanDefList = new List<ExtendedScanDefinition>();
            // Records scan data types in the order their helpers run, and the sorter receives it
            // as the type order; Registration entries made in the antagonist step have no entry
            // here.
            List<ScanDataType> scanTypeList = new List<ScanDataType>();
            scanTypeList.Add(ScanDataType.Preview);
                
            // post scan
            CreateScanAbutmentScanDefinitions(scanDefList);
            scanTypeList.Add(ScanDataType.ScanAbutment);

            // apply pattern scan
            CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId);
            scanTypeList.Add(ScanDataType.Waxup);

            // using the buccal scan the teeth in active it can be done before preperation scan
            CreateSituScanDefinitions(scanDefList);
            scanTypeList.Add(ScanDataType.Situ);

            CreateGingivaScanDefinitions(scanDefList);

            scanTypeList.Add(ScanDataType.Gingiva);
            // Preparation scans are only made for jaws not marked as antagonist, and the
            // antagonist step that follows writes its jaw scan to the same "-upperjaw"/"-lowerjaw"
            // file name, so each jaw yields at most one of the two.
            CreateIOScannerScanDefinitions(scanDefList);
            scanTypeList.Add(ScanDataType.Overview);
            scanTypeList.Add(ScanDataType.Preparation);
            CreateIOScannerAntagonistScanDefinitions(scanDefList);
            scanTypeList.Add(ScanDataType.Antagonist);

            // set the project name
            foreach (ExtendedScanDefinition scanDef in scanDefList)
            {
                // Every definition, including those added by the waxup helper, is stamped with the
                // project name before naming is post-processed.
                scanDef.ProjectName = Treatment.ProjectName;
            }

            // Adapt aka fix the naming scheme of the scan definition
            PostProcessScanDefinitionNaming(scanDefList);

            // Multi-die treatments keep creation order; otherwise the list is reordered using the
            // recorded type order, with a flag telling the sorter whether the antagonist is
            // MushBite.
            if (!Treatment.IsMultiDieTreatment)
                UpperThenLowerThenBothScanDefinitionComparer.Sort(scanDefList, scanTypeList, 
                    Treatment.AntagonistType == Model.AntagonistType.MushBite, false);

            return scanDefList;
        }

        /// <summary>
        /// Adds one preparation scan per jaw that has teeth and is not marked as antagonist,
        /// covering all of that jaw's teeth, with the strategy taken from GetScanTypeForUpper/Lower
        /// for PreparationScan. Example: ProjectName "Case" gives
        /// "&lt;ProjectPath&gt;\Case-upperjaw" plus the mesh extension.
        /// </summary>
        void CreateIOScannerScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDef;

            if (Treatment.AnyToothInUpperJaw && !Treatment.IsUpperAntagonist)
            {
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT,
                    Strategy = GetScanTypeForUpper(Treatment, ScanType.PreparationScan),
                    Teeth = Treatment.TeethInUpperJaw,
                    Description = ConfigBase.Translation["PatientScan.Upper"],
                    FileNameUserFriendly = ConfigBase.Translation["FileName.PatientScan.Upper"],
                    ScanDataType = ScanDataType.Preparation
                };

                scanDefList.Add(scanDef);
            }

            if (Treatment.AnyToothInLowerJaw && !Treatment.IsLowerAntagonist)
            {
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT,
                    Strategy = GetScanTypeForLower(Treatment, ScanType.PreparationScan),
                    Teeth = Treatment.TeethInLowerJaw
                };
                // The entry is added before its description, file name and data type are set;
                // because ExtendedScanDefinition is a class, the list holds this same object and
                // sees the later assignments.
                scanDefList.Add(scanDef);
                scanDef.Description = ConfigBase.Translation["PatientScan.Lower"];
                scanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.PatientScan.Lower"];
                scanDef.ScanDataType = ScanDataType.Preparation;

            }
        }

        /// <summary>
        /// Adds a scan-abutment scan for each jaw whose treatment flag asks for a separate one,
        /// limited to that jaw's separate scan-abutment teeth and saved as "-upperjaw-marker" or
        /// "-lowerjaw-marker".
        /// </summary>
        void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDef;

            if (Treatment.IsSeparateScanAbutmentScanRequiredUpper)
            {
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-marker" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.ScanAbutmentScan,
                    Teeth = Treatment.SeparateScanAbutmentScanTeethUpper
                };
                // The localized tooth numbers feed both the singular/plural choice and the format
                // argument of the texts.
                var teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                // Exactly one tooth selects the "Single" translation keys, while two or more (or
                // none) select the "Plural" keys; the numbers are joined with single spaces, so
                // two localized numbers a and b become "a b".
                var isTemp = teethString.Count == 1;
                scanDef.Description = string.Format(ConfigBase.Translation[isTemp ? "Patient.ScanAbutmentSingle" : "Patient.ScanAbutmentPlural"], ListUtils.ListAsString(teethString, " "));
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[isTemp ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethString, " "));
                // Both jaws use one shared color key for scan-abutment scans.
                scanDef.ColorKeyForAll = "PatientScan.ScanAbutment";
                scanDef.ScanDataType = ScanDataType.ScanAbutment;
                scanDefList.Add(scanDef);
            }
            if (Treatment.IsSeparateScanAbutmentScanRequiredLower)
            {
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-marker" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.ScanAbutmentScan,
                    Teeth = Treatment.SeparateScanAbutmentScanTeethLower
                };
                var teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                var isTemp = teethString.Count == 1;
                scanDef.Description = string.Format(ConfigBase.Translation[isTemp ? "Patient.ScanAbutmentSingle" : "Patient.ScanAbutmentPlural"], ListUtils.ListAsString(teethString, " "));
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[isTemp ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethString, " "));
                scanDef.ColorKeyForAll = "PatientScan.ScanAbutment";
                scanDef.ScanDataType = ScanDataType.ScanAbutment;
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Adds a gingiva scan with StandardScan for each jaw flagged for a separate gingiva scan;
        /// the description is fixed per jaw, while the user-facing file name embeds that jaw's
        /// localized tooth numbers.
        /// </summary>
        void CreateGingivaScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDef;
            IList<string> teethString = new List<string>();
            if (Treatment.IsSeparateGingivaScanRequiredUpper)
            {
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-gingiva" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = Treatment.SeparateGingivaScanTeethUpper
                };
                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                var isTemp = teethString.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientGingiva.Upper"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Upper"], ListUtils.ListAsString(teethString, " "));
                scanDef.ColorKeyForAll = "PatientScan.Gingiva";
                scanDef.ScanDataType = ScanDataType.Gingiva;
                scanDefList.Add(scanDef);
            }
            if (Treatment.IsSeparateGingivaScanRequiredLower)
            {
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-gingiva" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = Treatment.SeparateGingivaScanTeethLower,
                    ColorKeyForAll = "PatientScan.Gingiva"
                };
                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                var isTemp = teethString.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientGingiva.Lower"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Lower"], ListUtils.ListAsString(teethString, " "));
                scanDef.ScanDataType = ScanDataType.Gingiva;
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Adds antagonist jaw scans and the bite registration. For each jaw marked as antagonist,
        /// a StandardScan of all that jaw's teeth is added, upper first. A registration scan stored
        /// as a point cloud follows only for RegisteredJaws or DigitalImpressionScan, and only when
        /// the treatment has teeth in both jaws.
        /// </summary>
        void CreateIOScannerAntagonistScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (Treatment.AntagonistType != AntagonistType.RegisteredJaws
                && Treatment.AntagonistType != AntagonistType.MushBite
                && Treatment.AntagonistType != AntagonistType.DigitalImpressionScan
            )
            {
                // Any other antagonist type appends a translated error naming the translated
                // antagonist and returns without antagonist or registration scans; entries from
                // the earlier helpers stay in the list.
                AppendError(ConfigBase.Translation.StringFormat("AntagonistNotSupported", IScanDefinitionGenerator.TranslateAntagonist(Treatment.AntagonistType)));
                return;
            }

            bool upper = Treatment.IsUpperAntagonist, lower = Treatment.IsLowerAntagonist;

            ExtendedScanDefinition scanDef = null;
            IList<string> teethString = new List<string>();
            // Both flags may be set, in which case each jaw gets its own antagonist scan.
            if (upper)
            {
                var teethForUpper = Treatment.TeethInUpperJaw.Select(t => t.Number).ToList();
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = Treatment.TeethInUpperJaw
                };
                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                var isTemp = teethString.Count == 1;
                // The description is fixed per jaw, while the user-facing file name lists the
                // jaw's localized tooth numbers.
                scanDef.Description = ConfigBase.Translation["PatientAntagonist.Upper"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Upper"], ListUtils.ListAsString(teethString, " "));
                scanDef.ScanDataType = ScanDataType.Antagonist;
                scanDefList.Add(scanDef);
            }
            if (lower)
            {
                var teethForLower = Treatment.TeethInLowerJaw.Select(t => t.Number).ToList();
                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = Treatment.TeethInLowerJaw
                };
                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                var isTemp = teethString.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientAntagonist.Lower"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Lower"], ListUtils.ListAsString(teethString, " "));
                scanDef.ScanDataType = ScanDataType.Antagonist;
                scanDefList.Add(scanDef);
            }

            // A MushBite antagonist still gets the jaw scans above but no registration scan from
            // this block.
            if (Treatment.AntagonistType == Model.AntagonistType.RegisteredJaws || Treatment.AntagonistType == Model.AntagonistType.DigitalImpressionScan)
            {
                // always do a biteregister scan
                if (Treatment.TeethInBothJaws)
                {
                    // The desktop bite registration is chosen only when all three hold: a
                    // DigitalImpressionScan antagonist, a desktop scanner and the application
                    // setting. In every other case, including RegisteredJaws on any scanner, a
                    // vestibular registration scan is made.
                    if (Treatment.AntagonistType == Model.AntagonistType.DigitalImpressionScan && IsDesktopScanner && ConfigBase.ApplicationSettings.ScanManagerDigitalImpressionDesktopSpecialBiteRegistration)
                    {
                        // The teeth are the union of both jaws' teeth, with duplicates dropped by
                        // Union, and the scan is stored as an unregistered point cloud marked as
                        // an impression scan.
                        scanDef = new ExtendedScanDefinition
                        {
                            OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-biteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT,
                            Strategy = ScanType.DesktopDigitalImpressionBiteRegistrationScan,
                            Teeth = Treatment.TeethInLowerJaw.Union(Treatment.TeethInUpperJaw).ToList()
                        };
                        teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                        var isTemp = teethString.Count == 1;
                        scanDef.Description = ConfigBase.Translation["DesktopDigitalImpressionBiteRegistrationScan.ScanDescription"];
                        scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.DesktopDigitalImpressionBiteRegistrationScan"], ListUtils.ListAsString(teethString, " "));
                        scanDef.ColorKeyForAll = "Scan.DesktopDigitalImpressionBiteRegistrationScan";
                        scanDef.UserScanHelpImageString = "DesktopDigitalImpressionBiteRegistrationScan";
                        scanDef.StoreAsPointCloud = true;
                        scanDef.IsImpressionScan = true;
                        scanDef.ScanDataType = ScanDataType.Registration;
                        scanDefList.Add(scanDef);
                        // desktop specific, may also need to register exra
                        if (Treatment.AntagonistType == Model.AntagonistType.DigitalImpressionScan && IsDesktopScanner && ConfigBase.ApplicationSettings.ScanManagerDigitalImpressionDesktopBiteRegistrationAdditionalScans > 0)
                        {
                            // A setting of zero or below adds no extra scans, and the count is
                            // capped at two. Example: 1 gives one
                            // "-extrabiteregister-unregistered" scan over both jaws. A value of 2
                            // or more gives a lower-jaw scan at i = 0 and an upper-jaw scan at i =
                            // 1, each with only that jaw's teeth.
                            int numberOfAdditionalBiteRegScans = Math.Min(ConfigBase.ApplicationSettings.ScanManagerDigitalImpressionDesktopBiteRegistrationAdditionalScans, 2);
                            for (int i = 0; i < numberOfAdditionalBiteRegScans; i++)
                            {
                                if (numberOfAdditionalBiteRegScans == 1)
                                {
                                    scanDef = new ExtendedScanDefinition
                                    {
                                        OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-extrabiteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT
                                    };
                                    if (i == 0)
                                        scanDef.Teeth = Treatment.TeethInLowerJaw.Union(Treatment.TeethInUpperJaw).ToList();
                                    else
                                        break;
                                }
                                else if (i == 0)
                                {
                                    scanDef = new ExtendedScanDefinition
                                    {
                                        OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-extrabiteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT,
                                        Teeth = Treatment.TeethInLowerJaw
                                    };
                                }
                                else
                                {
                                    scanDef = new ExtendedScanDefinition
                                    {
                                        OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-extrabiteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT,
                                        Teeth = Treatment.TeethInUpperJaw
                                    };
                                }
                                // The properties shared by every extra registration are set after
                                // the branch, whichever branch created the definition.
                                scanDef.Strategy = ScanType.ExtraBiteRegistrationScan;
                                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                                scanDef.Description = ConfigBase.Translation["DesktopDigitalImpressionExtraBiteRegistration.ScanDescription"];
                                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.DesktopDigitalImpressionExtraBiteRegistrationScan"], ListUtils.ListAsString(teethString, " "));
                                scanDef.ColorKeyForAll = "Scan.ExtraBiteRegistration";
                                scanDef.UserScanHelpImageString = "DesktopDigitalImpressionExtraBiteRegistrationScan";
                                scanDef.StoreAsPointCloud = true;
                                scanDef.IsImpressionScan = true;
                                scanDef.ScanDataType = ScanDataType.Registration;
                                scanDefList.Add(scanDef);
                            }
                        }
                    }
                    else
                    {
                        // A vestibular registration over the teeth of both jaws, saved as the
                        // "-biteregister" point cloud; unlike the desktop variant, it is not
                        // flagged as an impression scan.
                        scanDef = new ExtendedScanDefinition
                        {
                            OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-biteregister" + DentalProjectNaming.POINT_CLOUD_EXT,
                            Strategy = ScanType.VestibularRegistrationScan,
                            Teeth = Treatment.TeethInLowerJaw.Union(Treatment.TeethInUpperJaw).ToList()
                        };
                        teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);
                        var isTemp = teethString.Count == 1;
                        scanDef.Description = ConfigBase.Translation["VestibularScan"];
                        scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.VestibularScan"], ListUtils.ListAsString(teethString, " "));
                        scanDef.ColorKeyForAll = "Scan.VestibularScan";
                        scanDef.UserScanHelpImageString = "VestibularScan";
                        scanDef.StoreAsPointCloud = true;
                        scanDef.ScanDataType = ScanDataType.Registration;
                        scanDefList.Add(scanDef);
                    }
                }
            }
        }


        /// <summary>
        /// Adds a situ scan for each jaw where IsSituScanRequired agrees. The teeth come from
        /// GetTeethForSitu, asked with the same jaw flag, so the decision and the tooth list follow
        /// the same rule.
        /// </summary>
        void CreateSituScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition situScanDefinition;
            IList<string> teethString = new List<string>();
            if (IsSituScanRequired(Treatment, true))
            {
                situScanDefinition = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-situ" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = GetTeethForSitu(Treatment, true)
                };
                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(situScanDefinition.Teeth);
                var isTemp = teethString.Count == 1;
                situScanDefinition.Description = ConfigBase.Translation["PatientSitu.Upper"];
                situScanDefinition.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(teethString, " "));
                situScanDefinition.ColorKeyForAll = "Scan.Situ";
                situScanDefinition.ScanDataType = ScanDataType.Situ;
                scanDefList.Add(situScanDefinition);
            }
            if (IsSituScanRequired(Treatment, false))
            {
                situScanDefinition = new ExtendedScanDefinition
                {
                    Strategy = ScanType.StandardScan,
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT,
                    Teeth = GetTeethForSitu(Treatment, false)
                };
                teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(situScanDefinition.Teeth);
                var isTemp = teethString.Count == 1;
                situScanDefinition.Description = ConfigBase.Translation["PatientSitu.Lower"];
                situScanDefinition.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Lower"], ListUtils.ListAsString(teethString, " "));
                situScanDefinition.ScanDataType = ScanDataType.Situ;
                situScanDefinition.ColorKeyForAll = "Scan.Situ";
                scanDefList.Add(situScanDefinition);
            }
        }

        static readonly List<PreparationTypes> prepsNotRequiringSitu = new List<PreparationTypes>{PreparationTypes.Healthy, PreparationTypes.Antagonist};
        /// <summary>
        /// A tooth needs situ when its preparation type is neither Antagonist nor Healthy, or when
        /// its SituScan flag is set; IsSituScanRequired and GetTeethForSitu share this test so they
        /// cannot disagree.
        /// </summary>
        static readonly Func<Tooth, bool> situPredicate = t => (t.PreparationType != PreparationTypes.Antagonist && t.PreparationType != PreparationTypes.Healthy) || t.SituScan;

        /// <summary>
        /// See GetTeethForSitu, because intraoralscanenforcessituscan has to be adhered to, this has to be consistent with that
        /// </summary>
        static bool IsSituScanRequired(Treatment treatment, bool true_if_upper_false_if_lower)
        {
            // With IntraoralScannerEnforceSituScan, the answer comes from the jaw's teeth: a null
            // or empty jaw gives false, otherwise it is true if any tooth passes situPredicate.
            // Example: one Healthy tooth without SituScan plus one tooth of another preparation
            // type gives true. Without the setting, the treatment's separate situ flag decides.
            if (ConfigBase.ApplicationSettings.IntraoralScannerEnforceSituScan)
            {
                var teeth = true_if_upper_false_if_lower ? treatment.TeethInUpperJaw : treatment.TeethInLowerJaw;
                if (teeth == null || teeth.Count == 0)
                    return false;
                return teeth
                    .Any(situPredicate);
            }
            else
            {
                if (true_if_upper_false_if_lower)
                    return treatment.IsSeparateSituScanRequiredUpper;
                else
                    return treatment.IsSeparateSituScanRequiredLower;
            }
        }

        /// <summary>
        /// If IntraoralScannerEnforceSituScan= true, we mis-use this feature here in order to
        /// make every scan proceed as if it needs a Situ scan - which it needs for processing
        /// - in order to IntraoralScannerEnforceSituScan needs to be honored by not just
        /// adding an unnecessary situ-scan which nobody wanted, but by adding the the situscan
        /// to the teeth about to be prepared, and not sending down to the lab as without situscan
        /// no ok wasn't possible
        /// </summary>
        static IList<Tooth> GetTeethForSitu(Treatment treatment, bool true_if_upper_false_if_lower)
        {
            // In enforce mode, returns only the teeth passing situPredicate, or a new empty list
            // for a null or empty jaw, so a jaw reported as required always gets at least one
            // tooth. Otherwise, the treatment's separate situ teeth are returned as they are.
            if (ConfigBase.ApplicationSettings.IntraoralScannerEnforceSituScan)
            {
                var teeth = true_if_upper_false_if_lower ? treatment.TeethInUpperJaw : treatment.TeethInLowerJaw;
                if (teeth == null || teeth.Count == 0)
                    return new List<Tooth>();
                return teeth
                    .Where(situPredicate)
                    .ToList();
            }
            else
            {
                if (true_if_upper_false_if_lower)
                    return treatment.SeparateSituScanTeethUpper;
                else
                    return treatment.SeparateSituScanTeethLower;
            }
        }
    }
}
