/*
 * Extension methods classify AntagonistType values, including values below 1 whose original names
 * are kept in a private lookup map. Tooth describes one tooth or die: its preparation,
 * reconstruction and implant attributes, with the implant type serialized to XML as text.
 * ToothBlock groups teeth and finds neighbours through ToothServices numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using System.Xml.Serialization;

namespace dorlaNia.Model
{
    public static class AntagonistTypeExtensionMethods
    {
        /// <summary>
        /// A value counts as an articulator when its enum name starts with "Articulator", or when
        /// it is an unknown value whose recorded original name does. The prefix match is
        /// case-sensitive.
        /// </summary>
        public static bool IsArticulatorType(this AntagonistType t)
        {
            if (IsUnknownArticulator(t)) return true;
            if (t.ToString().StartsWith("Articulator")) return true;
            return false;
        }

        public static bool IsUnkownParameter(this AntagonistType Type)
        {
            // Any value below 1 counts as unknown, including 0 and negative values.
            return (int)Type < 1;
        }

        public static bool IsUnknownArticulator(this AntagonistType Type)
        {
            return IsUnkownParameter(Type) && (GetOriginalUnknownParameterName(Type).StartsWith("Articulator"));
        }

        /// <summary>
        /// Reads the map under a lock on the map itself. It falls back to ToString, which for a
        /// value with no enum member is its number as text.
        /// </summary>
        public static string GetOriginalUnknownParameterName(this AntagonistType Type)
        {
            lock (UnknownParameterAfterDeserializationMapInverse)
            {
                string originalName;
                if (UnknownParameterAfterDeserializationMapInverse.TryGetValue(Type, out originalName))
                {
                    return originalName;
                }
                else
                {
                    return Type.ToString();
                }
            }
        }
        /// <summary>
        /// Maps unknown enum values to the names they had before deserialization. Every access
        /// locks on this dictionary.
        /// </summary>
        private static Dictionary<AntagonistType, string> UnknownParameterAfterDeserializationMapInverse = new Dictionary<AntagonistType, string>();
    }

    //--------------------------------

    public class Tooth : ICloneable
    {
        /// <summary>
        /// Both constants are compared with ReconstructionType case-insensitively by the
        /// IsFullDentureTooth and IsBarSegmentTooth properties.
        /// </summary>
        public const string FullDentureTooth = "ProstheticTooth";   //used for scans to be leaffed off
        public const string BarSegmentTooth = "BarSegment";         // all teeth or connections that were NOT part of the original impression

        /// <summary>
        /// Reconstruction types for which IsReconstruction is false. Matching ignores case.
        /// </summary>
        static readonly List<string> _handleAsNonReconstruction = new List<string>
                {
                    "Undefined",
                    "HealthyTooth",
                    "Antagonist",
                    "MissingTooth",
                };

        public int Number { get; set; }

        private PreparationTypes _prepType;
        public PreparationTypes PreparationType
        {
            get
            {
                // The stored value is kept and is returned again once ImplantType is no longer
                // SubstructureScan.
                if (this.ImplantType == ImplantTypes.SubstructureScan)
                {
                    // In an "SubstructureScan" scan each item has to be treated as a "Pontic" 
                    //   - that way we get a complete scan! of each die in the PLATE!
                    return PreparationTypes.Pontic;
                }
                return _prepType;
            }
            set
            {
                _prepType = value;
            }
        }
        public bool SeparateGingivaScan { get; set; }
        public bool SeparateWaxupScan { get; set; }
        public bool ScanAbutmentScan { get; set; }

        public bool SituScan { get; set; }

        public string ReconstructionType { get; set; }

        /// <summary>
        /// The reconstruction type or type of preparation  the tooth (die) has.
        /// </summary>
        /// <remarks>
        /// Valid type descriptions are: 
        /// FullAnatomic, Coroneless, Zirconia, Tilted_60°, Tilted_45°, Tilted_30°, 
        /// LeftFacing, RightFacing, AnteriorEmbragure, NoReductionInStumpArea, NoReduction_25-30°,
        /// NoReduction_15-25°, NoReduction_0-15°, FlattenAngel_8°, FlattenAngel_15°, Improved
        /// IMPORTANT: If the string denotes a full dentures like for example "FullDentures", "3_4_Teeth_4_6", or "5-6-Full"
        ///          we need to support that and should we return true in "IsReconstruction".
        /// </remarks>
        public bool IsReconstruction
        {
            get
            {
                // A null or empty type counts as a reconstruction. For example, "healthytooth"
                // gives false and "FullDentures" gives true.
                return (string.IsNullOrEmpty(ReconstructionType)
                    || !_handleAsNonReconstruction.Contains(ReconstructionType, StringComparer.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// See description of ReconstructionType property!
        /// </summary>
        public bool IsFullDentureTooth
        {
            get
            {
                return String.Equals(Tooth.FullDentureTooth, ReconstructionType, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// See description of ReconstructionType property!
        /// </summary>
        public bool IsBarSegmentTooth
        {
            get
            {
                return String.Equals(Tooth.BarSegmentTooth, ReconstructionType, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public string DieDescription { get; set; }

        public bool MesialConnector { get; set; }

        public bool AestheticPlateScan { get; set; }

        /// <summary>
        /// XmlSerializer writes the implant type as text under the element "ImplantType", while the
        /// enum property itself is ignored. Blank text sets Undefined. Text that does not parse is
        /// traced and leaves the value unchanged. Numeric text parses even when no member has that
        /// number.
        /// </summary>
        [XmlElement("ImplantType")]
        public string ImplantTypeString
        {
            get { return ImplantType.ToString(); }
            set
            {
                var val = value;
                if (string.IsNullOrWhiteSpace(val))
                {
                    ImplantType = ImplantTypes.Undefined;
                }

                ImplantTypes res = ImplantTypes.Undefined;
                if (ImplantTypes.TryParse(val, out res))
                {
                    ImplantType = res;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("UnknownImplantTypeString:" + val);
                }
            }
        }

        [XmlIgnore]
        public ImplantTypes ImplantType { get; set; }

        public override string ToString()
        {
            return Number + "; " + PreparationType;
        }

        public object Clone()
        {
            // Copies through the PreparationType getter, so cloning a SubstructureScan tooth
            // stores Pontic as the clone's own preparation type.
            var clone = new Tooth
            {
                Number = Number,
                PreparationType = PreparationType,
                SeparateGingivaScan = this.SeparateGingivaScan,
                SeparateWaxupScan = this.SeparateWaxupScan,
                ScanAbutmentScan = this.ScanAbutmentScan,
                SituScan = this.SituScan,
                ReconstructionType = this.ReconstructionType,
                DieDescription = this.DieDescription,
                MesialConnector = this.MesialConnector,
                AestheticPlateScan = this.AestheticPlateScan,
                ImplantType = this.ImplantType
            };

            return clone;
        }
    } // END of class Tooth

    //--------------------------------

    public class ToothBlock
    {
        public IList<Tooth> ToothInBlock { get; set; }

        public ToothBlock()
        {
            ToothInBlock = new List<Tooth>();
        }

        public void AddTooth(Tooth number)
        {
            // Contains falls back to reference equality because Tooth does not override Equals.
            // Two distinct Tooth objects with the same number are therefore both added.
            if (!ToothInBlock.Contains(number))
            {
                ToothInBlock.Add(number);
            }
        }

        public override string ToString()
        {
            string result = "";
            foreach (var tooth in ToothInBlock)
            {
                // Example: teeth 11 and 12 give "11 - 12". The trailing three-character separator
                // is cut off, and an empty block gives "".
                result += tooth.Number + " - ";
            }
            if (result.Length > 0)
            {
                result = result.Substring(0, result.Length - 3);
            }
            return result;
        }

        public bool HasNext(Tooth tooth)
        {
            int number = tooth.Number;
            // True when any tooth in the block has the number ToothServices gives as the next one.
            // Duplicate numbers count as a match.
            int neighbourNumber = ToothServices.TOOTH_NUMBER_NEXT(number);
            var q =
                from t in ToothInBlock
                where t.Number == neighbourNumber
                select t;

            return q.Count() > 0;
        }

        /// <summary>
        /// Get the next tooth in this tooth block. If it does not exist return null.
        /// </summary>
        /// <param name="tooth"></param>
        /// <returns></returns>
        public Tooth GetNext(Tooth tooth)
        {
            int number = tooth.Number;
            int neighbourNumber = ToothServices.TOOTH_NUMBER_NEXT(number);
            // Returns the first tooth with the next number, or null when there is none.
            var q = ToothInBlock.FirstOrDefault(t => t.Number == neighbourNumber);

            return q;
        }

        public bool HasPrev(Tooth tooth)
        {
            int number = tooth.Number;
            int neighbourNumber = ToothServices.TOOTH_NUMBER_PREV(number);
            var q =
                from t in ToothInBlock
                where t.Number == neighbourNumber
                select t;

            return q.Count() > 0;
        }

        public Tooth GetPrev(Tooth tooth)
        {
            int number = tooth.Number;
            int neighbourNumber = ToothServices.TOOTH_NUMBER_PREV(number);
            var q = ToothInBlock.FirstOrDefault(t => t.Number == neighbourNumber);

            return q;
        }

        public bool IsInUpperJaw
        {
            get
            {
                if (ToothInBlock.Count == 0)
                {
                    return false;
                }
                // Decided by the first tooth alone. An empty block reports false.
                return ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(ToothInBlock[0].Number);
            }
        }
    } // END OF class ToothBlock
}
