/*
 * Builds the list of scan steps for a treatment that scans implants only: a scan-abutment scan for
 * each jaw that needs one, optionally followed by an implant reference object scan per jaw.
 * GetScanDefinitions drives the flow, stamps the project name on every definition, runs
 * PostProcessScanDefinitionNaming and, except for multi-die treatments, sorts by jaw and by the
 * order ScanAbutment before Registration. Output file names are assembled from the project path
 * and name, a jaw suffix and three helpers that pick a marker suffix, an unregistered suffix and
 * the extension from the scan type and the implant-position flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using DentalConfig.ScanManager;
using dorlaNia.Model;

namespace dorlaNia
{


    public class ScanDefinitionGeneratorImplantOnly : IScanDefinitionGenerator
    {
        /// <summary>
        /// Strategy for the abutment scans; it also decides the file extension and whether the
        /// unregistered suffix is used.
        /// </summary>
        private ScanType _scanType = ScanType.ScanAbutmentScan;

        /// <summary>
        /// When set, reference object scans are added after the abutment scans.
        /// </summary>
        private bool _makeImplantReferenceScan;

        /// <summary>
        /// Switches output from implant reference to implant position: it drops the -markerprecise
        /// and -unregistered suffixes, changes the tactile extension and is copied to
        /// IsImplantPositionScan.
        /// </summary>
        private bool _useImplantPositionInsteadOfImplantReference;

        public static List<AntagonistType> AllowedAntagonistTypes { get; set; }

        protected internal ScanDefinitionGeneratorImplantOnly(Treatment treatment, ScanType scanType, bool makeImplantReferenceScan, bool useImplantPositionInsteadOfImplantReference)
        {
            Treatment = treatment;
            _scanType = scanType;
            _makeImplantReferenceScan = makeImplantReferenceScan;
            _useImplantPositionInsteadOfImplantReference = useImplantPositionInsteadOfImplantReference;
        }

        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {
            // Reset on every call so text from an earlier run does not carry over.
            Warnings = "";

            var scanDefList = new List<ExtendedScanDefinition>();
            // Order of data types handed to the sorter; ScanAbutment ranks before Registration,
            // and the comparer places Registration last in any case.
            var scanOrder = new List<ScanDataType>();

            CreateScanAbutmentScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.ScanAbutment);

            if (_makeImplantReferenceScan)
            {
                CreateReferenceScanDefinitions(scanDefList);
                scanOrder.Add(ScanDataType.Registration);
            }

            foreach (var scanDef in scanDefList)
            {
                // Runs after both creators so every definition, reference scans included, carries
                // the project name before the naming step.
                scanDef.ProjectName = WorkingCopy.ProjectName;
            }
            PostProcessScanDefinitionNaming(scanDefList);
            if (WorkingCopy.IsMultiDieTreatment == false)
            {
                // Multi-die treatments keep creation order; otherwise upper-jaw scans sort before
                // lower-jaw scans, and Registration scans go last.
                UpperThenLowerThenBothScanDefinitionComparer.Sort(scanDefList, scanOrder, WorkingCopy.AntagonistType == AntagonistType.MushBite);
            }

            return scanDefList;
        }

        private void CreateReferenceScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            // Multi-die treatments get no reference object scan at all.
            if (Treatment.IsMultiDieTreatment)
            {
                // no extra bite support for multi die so far
                return;
            }

            // Sowohl obere als auch untere Zähne/Implantate bekommen eine separate Ref-Dat, wenn die entsprechenden ScanAbutments gescannt werden
            if (WorkingCopy.IsSeparateScanAbutmentScanRequiredUpper)
            {
                string implantReferenceObjectFileName = null;
                // E.g. ProjectPath C:\P and ProjectName case1 give
                // C:\P\case1-upperjaw-implantreference followed by DentalProjectNaming.MESH_EXT;
                // the reference object always gets the mesh extension, whatever _scanType is.
                implantReferenceObjectFileName = WorkingCopy.ProjectPath + @"\" + WorkingCopy.ProjectName + "-upperjaw-implantreference" + DentalProjectNaming.MESH_EXT;

                // Localized tooth numbers joined by spaces fill the {0} placeholder of both the
                // prompt text and the user-facing file name.
                IList<string> toothNrs = GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethUpper);
                string toothNrsStr = toothNrs.ListAsString(" ");

                // Fixed strategy ImplantReferenceObjectForRegistration and data type Registration,
                // so the comparer places this scan after the abutment scans.
                scanDefList.Add(CreateScanDefinition(implantReferenceObjectFileName, ScanType.ImplantReferenceObjectForRegistration, ScanDataType.Registration
                                    , WorkingCopy.SeparateScanAbutmentScanTeethUpper
                                , string.Format(ConfigBase.Translation["InsertModelForImplantReferenceObject"], toothNrsStr)
                                , string.Format(ConfigBase.Translation["FileName.ImplantReferenceObject"], toothNrsStr)
                                , "Scan.ImplantReferenceObject", "ImplantReferenceScan"));
            }
            if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
            {
                string implantReferenceObjectFileName = null;
                // Lower-jaw counterpart, with -lowerjaw-implantreference in the file name.
                implantReferenceObjectFileName = WorkingCopy.ProjectPath + @"\" + WorkingCopy.ProjectName + "-lowerjaw-implantreference" + DentalProjectNaming.MESH_EXT;

                IList<string> toothNrs = GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethLower);
                string toothNrsStr = toothNrs.ListAsString(" ");

                scanDefList.Add(CreateScanDefinition(implantReferenceObjectFileName, ScanType.ImplantReferenceObjectForRegistration, ScanDataType.Registration
                                    , WorkingCopy.SeparateScanAbutmentScanTeethLower
                                , string.Format(ConfigBase.Translation["InsertModelForImplantReferenceObject"], toothNrsStr)
                                , string.Format(ConfigBase.Translation["FileName.ImplantReferenceObject"], toothNrsStr)
                                , "Scan.ImplantReferenceObject", "ImplantReferenceScan"));

            }
        }

        private string GetExtension()
        {
            // Only the two tactile one-point strategies get a non-mesh extension, chosen by the
            // implant-position flag; every other strategy gets MESH_EXT.
            if ((_scanType == ScanType.TactileScanOnePoint) || (_scanType == ScanType.TactileScanOnePointWithCyl))
            {
                if (_useImplantPositionInsteadOfImplantReference == false)
                {
                    return DentalProjectNaming.IMPLANT_REFERENCE_EXT;
                }
                else
                {
                    return DentalProjectNaming.IMPLANT_POSITION_EXT;
                }
            }
            else
            {
                return DentalProjectNaming.MESH_EXT;
            }
        }
        private string GetUnregisteredOrEmpty()
        {
            // The suffix is used only for non-tactile strategies while the implant-position flag
            // is off.
            if ((_scanType == ScanType.TactileScanOnePoint) || (_scanType == ScanType.TactileScanOnePointWithCyl) || _useImplantPositionInsteadOfImplantReference)
            {
                return "";
            }
            else
            {
                return "-unregistered";
            }

        }
        /// <summary>
        /// Example upper-jaw names for project case1: ScanAbutmentScan with the flag off gives
        /// case1-upperjaw-markerprecise-unregistered plus MESH_EXT; TactileScanOnePoint with the
        /// flag off gives case1-upperjaw-markerprecise plus IMPLANT_REFERENCE_EXT;
        /// TactileScanOnePoint with the flag on gives case1-upperjaw plus IMPLANT_POSITION_EXT.
        /// </summary>
        private string GetScanAbutmentMarkerOrEmpty()
        {
            if (_useImplantPositionInsteadOfImplantReference == false)
            {
                return "-markerprecise";
            }
            else
            {
                return "";
            }

        }
        protected internal void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDefinition;
            // Multi-die treatments produce at most one definition, built from the lower-jaw teeth
            // list only and named without a jaw suffix; if no lower scan is required, nothing is
            // added.
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    scanDefinition = new ExtendedScanDefinition()
                    {
                        OutputFilename = WorkingCopy.ProjectPath + @"\" + WorkingCopy.ProjectName + GetScanAbutmentMarkerOrEmpty() + GetUnregisteredOrEmpty() + GetExtension()
                    };

                    scanDefinition.Strategy = _scanType;
                    scanDefinition.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethLower;

                    // Die ids are converted for display before being joined into the prompt and
                    // the file name texts.
                    List<string> teethNrsDieId = scanDefinition.ToothNumber.Select((id) => DisplayDieIdFromDieId(id)).ToList();

                    bool teethListHasOnlyOneTooth = teethNrsDieId.Count == 1;
                    scanDefinition.Description = string.Format(ConfigBase.Translation[teethListHasOnlyOneTooth ? "InsertModelForImplantReference" : "InsertModelForImplantReference"]
                                                            , teethNrsDieId.ListAsString(" "));

                    scanDefinition.FileNameUserFriendly = string.Format(ConfigBase.Translation[teethListHasOnlyOneTooth ? "FileName.ImplantReference" : "FileName.ImplantReference"]
                                                                        , teethNrsDieId.ListAsString(" "));

                    // Color key Scan.ScanAbutment here, whereas the single-jaw scans below use
                    // Scan.ImplantPosition.
                    scanDefinition.ColorKeyForAll = "Scan.ScanAbutment";
                    scanDefinition.IsImplantPositionScan = _useImplantPositionInsteadOfImplantReference;
                    scanDefinition.ScanDataType = ScanDataType.ScanAbutment;

                    scanDefList.Add(scanDefinition);

                    return;
                }
            }
            else
            {
                // Upper is added before lower; the later sort in GetScanDefinitions also puts
                // upper-only before lower-only.
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredUpper)
                {
                    string outputFilename = null;
                    outputFilename = WorkingCopy.ProjectPath + @"\" + WorkingCopy.ProjectName + "-upperjaw" + GetScanAbutmentMarkerOrEmpty() + GetUnregisteredOrEmpty() + GetExtension();

                    IList<string> teethNrsLocalized = GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethUpper);
                    string teethNrsStr = teethNrsLocalized.ListAsString(" ");
                    scanDefinition = CreateScanDefinition(outputFilename, _scanType, ScanDataType.ScanAbutment, WorkingCopy.SeparateScanAbutmentScanTeethUpper,
                        string.Format(ConfigBase.Translation["InsertModelForImplantReference"], teethNrsStr),
                        string.Format(ConfigBase.Translation["FileName.ImplantReference"], teethNrsStr), "Scan.ImplantPosition");
                    // CreateScanDefinition is not passed the flag, so it is set on the result
                    // here.
                    scanDefinition.IsImplantPositionScan = _useImplantPositionInsteadOfImplantReference;
                    scanDefList.Add(scanDefinition);
                }

                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    string outputFilename = null;
                    outputFilename = WorkingCopy.ProjectPath + @"\" + WorkingCopy.ProjectName + "-lowerjaw" + GetScanAbutmentMarkerOrEmpty() + GetUnregisteredOrEmpty() + GetExtension();

                    IList<string> teethNrsLocalized = GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethLower);
                    string teethNrsStr = teethNrsLocalized.ListAsString(" ");
                    scanDefinition = CreateScanDefinition(outputFilename, _scanType, ScanDataType.ScanAbutment, WorkingCopy.SeparateScanAbutmentScanTeethLower,
                        string.Format(ConfigBase.Translation["InsertModelForImplantReference"], teethNrsStr),
                        string.Format(ConfigBase.Translation["FileName.ImplantReference"], teethNrsStr), "Scan.ImplantPosition");
                    scanDefinition.IsImplantPositionScan = _useImplantPositionInsteadOfImplantReference;
                    scanDefList.Add(scanDefinition);
                }
            }
        }
    }

}
