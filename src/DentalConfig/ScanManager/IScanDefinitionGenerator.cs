/*
 * Abstract base for generators that turn a Treatment into a list of ExtendedScanDefinition
 * entries. Assigning Treatment keeps the object passed in and also a clone, which derived code
 * reads through WorkingCopy. The helpers build waxup scan definitions, localized tooth and die
 * labels, scanner-specific icon keys and per-jaw scan types and description keys, and collect
 * messages in Warnings. PostProcessScanDefinitionNaming is a virtual hook that sets each
 * definition's OutputFilename to one of its raw registered, unregistered or preregistered
 * variants, depending on scanner capabilities, application settings and the kind of scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorlaNia;
using dorlaNia.Model;

namespace DentalConfig.ScanManager
{
	public abstract class IScanDefinitionGenerator {
		public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }

		/// <summary>
		/// Holds the result of value.Clone(), so WorkingCopy refers to that clone rather than to
		/// the object handed to the Treatment setter.
		/// </summary>
		private Treatment _Treatment; // do not access this directly, but use "WorkingCopy"
		/// <summary>
		/// The getter returns the object that was assigned, not the clone. Assigning null clears
		/// both fields.
		/// </summary>
		public Treatment Treatment {
			get { return originalTreatment; }
			set {
				originalTreatment = value;
				this._Treatment = (value != null) ? (Treatment) value.Clone() : null;
			}
		}
		
		private Treatment originalTreatment;

		protected Treatment WorkingCopy { get { return _Treatment; } }

		public string Warnings { get; set; }

		public ArtiPlateForScan ArticulatorPlateScanningUpperOrLower { get; set; }
		public bool ArticulatorPlateScanningIncludeVestibulaer { get; set; }
		public bool VestibularScanIsRegistered { get; set; }
		protected internal bool OmitRegistrationMarkerForPreparations { get; set; }

		// At this point, one may append some code to split the generated scans
		// with appropriate meaningful names.
		protected virtual void PostProcessScanDefinitionNaming(List<ExtendedScanDefinition> scanDefList) {
			// A null or empty list returns at once and nothing is renamed.
			if (scanDefList ==  null || scanDefList.Count <= 0) return;

			if (DentalProjectNaming.ScannerHasZAxisOrientation) {
				// With at most one definition, and preparations not forced into an extra jaw scan,
				// only definitions flagged unregistered are switched back to their registered raw
				// name. The method then returns without reaching the rules below.
				if (scanDefList.Count <= 1 && !ConfigBase.ApplicationSettings.ScanManagerPreparationsOnlyAsExtraJawScan) {
					// no naming required
					foreach (ExtendedScanDefinition sd in scanDefList)
					{
						if (sd.OutputFilenameIsUnregistered == true) {
							sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
						}
					}
					return;
				}

				// Records whether the list holds any registration scan. Overview scans are renamed
				// further down only when it does.
				bool hasRegistrationScanAsDelivered = (scanDefList.FirstOrDefault(scan => scan.ScanDataType == ScanDataType.Registration) != null);
				// Stays null for registration types other than Unregistered and Preregistered, so
				// the last branch of the loop then renames nothing.
				Action<ExtendedScanDefinition> renameForSpecialCase = null;
				AdditionalScanRegistrationType scantyp = DentalProjectNaming.ScannerAdditionalScanRegistrationType;
				switch (scantyp) {
				case AdditionalScanRegistrationType.Unregistered:
					renameForSpecialCase = (ExtendedScanDefinition sd) => {
						if (!sd.IsImplantPositionScan) sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
					};
					break;
				case AdditionalScanRegistrationType.Preregistered:
					renameForSpecialCase = (ExtendedScanDefinition sd) => {
						if (!sd.IsImplantPositionScan) sd.OutputFilename = sd.OutputFilenamePreregisteredRaw;
					};
					break;
				}

				// The naming delegate may be null. It is checked before each call, and that branch
				// is skipped when it is missing.
				var MaybyDisplacedWhenModelAdjustmentIsUsed = DentalProjectNaming.DataMaybyDisplacedWhenModelAdjustmentIsUsedDelegate;
				foreach (ExtendedScanDefinition sd in scanDefList) {
					// Definitions without an output filename are left alone.
					if (!string.IsNullOrEmpty(sd.OutputFilename)) {
						// The branches are tried in order and the first match wins: the
						// implant-position-only setting, then preparations as extra jaw scan, then
						// per-kind rules. Tactile one-point scans and implant reference objects
						// for registration are excluded from the per-kind rules and keep their
						// name.
						if (ConfigBase.ApplicationSettings.ScanManagerImplantPositionOnly) {
							if (sd.OutputFilenameIsUnregistered != true && sd.Strategy != ScanType.ImplantReferenceObjectForRegistration) {
								sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
							}
						} else if(ConfigBase.ApplicationSettings.ScanManagerPreparationsOnlyAsExtraJawScan) {
							sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
						} else if(sd.Strategy != ScanType.TactileScanOnePointWithCyl && sd.Strategy != ScanType.TactileScanOnePoint && sd.Strategy != ScanType.ImplantReferenceObjectForRegistration) {
							if (sd.ScanDataType == ScanDataType.Preparation) {
								// Preparations get the unregistered name unless
								// OmitRegistrationMarkerForPreparations is set. A name containing
								// "extrajawscan" is renamed even when that flag is set.
								if (!OmitRegistrationMarkerForPreparations || sd.OutputFilename.Contains("extrajawscan")) {
									if (sd.OutputFilenameIsUnregistered != true) {
										sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
									}
								}
							} else if (DentalProjectNaming.ScannerSupportsModelAdjustmentOverCamera && MaybyDisplacedWhenModelAdjustmentIsUsed != null && MaybyDisplacedWhenModelAdjustmentIsUsed(sd)) {
								sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
							} else if (sd.ScanDataType == ScanDataType.Registration) {
								// A vestibular registration scan keeps the registered raw name
								// when VestibularScanIsRegistered is true. Other registration
								// scans switch to the unregistered name.
								if (sd.Strategy == ScanType.VestibularRegistrationScan && VestibularScanIsRegistered) {
									sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
								} else if(sd.OutputFilenameIsUnregistered != true) { 
									sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
								}
							} else if (sd.ScanDataType == ScanDataType.WaxupBothWay || sd.Strategy == ScanType.AestheticPlateScan) {
								if (sd.OutputFilenameIsUnregistered != true) { 
									sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
								}
							} else if (hasRegistrationScanAsDelivered && sd.ScanDataType == ScanDataType.Overview) {
								// Only reached when a registration scan exists in the list.
								// Upper-only overviews, or any overview once the vestibular scan
								// is registered, get the unregistered name.
								if (sd.OnlyUpperTeeth || VestibularScanIsRegistered) {
									if (sd.OutputFilenameIsUnregistered != true) { 
										sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
									}
								}
							} else if (renameForSpecialCase != null) {
								// The special-case rename applies only to these strategies and
								// data types. The lambda itself skips implant position scans.
								if (sd.Strategy == ScanType.ScanAbutmentScan || sd.Strategy == ScanType.Pontic || sd.ScanDataType == ScanDataType.Waxup || sd.ScanDataType == ScanDataType.Situ || sd.ScanDataType == ScanDataType.Gingiva) {
									renameForSpecialCase(sd);
								}
							}
						}
					}
				}
			} else {
				// Scanners without Z-axis orientation give every named definition not already
				// flagged unregistered its unregistered raw name.
				foreach (ExtendedScanDefinition sd in scanDefList) {
					if (!string.IsNullOrEmpty(sd.OutputFilename)) {
						if (sd.OutputFilenameIsUnregistered != true) {
							sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each message is prefixed with the platform newline, so after the first call Warnings
		/// starts with a line break, e.g. null then "x" gives NewLine + "x".
		/// </summary>
		protected void AppendError(string p)
		{
			if (Warnings == null) Warnings = "";
			Warnings = Warnings + Environment.NewLine + p;
		}

		/// <summary>
		/// Shorthand that always shows tooth numbers in descriptions and friendly file names.
		/// </summary>
		protected void CreateWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId) {
			CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId, true);
		}

		protected void CreateWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId, bool DisplayToothNumber) {
			// Multi-die treatments yield at most one definition, and only for the lower jaw, with
			// file suffix "-waxup" and strategy MultidieScan.
			if (WorkingCopy.IsMultiDieTreatment) {
				if (WorkingCopy.IsSeparateWaxUpScanRequiredLower) {
					ExtendedScanDefinition currentScanDefinition = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-waxup" + DentalProjectNaming.MESH_EXT };
					currentScanDefinition.Strategy = ScanType.MultidieScan;
					currentScanDefinition.Teeth = WorkingCopy.SeparateWaxUpScanTeethLower;
					
					// Die ids are mapped to display strings and sorted as strings, so "10" comes
					// before "9".
					IList<string> teeth = currentScanDefinition.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).OrderBy(idString => idString).ToList();

					// Chooses the singular or plural translation key. When DisplayToothNumber is
					// false, a fixed per-jaw key is used and the tooth list is ignored.
					bool isSingular = (teeth.Count == 1);
					currentScanDefinition.Description = DisplayToothNumber
						? string.Format(ConfigBase.Translation[isSingular ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(teeth, " "))
						: ConfigBase.Translation["FileName.WaxupScan.Lower"];
					currentScanDefinition.FileNameUserFriendly = DisplayToothNumber
						? string.Format(ConfigBase.Translation[isSingular ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(teeth, " "))
						: ConfigBase.Translation["FileName.WaxupScan.Lower"];
					currentScanDefinition.ColorKeyForAll = "Scan.Waxup";
					currentScanDefinition.ScanDataType = ScanDataType.Waxup;
					scanDefList.Add(currentScanDefinition);
				}
			} else { // singularWaxuptreatment
				// Single-die treatments can add up to two definitions, upper before lower, told
				// apart by their "-upperjaw-waxup" and "-lowerjaw-waxup" suffixes.
				ExtendedScanDefinition currentScanDefinition;
				if (WorkingCopy.IsSeparateWaxUpScanRequiredUpper) {
					currentScanDefinition = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-waxup" + DentalProjectNaming.MESH_EXT };
					currentScanDefinition.Strategy = ScanType.StandardScan;
					currentScanDefinition.Teeth = WorkingCopy.SeparateWaxUpScanTeethUpper;

					// Unlike the multi-die branch, labels keep the order of the tooth list and are
					// not sorted.
					IList<string> teeth = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethUpper);

					bool isSingular = teeth.Count == 1;
					currentScanDefinition.Description = DisplayToothNumber
						? string.Format(ConfigBase.Translation[isSingular ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(teeth, " "))
						: ConfigBase.Translation["FileName.WaxupScan.Upper"];
					currentScanDefinition.FileNameUserFriendly = DisplayToothNumber
						? string.Format(ConfigBase.Translation[isSingular ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(teeth, " "))
						: ConfigBase.Translation["FileName.WaxupScan.Upper"];
					currentScanDefinition.ColorKeyForAll = "Scan.Waxup";
					currentScanDefinition.ScanDataType = ScanDataType.Waxup;
					scanDefList.Add(currentScanDefinition);
				}
				if (WorkingCopy.IsSeparateWaxUpScanRequiredLower) {
					currentScanDefinition = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-waxup" + DentalProjectNaming.MESH_EXT };
					currentScanDefinition.Strategy = ScanType.StandardScan;
					currentScanDefinition.Teeth = WorkingCopy.SeparateWaxUpScanTeethLower;
					
					var teeth = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethLower);

					bool isSingular = teeth.Count == 1;
					currentScanDefinition.Description = DisplayToothNumber ? string.Format(ConfigBase.Translation[isSingular ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(teeth, " "))
						: ConfigBase.Translation["FileName.WaxupScan.Lower"];
					currentScanDefinition.FileNameUserFriendly = DisplayToothNumber
						? string.Format(ConfigBase.Translation[isSingular ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(teeth, " "))
						: ConfigBase.Translation["FileName.WaxupScan.Lower"];
					currentScanDefinition.ColorKeyForAll = "Scan.Waxup";
					currentScanDefinition.ScanDataType = ScanDataType.Waxup;
					scanDefList.Add(currentScanDefinition);
				}
			}
		}



		/// <summary>
		/// Plain factory: fills the properties from the arguments and sets nothing else, and the
		/// help image defaults to null.
		/// </summary>
		protected static ExtendedScanDefinition CreateScanDefinition(string outputFileName, ScanType scanStrategy, ScanDataType scanDataType, IList<Tooth> toothList, string descr, string fileNameUserFriendly, string colorKeyForAll, string userScanHelpImageString = null) {
			return new ExtendedScanDefinition() { 
				Teeth = toothList,
				OutputFilename = outputFileName,
				Strategy = scanStrategy,
				Description = descr,
				FileNameUserFriendly = fileNameUserFriendly,
				ColorKeyForAll = colorKeyForAll,
				UserScanHelpImageString = userScanHelpImageString,
				ScanDataType = scanDataType 
			};
		}

		/// <summary>
		/// A null list gives an empty list. Otherwise each tooth number is converted by
		/// I18nProvider, in input order.
		/// </summary>
		protected static List<string> GetTeethNumberLocalized(IList<Tooth> teeth) {
			if (teeth == null) return new List<string>();
			return teeth.Select((t) => I18nProvider.GetToothNumberForDisplay(t.Number)).ToList();
		}

		/// <summary>
		/// A null tooth gives an empty string. Otherwise it returns the single label from the list
		/// overload.
		/// </summary>
		protected static string GetTeethNumberLocalized(Tooth tooth) {
			if (tooth == null) return "";
			return GetTeethNumberLocalized(new List<Tooth> { tooth })[0];
		}

		/// <summary>
		/// Without a converter the id is returned as decimal text, e.g. 7 becomes "7".
		/// </summary>
		protected string DisplayDieIdFromDieId(int id) {
			if (DieIdConverter == null) {
				// mostly for unit test!
				return "" + id;
			}
			return DieIdConverter.GetDisplayIdFromDieId(id);
		}

		public abstract IList<ExtendedScanDefinition> GetScanDefinitions();

		/// <summary>
		/// Prefixes the scanner keyword only when an icon exists for the combined key. E.g. "Scan"
		/// with scanner "X" returns "XScan" if that icon is present, otherwise "Scan".
		/// </summary>
		protected String GetScannerSpecificIconKeyword(String keyword, String scannerKeyword) {
			if (string.IsNullOrEmpty(scannerKeyword)) return keyword;
			String key = String.Format("{0}{1}", scannerKeyword, keyword);
			if (!ConfigBase.Icon.ContainsIconForIndex(key)) return keyword;
			return key;
		}

		protected internal IScanDefinitionGenerator() {
			this.VestibularScanIsRegistered = false;
		}

		/// <summary>
		/// result starts as the enum name and is passed by ref, so it stays that name unless
		/// TryTranslate replaces it via the "AntagonistType.Value." key.
		/// </summary>
		public static string TranslateAntagonist(AntagonistType antagonistType) {
		  string key = String.Format("{0}", antagonistType);
			string result = key;
		  ConfigBase.Translation.TryTranslate("AntagonistType.Value." + key, ref result);
		  return result;
		}

		/// <summary>
		/// A substructure scan takes precedence over an edentulous jaw scan. If neither is
		/// required, the caller's default is returned.
		/// </summary>
		protected static ScanType GetScanTypeForUpper(Treatment t, ScanType defaultType) {
			if (t.IsSubstructureScanRequiredUpper)
				return ScanType.SubstructureScan;
			if (t.IsEdentulousJawScanRequiredUpper)
				return ScanType.EdentulousJawScan;
			return defaultType;
		}
		
		/// <summary>
		/// Returns translation keys, not translated text, with the same precedence as the scan-type
		/// helpers.
		/// </summary>
		protected static string GetScanDescriptionForUpper(Treatment t, string defaultDescr) {
			if (t.IsSubstructureScanRequiredUpper)
				return "FileName.StructureOnModel.Upper";
			if (t.IsEdentulousJawScanRequiredUpper)
				return "FileName.EdentulousModel.Upper";
			return defaultDescr;
		}

		protected static string GetScanDescriptionForLower(Treatment t, string defaultDescr) {
			if (t.IsSubstructureScanRequiredLower)
				return "FileName.StructureOnModel.Lower";
			if (t.IsEdentulousJawScanRequiredLower)
				return "FileName.EdentulousModel.Lower";
			return defaultDescr;
		}
		
		/// <summary>
		/// Mirrors GetScanTypeForUpper using the lower-jaw flags, but is an instance method.
		/// </summary>
		protected ScanType GetScanTypeForLower(Treatment t, ScanType defaultType) {
			if (t.IsSubstructureScanRequiredLower)
				return ScanType.SubstructureScan;
			if (t.IsEdentulousJawScanRequiredLower)
				return ScanType.EdentulousJawScan;
			return defaultType;
		}
	}
}
