/*
 * Builds the ordered list of scan definitions for one treatment, where each definition holds an
 * output file, a scan strategy, its teeth, a localized description and a help image.
 * GetScanDefinitions drives the work: it calls the Create* helpers in a fixed sequence, and each
 * one appends to one shared list. As it goes, it records the ScanDataType groups so that the
 * finished list can be sorted by them. Preparation scans come from one of three strategies chosen
 * by the settings: one scan per tooth, teeth batched onto a multi-die plate, or an optimized
 * grouping built from tooth blocks. After all definitions exist, a naming pass and a
 * transfer-plate pass rewrite filenames, origins and plate flags. The settings object is read
 * throughout and is also written to in the single-tooth case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalConfig;
using DentalConfig.ScanManager;
using dorlaNia.Model;


namespace dorlaNia
{
    /// <summary>
    /// Generator for the desktop scan workflow. It overrides GetScanDefinitions and
    /// PostProcessScanDefinitionNaming from IScanDefinitionGenerator. It also relies on that type's
    /// WorkingCopy, Treatment, DieIdConverter, Warnings, AppendError, DisplayDieIdFromDieId and
    /// static localization helpers.
    /// </summary>
    public class ScanDefinitionGeneratorDesktop : IScanDefinitionGenerator
    {
        /// <summary>
        /// Serves both as a translation key and as a help-image keyword. The lower-jaw overview
        /// scan on a transfer plate and the lower articulator plate scan both use it, so they show
        /// the same instruction text and picture.
        /// </summary>
        private const string ModelWithArtiPlateLower = "ModelWithArtiPlate.Lower";
        /// <summary>
        /// Held by reference for the life of the generator. GetScanDefinitions writes
        /// UseExtraJawScanMarkerForScanPerUnit and ScanPrepsOnMultiDie back into it, so those
        /// changes last into later calls and reach anyone else sharing this settings instance.
        /// </summary>
        private ScanDefinitionGeneratorSettingsDesktop _settings;

        /// <summary>
        /// When this list is non-null, any antagonist type missing from it makes
        /// CreateAntagonistScanDefinitions report an error and add no antagonist scans. A null list
        /// means no restriction. The property is static, so one assignment affects every generator
        /// instance.
        /// </summary>
        public static List<AntagonistType> AllowedAntagonistTypes { get; set; }

        /// <summary>
        /// Builds settings holding only the treatment and the two scan flags; every other setting
        /// keeps its default. DieIdConverter stays unset, so this overload suits treatments that
        /// never need display die ids.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported,
            bool separateScanForPontic) : this(new ScanDefinitionGeneratorSettingsDesktop()
            {
                Treatment = treatment,
                OverviewScanSupported = overviewScanSupported,
                SeparateScanForPontic = separateScanForPontic
                
            })
        {}
        /// <summary>
        /// Same as the three-argument overload, but also passes a die-id converter. The settings
        /// constructor copies it into DieIdConverter, where the display-id lookups used for
        /// multi-die treatments read it.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool separateScanForPontic,
            IDieIdToDieDisplayIdConverter converter) : this(new ScanDefinitionGeneratorSettingsDesktop()
            {
                Treatment = treatment,
                OverviewScanSupported = overviewScanSupported,
                SeparateScanForPontic = separateScanForPontic,
                DieIdConverter = converter
            })
        { }

        /// <summary>
        /// Also sets UseExtraJawScanMarkerForScanPerUnit. Per-tooth preparation scans then get a
        /// "-extrajawscan" filename suffix and IsSingleDieInCenter = true, and overview scans are
        /// marked IsSingleDieInCenter = false.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool separateScanForPontic, bool useExtraJawScanMarkerForScanPerUnit,
           IDieIdToDieDisplayIdConverter converter) : this(new ScanDefinitionGeneratorSettingsDesktop()
           {
               Treatment = treatment,
               OverviewScanSupported = overviewScanSupported,
               SeparateScanForPontic = separateScanForPontic,
               UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit,
               DieIdConverter = converter
           })
        { }

        private PreparationTypes[] PrepTypes2SeparateTeeth = new PreparationTypes[] { PreparationTypes.Crown, PreparationTypes.Inlay, PreparationTypes.Missing };

        /// <summary>
        /// Every other constructor chains into this one, so the null check and field setup below
        /// run for each instance.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(ScanDefinitionGeneratorSettingsDesktop settings)
        {
            // The null check comes before any assignment, so a generator never exists with a null
            // _settings; the methods below read _settings without further checks.
            if (settings == null)
            {
                throw new NullReferenceException(ConfigBase.Translation["ScanManager.ScanDefinitionGeneratorDesktop.Null"]);
            }
            // The settings object is kept rather than copied into fields, because most flags are
            // read lazily during GetScanDefinitions and its helpers.
            _settings = settings;
            // Only DieIdConverter and Treatment are pulled out at construction. Assigning other
            // settings' values later does not refresh these two.
            DieIdConverter = settings.DieIdConverter;
            Treatment = settings.Treatment;
        }

        /// <summary>
        /// Produces the complete scan list in four phases. First it collects definitions from each
        /// Create* helper into retVal, in a fixed call order. Next it stamps the project name and
        /// antagonist type onto every entry and runs the naming pass. Then it sorts the list by the
        /// recorded data-type order, except for multi-die treatments. Last it applies
        /// transfer-plate flags. Each call builds a fresh list, but flag changes made to _settings
        /// remain.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {
            // Clears warnings left from a previous run before the antagonist step can report new
            // ones, so the caller only sees messages from this generation.
            Warnings = "";

            var retVal = new List<ExtendedScanDefinition>();
            // Each group's type is appended right after its Create call, whether or not that call
            // produced anything. The resulting sequence is handed to the comparer at the end as
            // the desired group order.
            var dataTypes = new List<ScanDataType>();


            // True only when scanning uses the articulator jig option and the antagonist is an
            // articulator type; see IsRealArticulatorScan.
            VestibularScanIsRegistered = IsRealArticulatorScan;

            //need preview always (also in case of bridge or prepoverview)

            // fetch ... to see if we have a bridge or single tooth
            if(WorkingCopy.Teeth != null && WorkingCopy.Teeth.Count == 1
                && IsToothScanRequired(WorkingCopy.Teeth[0]))
            {
                // force single die handling
                _settings.UseExtraJawScanMarkerForScanPerUnit = false;
                // Both flags are switched off when the treatment has exactly one tooth and it
                // needs a preparation scan. That single tooth then goes through the per-unit or
                // optimized branch below without the extra-jaw marker. Because the change is
                // written into the shared settings, it still applies on later calls for
                // multi-tooth treatments.
                _settings.ScanPrepsOnMultiDie = false;                
            }

            // Preview is the first entry of the group order, although no preview definition is
            // created in this method.
            dataTypes.Add(ScanDataType.Preview);
            // Scan-abutment, waxup and situ definitions are added first. The order here is only
            // insertion order; for non-multi-die treatments the sort at the end decides the final
            // position.
            CreateScanAbutmentScanDefinitions(retVal);
            dataTypes.Add(ScanDataType.ScanAbutment);
            // The base-class DisplayDieIdFromDieId is passed as a delegate, so waxup descriptions
            // can show display die ids.
            CreateWaxupScanDefinitions(retVal, DisplayDieIdFromDieId);
            dataTypes.Add(ScanDataType.Waxup);
            CreateSituScanDefinitions(retVal);
            dataTypes.Add(ScanDataType.Situ);


            // Creates overview scans before the antagonist scans when
            // PrepScanImmediateAfterOverview is off. The mirror block below handles the on case,
            // so at most one of the two blocks runs per call.
            if (_settings.OverviewScanSupported && !WorkingCopy.IsMultiDieTreatment && !ConfigBase.ApplicationSettings.PrepScanImmediateAfterOverview)
            {
                // An overview is added for two or more teeth, or for one tooth that needs no
                // preparation scan. For example, a single healthy tooth gets an overview, while a
                // single crown does not; zero teeth get none.
                if ((WorkingCopy.Teeth.Count == 1 && !IsToothScanRequired(WorkingCopy.Teeth[0])) || (WorkingCopy.Teeth.Count > 1))
                {
                    CreateOverviewModelScanDefinitions(retVal);
                    dataTypes.Add(ScanDataType.Overview);
                }            
            }
            // Gingiva definitions go after the overview in insertion order, and the Gingiva type
            // is recorded even when the treatment asks for no gingiva scan.
            CreateGingivaScanDefinitions(retVal);
            dataTypes.Add(ScanDataType.Gingiva);

            // May add nothing and only report an error when the antagonist type is not allowed or
            // not handled.
            CreateAntagonistScanDefinitions(retVal);
            dataTypes.Add(ScanDataType.Antagonist);

            // Same condition as above with PrepScanImmediateAfterOverview on, so the overview
            // scans land after the antagonist scans in insertion order.
            if (_settings.OverviewScanSupported && !WorkingCopy.IsMultiDieTreatment && ConfigBase.ApplicationSettings.PrepScanImmediateAfterOverview)
            {
                if ((WorkingCopy.Teeth.Count == 1 && !IsToothScanRequired(WorkingCopy.Teeth[0])) || (WorkingCopy.Teeth.Count > 1))
                {
                    CreateOverviewModelScanDefinitions(retVal);
                    dataTypes.Add(ScanDataType.Overview);
                }
            }

            // A multi-die treatment gets a single MultidieScan that covers all teeth. No
            // Preparation type is recorded for it, and no pontic scans are produced.
            if (WorkingCopy.IsMultiDieTreatment)
            {
                // Added without the per-strategy preparation logic below;
                // GetScanDefinitionForMultiDieTreatment builds the description from display die
                // ids.
                retVal.Add(GetScanDefinitionForMultiDieTreatment());
            }
            else
            {
                // Strategy priority: batching onto a multi-die plate wins over one scan per unit,
                // and one scan per unit wins over the optimized block grouping.
                if (_settings.ScanPrepsOnMultiDie)
                {
                    CreatePreparationScanDefinitionsForMultiDie(retVal);
                }
                
                else if (_settings.UseScanPerUnit)
                {
                    CreatePreparationScanDefinitions(retVal);
                }                
                else
                {
                    CreatePreparationScanDefinitionsOptimized(retVal);
                }
                // Preparation is recorded for all three strategies, even when no tooth needed a
                // preparation scan.
                dataTypes.Add(ScanDataType.Preparation);
                // IsToothScanRequired excludes pontics. So pontic teeth get scans of their own
                // only when this setting is on; otherwise they appear only inside merged
                // preparation scans.
                if (_settings.SeparateScanForPontic)
                {
                    CreatePonticScanDefinitions(retVal);
                }
            }

            // Runs for every treatment type and adds one scan only when the treatment asks for an
            // aesthetic plate. No data type is recorded for it here.
            CreateAestheticPlateScanDefinitions(retVal);


            // The helper re-checks this flag and also skips multi-die treatments, so WaxupBothWay
            // may be recorded without any matching definition.
            if (_settings.ScanWaxupFromBothWay)
            {
                CreateBothSideWaxupScanDefinitions(retVal, DisplayDieIdFromDieId);
                dataTypes.Add(ScanDataType.WaxupBothWay);
            }

            // Stamps every definition, including those from the implant-only generator, with the
            // project name and the treatment's antagonist type.
            foreach (var sd in retVal)
            {
                sd.ProjectName = WorkingCopy.ProjectName;
                sd.Antagonist = Treatment.AntagonistType;
            }

            // Runs before sorting, so filenames and forced origins are settled using the full
            // unsorted list.
            PostProcessScanDefinitionNaming(retVal);

            if (!WorkingCopy.IsMultiDieTreatment)
            {
                // Multi-die lists keep their insertion order. For other treatments, the third
                // argument tells the comparer whether the antagonist is a mush bite.
                UpperThenLowerThenBothScanDefinitionComparer.Sort(retVal, dataTypes, WorkingCopy.AntagonistType == AntagonistType.MushBite, true);
            }

            // changing apply transfer plate after calculating asflag 'EnforceMultiDiePlate' is set
            if (UseTransferPlateForArti
                && !_settings.VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws)
            {
                // Flags definitions for scanning on the articulator transfer frame. This applies
                // only when the articulator is treated as registered jaws and no vestibular scan
                // is required instead.
                foreach (var sd in retVal)
                {
                    // not for multiple dies
                    if (!sd.EnforceMultiDiePlate)
                    {
                        // IsSingleDieInCenter is compared with true, so both null and false pass.
                        // Per-unit preparation scans with the extra-jaw marker (true), scans
                        // covering both jaws and multidie-strategy scans keep their own settings.
                        if ((sd.IsSingleDieInCenter != true)
                            && !sd.TeethInBothJaws
                            && sd.Strategy != ScanType.MultidieScan)
                        {
                            // The help image keyword depends on the configured scanner name.
                            // CombineScanHelpImageWithTeeth asks for the frame image to be shown
                            // together with the definition's teeth.
                            sd.UserScanHelpImageString = GetScannerSpecificIconKeyword("ArticulatorTransferFrame", _settings.ScannerName);
                            sd.CombineScanHelpImageWithTeeth = true;
                            sd.ScanOnTransferPlate = true;
                        }
                    }
                }
            }

            // For scanners that need explicit plate information on lower scans, every lower-only
            // overview scan gets ScanOnTransferPlate set to UseTransferPlateForArti. This may
            // explicitly set false where the earlier loop did not run.
            if(_settings.ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans)
            {
                foreach(var sd in retVal)
                {
                    if(sd.Strategy == ScanType.OverviewScan
                        && sd.OnlyLowerTeeth)
                    {
                        sd.ScanOnTransferPlate = UseTransferPlateForArti;
                    }
                }

            }
            
            return retVal;
        }


        /// <summary>
        /// Applies the base naming first. It then adjusts filenames and forced origins of
        /// preparation scans, depending on whether their jaw also has an overview scan and on the
        /// optimized-strategy settings.
        /// </summary>
        protected override void PostProcessScanDefinitionNaming(List<ExtendedScanDefinition> scanDefList)
        {
            base.PostProcessScanDefinitionNaming(scanDefList);

            // A lazy query, so each Count, First or foreach below re-reads scanDefList. It always
            // reflects the list's current contents.
            var subset = scanDefList.Where(sd => sd.Strategy == ScanType.PreparationScan);
            if (!WorkingCopy.TeethInBothJaws && subset.Count() == 1)
            {
                var numUnits = subset.First().Teeth.Count;
            }




            // Both groupings are lazy and are re-run for each Any call. Each group's ToList holds
            // the same definition objects as scanDefList, so ForEach changes the real definitions.
            // Key false collects lower-only definitions and any definition that is not upper-only.
            var prepInJaw = from sd in scanDefList where sd.Strategy == ScanType.PreparationScan group sd by sd.OnlyUpperTeeth into g select new { IsUpper = g.Key, ScanDefinitions = g.ToList() };
            var overViewInJaw = from sd in scanDefList where sd.Strategy == ScanType.OverviewScan group sd by sd.OnlyUpperTeeth into g select new { IsUpper = g.Key, ScanDefinitions = g.ToList() };
            foreach (var prepInJawGroup in prepInJaw)
            {
                // A jaw with preparation scans but no overview scan has no other reference model.
                // Its preparation scans therefore become registered: they use the registered raw
                // filename and a forced Registered origin. For example, a single crown tooth 14
                // skips the overview step, so its scan is registered here.
                if (!overViewInJaw.Any(g => g.IsUpper == prepInJawGroup.IsUpper))
                {
                    prepInJawGroup.ScanDefinitions.ForEach( sd =>
                    {
                        sd.OutputFilename = sd.OutputFilenameRegisteredRaw;

                        sd.ForcedOrigin = Origin.Registered;
                    }
                        );
                }
            }


            // The rest of the method applies only to the optimized preparation strategy, which is
            // the one used when neither multi-die batching nor scan-per-unit is active.
            if (!WorkingCopy.IsMultiDieTreatment && !_settings.ScanPrepsOnMultiDie && !_settings.UseScanPerUnit)
            {
                // When the extra-jaw marker is forced, "-extrajawscan" is first removed from the
                // filenames of preparation scans whose jaw lacks an overview. string.Format here
                // yields exactly "-extrajawscan".
                if(_settings.ForceExtraJawScanMarkerForOptimizedPreparations)
                {
                    foreach(var prepInJawGroup in prepInJaw)
                    {
                        if (!overViewInJaw.Any(g => g.IsUpper == prepInJawGroup.IsUpper))
                        {
                            prepInJawGroup.ScanDefinitions.ForEach( sd =>
                                                                {
                                                                    sd.OutputFilename = sd.OutputFilename.Replace(string.Format("-{0}", "extrajawscan"), "");
                                                                });
                        }
                    }

                    // Then every preparation scan, whatever its jaw, gets the registered raw
                    // filename and a Registered origin.
                    foreach(var sd in subset)
                    {
                        sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
                        sd.ForcedOrigin = Origin.Registered;
                    }
                }
                else
                {
                    // Without a forced marker, preparation scans become preregistered when the
                    // articulator is treated as registered jaws and the setting asks for it. This
                    // overrides the Registered origin set above for jaws without an overview.
                    if(UseTransferPlateForArti
                        && _settings.EnforcePreRegisteredRegistrationMarkerForPreparations)
                    {
                        foreach (var sd in subset)
                        {
                            sd.OutputFilename = sd.OutputFilenamePreregisteredRaw;
                            sd.ForcedOrigin = Origin.Preregistered;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Adds one StandardScan per jaw that is flagged for a separate waxup scan, named
        /// "-upperjaw-extrawaxupscan" or "-lowerjaw-extrawaxupscan". The guard repeats the caller's
        /// check, so calling this directly for a multi-die treatment adds nothing.
        /// </summary>
        protected void CreateBothSideWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId)
        {
            if (!WorkingCopy.IsMultiDieTreatment && _settings.ScanWaxupFromBothWay)
            {
                if (WorkingCopy.IsSeparateWaxUpScanRequiredUpper)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-extrawaxupscan" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.StandardScan;
                    sd.Teeth = WorkingCopy.SeparateWaxUpScanTeethUpper;
                    // The localized tooth numbers are joined with single spaces and fill the
                    // placeholder of both the description and the user-facing filename. For
                    // example, two teeth become one string like "11 12".
                    IList<string> teeth = IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethUpper);
                    var numTeeth = teeth.Count;
                    sd.Description = string.Format(ConfigBase.Translation["InsertWaxupHolder"], ListUtils.ListAsString(teeth, " "));
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.WaxupHolder"], ListUtils.ListAsString(teeth, " "));
                    sd.ColorKeyForAll = "Scan.Waxup";
                    sd.ScanDataType = ScanDataType.WaxupBothWay;
                    scanDefList.Add(sd); 
                }

                if (WorkingCopy.IsSeparateWaxUpScanRequiredLower)
                {
                    // Same as the upper block, using the lower-jaw tooth list and filename suffix.
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-extrawaxupscan" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.StandardScan;
                    sd.Teeth = WorkingCopy.SeparateWaxUpScanTeethLower;
                    IList<string> teeth = IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethLower);
                    var numTeeth = teeth.Count;
                    sd.Description = string.Format(ConfigBase.Translation["InsertWaxupHolder"], ListUtils.ListAsString(teeth, " "));
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.WaxupHolder"], ListUtils.ListAsString(teeth, " "));
                    sd.ColorKeyForAll = "Scan.Waxup";
                    sd.ScanDataType = ScanDataType.WaxupBothWay;
                    scanDefList.Add(sd); 
                }
            }
        }

        /// <summary>
        /// Adds a region-of-interest preview for each jaw that has treatment teeth and is not
        /// itself the antagonist. The preview covers the jaw's full 16-tooth list rather than only
        /// the treatment teeth, and is stored as a point cloud. No OutputFilename is set here.
        /// </summary>
        private void DoAddPreviewScanForJawWithPreparation(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition sd = null;
            if (this.Treatment.AnyToothInUpperJaw && !this.Treatment.IsUpperAntagonist)
            {
                sd = new ExtendedScanDefinition();
                sd.Strategy = ScanType.PreviewScan;
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName.PreviewScan"];
                sd.Description = ConfigBase.Translation["InserUpperModel"];
                sd.Teeth = this.UpperJawTeeth;
                sd.ColorKeyForAll = "Scan.Preview";
                sd.StoreAsPointCloud = true;
                sd.UserScanHelpImageString = "RegionOfInterestIcon";
                sd.ScanDataType = ScanDataType.Preview;
                // Set explicitly to false rather than left null when the extra-jaw marker is used.
                // Either value still lets the transfer-plate loop in GetScanDefinitions treat it
                // as a non-centered scan.
                if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                {
                    sd.IsSingleDieInCenter = false;
                }

                scanDefList.Add(sd);
            }
            if (this.Treatment.AnyToothInLowerJaw && !this.Treatment.IsLowerAntagonist)
            {
                // The lower preview mirrors the upper one, with the lower model description and
                // the lower 16-tooth list.
                sd = new ExtendedScanDefinition();
                sd.Strategy = ScanType.PreviewScan;
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName.PreviewScan"];
                sd.Description = ConfigBase.Translation["InserLowerModel"];
                sd.Teeth = this.LowerJawTeeth;
                sd.ColorKeyForAll = "Scan.Preview";
                sd.ScanDataType = ScanDataType.Preview;
                sd.UserScanHelpImageString = "RegionOfInterestIcon";
                sd.StoreAsPointCloud = true;
                if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                {
                    sd.IsSingleDieInCenter = false;
                }
                scanDefList.Add(sd);
            }
            
        }

        /// <summary>
        /// Adds a single preview for all working-copy teeth, with no jaw split. It reuses the
        /// upper-model description text.
        /// </summary>
        private void DoAddPreviewScanForMultidie(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition sd = null;
            sd = new ExtendedScanDefinition();
                sd.Strategy = ScanType.PreviewScan;
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName.PreviewScan"];
                sd.Description = ConfigBase.Translation["InserUpperModel"];
                sd.Teeth = this.WorkingCopy.Teeth;
                sd.ColorKeyForAll = "Scan.Preview";
                sd.StoreAsPointCloud = true;
                sd.UserScanHelpImageString = "RegionOfInterestIcon";
                sd.ScanDataType = ScanDataType.Preview;
                scanDefList.Add(sd);
        }


        /// <summary>
        /// Cache for UpperJawTeeth; filled on first access and then reused for the life of the
        /// generator.
        /// </summary>
        private List<Tooth> _UpperJawTeeth = null;
        /// <summary>
        /// Built once and then reused: the first loop yields 11 to 18, the second 28 down to 21,
        /// giving 16 teeth. Every caller gets the same list instance, so scans assigned this list
        /// share it.
        /// </summary>
        private List<Tooth> UpperJawTeeth
        {
            get
            {
                if (this._UpperJawTeeth == null)
                {
                    this._UpperJawTeeth = new List<Tooth>();
                    for (int i = 1; i < 9; i++)
                    {
                        _UpperJawTeeth.Add(new Tooth() { Number = (10 + i) });
                    }

                    for (int i = 8; i > 0; i--)
                    {
                        _UpperJawTeeth.Add(new Tooth() { Number = (20 + i) });
                    }
                }
                return _UpperJawTeeth;
            }
        }

        private List<Tooth> _LowerJawTeeth = null;
        /// <summary>
        /// Built once: the first loop yields 38 down to 31, the second 41 to 48, giving 16 teeth in
        /// this order. The cached instance is shared like UpperJawTeeth.
        /// </summary>
        private List<Tooth> LowerJawTeeth
        {
            get
            {
                if (this._LowerJawTeeth == null)
                {
                    this._LowerJawTeeth = new List<Tooth>();
                    for (int i = 8; i > 0; i--)
                    {
                        _LowerJawTeeth.Add(new Tooth() { Number = (30 + i) });
                    }

                    for (int i = 1; i < 9; i++)
                    {
                        _LowerJawTeeth.Add(new Tooth() { Number = (40 + i) });
                    }
                }
                return _LowerJawTeeth;
            }
        }
        /// <summary>
        /// Builds the single scan that covers every tooth of a multi-die treatment. The filename is
        /// just project path and name plus the mesh extension, with no suffix. The data type is
        /// Preparation.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionForMultiDieTreatment()
        {
            var retVal = new ExtendedScanDefinition()
            {
                Strategy = ScanType.MultidieScan,
                OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + DentalProjectNaming.MESH_EXT
            };

            retVal.ScanDataType = ScanDataType.Preparation;
            retVal.Teeth = this.WorkingCopy.Teeth;
            var teeth = new List<string>();
            if (this.Treatment.IsMultiDieTreatment)
            {
                // Display die ids are sorted as strings, so "10" comes before "2". The description
                // lists them in that order.
                teeth = retVal.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).OrderBy(idString => idString).ToList();

            }
            else
            {
                // Fallback when the treatment itself is not multi-die, which this method's callers
                // do not check: localized tooth numbers are used in list order.
                teeth = IScanDefinitionGenerator.GetTeethNumberLocalized(this.WorkingCopy.Teeth);
            }
            var numUnits = teeth.Count;
            // The singular key is used for exactly one entry, the plural for any other count,
            // including zero.
            retVal.Description = string.Format(ConfigBase.Translation[numUnits == 1 ? "InsertTooth" : "InsertTeeth"], ListUtils.ListAsString(teeth, " "));
            retVal.FileNameUserFriendly = string.Format(ConfigBase.Translation[numUnits == 1 ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"], ListUtils.ListAsString(teeth, " "));
            return retVal;
        }


        /// <summary>
        /// Static helper that builds a preparation scan for one tooth number. It returns null for
        /// multi-die treatments. If the treatment has a tooth with this number, that Tooth is used;
        /// otherwise a new Tooth carrying only the number. The filename is project-name-toothId,
        /// e.g. "...\Proj-36" plus the mesh extension. ScanDataType is not set here.
        /// </summary>
        public static ExtendedScanDefinition GetScanDefinitionForSingleTooth(int toothId, Treatment treatment)
        {
            if (treatment.IsMultiDieTreatment)
            {
                return null;
            }
            var t = ((treatment.Teeth == null) || (treatment.Teeth.FirstOrDefault(a => a.Number == toothId) == null)) ? new Tooth() { Number = toothId }
                : treatment.Teeth.FirstOrDefault(a => a.Number == toothId);
            List<Tooth> ret1 = new List<Tooth>();
            List<Tooth> ret2 = new List<Tooth>();
            var retVal = new ExtendedScanDefinition
            {
                OutputFilename = treatment.ProjectPath + "\\" + treatment.ProjectName + "-" + toothId + DentalProjectNaming.MESH_EXT
            };
            retVal.Strategy = ScanType.PreparationScan;
            retVal.Teeth = new List<Tooth>() { t };
            string teethTranslated = IScanDefinitionGenerator.GetTeethNumberLocalized(t);
            retVal.Description = string.Format(ConfigBase.Translation["InsertTooth"], teethTranslated);
            retVal.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], teethTranslated);
            return retVal;
        }


        /// <summary>
        /// Scan-per-unit strategy: one definition per working-copy tooth that needs a preparation
        /// scan, in Teeth order. Every other tooth is skipped.
        /// </summary>
        private void CreatePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {

            foreach (var t in WorkingCopy.Teeth)
            {
                var sd = GetScanDefinitionFromTooth(t);
                if (sd != null)
                {
                    scanDefList.Add(sd);
                }
            }
        }

        /// <summary>
        /// Collects one Pontic definition per pontic tooth. Upper-jaw ones are added first, then
        /// lower-jaw ones, each group keeping Teeth order.
        /// </summary>
        private void CreatePonticScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            var upper = new List<ExtendedScanDefinition>();
            var lower = new List<ExtendedScanDefinition>();

            foreach (var t in WorkingCopy.Teeth)
            {
                var sd = GetPonticScanDefinitionFromTooth(t);
                // Jaw membership comes only from the tooth number.
                var isUpperTooth = ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number);
                if (sd != null)
                {
                    if (isUpperTooth)
                    {
                        upper.Add(sd);
                    }
                    else
                    {
                        lower.Add(sd);
                    }
                }
            }

            scanDefList.AddRange(upper);
            scanDefList.AddRange(lower);
        }

        /// <summary>
        /// One scan over all working-copy teeth when the treatment asks for an aesthetic plate. It
        /// is tagged with the Registration data type.
        /// </summary>
        private void CreateAestheticPlateScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (Treatment.IsAestheticPlateScanRequired)
            {
                ExtendedScanDefinition sd = new ExtendedScanDefinition();
                sd.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-aestheticplate" + DentalProjectNaming.MESH_EXT;
                sd.Strategy = ScanType.AestheticPlateScan;
                sd.Teeth = this.WorkingCopy.Teeth;
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName.AestheticPlateScan"];
                sd.Description = ConfigBase.Translation["AestheticPlateScan"];
                sd.UserScanHelpImageString = "AestheticPlateScan";
                sd.ScanDataType = ScanDataType.Registration;
                scanDefList.Add(sd);
            }
        }

        /// <summary>
        /// Returns null for any tooth that IsToothScanRequired rejects: missing, antagonist,
        /// healthy, pontic, or flagged for a scan-abutment scan. Otherwise it names the file
        /// project-number, with "-extrajawscan" added when that setting is on; for example tooth 24
        /// with the marker gives "Proj-24-extrajawscan" plus the mesh extension.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionFromTooth(Tooth tooth)
        {
            bool createIt = IsToothScanRequired(tooth);

            if (!createIt)
            {
                return null;
            }

            List<Tooth> ret1 = new List<Tooth>();
            List<Tooth> ret2 = new List<Tooth>();

            var extraJawMarker = _settings.UseExtraJawScanMarkerForScanPerUnit ? "-extrajawscan" : "";

            var retVal = new ExtendedScanDefinition
            {
                OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + extraJawMarker + DentalProjectNaming.MESH_EXT
            };
            retVal.Strategy = ScanType.PreparationScan;
            if (_settings.UseExtraJawScanMarkerForScanPerUnit)
            {
                // Marks the unit as a single centered die, which makes the transfer-plate loop in
                // GetScanDefinitions leave this scan alone.
                retVal.IsSingleDieInCenter = true;
            }
            retVal.Teeth = new List<Tooth>() { tooth };
            // Multi-die treatments show the display die id; otherwise the localized tooth number
            // is shown.
            string teethTranslated =  WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            retVal.Description = string.Format(ConfigBase.Translation["InsertTooth"], teethTranslated);
            retVal.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], teethTranslated);
            retVal.ScanDataType = ScanDataType.Preparation;

            return retVal;
        }


        /// <summary>
        /// Builds a scan only for pontic teeth. It uses the same project-number filename pattern as
        /// preparation scans but never adds the extra-jaw marker. GetScanDefinitionFromTooth
        /// rejects pontics, so the two never produce the same per-tooth name.
        /// </summary>
        private ExtendedScanDefinition GetPonticScanDefinitionFromTooth(Tooth tooth)
        {
            bool createIt = tooth.PreparationType == PreparationTypes.Pontic;

            if (!createIt)
            {
                return null;
            }

            List<Tooth> ret1 = new List<Tooth>();
            List<Tooth> ret2 = new List<Tooth>();
            var retVal = new ExtendedScanDefinition
            {
                OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + DentalProjectNaming.MESH_EXT
            };
            retVal.Strategy = ScanType.Pontic;
            retVal.Teeth = new List<Tooth>() { tooth };
            string teethTranslated =  WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            retVal.Description = string.Format(ConfigBase.Translation["InsertTooth"], teethTranslated);
            retVal.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], teethTranslated);
            retVal.ScanDataType = ScanDataType.Preparation;

            return retVal;
        }

        /// <summary>
        /// Optimized strategy. Each tooth block is turned into zero or more definitions, which are
        /// sorted into four buckets by jaw and by position in the block's result. Each non-empty
        /// bucket is then merged into one scan, so there are at most four preparation scans. For
        /// example, upper blocks returning [d1, d2] and [d3] give an upper "after" scan from d1+d3
        /// and an upper "till" scan from d2.
        /// </summary>
        private void CreatePreparationScanDefinitionsOptimized(List<ExtendedScanDefinition> scanDefList)
        {
            var toothBlocks = WorkingCopy.GetToothBlocks();

            var scanDefListLowerOnlyAfterRestorativeCenter = new List<ExtendedScanDefinition>();
            var scanDefListUpperOnlyAfterRestorativeCenter = new List<ExtendedScanDefinition>();
            var scanDefListLowerOnlyTillRestorativeCenter = new List<ExtendedScanDefinition>();
            var scanDefListUpperOnlyTillRestorativeCenter = new List<ExtendedScanDefinition>();

            foreach (var block in toothBlocks)
            {
                var scanDefsFromToothBlock = GetScanDefinitionsFromToothBlock(block).ToList();
                // A block with one result adds it to its jaw's "after" bucket.
                if(scanDefsFromToothBlock.Count == 1)
                {
                    if(block.IsInUpperJaw)
                    {
                        scanDefListUpperOnlyAfterRestorativeCenter.Add(scanDefsFromToothBlock[0]);
                    }
                    else
                    {
                        scanDefListLowerOnlyAfterRestorativeCenter.Add(scanDefsFromToothBlock[0]);
                    }
                }
                else if (scanDefsFromToothBlock.Count == 2)
                {
                    // With two results, the first goes to the "after" bucket and the second, made
                    // of teeth the block walk skipped, to the "till" bucket.
                    if (block.IsInUpperJaw)
                    {
                        scanDefListUpperOnlyAfterRestorativeCenter.Add(scanDefsFromToothBlock[0]);
                        scanDefListUpperOnlyTillRestorativeCenter.Add(scanDefsFromToothBlock[1]);
                    }
                    else
                    {
                        scanDefListLowerOnlyAfterRestorativeCenter.Add(scanDefsFromToothBlock[0]);
                        scanDefListLowerOnlyTillRestorativeCenter.Add(scanDefsFromToothBlock[1]);
                    }
                }
                else // more than 2  OR maybe even 0
                {
                    // An empty result adds nothing; more than two would all go to the "after"
                    // bucket.
                    if(block.IsInUpperJaw)
                    {
                        scanDefListUpperOnlyAfterRestorativeCenter.AddRange(scanDefsFromToothBlock);
                    }
                    else
                    {
                        scanDefListLowerOnlyAfterRestorativeCenter.AddRange(scanDefsFromToothBlock);
                    }
                }
            }
            {
                // Merged scans are appended in a fixed order: upper after, upper till, lower
                // after, lower till. MergeScanDefinitions replaces the per-block filenames with a
                // name built from all the bucket's tooth numbers.
                ExtendedScanDefinition sdTmp = null;

                if (scanDefListUpperOnlyAfterRestorativeCenter.Count > 0)
                {
                    sdTmp = MergeScanDefinitions(scanDefListUpperOnlyAfterRestorativeCenter);
                    sdTmp.ScanDataType = ScanDataType.Preparation;
                    AppendExtraJawScanMarkerIfRequired(sdTmp);
                    scanDefList.Add(sdTmp);
                }

                if (scanDefListUpperOnlyTillRestorativeCenter.Count > 0)
                {
                    sdTmp = MergeScanDefinitions(scanDefListUpperOnlyTillRestorativeCenter);
                    AppendExtraJawScanMarkerIfRequired(sdTmp);
                    sdTmp.ScanDataType = ScanDataType.Preparation;
                    scanDefList.Add(sdTmp);
                }

                if (scanDefListLowerOnlyAfterRestorativeCenter.Count > 0)
                {
                    sdTmp = MergeScanDefinitions(scanDefListLowerOnlyAfterRestorativeCenter);
                    sdTmp.ScanDataType = ScanDataType.Preparation;
                    AppendExtraJawScanMarkerIfRequired(sdTmp);
                    scanDefList.Add(sdTmp);
                }

                if (scanDefListLowerOnlyTillRestorativeCenter.Count > 0)
                {
                    sdTmp = MergeScanDefinitions(scanDefListLowerOnlyTillRestorativeCenter);
                    sdTmp.ScanDataType = ScanDataType.Preparation;
                    AppendExtraJawScanMarkerIfRequired(sdTmp);
                    scanDefList.Add(sdTmp);
                }
            }
        }

        /// <summary>
        /// When the marker is forced, "-extrajawscan" is inserted before the extension while
        /// keeping the directory. For example, a base name "Proj-14-15" becomes
        /// "Proj-14-15-extrajawscan" with the same extension.
        /// </summary>
        private void AppendExtraJawScanMarkerIfRequired(ExtendedScanDefinition sd)
        {
            if (_settings.ForceExtraJawScanMarkerForOptimizedPreparations)
            {
                var filename = sd.OutputFilename;
                var baseName = Path.GetFileNameWithoutExtension(filename);
                var ext = Path.GetExtension(filename);
                var path = Path.GetDirectoryName(filename);

                sd.OutputFilename = Path.Combine(path, baseName + "-extrajawscan" + ext);
            }
        }



        /// <summary>
        /// from now on: number of dies := number of scandefenitions!
        /// </summary>
        /// <param name="scanDefList"></param>
        private void CreatePreparationScanDefinitionsForMultiDie(List<ExtendedScanDefinition> scanDefList)
        {
            // Teeth needing scans are collected in order, and a merged multidie definition is
            // flushed each time the count reaches DieCount. A null DieCount never matches, so each
            // list becomes one batch. The remainder is flushed at the end of each list, so batches
            // never span jaws unless the mixing setting is on. For example, with DieCount 3 and
            // lower preparations 31 to 34, the batches are [31, 32, 33] and [34].
            var sdSubList = new List<ExtendedScanDefinition>();
            var numUnits = 0;
            var List2ProceedPrepUnits = new List<IList<Tooth>>();
            if (ConfigBase.ApplicationSettings.ScanManagerScanPrepOnMultiDieMixUpperWithLowerJawPreps)
            {
                // With mixing on, all teeth form one list, so one batch may hold teeth from both
                // jaws.
                List2ProceedPrepUnits.Add(WorkingCopy.Teeth);
            }
            else
            {
                // Without mixing, lower-jaw teeth are processed before upper-jaw teeth.
                if (WorkingCopy.AnyToothInLowerJaw)
                {
                    List2ProceedPrepUnits.Add(WorkingCopy.TeethInLowerJaw);
                }
                if (WorkingCopy.AnyToothInUpperJaw)
                {
                    List2ProceedPrepUnits.Add(WorkingCopy.TeethInUpperJaw);
                }
            }

            foreach (var prepUnitsWholeJawBlock in List2ProceedPrepUnits)
            {
                foreach (var t in prepUnitsWholeJawBlock)
                {
                    var sd = GetScanDefinitionFromTooth(t);
                    if (sd != null)
                    {
                        sdSubList.Add(sd);
                        numUnits++;
                        if (numUnits == _settings.DieCount && _settings.DieCount != null)
                        {
                            scanDefList.Add(MergePrepScanDefinitionsForMultiDie(sdSubList));
                            sdSubList.Clear();
                            numUnits = 0;
                        }
                    }
                }
                if (numUnits > 0)
                {
                    scanDefList.Add(MergePrepScanDefinitionsForMultiDie(sdSubList));
                }
                // The reset after each list starts the next jaw with an empty batch, whether or
                // not a flush just happened.
                sdSubList.Clear();
                numUnits = 0;
            }
        }

        /// <summary>
        /// Merges a batch and then renames it: the project name, each tooth number, then
        /// "-extramultidiescan", then the merged file's extension. For example, teeth 31 to 33 give
        /// "Proj-31-32-33-extramultidiescan". EnforceMultiDiePlate keeps the transfer-plate loop in
        /// GetScanDefinitions away from it.
        /// </summary>
        private ExtendedScanDefinition MergePrepScanDefinitionsForMultiDie(List<ExtendedScanDefinition> sdList)
        {
            var sd = MergeScanDefinitions(sdList);
            string namePostfix = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;
            foreach (var sdItem in sdList)
            {
                if (sdItem.Teeth != null)
                {
                    foreach (var toothItem in sdItem.Teeth)
                    {
                        namePostfix += "-" + toothItem.Number;
                    }
                }
            }
            sd.OutputFilename = namePostfix + "-extramultidiescan" + Path.GetExtension(sd.OutputFilename);
            sd.EnforceMultiDiePlate = true;
            sd.Strategy = ScanType.MultidieScan;
            sd.ScanDataType = ScanDataType.Preparation;
            return sd;
        }

        /// <summary>
        /// Adds one scan per jaw that has teeth. When the antagonist is a mush bite and both jaws
        /// have teeth, a jaw without reconstructions gets a bite-impression scan tagged Antagonist
        /// instead of an overview; this is how mush-bite treatments get their bite data.
        /// </summary>
        private void CreateOverviewModelScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            var scansRequireBiteImpressionAdditionally =
                WorkingCopy.AntagonistType == AntagonistType.MushBite && WorkingCopy.TeethInBothJaws;

            if (WorkingCopy.AnyToothInUpperJaw)
            {
                var require = scansRequireBiteImpressionAdditionally && !WorkingCopy.UpperContainsReconstructions;

                var sd = new ExtendedScanDefinition { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT };
                
                sd.Teeth = WorkingCopy.TeethInUpperJaw;
                if (require)
                {
                    sd.Strategy = ScanType.BiteImpressionScan;
                    var teethTranslated = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(
                            WorkingCopy.TeethInUpperJaw), " ");
                    sd.Description = string.Format(ConfigBase.Translation["InsertBiteImpression.Upper"],
                        teethTranslated);
                    sd.FileNameUserFriendly =
                        string.Format(ConfigBase.Translation["FileName.BiteImpressionScan.Upper"],
                            teethTranslated);
                    sd.ScanDataType = ScanDataType.Antagonist;
                }
                else
                {
                    // The strategy and filename key come from base-class helpers that may swap the
                    // default overview values depending on the treatment.
                    sd.Strategy = GetScanTypeForUpper(this.Treatment, ScanType.OverviewScan);
                    if(_settings.UseExtraJawScanMarkerForScanPerUnit)
                    {
                        // Marked explicitly as not centered, so the transfer-plate loop in
                        // GetScanDefinitions can still flag this scan.
                        sd.IsSingleDieInCenter = false;
                    }
                    sd.Description = ConfigBase.Translation["InsertFullModel.Upper"];
                    sd.FileNameUserFriendly =
                        ConfigBase.Translation[GetScanDescriptionForUpper(this.Treatment, "FileName.OverviewScan.Upper")];
                    sd.ScanDataType = ScanDataType.Overview;
                }

                scanDefList.Add(sd);
            }
            if (WorkingCopy.AnyToothInLowerJaw)
            {
                var require = scansRequireBiteImpressionAdditionally && !WorkingCopy.LowerContainsReconstructions;

                var sd = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw" +
                                     DentalProjectNaming.MESH_EXT
                };
                sd.Teeth = WorkingCopy.TeethInLowerJaw;
                if (require)
                {
                    sd.Strategy = ScanType.BiteImpressionScan;
                    var teethTranslated =
                        ListUtils.ListAsString(
                            IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.TeethInLowerJaw), " ");
                    sd.Description = string.Format(ConfigBase.Translation["InsertBiteImpression.Lower"],
                        teethTranslated);
                    sd.FileNameUserFriendly =
                        string.Format(ConfigBase.Translation["FileName.BiteImpressionScan.Lower"], teethTranslated);
                    sd.ScanDataType = ScanDataType.Antagonist;
                }
                else
                {
                    // The lower overview is scanned on the transfer plate only when the
                    // articulator is treated as registered jaws and the jig is not used. That
                    // switches the description, filename key and help image to the plate variants.
                    var useTransferPlate = UseTransferPlateForArti && !IsRealArticulatorScan;
                    sd.Strategy = GetScanTypeForLower(this.Treatment, ScanType.OverviewScan);
                    if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                    {
                        sd.IsSingleDieInCenter = false;
                    }
                    sd.Description =
                        ConfigBase.Translation[useTransferPlate ? "InsertFullModel.LowerWithPlate" : "InsertFullModel.Lower"];

                    sd.FileNameUserFriendly = ConfigBase.Translation[
                        useTransferPlate
                            ? "FileName.OverviewScan.LowerWithPlate"
                            : GetScanDescriptionForLower(this.Treatment, "FileName.OverviewScan.Lower")];
                    sd.ScanDataType = ScanDataType.Overview;
                    if (useTransferPlate)
                    {
                        sd.UserScanHelpImageString = ModelWithArtiPlateLower;
                    }
                    else if (IsRealArticulatorScan)
                    {
                        sd.ForcedOrigin = Origin.Unregistered;
                    }
                }

                scanDefList.Add(sd);
            }
        }

        /// <summary>
        /// Scan-abutment step with three exclusive paths. Multi-die treatments look only at the
        /// lower flag and add one "-marker" scan. Implant reference or position scanners delegate
        /// to the implant-only generator. Everything else adds one scan per flagged jaw.
        /// </summary>
        private void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-marker" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.MultidieScan;
                    sd.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethLower;
                    // Display die ids are kept in tooth order here, without the string sort used
                    // for the multi-die preparation scan.
                    var teeth =
                            sd.ToothNumber.Select(id => DisplayDieIdFromDieId(id)) // display id
                                .ToList();
                    IList<string> teethTranslated = teeth;
                    teethTranslated = teeth;
                    var numTeeth = teethTranslated.Count;
                    sd.Description = string.Format(ConfigBase.Translation[numTeeth == 1 ? "InsertScanAbutmentSingle" : "InsertScanAbutmentPlural"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation[numTeeth == 1 ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ColorKeyForAll = "Scan.ScanAbutment";
                    sd.ScanDataType = ScanDataType.ScanAbutment;
                    scanDefList.Add(sd);
                    return;
                }
            }
            else if (_settings.IsImplantReferenceScanner || _settings.IsImplantPositionScanner)
            {
                // The implant-only generator is run on the same treatment. Its results are
                // relabelled as scan-abutment scans, so they keep their own filenames and
                // descriptions but take this strategy.
                var scanDefGenerator = new ScanDefinitionGeneratorImplantOnly(this.Treatment, ScanType.TactileScanOnePointWithCyl, false,
                    _settings.IsImplantPositionScanner);

                var scanDefinitions = scanDefGenerator.GetScanDefinitions();
                // A null result from the implant-only generator adds nothing, and the method ends
                // without the per-jaw abutment scans.
                if (scanDefinitions != null)
                {
                    foreach (var sd in scanDefinitions)
                    {
                        sd.Strategy = ScanType.ScanAbutmentScan;
                    }
                    scanDefList.AddRange(scanDefinitions);
                    return;
                }
            }
            else
            {
                // The single or plural text key follows the count of localized teeth, e.g. one
                // tooth picks "InsertScanAbutmentSingle".
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredUpper)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-marker" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.ScanAbutmentScan;
                    sd.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethUpper;

                    IList<string> teethTranslated =
                        IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethUpper);
                    var numTeeth = teethTranslated.Count;
                    sd.Description = string.Format(ConfigBase.Translation[numTeeth == 1 ? "InsertScanAbutmentSingle" : "InsertScanAbutmentPlural"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation[numTeeth == 1 ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ColorKeyForAll = "Scan.ScanAbutment";
                    sd.ScanDataType = ScanDataType.ScanAbutment;
                    scanDefList.Add(sd);
                }

                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-marker" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.ScanAbutmentScan;
                    sd.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethLower;
                    IList<string> teethTranslated =
                        IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethLower);
                    var numTeeth = teethTranslated.Count;
                    sd.Description = string.Format(ConfigBase.Translation[numTeeth == 1 ? "InsertScanAbutmentSingle" : "InsertScanAbutmentPlural"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation[numTeeth == 1 ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ScanDataType = ScanDataType.ScanAbutment;
                    sd.ColorKeyForAll = "Scan.ScanAbutment";
                    scanDefList.Add(sd);
                }
            }
        }


        /// <summary>
        /// Situ step. Multi-die treatments look only at the lower flag and add a MultidieScan named
        /// "-lowerjaw-situ" with display die ids. Other treatments add a StandardScan per flagged
        /// jaw. The description is a fixed text; only the user-facing filename lists the teeth.
        /// </summary>
        private void CreateSituScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            var teethTranslated = new List<string>();
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateSituScanRequiredLower)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.MultidieScan;
                    sd.Teeth = WorkingCopy.SeparateSituScanTeethLower;

                    teethTranslated = sd.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                    var numUnits = teethTranslated.Count;
                    sd.Description = ConfigBase.Translation["InsertSitu.MultiDie"];
                    sd.ScanDataType = ScanDataType.Situ;
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.MultiDie"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ColorKeyForAll = "Scan.Situ";
                    scanDefList.Add(sd);
                }
            }
            else
            {
                if (WorkingCopy.IsSeparateSituScanRequiredUpper)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-situ" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.StandardScan;
                    sd.Teeth = WorkingCopy.SeparateSituScanTeethUpper;
                    teethTranslated = IScanDefinitionGenerator.GetTeethNumberLocalized(sd.Teeth);
                    var numTeeth = teethTranslated.Count;
                    sd.Description = ConfigBase.Translation["InsertSitu.Upper"];
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ColorKeyForAll = "Scan.Situ";
                    sd.ScanDataType = ScanDataType.Situ;
                    scanDefList.Add(sd);
                }

                if (WorkingCopy.IsSeparateSituScanRequiredLower)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.StandardScan;
                    sd.Teeth = WorkingCopy.SeparateSituScanTeethLower;
                    teethTranslated = IScanDefinitionGenerator.GetTeethNumberLocalized(sd.Teeth);
                    var numTeeth = teethTranslated.Count;
                    sd.Description = ConfigBase.Translation["InsertSitu.Lower"];
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Lower"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ColorKeyForAll = "Scan.Situ";
                    sd.ScanDataType = ScanDataType.Situ;
                    scanDefList.Add(sd);

                }
            }
        }

        /// <summary>
        /// True when settings treat the articulator as registered jaws and the antagonist type is
        /// an articulator type. It then steers overview, antagonist, naming and plate flags.
        /// </summary>
        private bool UseTransferPlateForArti => _settings.TreatArticulatorAsRegisteredJaws && WorkingCopy.AntagonistType.IsArticulatorType();

        /// <summary>
        /// True only for the articulator jig option combined with an articulator antagonist type.
        /// </summary>
        private bool IsRealArticulatorScan => _settings.ArticulationOptionForScanning == ArticulationOption.ArticulatorJig && WorkingCopy.AntagonistType.IsArticulatorType();

        /// <summary>
        /// Chooses antagonist-related scans by antagonist type, after first checking the static
        /// allow-list.
        /// </summary>
        private void CreateAntagonistScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            
            // A disallowed type is reported with its translated name and produces no scans.
            if (AllowedAntagonistTypes != null && !AllowedAntagonistTypes.Contains(WorkingCopy.AntagonistType))
            {
                AppendError(ConfigBase.Translation.StringFormat("AntagonistNotSupported", new object[] { TranslateAntagonist(WorkingCopy.AntagonistType) }));
                return;
            }

            var workingCopyAntagonistType = WorkingCopy.AntagonistType;
            // With the transfer-plate mode, articulator antagonists either add nothing (no
            // vestibular scan required) or are treated as registered jaws, so the vestibular
            // branch below runs instead of the articulator plate scans.
            if (UseTransferPlateForArti)
            {
                if(!_settings.VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws)
                {
                    return;
                }
                workingCopyAntagonistType = AntagonistType.RegisteredJaws;
            }

            switch (workingCopyAntagonistType)
            {
                case AntagonistType.SoftwareRegistrationAD:
                    CreateAntagonistScanForSoftwareRegistrationAD(scanDefList);
                    break;

                case AntagonistType.RegisteredJaws:
                case AntagonistType.SoftwareRegistration:
                    // A vestibular bite registration needs teeth in both jaws; with only one jaw
                    // this case adds nothing.
                    if (WorkingCopy.TeethInBothJaws)
                    {
                        ExtendedScanDefinition sd = null;
                        List<string> teethTranslated = null;
                        sd = new ExtendedScanDefinition
                        {
                            OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-biteregister" + VESTIBULAR_EXT
                        };
                        sd.Teeth = WorkingCopy.Teeth;
                        sd.Strategy = ScanType.VestibularRegistrationScan;
                        teethTranslated = IScanDefinitionGenerator.GetTeethNumberLocalized(sd.Teeth);
                        var numTeeth = teethTranslated.Count;
                        string scanFormat = null;
                        // The chosen key is used three ways: with a "FileName." prefix for the
                        // user filename, alone for the description, and as the help image keyword.
                        // For example, ArticulatorPlate gives
                        // "FileName.VestibularScanUsingArticulatorPlate".
                        switch (_settings.ArticulationOptionForScanning)
                        {
                            case ArticulationOption.ArticulatorJig:
                                scanFormat = "VestibularScanUsingArticulator";
                                break;
                            case ArticulationOption.ArticulatorPlate:
                                scanFormat = "VestibularScanUsingArticulatorPlate";
                                break;
                            case ArticulationOption.TransferPlate:
                            default:
                                scanFormat = "VestibularScan";
                                break;
                        }
                        sd.FileNameUserFriendly = ConfigBase.Translation["FileName." + scanFormat];
                        sd.Description = ConfigBase.Translation[scanFormat];
                        sd.UserScanHelpImageString = scanFormat;
                        sd.ScanDataType = ScanDataType.Registration;
                        sd.StoreAsPointCloud = true;
                        scanDefList.Add(sd);
                    }
                    break;

                case AntagonistType.ArticulatorPforzheim:
                case AntagonistType.ArticulatorPforzheimLegacy:
                case AntagonistType.ArticulatorKoblach:
                case AntagonistType.ArticulatorMunich:
                case AntagonistType.ArticulatorBiberach:
                case AntagonistType.ArticulatorBrazil:
                case AntagonistType.ArticulatorLouisville:
                    CreateAntagonistScanForArticulator(scanDefList);
                    break;

                // No antagonist scan for a mush bite; when both jaws have teeth,
                // CreateOverviewModelScanDefinitions adds bite-impression scans instead.
                case AntagonistType.MushBite:
                    // not sure why, but in all cases it does not matter to scan antagonist
                    break;

                default:
                    // Unlike the allow-list error above, this message is looked up without the
                    // antagonist name argument.
                    AppendError(ConfigBase.Translation["AntagonistNotSupported"]);
                    break;
            }
        }

        /// <summary>
        /// Articulator antagonists can get up to two scans. First comes a plate scan, unless the
        /// jig is used; the base setting ArticulatorPlateScanningUpperOrLower decides the jaw, and
        /// it is added only if the treatment has teeth in that jaw or jaws. Second comes a
        /// vestibular bite registration when that option is on and both jaws have teeth.
        /// </summary>
        private void CreateAntagonistScanForArticulator(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition sd = null;

            string projectName = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;

            string filenamePostfix = "";

            string plateScanningDescription = "";
            string plateScanningUserHelpImage = "";
            string translateidFileName = "";

            if(!IsRealArticulatorScan)
            {
                var transferPlateSuppored = false;
                // There is no default branch, so any other plate value leaves the support flag
                // false and no plate scan is added.
                switch (ArticulatorPlateScanningUpperOrLower)
                {
                    case ArtiPlateForScan.Upper:
                        transferPlateSuppored = this.Treatment.AnyToothInUpperJaw;
                        filenamePostfix = projectName + "-upperjaw-artiregister" + VESTIBULAR_EXT;
                        plateScanningDescription = ConfigBase.Translation["ModelWithArtiPlate.Upper"];
                        plateScanningUserHelpImage = "ModelWithArtiPlate.Upper";
                        translateidFileName = ConfigBase.Translation["FileName.ModelWithArtiPlate.Upper"];
                        break;

                    case ArtiPlateForScan.Lower:
                        transferPlateSuppored = this.Treatment.AnyToothInLowerJaw;
                        filenamePostfix = projectName + "-lowerjaw-artiregister" + VESTIBULAR_EXT;
                        plateScanningDescription = ConfigBase.Translation[ModelWithArtiPlateLower];
                        translateidFileName = ConfigBase.Translation["FileName.ModelWithArtiPlate.Lower"];
                        plateScanningUserHelpImage = ModelWithArtiPlateLower;
                        break;

                    case ArtiPlateForScan.Both:
                        transferPlateSuppored = this.Treatment.AnyToothInLowerJaw && this.Treatment.AnyToothInUpperJaw;
                        filenamePostfix = projectName + "-artiregister" + VESTIBULAR_EXT;
                        translateidFileName = ConfigBase.Translation["FileName.ModelWithArtiPlate.Both"];
                        plateScanningDescription = ConfigBase.Translation["ModelWithArtiPlate.Both"];
                        plateScanningUserHelpImage = "ModelWithArtiPlate.Both";
                        break;
                }

                if (transferPlateSuppored)
                {
                    // The plate scan has an empty tooth list and is stored as a point cloud. Its
                    // extension follows VESTIBULAR_EXT.
                    sd = IScanDefinitionGenerator.CreateScanDefinition(
                        filenamePostfix,
                        ScanType.ArticulatorPlate,
                        ScanDataType.Registration,
                        new List<Tooth>(), plateScanningDescription, translateidFileName, null, plateScanningUserHelpImage);
                    sd.StoreAsPointCloud = true;

                    scanDefList.Add(sd);
                }
            }

            if (ArticulatorPlateScanningIncludeVestibulaer 
                && this.Treatment.AnyToothInLowerJaw 
                && this.Treatment.AnyToothInUpperJaw)
            {
                // With the jig the file is "-biteregister"; without it, "-lowerjaw-biteregister".
                // For example, project "Proj" with a plate gives "Proj-lowerjaw-biteregister" plus
                // the vestibular extension.
                filenamePostfix = "biteregister";
                if (!IsRealArticulatorScan)
                {
                    filenamePostfix = "lowerjaw-" + filenamePostfix;
                }
                sd = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + filenamePostfix + VESTIBULAR_EXT
                };
                sd.Strategy = ScanType.VestibularRegistrationScan;
                sd.Teeth = WorkingCopy.Teeth;

                string scanFormat = null;
                // Same key selection as the registered-jaws case, so both paths show the same
                // texts for the same articulation option.
                switch (_settings.ArticulationOptionForScanning)
                {
                    case ArticulationOption.ArticulatorJig:
                        scanFormat = "VestibularScanUsingArticulator";
                        break;
                    case ArticulationOption.ArticulatorPlate:
                        scanFormat = "VestibularScanUsingArticulatorPlate";
                        break;
                    case ArticulationOption.TransferPlate:
                    default:
                        scanFormat = "VestibularScan";
                        break;
                }
                sd.Description = ConfigBase.Translation[scanFormat];
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName." + scanFormat];
                sd.UserScanHelpImageString = scanFormat;
                sd.ScanDataType = ScanDataType.Registration;
                sd.StoreAsPointCloud = true;

                scanDefList.Add(sd);
                return;
            }
        }

        /// <summary>
        /// Extension for vestibular and articulator-plate files: the mesh extension when the
        /// scanner delivers triangle patches, otherwise the point-cloud extension.
        /// </summary>
        private string VESTIBULAR_EXT
        {
            get
            {
                if (_settings.ScannerDeliversTrianglePatchesInsteadOfPointClouds)
                {
                    return DentalProjectNaming.MESH_EXT;
                }
                else
                {
                    return DentalProjectNaming.POINT_CLOUD_EXT;
                }
            }
        }

        /// <summary>
        /// Needs teeth in both jaws. It then adds an upper bite-plate StandardScan saved as a mesh,
        /// followed by a lower vestibular scan saved with VESTIBULAR_EXT. It returns true whether
        /// or not anything was added, and the caller ignores the result.
        /// </summary>
        private bool CreateAntagonistScanForSoftwareRegistrationAD(List<ExtendedScanDefinition> scanDefList)
        {
            var sd = null as ExtendedScanDefinition;
            if (((this.WorkingCopy.TeethInUpperJaw != null) && (this.WorkingCopy.TeethInUpperJaw.Count > 0)) &&
                ((this.WorkingCopy.TeethInLowerJaw != null) && (this.WorkingCopy.TeethInLowerJaw.Count > 0)))
            {
                sd = new ExtendedScanDefinition
                {
                    OutputFilename = this.WorkingCopy.ProjectPath + "\\" + this.WorkingCopy.ProjectName + "-upperjaw-biteregister" + DentalProjectNaming.MESH_EXT
                };
                sd.Teeth = this.WorkingCopy.TeethInUpperJaw;
                sd.Strategy = ScanType.StandardScan;
                sd.Description = ConfigBase.Translation["BitePlate.Upper.AD"];
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName.BitePlate.Upper.AD"];
                sd.ColorKeyForAll = "Scan.PatientRegistration";
                sd.UserScanHelpImageString = "BitePlate.Upper.AD";
                sd.ScanDataType = ScanDataType.Registration;
                scanDefList.Add(sd);
                sd = new ExtendedScanDefinition
                {
                    OutputFilename = this.WorkingCopy.ProjectPath + "\\" + this.WorkingCopy.ProjectName + "-lowerjaw-biteregister" + VESTIBULAR_EXT
                };
                sd.Strategy = ScanType.VestibularRegistrationScan;
                sd.Teeth = this.WorkingCopy.TeethInLowerJaw;
                sd.Description = ConfigBase.Translation["VestibularScan"];
                sd.FileNameUserFriendly = ConfigBase.Translation["FileName.VestibularScan"];
                sd.UserScanHelpImageString = "VestibularScan";
                sd.ScanDataType = ScanDataType.Registration;
                sd.Strategy = ScanType.VestibularRegistrationScan;
                sd.StoreAsPointCloud = true;
                scanDefList.Add(sd);
            }
            return true;

        }

        /// <summary>
        /// Gingiva step, built like the situ step. Multi-die treatments look only at the lower flag
        /// and use one "-gingiva" MultidieScan with display die ids. Other treatments add a
        /// StandardScan per flagged jaw.
        /// </summary>
        private void CreateGingivaScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            var teethTranslated = new List<string>();
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateGingivaScanRequiredLower)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-gingiva" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.MultidieScan;
                    sd.Teeth = WorkingCopy.SeparateGingivaScanTeethLower;
                    sd.ColorKeyForAll = "Scan.Gingiva";
                    teethTranslated = sd.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                    var numTeeth = teethTranslated.Count;
                    sd.Description = ConfigBase.Translation["InsertGingiva.MultiDie"];
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.MultiDie"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ScanDataType = ScanDataType.Gingiva;
                    scanDefList.Add(sd);
                }
            }
            else
            {
                if (WorkingCopy.IsSeparateGingivaScanRequiredUpper)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-gingiva" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.StandardScan;
                    sd.Teeth = WorkingCopy.SeparateGingivaScanTeethUpper;
                    teethTranslated = IScanDefinitionGenerator.GetTeethNumberLocalized(sd.Teeth);
                    var numTeeth = teethTranslated.Count;
                    sd.Description = ConfigBase.Translation["InsertGingiva.Upper"];
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Upper"], ListUtils.ListAsString(teethTranslated, " "));
                    sd.ColorKeyForAll = "Scan.Gingiva";
                    sd.ScanDataType = ScanDataType.Gingiva;
                    scanDefList.Add(sd);
                }

                if (WorkingCopy.IsSeparateGingivaScanRequiredLower)
                {
                    var sd = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-gingiva" + DentalProjectNaming.MESH_EXT
                    };
                    sd.Strategy = ScanType.StandardScan;
                    sd.Teeth = WorkingCopy.SeparateGingivaScanTeethLower;
                    sd.ColorKeyForAll = "Scan.Gingiva";
                    teethTranslated = IScanDefinitionGenerator.GetTeethNumberLocalized(sd.Teeth);
                    var numTeeth = teethTranslated.Count;
                    sd.Description = ConfigBase.Translation["InsertGingiva.Lower"];
                    sd.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Lower"], DentalConfig.ListUtils.ListAsString(teethTranslated, " "));
                    sd.ScanDataType = ScanDataType.Gingiva;
                    scanDefList.Add(sd);
                }
            }
        }

        /// <summary>
        /// Joins the teeth of the given definitions, in input order, into one PreparationScan. The
        /// filename lists every tooth number, e.g. "Proj-14-15-16" plus the mesh extension. The
        /// inputs' own filenames and strategies are discarded. An empty input gives a name with no
        /// numbers and the plural text key, since the count is zero.
        /// </summary>
        private ExtendedScanDefinition MergeScanDefinitions(List<ExtendedScanDefinition> scanDefs)
        {
            var retVal = new ExtendedScanDefinition { Teeth = new List<Tooth>() };
            retVal.Strategy = ScanType.PreparationScan;
            string namePostfix = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;
            List<string> postfixList2DisplayDieIds = null;
            foreach (var sd in scanDefs)
            {
                if (sd.Teeth != null)
                {
                    foreach (var t in sd.Teeth)
                    {
                        retVal.Teeth.Add(t);
                        namePostfix += "-" + t.Number;
                    }
                }
            }
            // The text shows display die ids for multi-die treatments and localized tooth numbers
            // otherwise; the filename always uses raw numbers.
            if (this.Treatment.IsMultiDieTreatment)
            {
                postfixList2DisplayDieIds = retVal.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList();
            }
            else
            {
                postfixList2DisplayDieIds = IScanDefinitionGenerator.GetTeethNumberLocalized(
                        retVal.Teeth);
            }
            retVal.OutputFilename = namePostfix + DentalProjectNaming.MESH_EXT;
            var numUnits = retVal.ToothNumber.Count;
            retVal.Description = string.Format(ConfigBase.Translation[numUnits == 1 ? "InsertTooth" : "InsertTeeth"], ListUtils.ListAsString(postfixList2DisplayDieIds, " "));
            retVal.FileNameUserFriendly = string.Format(ConfigBase.Translation[numUnits == 1 ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"], ListUtils.ListAsString(postfixList2DisplayDieIds, " "));
            return retVal;
        }

        /// <summary>
        /// Splits one tooth block into up to two preparation groups. The first holds the teeth
        /// needing scans that a left-to-right walk reaches. The second holds teeth needing scans
        /// that the walk jumped over. Filenames set here are replaced when MergeScanDefinitions
        /// merges the groups.
        /// </summary>
        private IList<ExtendedScanDefinition> GetScanDefinitionsFromToothBlock(ToothBlock toothBlock)
        {
            var retVal = new List<ExtendedScanDefinition>();
            // Drops certain missing teeth before the walk. It drops a missing tooth whose two
            // neighbours are both present, as in crown 13, missing 14, crown 15. It drops a
            // missing tooth with no previous tooth. It drops a missing last tooth that follows a
            // single leading unit. A missing tooth after two or more units is kept.
            var allTeethInBlock = toothBlock.ToothInBlock.Where(
            t =>
            {
                return !( // exceptions from rule
                          (t.PreparationType == PreparationTypes.Missing &&
                              toothBlock.HasNext(t) && toothBlock.GetNext(t).PreparationType != PreparationTypes.Missing &&
                              toothBlock.HasPrev(t) && toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing) // missing teeth in the middle of blocks
                          || (t.PreparationType == PreparationTypes.Missing && !toothBlock.HasPrev(t)) // leading missing teeth
                          || (t.PreparationType == PreparationTypes.Missing
                                && !toothBlock.HasNext(t)
                                && toothBlock.HasPrev(t)
                                && toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing
                                && !toothBlock.HasPrev(toothBlock.GetPrev(t))) // trailing missing tooth after a single unit
                          );
            }).ToList();
            var proceededTeeth = new List<Tooth>();
            var unitListNeedScans = new List<Tooth>();
            Tooth current = null;
            Tooth next = null;
            bool again = false;
            // skip all leading teeth without scan requirements
            int i = 0;
            // Skipped leading teeth are recorded as processed, so they never end up in the second
            // group.
            while (i < allTeethInBlock.Count && (allTeethInBlock[i].PreparationType == PreparationTypes.Antagonist ||  allTeethInBlock[i].PreparationType == PreparationTypes.Missing || allTeethInBlock[i].PreparationType == PreparationTypes.Healthy || allTeethInBlock[i].ScanAbutmentScan == true))
            {
                proceededTeeth.Add(allTeethInBlock[i]);
                i++;
            }

            // The first non-skipped tooth becomes the walk's start. It joins the scan group only
            // if it needs a scan; a pontic, for example, starts the walk but is not scanned
            // itself.
            if (i < allTeethInBlock.Count)
            {
                current = allTeethInBlock[i];
                if (IsToothScanRequired(current))
                {
                    unitListNeedScans.Add(current);
                }
                proceededTeeth.Add(current);
            }

            while (current != null)
            {
                next = null;
                if (i + 1 < allTeethInBlock.Count)
                {
                    next = allTeethInBlock[i + 1];
                }

                if (next != null)
                {
                    // After a run of skippable teeth, the first tooth that follows joins the group
                    // without a ScanableTogether check against the tooth before the run.
                    if (CanSkipToothScan(next))
                    {
                        // go on and combine all teeth that don't require scans
                        again = true;
                        while (again)
                        {
                            if (i + 1 < allTeethInBlock.Count)
                            {
                                next = allTeethInBlock[i + 1];
                                proceededTeeth.Add(next);
                                again = CanSkipToothScan(next);
                                i++;
                            }
                            else
                            {
                                again = false;
                            }
                        }
                        if (next == null)
                        {
                            // when we are at the end of the block we can break
                            current = null;
                            continue;
                        }
                        else
                        {
                            // we need a scan for this unit and we go on ; without extra check if adjacents can be scanned together!
                            proceededTeeth.Add(next);
                            if (IsToothScanRequired(next))
                            {
                                unitListNeedScans.Add(next);
                            }
                            current = next;
                            continue;
                        }
                    }
                    // check if next unit can be scanned together
                    if (ScanableTogether(current, next))
                    {
                        if (IsToothScanRequired(next))
                        {
                            unitListNeedScans.Add(next);
                        }
                        proceededTeeth.Add(next);
                        current = next;
                        i++;
                    }
                    else
                    {
                        // next unit can not be scanned together go 2 units forward.
                        next = null;
                        // The jump goes exactly two teeth ahead. If fewer remain, the walk ends,
                        // and any skipped tooth needing a scan is picked up by the second group.
                        if (i + 2 < allTeethInBlock.Count)
                        {
                            next = allTeethInBlock[i + 2];
                        }
                        if (next != null)
                        {
                            if (IsToothScanRequired(next))
                            {
                                unitListNeedScans.Add(next);
                            }
                            proceededTeeth.Add(next);
                            current = next;
                            i += 2;
                        }
                        else
                        {
                            current = null;
                        }
                    }
                }
                else
                {
                    current = null;
                    continue;
                }
            }

            // Only teeth that need scans are in this group; pontics and other units the walk
            // passes through are not.
            if (unitListNeedScans != null && unitListNeedScans.Count != 0)
            {
                var sdt = new ExtendedScanDefinition { OutputFilename = "test.stl" };
                sdt.Strategy = ScanType.PreparationScan;
                sdt.Teeth = unitListNeedScans;
                retVal.Add(sdt);
            }

            // Catches teeth the walk jumped over that still need scans. Together with the first
            // group, this puts every scan-requiring tooth of the filtered block into exactly one
            // group.
            var unitListMissYetWithScanRequirement =
                allTeethInBlock.Where(
                    t => (!proceededTeeth.Contains(t) && !CanSkipToothScan(t) && IsToothScanRequired(t))).ToList();
            if (unitListMissYetWithScanRequirement.Count > 0)
            {
                var sddt = new ExtendedScanDefinition { OutputFilename = "test2.stl" };
                sddt.Strategy = ScanType.PreparationScan;
                sddt.Teeth = unitListMissYetWithScanRequirement;
                retVal.Add(sddt);
            }

            return retVal;
        }

        /// <summary>
        /// Missing, antagonist and healthy teeth can be passed over. Pontics and scan-abutment
        /// teeth are not skippable, so the walk treats them as units even though they need no
        /// preparation scan.
        /// </summary>
        private static bool CanSkipToothScan(Tooth next)
        {
            return next.PreparationType == PreparationTypes.Missing || next.PreparationType == PreparationTypes.Antagonist ||
                   next.PreparationType == PreparationTypes.Healthy;
        }

        /// <summary>
        /// Only teeth that are not missing, antagonist, healthy or pontic, and not flagged for a
        /// scan-abutment scan, get a preparation scan. This public static test is also used for the
        /// single-tooth handling in GetScanDefinitions.
        /// </summary>
        public static bool IsToothScanRequired(Tooth next)
        {
            return next.PreparationType != PreparationTypes.Missing
                && next.PreparationType != PreparationTypes.Antagonist
                && next.PreparationType != PreparationTypes.Healthy
                && next.PreparationType != PreparationTypes.Pontic
                && next.ScanAbutmentScan != true;
        }

        /// <summary>
        /// Two teeth can share a scan unless both are inlays or crowns. So crown with inlay gives
        /// false, while crown with pontic gives true. A null on one side, or the same instance on
        /// both, counts as scannable together.
        /// </summary>
        private bool ScanableTogether(Tooth t1, Tooth t2)
        {
            if ((t1 == null && t2 != null) || (t1 != null && t2 == null) || ReferenceEquals(t1, t2))
            {
                // one unit is null or t1 == t2 
                return true;
            }
            bool t1IsTwinDie = t1.PreparationType == PreparationTypes.Inlay || t1.PreparationType == PreparationTypes.Crown;
            bool t2IsTwinDie = t2.PreparationType == PreparationTypes.Inlay || t2.PreparationType == PreparationTypes.Crown;

            // if 2 twinDies we don't scan them together
            return !(t1IsTwinDie && t2IsTwinDie);
        }
    }
}
