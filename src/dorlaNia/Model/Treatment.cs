using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using welnodor;

namespace dorlaNia.Model
{
   /// <summary>
    /// This class contains the data of a treatment.
    /// </summary>
    [GenerateXmlSerializerInclude]
    public class Treatment : ICloneable
    {
        /// <summary>
        /// Gets or sets the teeth.
        /// </summary>
        public List<Tooth> Teeth { get; set; }
        /// <summary>
        /// Gets the name of the project.
        /// </summary>
        public string ProjectName
        {
            get
            {
                if(string.IsNullOrEmpty(FullFileName))
                {
                    return "";
                }
                return Path.GetFileNameWithoutExtension(FullFileName);
            }
        }

        /// <summary>
        /// Gets the name of the project file.
        /// </summary>
        public string ProjectFileName
        {
            get
            {
                if (string.IsNullOrEmpty(FullFileName))
                {
                    return "";
                }
                return Path.GetFileName(FullFileName);
            }
        }

        /// <summary>
        /// Gets or sets the full filename of the project
        /// ("c:\my\path\to\the\filename.constructiondata").
        /// </summary>
        public string FullFileName { get; set; }

        #region teethbased stuff

        /// <summary>
        /// Gets the tooth that belongs to the tooth id.
        /// </summary>
        public Tooth this[int toothId]
        {
            get
            {
                if(Teeth == null)
                {
                    return null;
                }

                return Teeth.FirstOrDefault(t => t.Number == toothId);
            }
        }







        #endregion

        #region more treatment stuff
        /// <summary>
        /// Gets the path after removing the filename ("c:\my\path\to\before")
        /// </summary>
        public string ProjectPath
        {
            get
            {
                if (string.IsNullOrEmpty(FullFileName))
                    return "";
                return Path.GetDirectoryName(FullFileName);
            }
        }

        [XmlIgnore]
        public AntagonistType AntagonistType;

        private string _AntagonistTypeForXmlDeserialization;
        private AntagonistType _AntagonistTypeDeserialized;

        [XmlElement("AntagonistType")]
        public string AntagonistTypeForXmlDeserialization
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_AntagonistTypeForXmlDeserialization) && AntagonistType == _AntagonistTypeDeserialized)
                    return _AntagonistTypeForXmlDeserialization;
                return AntagonistType.ToString();
            }
            set
            {
                _AntagonistTypeForXmlDeserialization = value;
                if (_AntagonistTypeForXmlDeserialization != null)
                {
                    if (_AntagonistTypeForXmlDeserialization.Contains("="))
                    {
                        _AntagonistTypeForXmlDeserialization = _AntagonistTypeForXmlDeserialization.Split('=')[0];
                    }
                }
                if (!Enum.TryParse<AntagonistType>(_AntagonistTypeForXmlDeserialization, out AntagonistType))
                {
                    AntagonistType = AntagonistType.Undefined;
                    if (!string.IsNullOrWhiteSpace(_AntagonistTypeForXmlDeserialization))
                    {
                        if (_AntagonistTypeForXmlDeserialization.StartsWith("Articulator"))
                        {
                            AntagonistType = AntagonistType.ArticulatorUndefined;
                        }
                        else if (_AntagonistTypeForXmlDeserialization.StartsWith("RegisteredJaw"))
                        {
                            AntagonistType = AntagonistType.RegisteredJaws;
                        }
                        else if (_AntagonistTypeForXmlDeserialization.StartsWith("DigitalImpressionScan"))
                        {
                            AntagonistType = AntagonistType.DigitalImpressionScan;
                        }
                    }
                    if (AntagonistType == AntagonistType.Undefined)
                        DentalConfig.ErrorReporting.HandleException(new Exception("Unknown AntagonistType=" + _AntagonistTypeForXmlDeserialization));
                }
                _AntagonistTypeDeserialized = AntagonistType;
            }
        }

        #endregion


        #region treatment based mainly on teeth

        #region ToothBlock

       


        /// <summary>
        /// converts tooth list into a list of consecutive tooth blocks
        /// </summary>
        /// <returns></returns>
        public List<ToothBlock> GetToothBlocks()
        {
            List<ToothBlock> Result = new List<ToothBlock>();

            #region sort by tooth number for easier block processing, -2 bis -8, -1, 1, 2, 3, 4, 5, 6 etc
            Teeth.Sort((Tooth t1, Tooth t2) => ToothServices.TOOTH_NUMBER_TO_EXTENDED(t1.Number).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(t2.Number)));
            #endregion

            #region create block by block
            // always put first tooth in block
            ToothBlock Block = new ToothBlock();

            Result.Add(Block);

            int last_tooth_number = 0;

            for (int i = 0; i < Teeth.Count; i++)
            {
                Tooth CurrTooth = Teeth[i];

                // initialize block with first tooth
                if (i == 0)
                {
                    Block.AddTooth(CurrTooth);
                }
                else
                {
                    // same block if distance is 1 or 2 (usually one is in the upper jaw and the other in the lower one)
                    if (!ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(last_tooth_number, CurrTooth.Number))
                    {
                        // distance is larger put in a new block
                        Block = new ToothBlock();
                        Result.Add(Block);
                    }

                    Block.AddTooth(CurrTooth);
                }

                last_tooth_number = CurrTooth.Number;
            } // for (int i=0;i<Teeth.Count;i++)
            #endregion

            return Result;
        }
        #endregion


        /// <summary>
        /// Gets a value indicating whether any tooth in the upper jaw.
        /// </summary>
        /// <value><c>true</c> if any tooth in upper jaw; otherwise, <c>false</c>.</value>
        public bool AnyToothInUpperJaw
        {
            get { return Teeth.Count(t=>ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number))>0; }
        }

        /// <summary>
        /// Gets a value indicating whether any tooth in the lower jaw.
        /// </summary>
        /// <value><c>true</c> if any tooth in lower jaw; otherwise, <c>false</c>.</value>
        public bool AnyToothInLowerJaw
        {
            get { return Teeth.Count(t => !ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)) > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether teeth in both jaws.
        /// </summary>
        /// <value><c>true</c> if teeth in both jaws; otherwise, <c>false</c>.</value>
        public bool TeethInBothJaws
        {
            get { return AnyToothInUpperJaw && AnyToothInLowerJaw; } 
        }

        /// <summary>
        /// Gets the teeth in upper jaw.
        /// </summary>
        /// <value>The teeth in upper jaw.</value>
        public IList<Tooth> TeethInUpperJaw
        { 
            get { return Teeth.Where(t => ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)).ToList(); }
        }

        /// <summary>
        /// Gets the teeth in lower jaw.
        /// </summary>
        /// <value>The teeth in lower jaw.</value>
        public IList<Tooth> TeethInLowerJaw
        {
            get { return Teeth.Where(t => !ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)).ToList(); }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is upper antagonist.
        /// </summary>
        /// <value><c>true</c> if this instance is upper antagonist; otherwise, <c>false</c>.</value>
        public bool IsUpperAntagonist
        {
            get { return OnlyTeethOfTypeInUpperJaw(PreparationTypes.Antagonist, PreparationTypes.Healthy, PreparationTypes.Missing); }
        }

        /// <summary>
        /// Gets a value indicating whether the upper jaw contains teeth flagged as reconstructions.
        /// </summary>
        /// <value><c>true</c> if upper contains reconstructions; otherwise, <c>false</c>.</value>
        public bool UpperContainsReconstructions
        {
            get
            {
                return TeethInUpperJaw != null && TeethInUpperJaw.Count > 0 && TeethInUpperJaw.Any(t => t.IsReconstruction);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the lower jaw contains teeth flagged as reconstructions.
        /// </summary>
        /// <value><c>true</c> if lower contains reconstructions; otherwise, <c>false</c>.</value>
        public bool LowerContainsReconstructions
        {
            get
            {
                return TeethInLowerJaw != null && TeethInLowerJaw.Count > 0 && TeethInLowerJaw.Any(t => t.IsReconstruction);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is lower antagonist.
        /// </summary>
        /// <value><c>true</c> if this instance is lower antagonist; otherwise, <c>false</c>.</value>
        public bool IsLowerAntagonist
        {
            get { return OnlyTeethOfTypeInLowerJaw(PreparationTypes.Antagonist, PreparationTypes.Healthy, PreparationTypes.Missing); }
        }

        /// <summary>
        /// Ons the only teeth of type in upper jaw.
        /// </summary>
        /// <param name="prepTypes">The preparation types.</param>
        /// <returns>
        ///   <c>true</c> if only teeth found is of specified types; otherwise, <c>false</c>.
        /// </returns>
        public bool OnlyTeethOfTypeInUpperJaw(params PreparationTypes[] prepTypes)
        {
            if (!AnyToothInUpperJaw)
                return false;
            foreach (var toothInUpperJaw in TeethInUpperJaw)
            {
                if (!prepTypes.Contains(toothInUpperJaw.PreparationType))
                    return false;
            }
            return true;
        }



        /// <summary>
        /// Contains the teeth of type in upper jaw.
        /// </summary>
        /// <param name="prepType">Type of the preparation.</param>
        /// <returns>
        ///   <c>true</c> if at least one tooth with the specified type found; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsTeethOfTypeInUpperJaw(PreparationTypes prepType)
        {
            if (!AnyToothInUpperJaw)
                return false;
            foreach (var toothInUpperJaw in TeethInUpperJaw)
            {
                if (toothInUpperJaw.PreparationType == prepType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Contains the teeth of type in upper jaw.
        /// </summary>
        /// <param name="prepType">Type of the prep.</param>
        /// <returns>
        ///   <c>true</c> if at least one tooth with the specified type found; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsTeethOfTypeInUpperJaw(params PreparationTypes[] prepType)
        {
            if (!AnyToothInUpperJaw)
                return false;
            foreach (var toothInUpperJaw in TeethInUpperJaw)
            {
                if (prepType.Contains(toothInUpperJaw.PreparationType))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ons the only teeth of type in lower jaw.
        /// </summary>
        /// <param name="prepTypes">The preparation types.</param>
        /// <returns>
        ///   <c>true</c> if only teeth found is of specified types; otherwise, <c>false</c>.
        /// </returns>
        public bool OnlyTeethOfTypeInLowerJaw( params PreparationTypes[] prepTypes)
        {
            if (!AnyToothInLowerJaw)
                return false;
            foreach (var toothInUpperJaw in TeethInLowerJaw)
            {
                if (!prepTypes.Contains( toothInUpperJaw.PreparationType))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Contains the teeth of type in lower jaw.
        /// </summary>
        /// <param name="prepType">Type of the preparation.</param>
        /// <returns>
        ///   <c>true</c> if at least one tooth with the specified type found; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsTeethOfTypeInLowerJaw(PreparationTypes prepType)
        {
            if (!AnyToothInLowerJaw)
                return false;
            foreach (var toothInUpperJaw in TeethInLowerJaw)
            {
                if (toothInUpperJaw.PreparationType == prepType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Contains the teeth of type in lower jaw.
        /// </summary>
        /// <param name="prepType">Type of the preparation.</param>
        /// <returns>
        ///   <c>true</c> if at least one tooth with the specified type found; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsTeethOfTypeInLowerJaw(params PreparationTypes[] prepType)
        {
            if (!AnyToothInLowerJaw)
                return false;
            foreach (var toothInUpperJaw in TeethInLowerJaw)
            {
                if (prepType.Contains(toothInUpperJaw.PreparationType))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Replaces the teeth of type in lower jaw.
        /// </summary>
        /// <param name="prepType">Type of the preparation.</param>
        /// <param name="byType">The type to replace all occurences of prepType with.</param>
        public void ReplaceTeethOfTypeInLowerJaw(PreparationTypes prepType, PreparationTypes byType)
        {
            foreach (var toothInUpperJaw in TeethInLowerJaw)
            {
                if (toothInUpperJaw.PreparationType == prepType)
                    toothInUpperJaw.PreparationType = byType;
            }
        }


        /// <summary>
        /// Replaces the teeth of type in upper jaw.
        /// </summary>
        /// <param name="prepType">Type of the preparation.</param>
        /// <param name="byType">The type to replace all occurences of prepType with.</param>
        /// 
        public void ReplaceTeethOfTypeInUpperJaw(PreparationTypes prepType, PreparationTypes byType)
        {
            foreach (var toothInUpperJaw in TeethInUpperJaw)
            {
                if (toothInUpperJaw.PreparationType == prepType)
                    toothInUpperJaw.PreparationType = byType;
            }
        }

	    /// <summary>
	    /// Gets a value indicating whether the tooth data somewhat valid.
	    /// </summary>
	    /// <remarks>
	    /// see DENTAL-4708, we need a new property to model the case where a case stores die information, but did not create die copies.
	    /// subsequently we call those cases "multidie" instead of antagonist or model based...
	    /// </remarks>
	    public bool IsToothDataValid
	    {
		    get
		    {
			    string textualParam = DentalConfig.ConfigBase.ApplicationSettings.DieTextualParameterName;
			    int countDescriptions = 0;
			    foreach (var tooth in Teeth)
			    {
				    if (tooth.DieDescription != null)
					    countDescriptions++;
			    }
			    bool okay = countDescriptions == 0 || countDescriptions == Teeth.Count;
			    return okay;
		    }
	    }

	    /// <summary>
	    /// Gets a value indicating whether this treatment is multi die.
	    /// </summary>
	    public bool IsMultiDieTreatment
	    {
			get
			{
				if (Teeth.Count == 0)
					return false;

				string textualParam = DentalConfig.ConfigBase.ApplicationSettings.DieTextualParameterName;
				return IsToothDataValid && Teeth[0].DieDescription != null;
			}
		}

	    /// <summary>
	    /// Gets a value indicating whether [is separate gingiva scan required upper].
	    /// </summary>
	    public bool IsSeparateGingivaScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return false;
                foreach (Tooth toothInUpperJaw in TeethInUpperJaw)
                {
                    if (toothInUpperJaw.SeparateGingivaScan)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether [is separate gingiva scan required lower].
        /// </summary>
        public bool IsSeparateGingivaScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return false;

                foreach (Tooth toothInLowerJaw in TeethInLowerJaw)
                {
                    if (toothInLowerJaw.SeparateGingivaScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the separate gingiva scan teeth upper.
        /// </summary>
        /// <value>The separate gingiva scan teeth upper.</value>
        public IList<Tooth> SeparateGingivaScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return new List<Tooth>();
                return TeethInUpperJaw.Where(t => t.SeparateGingivaScan).ToList();
            }
        }

        /// <summary>
        /// Gets the separate gingiva scan teeth lower.
        /// </summary>
        /// <value>The separate gingiva scan teeth lower.</value>
        public IList<Tooth> SeparateGingivaScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return new List<Tooth>();
                return TeethInLowerJaw.Where(t => t.SeparateGingivaScan).ToList();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is separate situ scan required upper].
        /// </summary>
        public bool IsSeparateSituScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return false;
                foreach (Tooth toothInUpperJaw in TeethInUpperJaw)
                {
                    if (toothInUpperJaw.SituScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is separate situ scan required lower].
        /// </summary>
        public bool IsSeparateSituScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return false;
                foreach (Tooth toothInLowerJaw in TeethInLowerJaw)
                {
                    if (toothInLowerJaw.SituScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the separate situ scan teeth upper.
        /// </summary>
        /// <value>The separate gingiva scan teeth upper.</value>
        public IList<Tooth> SeparateSituScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return new List<Tooth>();
                return TeethInUpperJaw.Where(t => t.SituScan).ToList();
            }
        }

        /// <summary>
        /// Gets the separate situ scan teeth lower.
        /// </summary>
        /// <value>The separate gingiva scan teeth lower.</value>
        public IList<Tooth> SeparateSituScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return new List<Tooth>();
                return TeethInLowerJaw.Where(t => t.SituScan).ToList();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is separate scan abutment scan scan required upper].
        /// </summary>
        public bool IsSeparateScanAbutmentScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return false;
                foreach (Tooth toothInUpperJaw in TeethInUpperJaw)
                {
                    if (toothInUpperJaw.ScanAbutmentScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is separate scan abutment scan required lower].
        /// </summary>
        public bool IsSeparateScanAbutmentScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return false;
                foreach (Tooth toothInLowerJaw in TeethInLowerJaw)
                {
                    if (toothInLowerJaw.ScanAbutmentScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the separate scan abutment scan teeth upper.
        /// </summary>
        /// <value>The separate gingiva scan teeth upper.</value>
        public IList<Tooth> SeparateScanAbutmentScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return new List<Tooth>();
                return TeethInUpperJaw.Where(t => t.ScanAbutmentScan).ToList();
            }
        }

        /// <summary>
        /// Gets the separate scan abutment scan teeth lower.
        /// </summary>
        /// <value>The separate gingiva scan teeth lower.</value>
        public IList<Tooth> SeparateScanAbutmentScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return new List<Tooth>();
                return TeethInLowerJaw.Where(t => t.ScanAbutmentScan).ToList();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is separate wax up scan required upper].
        /// </summary>
        public bool IsSeparateWaxUpScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return false;
                foreach (Tooth toothInUpperJaw in TeethInUpperJaw)
                {
                    if (toothInUpperJaw.SeparateWaxupScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is separate wax up scan required lower].
        /// </summary>
        public bool IsSeparateWaxUpScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return false;
                foreach (Tooth toothInLowerJaw in TeethInLowerJaw)
                {
                    if (toothInLowerJaw.SeparateWaxupScan)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the separate wax up scan teeth upper.
        /// </summary>
        /// <value>The separate wax up scan teeth upper.</value>
        public IList<Tooth> SeparateWaxUpScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return new List<Tooth>();
                return TeethInUpperJaw.Where(t => t.SeparateWaxupScan).ToList();
            }
        }

        /// <summary>
        /// Gets the separate wax up scan teeth lower.
        /// </summary>
        /// <value>The separate wax up scan teeth lower.</value>
        public IList<Tooth> SeparateWaxUpScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return new List<Tooth>();
                return TeethInLowerJaw.Where(t => t.SeparateWaxupScan).ToList();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is substructure scan required upper].
        /// </summary>
        public bool IsSubstructureScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return false;
                return TeethInUpperJaw.Any(t => t.ImplantType == ImplantTypes.SubstructureScan);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is substructure scan required lower].
        /// </summary>
        public bool IsSubstructureScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return false;
                return TeethInLowerJaw.Any(t => t.ImplantType == ImplantTypes.SubstructureScan);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is edentulous jaw scan required upper].
        /// </summary>
        public bool IsEdentulousJawScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw)
                    return false;
                return TeethInUpperJaw.Any(t => t.IsFullDentureTooth);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is edentulous jaw scan required lower].
        /// </summary>
        public bool IsEdentulousJawScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw)
                    return false;
                return TeethInLowerJaw.Any(t => t.IsFullDentureTooth);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is aesthetic plate scan required].
        /// </summary>
        public bool IsAestheticPlateScanRequired
        {
            get
            {
                if (Teeth != null)
                    return Teeth.Any(t => t.AestheticPlateScan);
                return false;
            }
        }

        /// <summary>
        /// Adds the tooth.
        /// </summary>
        /// <param name="tw">The tw.</param>
        internal void AddTooth(Tooth tw)
        {
            if (Teeth == null)
            {
                Teeth = new List<Tooth>();
            }
            Teeth.Add(tw);
        }
        #endregion

        #region clone

        /// <summary>
        /// Clones this <see cref="Treatment"/> instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            Treatment NewTreatment = new Treatment();

            // copy teeth
            NewTreatment.Teeth = new List<Tooth>();
            foreach (Tooth ExistingTooth in Teeth)
            {
                NewTreatment.Teeth.Add((Tooth)ExistingTooth.Clone());
            }
            // copy all other values
            NewTreatment.AntagonistType = AntagonistType;

            NewTreatment.FullFileName = FullFileName;

            return NewTreatment;
        }

        #endregion
    }
}
