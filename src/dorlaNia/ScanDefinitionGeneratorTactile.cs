/*
 * Builds the ordered list of scan definitions for a tactile scan of a dental treatment. Each
 * definition names the teeth to scan, a scan strategy, a data type, an output mesh path and
 * translated user-facing texts. GetScanDefinitions takes one of two paths: it either produces only
 * merged preparation scans, or it runs the full sequence of scan-abutment, wax-up, situ, gingiva,
 * antagonist, overview and preparation steps. In the full path each step appends to one shared
 * list, while a parallel scanOrder list records the data-type sequence later used for sorting.
 * Preparation teeth are split per tooth block by GetPrepScanDefinitionsFromToothBlock, which keeps
 * adjacent crowns and inlays apart, and are then merged per jaw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using dorlaNia.Model;
using DentalConfig.ScanManager;
using DentalConfig;

namespace dorlaNia
{
    /// <summary>
    /// Overrides GetScanDefinitions of its IScanDefinitionGenerator base. It relies on these base
    /// members: WorkingCopy, Treatment, Warnings, AppendError, DieIdConverter and the die-id and
    /// tooth-number display helpers.
    /// </summary>
    public class ScanDefinitionGeneratorTactile : IScanDefinitionGenerator
    {

        /// <summary>
        /// Helper generator built once in the constructor for the same treatment. Scan-abutment
        /// definitions are delegated to it, and its DieIdConverter is reassigned before each
        /// delegation.
        /// </summary>
        private ScanDefinitionGeneratorImplantOnly sdgImplantOnly;
        /// <summary>
        /// Settings given at construction. They are read throughout to choose between per-unit,
        /// extra-jaw-marker and optimized preparation scans, and
        /// GeneratePreparationsOnlyScanDefinitionList writes UseScanPerUnit on them.
        /// </summary>
        private ScanDefinitionGeneratorSettingsTactile _settings;

        public static List<AntagonistType> AllowedAntagonistTypes { get; set; }

        PreparationTypes[] PrepTypes2SeparateTeeth = new PreparationTypes[] { PreparationTypes.Crown, PreparationTypes.Inlay, PreparationTypes.Missing };

        /// <summary>
        /// Null settings, or settings without a Treatment, throw ArgumentNullException before any
        /// field is assigned. As a result the implant-only helper below is never created without a
        /// treatment.
        /// </summary>
        protected internal ScanDefinitionGeneratorTactile(ScanDefinitionGeneratorSettingsTactile settings)
        {
            if (settings == null) throw new ArgumentNullException("settings==null");
            if (settings.Treatment == null) throw new ArgumentNullException("settings.Treatment==null");
            this._settings = settings;
            this.Treatment = settings.Treatment;

            // The helper is fixed to the one-point-with-cylinder tactile scan type and is given
            // this generator's treatment.
            sdgImplantOnly = new ScanDefinitionGeneratorImplantOnly(this.Treatment, ScanType.TactileScanOnePointWithCyl, false, false);
        }

        /// <summary>
        /// Clears Warnings, then fills a new list through one of two generation paths. It stamps
        /// every definition with the project name and applies the base naming post-processing.
        /// Except for multi-die treatments, it then sorts by jaw and by the data-type sequence
        /// collected in scanOrder. Each call builds and returns a fresh list.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {

            Warnings = "";


            List<ExtendedScanDefinition> scanDefList = new List<ExtendedScanDefinition>();
            List<Model.ScanDataType> scanOrder = new List<ScanDataType>();

            // In the preparations-only path nothing is added to scanOrder, so the later sort
            // receives an empty data-type sequence.
            if (_settings.ForcePreparationsAsExtraJawScanOnly)
            {
                GeneratePreparationsOnlyScanDefinitionList(scanDefList, scanOrder);
            }
            else
            {
                GenerateFullScanDefinitionList(scanDefList, scanOrder);
            }

            // add project name in scan definition descr.
            foreach (ExtendedScanDefinition scanDef in scanDefList)
            {
                // Runs after generation, so every definition carries the same project name,
                // including those appended by the implant-only helper.
                scanDef.ProjectName = WorkingCopy.ProjectName;
            }

            PostProcessScanDefinitionNaming(scanDefList);

            // Multi-die treatments keep the order in which the steps appended their definitions.
            // The comparer is told whether the antagonist is a MushBite, the only antagonist type
            // for which CreateAntagonistScanDefinitions emits a definition.
            if (!WorkingCopy.IsMultiDieTreatment)
                UpperThenLowerThenBothScanDefinitionComparer.Sort(scanDefList, scanOrder, WorkingCopy.AntagonistType == AntagonistType.MushBite, true);



            return scanDefList;
        }

        /// <summary>
        /// Preparations-only path: it switches per-unit scanning off on the settings object, and
        /// that change stays in place for anything else that later reads the same settings. For
        /// single-die treatments it builds merged preparation scans with neighbours forced
        /// together. Multi-die treatments get no definitions here.
        /// </summary>
        private void GeneratePreparationsOnlyScanDefinitionList(List<ExtendedScanDefinition> scanDefList, List<Model.ScanDataType> scanOrder)
        {
            _settings.UseScanPerUnit = false;
            if (!WorkingCopy.IsMultiDieTreatment)
            {
                CreatePreparationScanDefinitionsOptimized(scanDefList, true);
            }
        }

        /// <summary>
        /// Full path: each step appends to scanDefList and records its data type in scanOrder in
        /// the same sequence. A type is recorded even when its step adds nothing. Gingiva is
        /// recorded twice because two separate steps emit gingiva scans.
        /// </summary>
        private void GenerateFullScanDefinitionList(List<ExtendedScanDefinition> scanDefList, List<Model.ScanDataType> scanOrder)
        {
            // 1. scanabutments
            CreateScanAbutmentScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.ScanAbutment);

            // 2. waxup
            CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId, false);
            scanOrder.Add(ScanDataType.Waxup);

            // 3. situ, prep, antagonist, gingiva
            CreateSituScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.Situ);

            CreateGingivaScanDefinitions(scanDefList, false);
            scanOrder.Add(ScanDataType.Gingiva);

            CreateGingivaScanAbutmentScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.Gingiva);



            // Appends at most one bite-impression scan of the opposing jaw. A non-MushBite
            // antagonist instead adds a translated error.
            CreateAntagonistScanDefinitions(scanDefList);
            scanOrder.Add(Model.ScanDataType.Antagonist);


            // Multi-die treatments get one preparation definition covering all teeth instead of
            // overview and per-tooth preparation scans. Overview and Preparation are therefore not
            // recorded in scanOrder here.
            if (WorkingCopy.IsMultiDieTreatment)
            {
                scanDefList.Add(GetScanDefinitionForMultiDieTreatment());
            }
            else
            {

                // With the extra-jaw marker, a per-jaw scan of the crown and inlay teeth is added
                // before the per-tooth scans. Those definitions use the OverviewScan strategy but
                // carry ScanDataType.Preparation.
                if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                {
                    CreateOverviewModelScanDefinitions(scanDefList);
                    scanOrder.Add(ScanDataType.Overview);
                }


                // Per-unit or marker mode gives one preparation scan per tooth that needs one.
                // Otherwise teeth are grouped into merged scans per jaw without forcing neighbours
                // into one definition.
                if (_settings.UseScanPerUnit || _settings.UseExtraJawScanMarkerForScanPerUnit)
                {
                    CreatePreparationScanDefinitions(scanDefList);

                }
                else
                {
                    CreatePreparationScanDefinitionsOptimized(scanDefList, false);
                }
                scanOrder.Add(Model.ScanDataType.Preparation);

                CreateOverviewScanDefinitions(scanDefList);
                scanOrder.Add(ScanDataType.Overview);
            }



            // Moves Preparation to the end of scanOrder. For a single-die treatment with the
            // marker, the sequence ends Overview, Preparation, Overview and becomes Overview,
            // Overview, Preparation. For multi-die treatments Preparation was never recorded, so
            // Remove finds nothing and Add simply appends it.
            if (_settings.UseExtraJawScanMarkerForScanPerUnit)
            {
                scanOrder.Remove(ScanDataType.Preparation);
                scanOrder.Add(ScanDataType.Preparation);
            }
        }

        /// <summary>
        /// Lazily builds and caches sixteen upper teeth in the order 11 to 18, then 28 down to 21.
        /// Every later read returns the same cached list object.
        /// </summary>
        private List<Model.Tooth> UpperJawTeeth
        {
            get
            {
                if (_UpperJawTeeth == null)
                {
                    _UpperJawTeeth = new List<Model.Tooth>();
                    for (int idx = 1; idx < 9; idx++)
                    {
                        _UpperJawTeeth.Add(new Model.Tooth() { Number = 10 + idx });
                    }
                    for (int idx = 8; idx > 0; idx--)
                    {
                        _UpperJawTeeth.Add(new Model.Tooth() { Number = 20 + idx });
                    }
                }
                return _UpperJawTeeth;
            }
        }

        /// <summary>
        /// Lazily builds and caches sixteen lower teeth in the order 38 down to 31, then 41 to 48.
        /// Every later read returns the same cached list object.
        /// </summary>
        private List<Model.Tooth> LowerJawTeeth
        {
            get
            {
                if (_LowerJawTeeth == null)
                {
                    _LowerJawTeeth = new List<Model.Tooth>();
                    for (int idx = 8; idx > 0; idx--)
                    {
                        _LowerJawTeeth.Add(new Model.Tooth() { Number = 30 + idx });
                    }
                    for (int idx = 1; idx < 9; idx++)
                    {
                        _LowerJawTeeth.Add(new Model.Tooth() { Number = 40 + idx });
                    }
                }
                return _LowerJawTeeth;
            }
        }

        /// <summary>
        /// Caches behind UpperJawTeeth and LowerJawTeeth; each stays null until its property is
        /// first read.
        /// </summary>
        private List<Model.Tooth> _UpperJawTeeth = null;
        private List<Model.Tooth> _LowerJawTeeth = null;

        /// <summary>
        /// For each jaw that has teeth, collects the teeth for one full-model overview scan. It
        /// takes the teeth of contiguous pontic, missing or scan-abutment blocks that contain no
        /// crown or inlay with a scan-abutment scan, and adds every healthy tooth of that jaw. A
        /// jaw yields a definition only when that collection is non-empty, and the upper definition
        /// is appended before the lower one.
        /// </summary>
        private void CreateOverviewScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {

            List<Model.Tooth> teethToOverview = new List<Model.Tooth>();
            // Same block predicate as in CreatePonticScanDefinitions. Crowns and inlays enter a
            // block only through their ScanAbutmentScan flag.
            Func<Model.Tooth, bool> overviewCondition = delegate(Model.Tooth t)
            {
                return t.PreparationType == PreparationTypes.Pontic || t.ScanAbutmentScan
                    || t.PreparationType == PreparationTypes.Missing;
            };

            // upper

            // scan patient models in one, if no huge connected pontic bridges
            // e.g. if only 3er,4er M,5er bridge and no upper other teeth. => two scan definitions: first upper back
            List<IList<Model.Tooth>> teethInJaws = new List<IList<Model.Tooth>>();

            if (WorkingCopy.TeethInUpperJaw != null)
            {
                if (WorkingCopy.AnyToothInUpperJaw)
                {
                    teethInJaws = new List<IList<Model.Tooth>>();
                    teethInJaws.Add(WorkingCopy.TeethInUpperJaw);

                    foreach (IList<Model.Tooth> teeth in teethInJaws)
                    {
                        List<Model.ToothBlock> blocks = GetBlocksInJawWithPredicate(teeth, overviewCondition);

                        // Drops every block that holds a crown or inlay with a scan-abutment scan.
                        // Example: a block of a scan-abutment crown 35 and pontic 36 is dropped,
                        // while a block of pontic 36 and missing 37 is kept.
                        var jawsWithoutPreps = from block in blocks
                                               where block.ToothInBlock.Count(a => (a.PreparationType == PreparationTypes.Crown || a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan) == 0
                                               select block;

                        // Materialises the filtered blocks once, so the flattening query below
                        // does not re-run the filter.
                        jawsWithoutPreps = jawsWithoutPreps.ToList();
                        // The loop runs over a single jaw, so this assignment produces that jaw's
                        // block teeth in sorted block order.
                        teethToOverview = ( from toothBlock in jawsWithoutPreps
                                                      from tooth in toothBlock.ToothInBlock
                                                      select tooth
                                                      ).ToList();
                    }

                    // Healthy teeth are appended after the block teeth, in the jaw's own order and
                    // without a neighbour check.
                    teethToOverview.AddRange((
                        from a in WorkingCopy.TeethInUpperJaw
                        where a.PreparationType == PreparationTypes.Healthy
                        select a
                        ).ToList());

                    if (teethToOverview.Count > 0)
                    {
                        // The output path is ProjectPath, a backslash, the project name,
                        // "-upperjaw" and MESH_EXT. The strategy and the friendly-name key come
                        // from the base's upper-jaw helpers applied to the treatment.
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition()
                        {
                            OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT,
                            Strategy = IScanDefinitionGenerator.GetScanTypeForUpper(Treatment, ScanType.OverviewScan),
                            Teeth = teethToOverview,
                            Description = ConfigBase.Translation["InsertFullModel.Upper"],
                            FileNameUserFriendly = ConfigBase.Translation[IScanDefinitionGenerator.GetScanDescriptionForUpper(Treatment, "FileName.OverviewScan.Upper")],
                            ScanDataType = ScanDataType.Overview
                        };
                        scanDefList.Add(scanDef);
                    }

                }
            }

            // lower
            teethToOverview = new List<Model.Tooth>();

            // teethToOverview was recreated just above, so the lower jaw starts without the upper
            // jaw's teeth.
            if (WorkingCopy.TeethInLowerJaw != null)
            {
                if (WorkingCopy.AnyToothInLowerJaw)
                {

                    teethInJaws = new List<IList<Model.Tooth>>();
                    teethInJaws.Add(WorkingCopy.TeethInLowerJaw);

                    foreach (IList<Model.Tooth> teeth in teethInJaws)
                    {
                        List<Model.ToothBlock> blocks = GetBlocksInJawWithPredicate(teeth, overviewCondition);

                        var jawsWithoutPreps = from block in blocks
                                               where block.ToothInBlock.Count(a => (a.PreparationType == PreparationTypes.Crown || a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan) == 0
                                               select block;

                        jawsWithoutPreps = jawsWithoutPreps.ToList();
                        teethToOverview = (from toothBlock in jawsWithoutPreps
                                           from tooth in toothBlock.ToothInBlock
                                           select tooth).ToList();
                    }

                    teethToOverview.AddRange((from a in WorkingCopy.TeethInLowerJaw
                                              where a.PreparationType == PreparationTypes.Healthy
                                              select a).ToList());

                    if (teethToOverview.Count > 0)
                    {
                        // Mirrors the upper definition, with "-lowerjaw", the lower-jaw strategy
                        // helper and the lower translation keys.
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition()
                        {
                            OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT,
                            Strategy = GetScanTypeForLower(Treatment, ScanType.OverviewScan),
                            Teeth = teethToOverview,
                            Description = ConfigBase.Translation["InsertFullModel.Lower"],
                            FileNameUserFriendly = ConfigBase.Translation[IScanDefinitionGenerator.GetScanDescriptionForLower(Treatment, "FileName.OverviewScan.Lower")],
                            ScanDataType = ScanDataType.Overview
                        };
                        scanDefList.Add(scanDef);
                    }
                }
            }
        }

        /// <summary>
        /// Builds, per jaw, one overview-strategy scan typed Preparation. It covers crown teeth
        /// without a scan-abutment scan, plus every inlay tooth. Example: upper crown 14 and inlay
        /// 16 give the output "&lt;ProjectName&gt;-14-16" plus MESH_EXT under ProjectPath, with the
        /// friendly name formatted from "14 16".
        /// </summary>
        private void CreateOverviewModelScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDef;

            Func<Model.Tooth, bool> pontics = delegate(Model.Tooth t)
            {
                return ((!t.ScanAbutmentScan) && t.PreparationType == PreparationTypes.Crown || t.PreparationType == PreparationTypes.Inlay);
            };

            // Deferred query, so Any, Select and ToList each re-run it over TeethInUpperJaw. Tooth
            // numbers keep the jaw's order and are not sorted.
            var optiUp = from tooth in WorkingCopy.TeethInUpperJaw
                         where pontics.Invoke(tooth)
                         select tooth;

            if (optiUp.Any())
            {
                string[] numbers = optiUp.Select(tooth => "" + tooth.Number).ToArray();
                string firstLast = string.Join("-", numbers);

                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + firstLast + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.OverviewScan,
                    Teeth = optiUp.ToList(),
                    Description = ConfigBase.Translation["InsertPreparations.Upper"],
                    FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.OverviewPreparationsScan", string.Join(" ", numbers)),
                    ScanDataType = ScanDataType.Preparation
                };
                scanDefList.Add(scanDef);
            }


            // Same selection for the lower jaw, appended after any upper definition.
            var optiLo = from tooth in WorkingCopy.TeethInLowerJaw
                         where pontics.Invoke(tooth)
                         select tooth;

            if (optiLo.Any())
            {
                string[] numbers = optiLo.Select(tooth => "" + tooth.Number).ToArray();
                string firstLast = string.Join("-", numbers);

                scanDef = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + firstLast + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.OverviewScan,
                    Teeth = optiLo.ToList(),
                    Description = ConfigBase.Translation["InsertPreparations.Lower"],
                    FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.OverviewPreparationsScan", string.Join(" ", numbers)),
                    ScanDataType = ScanDataType.Preparation
                };
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Builds one preparation definition for every tooth of the working copy, labelled by die
        /// id. Example: three dies select "InsertTeeth" and "FileName.PreparationScanPlural", each
        /// formatted with the three ids joined by spaces. A single label selects the singular keys.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionForMultiDieTreatment()
        {
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition()
            {
                Strategy = ScanType.PreparationScan,
                ScanDataType = ScanDataType.Preparation,
                OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + DentalProjectNaming.MESH_EXT
            };



            scanDef.Teeth = WorkingCopy.Teeth;
            IList<string> teethNumbersStr = GetTeethNumberLocalized(scanDef.Teeth);
            // Replaces the localized tooth numbers with die ids derived from the definition's
            // ToothNumber values.
            if (WorkingCopy.IsMultiDieTreatment)
                teethNumbersStr = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();

            bool single = (teethNumbersStr.Count == 1);
            scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertTooth" : "InsertTeeth"], ListUtils.ListAsString(teethNumbersStr, " "));


            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"], ListUtils.ListAsString(teethNumbersStr, " "));

            return scanDef;
        }

        /// <summary>
        /// Static builder of a preparation scan for one tooth number. It reuses the treatment's
        /// matching Tooth when one exists, and otherwise uses a new Tooth carrying only that
        /// number. Multi-die treatments return null. Example: toothId 26 gives the output
        /// "&lt;ProjectName&gt;-26" plus MESH_EXT. ScanDataType is not assigned here.
        /// </summary>
        public static ExtendedScanDefinition GetScanDefinitionForSingleTooth(int toothId, Treatment treatment)
        {
            if (treatment.IsMultiDieTreatment)
                return null;

            // Null Teeth, or no tooth with that number, falls back to a fresh Tooth. Otherwise the
            // lookup is done a second time to fetch the match.
            Model.Tooth tooth = (treatment.Teeth == null || treatment.Teeth.FirstOrDefault(a => a.Number == toothId) == null) ? new Model.Tooth() { Number = toothId } : treatment.Teeth.FirstOrDefault(a => a.Number == toothId);

            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { OutputFilename = treatment.ProjectPath + "\\" + treatment.ProjectName + "-" + toothId + DentalProjectNaming.MESH_EXT };
            scanDef.Strategy = ScanType.PreparationScan;
            scanDef.Teeth = (new List<Model.Tooth>() { tooth });
            string toothIdStr = GetTeethNumberLocalized(tooth);
            scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothIdStr);

            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothIdStr);

            return scanDef;
        }


        /// <summary>
        /// Creates the preparation scan definitions.
        /// </summary>
        /// <param name="scanDefList">The scan definition list.</param>
        private void CreatePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            // Walks WorkingCopy.Teeth in its own order. Teeth rejected by
            // IsToothScanRequiredForPrep come back as null from GetScanDefinitionFromTooth and are
            // skipped, so pontic, missing, healthy, antagonist and scan-abutment teeth get no
            // definition.
            foreach (Model.Tooth tooth in WorkingCopy.Teeth)
            {
                ExtendedScanDefinition scanDef = GetScanDefinitionFromTooth(tooth);
                if (scanDef != null)
                {
                    scanDefList.Add(scanDef);
                }
            }
        }

        // returns a list of toothblocks in a jaw, with predicate
        private List<Model.ToothBlock> GetBlocksInJawWithPredicate(IList<Model.Tooth> teethInJaw1, Func<Model.Tooth, bool> predicate)
        {
            // Splits the jaw into maximal runs of teeth that satisfy the predicate and are
            // neighbours, after sorting a copy by extended tooth number. Example: sorted teeth A,
            // B, C, D, where A fails, B and C pass and are neighbours, and D passes but is not C's
            // neighbour, give the blocks [B, C] and [D]. A null jaw gives an empty list.
            List<Model.ToothBlock> blocks = new List<Model.ToothBlock>();

            // return empty list for missing teethInJaws
            if (teethInJaw1 == null)
                return blocks;

            int idx = 0;
            int teethInJawCount = teethInJaw1.Count;

            // Sorting a copy leaves the caller's list, often a WorkingCopy jaw list, in its
            // original order.
            List<Model.Tooth> teethInJaw = new List<Model.Tooth>(teethInJaw1);
            teethInJaw.Sort((t1, t2) => { return ToothServices.TOOTH_NUMBER_TO_EXTENDED(t1.Number).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(t2.Number)); });

            while (idx < teethInJawCount)
            {
                // Skips teeth that fail the predicate; these never belong to any block.
                while (idx < teethInJawCount && !predicate.Invoke(teethInJaw[idx]))
                {
                    idx++;
                }
                if (idx < teethInJawCount)
                {
                    int i = idx;
                    int lastToothNum = idx;
                    // The first tooth of a run enters through idx == lastToothNum without a
                    // neighbour check. Each further tooth must satisfy the predicate and be a
                    // neighbour of the last one taken. A non-neighbour ends the run without
                    // advancing idx, so the outer loop starts the next block on it. Every block
                    // holds at least one tooth, which guarantees the loop finishes.
                    while (idx < teethInJawCount && predicate.Invoke(teethInJaw[idx]) && (idx == lastToothNum || ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(teethInJaw[lastToothNum].Number, teethInJaw[idx].Number)))
                    {
                        lastToothNum = idx;
                        idx++;
                    }
                    // get one block
                    int endIdx = Math.Min(idx, teethInJawCount);
                    Model.ToothBlock block = new Model.ToothBlock();
                    for (int j = i; j < endIdx; j++)
                    {
                        block.AddTooth(teethInJaw[j]);
                    }
                    blocks.Add(block);
                }
            }
            return blocks;
        }



        /// <summary>
        /// Builds one StandardScan typed Pontic per jaw. It covers the teeth of pontic, missing or
        /// scan-abutment blocks that contain no crown or inlay with a scan-abutment scan. The
        /// definition is built in either case but appended only when the extra-jaw marker is off.
        /// </summary>
        private void CreatePonticScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {

            // create pontic scans if connected
            Func<Model.Tooth, bool> predicate = delegate(Model.Tooth t)
            {
                return (t.PreparationType == PreparationTypes.Pontic || t.ScanAbutmentScan
                    || t.PreparationType == PreparationTypes.Missing);
            };


            // get pontic blocks.  if contiguous, crate one scan def for all rather than one per pontic
            List<IList<Model.Tooth>> teethInJaws = new List<IList<Model.Tooth>>();
            if (WorkingCopy.TeethInUpperJaw != null)
            {
                teethInJaws.Add(WorkingCopy.TeethInUpperJaw);
            }
            if (WorkingCopy.TeethInLowerJaw != null)
            {
                teethInJaws.Add(WorkingCopy.TeethInLowerJaw);
            }
            foreach (IList<Model.Tooth> teeth in teethInJaws)
            {
                List<Model.ToothBlock> blocks = GetBlocksInJawWithPredicate(teeth, predicate);

                var jawsWithoutPreps = from block in blocks
                                       where block.ToothInBlock.Count(a => (a.PreparationType == PreparationTypes.Crown || a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan) == 0
                                       select block;

                jawsWithoutPreps = jawsWithoutPreps.ToList();
                List<Model.Tooth> teethWithoutPrep = (from toothBlock in jawsWithoutPreps
                                                      from tooth in toothBlock.ToothInBlock
                                                      select tooth).ToList();
                if (teethWithoutPrep.Count > 0)
                {
                    ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                    scanDef.Teeth = teethWithoutPrep;
                    // The file name joins raw tooth numbers with "-" in block order. Example:
                    // pontics 25 and 26 give "<ProjectName>-25-26" plus MESH_EXT.
                    scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + DentalProjectNaming.MESH_EXT;
                    scanDef.Strategy = ScanType.StandardScan;
                    scanDef.ScanDataType = Model.ScanDataType.Pontic;
                    string toothIdStr = ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");
                    scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothIdStr);

                    scanDef.FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.PonticScan", toothIdStr);
                    if (!_settings.UseExtraJawScanMarkerForScanPerUnit)
                    {
                        scanDefList.Add(scanDef);
                    }
                }
            }
        }

        /// <summary>
        /// Builds overview-strategy scans typed Healthy from contiguous healthy blocks in each jaw.
        /// Per-unit mode gives one definition per block; otherwise each jaw's blocks are joined
        /// into one. Example: healthy 11, 12 and 15, where the neighbour check pairs only 11 and
        /// 12, give [11, 12] and [15] per unit, and otherwise a single [11, 12, 15].
        /// </summary>
        private void CreateHealthyScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {

            // create healthy scans
            Func<Model.Tooth, bool> predicate = delegate(Model.Tooth t)
            {
                return (t.PreparationType == PreparationTypes.Healthy);
            };


            // get healthy blocks
            List<IList<Model.Tooth>> teethInJaws = new List<IList<Model.Tooth>>();
            if (WorkingCopy.TeethInUpperJaw != null)
            {
                teethInJaws.Add(WorkingCopy.TeethInUpperJaw);
            }
            if (WorkingCopy.TeethInLowerJaw != null)
            {
                teethInJaws.Add(WorkingCopy.TeethInLowerJaw);
            }
            foreach (IList<Model.Tooth> teeth in teethInJaws)
            {
                List<Model.ToothBlock> blocks = GetBlocksInJawWithPredicate(teeth, predicate);

                if (_settings.UseScanPerUnit)
                {
                    foreach (Model.ToothBlock block in blocks)
                    {
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                        scanDef.Teeth = block.ToothInBlock;
                        scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + DentalProjectNaming.MESH_EXT;
                        scanDef.Strategy = ScanType.OverviewScan;
                        scanDef.ScanDataType = Model.ScanDataType.Healthy;
                        string toothIdStr = ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");
                        // The singular keys are used only for exactly one tooth. Any larger count
                        // uses the plural "InsertHealthyTeeth" and "FileName.HealthyScan".
                        bool single = (scanDef.Teeth.Count == 1);
                        scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertHealthyTooth" : "InsertHealthyTeeth"], toothIdStr);

                        scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.HealthyScan.Single" : "FileName.HealthyScan"], toothIdStr);
                        scanDefList.Add(scanDef);
                    }
                }
                else
                {
                    List<Model.Tooth> healthyTeeth = (from toothBlock in blocks
                                                      from tooth in toothBlock.ToothInBlock
                                                      select tooth).ToList();
                    if (healthyTeeth.Count > 0)
                    {
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                        scanDef.Teeth = healthyTeeth;
                        scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + DentalProjectNaming.MESH_EXT;
                        scanDef.Strategy = ScanType.OverviewScan;
                        scanDef.ScanDataType = Model.ScanDataType.Healthy;
                        string toothIdStr = ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");
                        bool single = (scanDef.Teeth.Count == 1);
                        scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertHealthyTooth" : "InsertHealthyTeeth"], toothIdStr);

                        scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.HealthyScan.Single" : "FileName.HealthyScan"], toothIdStr);
                        scanDefList.Add(scanDef);
                    }
                }

            }
        }


        /// <summary>
        /// Returns one preparation scan for a tooth that IsToothScanRequiredForPrep accepts, and
        /// null otherwise. The extra-jaw marker adds a suffix. Example: tooth 14 with the marker
        /// gives "&lt;ProjectName&gt;-14-extrajawscan" plus MESH_EXT. Multi-die treatments label
        /// the tooth by die id instead of its localized number.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionFromTooth(Model.Tooth tooth)
        {

            bool requiresScan = IsToothScanRequiredForPrep(tooth);
            if (!requiresScan)
            {
                return null;
            }

            string extrajawmarker = _settings.UseExtraJawScanMarkerForScanPerUnit ? "-extrajawscan" : "";
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + extrajawmarker + DentalProjectNaming.MESH_EXT };
            scanDef.Strategy = ScanType.PreparationScan;
            scanDef.ScanDataType = Model.ScanDataType.Preparation;
            scanDef.Teeth = (new List<Model.Tooth>() { tooth });

            string toothIdStr = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : GetTeethNumberLocalized(tooth);
            scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothIdStr);


            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothIdStr);
            return scanDef;


        }

        /// <summary>
        /// Returns a StandardScan typed Pontic for a pontic tooth, and null for any other type. It
        /// reuses the single preparation file-name key for its friendly name.
        /// </summary>
        private ExtendedScanDefinition GetPonticScanDefinitionFromTooth(Model.Tooth tooth)
        {

            bool requiresScan = (tooth.PreparationType == PreparationTypes.Pontic);
            if (!requiresScan)
            {
                return null;
            }

            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + DentalProjectNaming.MESH_EXT };
            scanDef.Strategy = ScanType.StandardScan;
            scanDef.ScanDataType = Model.ScanDataType.Pontic;
            scanDef.Teeth = (new List<Model.Tooth>() { tooth });
            string toothIdStr = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : GetTeethNumberLocalized(tooth);
            scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothIdStr);


            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothIdStr);
            return scanDef;


        }

        /// <summary>
        /// Creates the scan abutment scan definitions.
        /// </summary>
        /// <param name="scanDefList">The scan def list.</param>
        private void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            // The converter is reassigned just before delegating, so the helper displays die ids
            // with whatever converter this generator holds at call time.
            sdgImplantOnly.DieIdConverter = DieIdConverter;
            sdgImplantOnly.CreateScanAbutmentScanDefinitions(scanDefList);
        }

        /// <summary>
        /// For a multi-die treatment that needs a separate lower situ scan, only that lower scan is
        /// added and the method returns, so no upper situ scan follows. Otherwise the upper scan,
        /// then the lower scan, is added, each only when its flag is set. All use StandardScan and
        /// the colour key "Scan.Situ".
        /// </summary>
        private void CreateSituScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDef;
            IList<string> teethNumbersStr = new List<string>();

            // 1st. multi die

            if (WorkingCopy.IsMultiDieTreatment && WorkingCopy.IsSeparateSituScanRequiredLower)
            {
                scanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.ScanDataType = ScanDataType.Situ;
                scanDef.Teeth = WorkingCopy.SeparateSituScanTeethLower;
                // These localized numbers are immediately replaced by die ids, since this branch
                // only runs for multi-die treatments.
                teethNumbersStr = GetTeethNumberLocalized(scanDef.Teeth);
                if (WorkingCopy.IsMultiDieTreatment)
                    teethNumbersStr = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                scanDef.Description = ConfigBase.Translation["InsertSitu.MultiDie"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.MultiDie"], ListUtils.ListAsString(teethNumbersStr, " "));
                scanDef.ColorKeyForAll = "Scan.Situ";
                scanDefList.Add(scanDef);
                return;

            }

            // The output is "<ProjectName>-upperjaw-situ" plus MESH_EXT. The teeth come from
            // SeparateSituScanTeethUpper, and their labels fill the friendly file name.
            if (WorkingCopy.IsSeparateSituScanRequiredUpper)
            {
                scanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-situ" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = WorkingCopy.SeparateSituScanTeethUpper;
                teethNumbersStr = GetTeethNumberLocalized(scanDef.Teeth);
                if (WorkingCopy.IsMultiDieTreatment)
                    teethNumbersStr = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                scanDef.Description = ConfigBase.Translation["InsertSitu.Upper"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(teethNumbersStr, " "));
                scanDef.ColorKeyForAll = "Scan.Situ";
                scanDef.ScanDataType = ScanDataType.Situ;
                scanDefList.Add(scanDef);
            }

            if (WorkingCopy.IsSeparateSituScanRequiredLower)
            {
                scanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = WorkingCopy.SeparateSituScanTeethLower;
                teethNumbersStr = GetTeethNumberLocalized(scanDef.Teeth);
                if (WorkingCopy.IsMultiDieTreatment)
                    teethNumbersStr = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                scanDef.Description = ConfigBase.Translation["InsertSitu.Lower"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Lower"], ListUtils.ListAsString(teethNumbersStr, " "));
                scanDef.ColorKeyForAll = "Scan.Situ";
                scanDef.ScanDataType = ScanDataType.Situ;
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Only MushBite antagonists are supported; any other type appends a translated error and
        /// adds nothing. An upper antagonist needs at least one lower tooth, and a lower antagonist
        /// needs at least one upper tooth. The scan covers the whole antagonist jaw with
        /// BiteImpressionScan. At most one definition is added: when both branches run, scanDef is
        /// overwritten and the lower one is kept.
        /// </summary>
        private void CreateAntagonistScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {

            if (Treatment.AntagonistType != AntagonistType.MushBite)
            {
                AppendError(ConfigBase.Translation.StringFormat("AntagonistNotSupported", IScanDefinitionGenerator.TranslateAntagonist(Treatment.AntagonistType)));
                return;
            }
            ExtendedScanDefinition scanDef = null;
            IList<string> teethNumbersStr = new List<string>();

            if (this.Treatment.IsUpperAntagonist && this.Treatment.AnyToothInLowerJaw)
            {
                scanDef = new ExtendedScanDefinition() { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.BiteImpressionScan;
                scanDef.ScanDataType = ScanDataType.Antagonist;
                scanDef.Teeth = Treatment.TeethInUpperJaw;
                teethNumbersStr = GetTeethNumberLocalized(scanDef.Teeth);

                scanDef.Description = ConfigBase.Translation["PatientAntagonist.Upper"];

                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Upper"], ListUtils.ListAsString(teethNumbersStr, " "));
                scanDef.ColorKeyForAll = "Scan.Antagonist";
            }

            if (this.Treatment.IsLowerAntagonist && this.Treatment.AnyToothInUpperJaw)
            {
                scanDef = new ExtendedScanDefinition() { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.BiteImpressionScan;
                scanDef.ScanDataType = ScanDataType.Antagonist;
                scanDef.Teeth = Treatment.TeethInLowerJaw;
                teethNumbersStr = GetTeethNumberLocalized(scanDef.Teeth);

                scanDef.Description = ConfigBase.Translation["PatientAntagonist.Lower"];

                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Lower"], ListUtils.ListAsString(teethNumbersStr, " "));
                scanDef.ColorKeyForAll = "Scan.Antagonist";
            }

            if (scanDef != null)
                scanDefList.Add(scanDef);
        }


        /// <summary>
        /// For a multi-die treatment with separate lower gingiva, adds one single-tooth gingiva
        /// scan per die listed in SeparateGingivaScanTeethLower. Otherwise it builds at most one
        /// StandardScan typed Gingiva per jaw, upper first, from the qualifying blocks. The
        /// DisplayToothNumber parameter is not read.
        /// </summary>
        private void CreateGingivaScanDefinitions(List<ExtendedScanDefinition> scanDefList, bool DisplayToothNumber)
        {
            if (WorkingCopy.IsMultiDieTreatment && WorkingCopy.IsSeparateGingivaScanRequiredLower)
            {
                foreach (Model.Tooth tooth in WorkingCopy.SeparateGingivaScanTeethLower)
                {
                    scanDefList.Add(CreateSingleGingivaScanDefinition(tooth));
                }
            }
            else
            {

                // A block gathers pontic, missing, scan-abutment and separately-gingiva-scanned
                // teeth that are neighbours.
                Func<Model.Tooth, bool> gingivaCondition = delegate(Model.Tooth t)
                {
                    return t.PreparationType == PreparationTypes.Pontic || t.ScanAbutmentScan || t.SeparateGingivaScan
                        || t.PreparationType == PreparationTypes.Missing;
                };

                List<IList<Model.Tooth>> teethInJaws = new List<IList<Model.Tooth>>();

                if (WorkingCopy.TeethInUpperJaw != null)
                {
                    teethInJaws.Add(WorkingCopy.TeethInUpperJaw);
                }

                foreach (IList<Model.Tooth> teeth in teethInJaws)
                {
                    List<Model.ToothBlock> blocks = GetBlocksInJawWithPredicate(teeth, gingivaCondition);

                    // Keeps a block unless it is a lone tooth flagged for both scan abutment and
                    // separate gingiva, since CreateGingivaScanAbutmentScanDefinitions covers that
                    // case. The block must also hold a scan-abutment crown or inlay, or any
                    // separately-gingiva-scanned tooth. Example: scan-abutment crown 24 next to
                    // pontic 25 gives one scan "<ProjectName>-24-25".
                    var jawsWithoutPreps = from block in blocks
                                           where ((block.ToothInBlock.Count == 1 && block.ToothInBlock[0].SeparateGingivaScan && block.ToothInBlock[0].ScanAbutmentScan) == false) && block.ToothInBlock.Count(a => (a.PreparationType == PreparationTypes.Crown || a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan || a.SeparateGingivaScan ) > 0
                                           select block;

                    List<Model.Tooth> teethWithoutPrep = (from toothBlock in jawsWithoutPreps
                                                          from tooth in toothBlock.ToothInBlock
                                                          select tooth).ToList();
                    if (teethWithoutPrep.Count > 0)
                    {
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                        scanDef.Teeth = teethWithoutPrep;
                        scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + DentalProjectNaming.MESH_EXT;
                        scanDef.Strategy = ScanType.StandardScan;
                        scanDef.ScanDataType = Model.ScanDataType.Gingiva;
                        string toothIdStr = ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");
                        scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothIdStr);
                        // The upper friendly name is the plain translation of its key, whereas the
                        // lower one below is formatted with the tooth list.
                        scanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.GingivaScanTactile.Upper"];
                        scanDefList.Add(scanDef);
                    }
                }

                teethInJaws = new List<IList<Model.Tooth>>();

                if (WorkingCopy.TeethInLowerJaw != null)
                {
                    teethInJaws.Add(WorkingCopy.TeethInLowerJaw);
                }

                foreach (IList<Model.Tooth> teeth in teethInJaws)
                {
                    List<Model.ToothBlock> blocks = GetBlocksInJawWithPredicate(teeth, gingivaCondition);

                    // Same block filter as for the upper jaw, applied to the lower jaw.
                    var jawsWithoutPreps = from block in blocks
                                           where ((block.ToothInBlock.Count == 1 && block.ToothInBlock[0].SeparateGingivaScan && block.ToothInBlock[0].ScanAbutmentScan) == false) && block.ToothInBlock.Count(a => (a.PreparationType == PreparationTypes.Crown || a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan || a.SeparateGingivaScan ) > 0
                                           select block;

                    List<Model.Tooth> teethWithoutPrep = (from toothBlock in jawsWithoutPreps
                                                          from tooth in toothBlock.ToothInBlock
                                                          select tooth).ToList();
                    if (teethWithoutPrep.Count > 0)
                    {
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                        scanDef.Teeth = teethWithoutPrep;
                        scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + DentalProjectNaming.MESH_EXT;
                        scanDef.Strategy = ScanType.StandardScan;
                        scanDef.ScanDataType = Model.ScanDataType.Gingiva;
                        string toothIdStr = ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");
                        scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothIdStr);

                        scanDef.FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.GingivaScanTactile.Lower", toothIdStr);
                        scanDefList.Add(scanDef);
                    }
                }
            }
        }



        /// <summary>
        /// Creates the gingiva scan abutment scan definitions.
        /// </summary>
        /// <param name="scanDefList">The scan def list.</param>
        private void CreateGingivaScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (WorkingCopy.IsMultiDieTreatment && WorkingCopy.IsSeparateGingivaScanRequiredLower)
            {
                // CreateGingivaScanDefinitions already added the single gingiva scan of each die
                return;
            }
            else
            {
                // Lower before upper: each flagged jaw collects its teeth that have both a
                // scan-abutment scan and a separate gingiva scan into one fine gingiva scan.
                // Example: lower 36 and 37 give "<ProjectName>-36-37-gingiva" plus MESH_EXT with
                // the Multiple keys, while a single tooth uses the Single keys.
                if (WorkingCopy.IsSeparateGingivaScanRequiredLower)
                {
                    // lower
                    List<Model.Tooth> teethNeed = new List<Model.Tooth>();
                    teethNeed = (from a in WorkingCopy.TeethInLowerJaw
                                 where a.ScanAbutmentScan && a.SeparateGingivaScan
                                 select a).ToList<Model.Tooth>();
                    if (teethNeed.Count > 0)
                    {
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                        scanDef.Strategy = ScanType.StandardScan;
                        scanDef.ScanDataType = ScanDataType.Gingiva;
                        scanDef.Teeth = teethNeed;
                        scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + "-gingiva" + DentalProjectNaming.MESH_EXT;

                        scanDef.ColorKeyForAll = "Scan.Gingiva";

                        // A multi-die treatment can still reach this point when no separate lower
                        // gingiva scan is required. Labels are therefore chosen per call between
                        // die ids and localized numbers.
                        string teethNrs = !WorkingCopy.IsMultiDieTreatment ? ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ") : ListUtils.ListAsString(scanDef.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList(), " ");
                        scanDef.Description = ConfigBase.Translation.StringFormat(scanDef.Teeth.Count == 1 ? "FineGingivaScan.Single" : "FineGingivaScan.Multiple", teethNrs);


                        scanDef.FileNameUserFriendly = ConfigBase.Translation.StringFormat(scanDef.Teeth.Count == 1 ? "FileName.FineGingivaScan.Single" : "FileName.FineGingivaScan.Multiple", teethNrs);
                        scanDefList.Add(scanDef);
                    }
                }


                // Same construction for the upper jaw, appended after any lower gingiva scan.
                if (WorkingCopy.IsSeparateGingivaScanRequiredUpper)
                {
                    // upper
                    List<Model.Tooth> teethNeed = new List<Model.Tooth>();
                    teethNeed = (from a in WorkingCopy.TeethInUpperJaw
                                 where a.ScanAbutmentScan && a.SeparateGingivaScan
                                 select a).ToList<Model.Tooth>();
                    if (teethNeed.Count > 0)
                    {
                        ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
                        scanDef.Strategy = ScanType.StandardScan;
                        scanDef.ScanDataType = ScanDataType.Gingiva;
                        scanDef.Teeth = teethNeed;
                        scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + "-gingiva" + DentalProjectNaming.MESH_EXT;

                        scanDef.ColorKeyForAll = "Scan.Gingiva";

                        string teethNrs = !WorkingCopy.IsMultiDieTreatment ? ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ") : ListUtils.ListAsString(scanDef.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList(), " ");
                        scanDef.Description = ConfigBase.Translation.StringFormat(scanDef.Teeth.Count == 1 ? "FineGingivaScan.Single" : "FineGingivaScan.Multiple", teethNrs);


                        scanDef.FileNameUserFriendly = ConfigBase.Translation.StringFormat(scanDef.Teeth.Count == 1 ? "FileName.FineGingivaScan.Single" : "FileName.FineGingivaScan.Multiple", teethNrs);
                        scanDefList.Add(scanDef);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one gingiva scan for the given teeth, with a "-gingiva" suffix and the colour key
        /// "Scan.Gingiva". When DisplayToothNumber is false, stringToShowInstead is used verbatim
        /// for both the description and the friendly file name, and the computed labels are
        /// ignored.
        /// </summary>
        private ExtendedScanDefinition CreateGingivaScanDefinition(IList<Model.Tooth> teeth, bool DisplayToothNumber, string stringToShowInstead)
        {
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
            scanDef.Strategy = ScanType.StandardScan;
            scanDef.ScanDataType = ScanDataType.Gingiva;
            scanDef.Teeth = teeth;
            scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(scanDef.Teeth.Select(t => t.Number).ToList(), "-") + "-gingiva" + DentalProjectNaming.MESH_EXT;
            scanDef.ColorKeyForAll = "Scan.Gingiva";

            string teethNrs;
            if (WorkingCopy.IsMultiDieTreatment)
                teethNrs = ListUtils.ListAsString(scanDef.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList(), " ");
            else
                teethNrs = ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");

            scanDef.Description = DisplayToothNumber ? ConfigBase.Translation.StringFormat(teeth.Count == 1 ? "GingivaScan.Single" : "GingivaScan.Multiple", teethNrs) : stringToShowInstead;
            scanDef.FileNameUserFriendly = DisplayToothNumber ? ConfigBase.Translation.StringFormat(teeth.Count == 1 ? "FileName.GingivaScan.Single" : "FileName.GingivaScan.Multiple", teethNrs) : stringToShowInstead;
            return scanDef;

        }

        /// <summary>
        /// Builds one tooth's gingiva scan; CreateGingivaScanDefinitions calls it for each
        /// multi-die lower die. Example: die 3 gives "&lt;ProjectName&gt;-3-gingiva" plus MESH_EXT,
        /// labelled through DisplayDieIdFromDieId.
        /// </summary>
        private ExtendedScanDefinition CreateSingleGingivaScanDefinition(Model.Tooth tooth)
        {
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + "-gingiva" + DentalProjectNaming.MESH_EXT };
            scanDef.Strategy = ScanType.StandardScan;
            scanDef.ScanDataType = ScanDataType.Gingiva;
            scanDef.Teeth = new List<Model.Tooth>() { tooth };
            scanDef.ColorKeyForAll = "Scan.Gingiva";

            string teethNrs = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : ListUtils.ListAsString(GetTeethNumberLocalized(scanDef.Teeth), " ");
            scanDef.Description = ConfigBase.Translation.StringFormat("GingivaScan.Single", teethNrs);


            scanDef.FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.GingivaScan.Single", teethNrs);
            return scanDef;
        }

        /// <summary>
        /// Groups preparation teeth per tooth block of the working copy and merges them into at
        /// most four definitions, appended in this order: upper main, upper second, lower main,
        /// lower second. With forceNeigboursTogether, the whole list is then rebuilt into at most
        /// one merged definition per jaw.
        /// </summary>
        private void CreatePreparationScanDefinitionsOptimized(List<ExtendedScanDefinition> scanDefList, bool forceNeigboursTogether)
        {

            IList<Model.ToothBlock> blocks = WorkingCopy.GetToothBlocks();

            List<ExtendedScanDefinition> upperOnly = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> lowerOnly = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> upperOnlySingle = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> lowerOnlySingle = new List<ExtendedScanDefinition>();

            foreach (Model.ToothBlock block in blocks)
            {
                // GetPrepScanDefinitionsFromToothBlock returns zero, one or two definitions. The
                // first definition of a block goes to the jaw's main list. The second, which holds
                // the crowns or inlays skipped for adjacency, goes to the jaw's second list.
                List<ExtendedScanDefinition> scanDefPrepPerBlock = GetPrepScanDefinitionsFromToothBlock(block).ToList<ExtendedScanDefinition>();
                if (scanDefPrepPerBlock.Count == 1)
                {
                    if (block.IsInUpperJaw)
                    {
                        upperOnly.Add(scanDefPrepPerBlock[0]);
                    }
                    else
                    {
                        lowerOnly.Add(scanDefPrepPerBlock[0]);
                    }
                }
                else if (scanDefPrepPerBlock.Count == 2)
                {
                    if (block.IsInUpperJaw)
                    {
                        upperOnly.Add(scanDefPrepPerBlock[0]);
                        upperOnlySingle.Add(scanDefPrepPerBlock[1]);
                    }
                    else
                    {
                        lowerOnly.Add(scanDefPrepPerBlock[0]);
                        lowerOnlySingle.Add(scanDefPrepPerBlock[1]);
                    }
                }
                else
                {
                    if (block.IsInUpperJaw)
                    {
                        upperOnly.AddRange(scanDefPrepPerBlock);
                    }
                    else
                    {
                        lowerOnly.AddRange(scanDefPrepPerBlock);
                    }
                }

            }

            ExtendedScanDefinition scanDef = null;


            // Each non-empty list is merged, so all teeth of a jaw's main lists across blocks
            // become one scan.
            if (upperOnly.Count > 0)
            {
                scanDef = MergePreparationScanDefinitions(upperOnly);
                scanDefList.Add(scanDef);
            }


            if (upperOnlySingle.Count > 0)
            {
                scanDef = MergePreparationScanDefinitions(upperOnlySingle);
                scanDefList.Add(scanDef);
            }

            if (lowerOnly.Count > 0)
            {
                scanDef = MergePreparationScanDefinitions(lowerOnly);
                scanDefList.Add(scanDef);
            }

            if (lowerOnlySingle.Count > 0)
            {
                scanDef = MergePreparationScanDefinitions(lowerOnlySingle);
                scanDefList.Add(scanDef);
            }

            if (forceNeigboursTogether)
            {
                // Splits everything now in scanDefList into upper-only and lower-only definitions,
                // including anything the caller added before this call.
                List<ExtendedScanDefinition> upperOnlyScanDefs = scanDefList.Where(a =>
                    a.OnlyUpperTeeth == true
                    ).ToList<ExtendedScanDefinition>();

                List<ExtendedScanDefinition> lowerOnlyScanDefs = scanDefList.Where(a =>
                    a.OnlyLowerTeeth == true
                    ).ToList<ExtendedScanDefinition>();

                // Clear empties the caller's list. A definition for which neither OnlyUpperTeeth
                // nor OnlyLowerTeeth is true is not re-added.
                scanDefList.Clear();




                // scan definition that contain teeth only on one side get merged
                if (upperOnlyScanDefs.Any())
                {
                    // The application setting decides whether each merged input keeps its own
                    // block order, with teeth sorted within it, or whether the whole jaw is sorted
                    // together.
                    scanDef = MergePreparationScanDefinitions(upperOnlyScanDefs, ConfigBase.ApplicationSettings.ScanManagerPreparationSortSeparateNeighboring);
                    scanDefList.Add(scanDef);
                }

                if (lowerOnlyScanDefs.Any())
                {
                    scanDef = MergePreparationScanDefinitions(lowerOnlyScanDefs, ConfigBase.ApplicationSettings.ScanManagerPreparationSortSeparateNeighboring);
                    scanDefList.Add(scanDef);
                }
            }
        }

        /// <summary>
        /// Merges without block-only sorting, so a single-die result is sorted as a whole by
        /// extended tooth number.
        /// </summary>
        private ExtendedScanDefinition MergePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefs)
        {
            return MergePreparationScanDefinitions(scanDefs, false);
        }

        /// <summary>
        /// Concatenates the teeth of all given definitions into one new PreparationScan typed
        /// Preparation. It reads only each input's Teeth, which must be non-null as the assertion
        /// checks. The inputs' output names and texts are discarded.
        /// </summary>
        private ExtendedScanDefinition MergePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefs, bool sortInBlocksOnly)
        {

            List<Model.Tooth> teeth = new List<Model.Tooth>();
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition();
            scanDef.Strategy = ScanType.PreparationScan;
            scanDef.ScanDataType = ScanDataType.Preparation;

            string filename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;
            List<string> teethNames = null;

            Comparison<Model.Tooth> comparerBlockOnly = (t1, t2) => { return ToothServices.TOOTH_NUMBER_TO_EXTENDED(t1.Number).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(t2.Number)); };

            foreach (Model.ScanDefinition def in scanDefs)
            {
                Trace.Assert(def.Teeth != null);

                List<Model.Tooth> teethInDef = new List<Model.Tooth>(def.Teeth);

                // Block-only mode sorts each input separately, so the inputs keep their relative
                // order. Example: inputs [16, 14] and [25] become 14, 16, 25 when the extended
                // order puts 14 before 16.
                if (sortInBlocksOnly && !Treatment.IsMultiDieTreatment)
                    teethInDef.Sort(comparerBlockOnly);

                teeth.AddRange(teethInDef);
            }

            scanDef.Teeth = teeth;


            // Multi-die treatments sort by raw die number and label teeth by die id; block-only
            // mode has no effect for them.
            if (Treatment.IsMultiDieTreatment)
            {
                teeth.Sort((t1, t2) => { return t1.Number.CompareTo(t2.Number); });
                teethNames = scanDef.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList();
            }
            else
            {
                // Without block-only mode, the whole concatenation is sorted by extended tooth
                // number before the labels are taken from scanDef.Teeth.
                if (!sortInBlocksOnly)
                    teeth.Sort(comparerBlockOnly);

                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
            }

            // The file name is always ordered by extended tooth number, whatever the label order.
            // Example: teeth 16 and 14 give "<ProjectName>-14-16" when the extended order puts 14
            // first, plus "-extrajawscan" in preparations-only mode.
            filename = filename + "-" + string.Join("-", teeth.OrderBy(t => ToothServices.TOOTH_NUMBER_TO_EXTENDED(t.Number)).Select(t => "" + t.Number).ToArray());
            if (_settings.ForcePreparationsAsExtraJawScanOnly)
            {
                filename += "-extrajawscan";
            }

            scanDef.OutputFilename = filename + DentalProjectNaming.MESH_EXT;

            // One tooth selects the singular description and file-name keys; any other count
            // selects the plural ones.
            bool single = (scanDef.ToothNumber.Count == 1);
            scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertTooth" : "InsertTeeth"], ListUtils.ListAsString(teethNames, " "));

            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"], ListUtils.ListAsString(teethNames, " "));


            return scanDef;
        }

        /// <summary>
        /// Splits one tooth block into at most two preparation scans. The first holds the teeth
        /// reached by walking the block while jumping over a crown or inlay that directly follows
        /// another. The second holds the required teeth the walk never visited. Missing teeth at
        /// certain positions are removed before the walk starts.
        /// </summary>
        private IList<ExtendedScanDefinition> GetPrepScanDefinitionsFromToothBlock(Model.ToothBlock toothBlock)
        {
            // Removes a Missing tooth when both neighbours exist and are not Missing, when it is
            // first in the block, or when it is last and follows a non-missing tooth that is
            // itself first. Example: in [crown 14, missing 15, crown 16], 15 is removed, leaving
            // 14 and 16 adjacent for the walk.
            List<Model.Tooth> teethInBlock = toothBlock.ToothInBlock.Where(
                t =>
                    (t.PreparationType == PreparationTypes.Missing && toothBlock.HasNext(t) && toothBlock.GetNext(t).PreparationType != PreparationTypes.Missing && toothBlock.HasPrev(t) && toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing) == false &&
                    (t.PreparationType == PreparationTypes.Missing && toothBlock.HasPrev(t) == false) == false &&
                    (t.PreparationType == PreparationTypes.Missing && toothBlock.HasNext(t) == false && toothBlock.HasPrev(t) && toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing && toothBlock.HasPrev(toothBlock.GetPrev(t)) == false) == false
                   ).ToList();

            List<ExtendedScanDefinition> scanDefs = new List<ExtendedScanDefinition>();

            List<Model.Tooth> proceededTeeth = new List<Model.Tooth>();
            List<Model.Tooth> scanNow = new List<Model.Tooth>();

            Model.Tooth currToothScan = null;
            Model.Tooth nextTooth = null;

            // go through teeth 
            int i = 0;
            // first advance to the first tooth that shouldn't be skipped
            while (i < teethInBlock.Count && (teethInBlock[i].PreparationType == PreparationTypes.Antagonist || teethInBlock[i].PreparationType == PreparationTypes.Missing || teethInBlock[i].PreparationType == PreparationTypes.Healthy || teethInBlock[i].ScanAbutmentScan))
            {
                // Leading antagonist, missing, healthy and scan-abutment teeth are marked
                // proceeded, so the second-scan query never picks them up.
                proceededTeeth.Add(teethInBlock[i]);
                i++;
            }
            if (i < teethInBlock.Count)
            {
                // The walk starts here even when this tooth is a pontic; it enters scanNow only if
                // it actually needs a preparation scan.
                currToothScan = teethInBlock[i];

                if (IsToothScanRequiredForPrep(currToothScan))
                    scanNow.Add(currToothScan);

                proceededTeeth.Add(currToothScan);
            }

            // now currToothScan is the first processed tooth that should be scanned
            while (currToothScan != null)
            {
                // nextTooth stays null at the end of the block, which ends the walk in the outer
                // else.
                nextTooth = null;
                if (i + 1 < teethInBlock.Count)
                {
                    nextTooth = teethInBlock[i + 1];
                }

                if (nextTooth != null)
                {

                    // if next tooth shoul be skipped
                    if (CanSkipToothScan(nextTooth))
                    {
                        // Consumes the run of skippable teeth, marking each one proceeded, until
                        // the first non-skippable tooth, which becomes the new current tooth. If
                        // the block ends inside the run, the last skippable tooth becomes current;
                        // it is never added to scanNow, and the next pass ends the walk.
                        bool continuee = true;
                        while (continuee)
                        {
                            if (i + 1 < teethInBlock.Count)
                            {
                                nextTooth = teethInBlock[i + 1];
                                proceededTeeth.Add(nextTooth);
                                continuee = CanSkipToothScan(nextTooth);
                                i++;
                            }
                            else
                            {
                                // avoid stackoverflow, check if couldskip(nextTooth)
                                continuee = false;
                            }
                        }
                        // if next tooth is the end of block
                        if (nextTooth == null)
                        {
                            currToothScan = null; // end
                        }
                        else
                        {
                            // The landing tooth is marked proceeded and added to scanNow if
                            // required; continue restarts the loop with i pointing at it.
                            proceededTeeth.Add(nextTooth);

                            if (IsToothScanRequiredForPrep(nextTooth))
                                scanNow.Add(nextTooth);
                            currToothScan = nextTooth;
                            continue;
                        }

                    }

                    // if currToothScan and next tooth can be scanned together
                    if (AreScanableTogetherAsPrep(currToothScan, nextTooth))
                    {
                        // Compatible neighbours: the next tooth becomes current. It is added to
                        // scanNow only when it needs a preparation scan, so a pontic between two
                        // crowns is walked over but never scanned.
                        if (IsToothScanRequiredForPrep(nextTooth))
                            scanNow.Add(nextTooth);


                        proceededTeeth.Add(nextTooth);
                        currToothScan = nextTooth;
                        i++;
                    }
                    else // skip next tooth, because it couldnt be scanned together with currToothScan
                    {

                        // Two adjacent crowns or inlays: the walk jumps to the tooth two positions
                        // on, which is taken as current without a skip check. The jumped-over
                        // tooth stays unproceeded for the second scan.
                        nextTooth = null;
                        if (i + 2 < teethInBlock.Count)
                        {
                            nextTooth = teethInBlock[i + 2];
                        }
                        if (nextTooth != null)
                        // maybe tooth two later can be scanned with currToothScan
                        {
                            if (IsToothScanRequiredForPrep(nextTooth))
                                scanNow.Add(nextTooth);

                            proceededTeeth.Add(nextTooth);
                            currToothScan = nextTooth;
                            i += 2;
                        }
                        else // there is no tooth two later, we are finished
                        {
                            currToothScan = null; // end
                        }

                    }

                }
                else
                {
                    // only if there is no next tooth
                    currToothScan = null;
                }

            }

            // Everything gathered by the walk forms the first scan. Only its Teeth are used later,
            // because MergePreparationScanDefinitions builds its own output path.
            if (scanNow != null && scanNow.Count != 0)
            {
                ExtendedScanDefinition scanDef2 = new ExtendedScanDefinition() { OutputFilename = "test.stl" };
                scanDef2.Strategy = ScanType.PreparationScan;
                scanDef2.Teeth = scanNow;
                scanDefs.Add(scanDef2);
            }


            // Collects required teeth the walk jumped over. Example: crowns 14, 15, 16 give a walk
            // of 14, then a jump to 16, so scanNow is [14, 16] and this query yields [15]. The
            // block thus returns two scans, and the caller routes 15 into the jaw's second list.
            List<Model.Tooth> teeth3 = teethInBlock.Where(t => !proceededTeeth.Contains(t) && !CanSkipToothScan(t) && IsToothScanRequiredForPrep(t)).ToList();

            if (teeth3.Count > 0)
            {

                ExtendedScanDefinition scanDef3 = new ExtendedScanDefinition() { OutputFilename = "test2.stl" };
                scanDef3.Strategy = ScanType.PreparationScan;
                scanDef3.Teeth = teeth3;
                scanDefs.Add(scanDef3);
            }

            return scanDefs;
        }


        /// <summary>
        /// True for Missing, Antagonist and Healthy teeth. Pontics and scan-abutment teeth are not
        /// skipped, so the walk can pass through them.
        /// </summary>
        static bool CanSkipToothScan(Model.Tooth next)
        {
            return next.PreparationType == PreparationTypes.Missing || next.PreparationType == PreparationTypes.Antagonist || next.PreparationType == PreparationTypes.Healthy;
        }

        /// <summary>
        /// True only for teeth that are not Missing, Antagonist, Healthy or Pontic and have no
        /// scan-abutment scan. This is the filter for every per-tooth and merged preparation scan.
        /// </summary>
        bool IsToothScanRequiredForPrep(Model.Tooth next)
        {
            return next.PreparationType != PreparationTypes.Missing && next.PreparationType != PreparationTypes.Antagonist && next.PreparationType != PreparationTypes.Healthy && next.PreparationType != PreparationTypes.Pontic && next.ScanAbutmentScan == false;
        }

        /// <summary>
        /// If either tooth is null, or both are the same object, the result is true. Otherwise it
        /// is false only when both are crowns or inlays, which is what keeps adjacent prepared
        /// teeth in different scans.
        /// </summary>
        bool AreScanableTogetherAsPrep(Model.Tooth t1, Model.Tooth t2)
        {
            if ((t1 == null && t2 != null) || (t1 != null && t2 == null) || t1 == t2)
                return true;

            bool t1isPrep = t1.PreparationType == PreparationTypes.Inlay || t1.PreparationType == PreparationTypes.Crown;
            bool t2isPrep = t2.PreparationType == PreparationTypes.Inlay || t2.PreparationType == PreparationTypes.Crown;

            return !(t1isPrep && t2isPrep);
        }
    }
}
