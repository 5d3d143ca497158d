/*
 * Holds three small helpers: an error value compared only by its numeric code, tooth number
 * arithmetic, and loading a saved treatment from XML. The tooth methods build on one another.
 * Numbers are mapped onto a continuous extended scale per jaw, stepped by one and mapped back; any
 * step past the end of a jaw gives 0. Treatment loading records the last failure message in shared
 * static state before rethrowing.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using dorlaNia.Model;
using DentalConfig;

namespace dorlaNia
{
    [Obsolete]
    public class ScanErrorObject
    {
        /// <summary>
        /// Shared no-error instance; any object built from ScanErrors.None compares equal to it,
        /// because only codes are compared.
        /// </summary>
        public static readonly ScanErrorObject Ok = new ScanErrorObject(ScanErrors.None);

        #region Constructor

        public ScanErrorObject()
        { }

        /// <summary>
        /// Sets only the code, so ErrorMsg stays null, unlike the enum constructor, which fills it
        /// with the enum name.
        /// </summary>
        public ScanErrorObject(int errorCode)
        {
            this.ErrorCode = errorCode;
        }

        public ScanErrorObject(ScanErrors errorCode)
        {
            this.ErrorCode = (int)errorCode;
            this.ErrorMsg = errorCode.ToString();
        }
        #endregion

        #region operator==/!= and GetHashCode/Equals

        /// <summary>
        /// Equality uses ErrorCode only, so errors with different messages or exceptions are equal
        /// when their codes match.
        /// </summary>
        public static bool operator ==(ScanErrorObject s1, ScanErrorObject s2)
        {
            if (ReferenceEquals(s1, s2))
                return true;
            if ((object)s1 == null || (object)s2 == null)
                return false;
            return s1.ErrorCode == s2.ErrorCode; ;
        }

        public static bool operator !=(ScanErrorObject s1, ScanErrorObject s2)
        {
            return !(s1 == s2);
        }

        public override int GetHashCode()
        {
            return ErrorCode;
        }

        public override bool Equals(object obj)
        {
            ScanErrorObject sObj = obj as ScanErrorObject;
            // Cast to object so the null check does not go through the overloaded == above, which
            // reads ErrorCode from both sides.
            if ((object)sObj == null)
                return false;
            return sObj.ErrorCode == ErrorCode;
        }

        #endregion

        public int ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        public Exception Exception { get; set; }
    }

    public class ToothServices
    {
        //this is handy for dental tooth numbering tasks that need to know about the next logical tooth, 
        //which can be complicated since we start at 8 in each quadrant, but obviously can't jump 
        //from 8 to 21 in the upper left. Use this function to convert to a simple lateral motion, 
        //and then convert back to pass to any function that expects a regular tooth number.

        public static int TOOTH_NUMBER_TO_EXTENDED(int TN)
        {
            //this is handy for dental tooth numbering tasks that need to know about the next logical tooth, 
            //which can be complicated since we start at 8 in each quadrant, but obviously can't jump 
            //from 8 to 21 in the upper left. Use this function to convert to a simple lateral motion, 
            //and then convert back to pass to any function that expects a regular tooth number.
            int n = TN < 30 ? 100 : 200;
            // Quadrants 1 and 3 run backwards so the scale is continuous across the midline:
            // 18..11 become 101..108, 21..28 become 109..116, 38..31 become 201..208 and 41..48
            // become 209..216. Example: 11 gives 100+8-1+1=108.
            if ((TN / 10) % 2 == 1)
                return n + 8 - (TN % 10) + 1;
            else
                return n + (TN % 10) + 8;
        }

        //convert the extended tooth number system above back to standard (the regular conventional values) 
        //so they can be used in normal Dental functions.
        public static int TOOTH_NUMBER_FROM_EXTENDED(int TNE)
        {
            // Accepts only 101..116 and 201..216, so a step past either end of a jaw, such as
            // 116+1 from tooth 28, yields 0.
            if (TNE <= 100 || TNE > 216 || (TNE > 116 && TNE < 201))
                return 0;
            // The base is 10 for the upper scale and 30 for the lower. Example: 109 gives
            // 10+2+9=21, and 101 gives 10+8-1+1=18.
            int n = ((TNE / 100) - 1) * 20 + 10;
            int tmp = TNE % 100;
            if (tmp <= 8)
            {
                TNE = n + 8 - tmp + 1;
            }
            else
            {
                TNE = n + 2 + tmp;
            }
            return TNE;
        }
        //given two tooth numbers, this determines whether they are neighbors - that is, whether they are directly 
        //laterally in contact - for purposes of proximal contact handling, such as bridge framework lingual/labial reductions.
        //note: for wisdom #'s 17, 18, 32, 1, they have to be handled a bit more carefully since these aren't really
        //neighbors even though their extended relativities are as such. 
        public static int TOOTH_NUMBER_NEXT(int TN)
        {
            // The input is not checked here. Example: 18 maps to 101, plus one is 102, which maps
            // back to 17.
            return TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(TN) + 1);
        }
        public static int TOOTH_NUMBER_PREV(int TN)
        {
            return TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(TN) - 1);
        }
        public static bool TOOTH_NUMBERS_ARE_NEIGHBORS(int TN1, int TN2)
        {
            if (INVALID_TOOTH_NUMBER(TN1) || INVALID_TOOTH_NUMBER(TN2))
                return false;
            // Both directions are checked; 11 and 21 sit at 108 and 109. The scales of the two
            // jaws do not meet, so teeth in different jaws are never neighbors.
            return (TOOTH_NUMBER_PREV(TN1)) == TN2 || TOOTH_NUMBER_NEXT(TN1) == TN2;
        }

        public static bool TOOTH_NUMBER_IS_UPPER_JAW(int TN)
        {
            if (INVALID_TOOTH_NUMBER(TN))
                return false;
            int quad = TN / 10;
            if (quad == 1 || quad == 2)
                return true;
            else
                return false;
        }

        public static bool VALID_TOOTH_NUMBER(int TN)
        {
            // The valid numbers are 11..18, 21..28, 31..38 and 41..48; numbers such as 19, 20 and
            // 50 are rejected.
            if (TN <= 10 || TN >= 50)
                return false;
            if (TN % 10 == 0 || TN % 10 > 8)
                return false;
            return true;
        }

        public static bool INVALID_TOOTH_NUMBER(int TN)
        {
            return !VALID_TOOTH_NUMBER(TN);
        }

    }

    public class TreatmentServices
    {
        #region Properties
        /// <summary>
        /// Shared by all calls: it is reset to empty at the start of each load and set to the
        /// exception message on failure.
        /// </summary>
        public static string LastError { get; set; }
        #endregion

        #region LoadTreatmentFromFile
        public static Treatment LoadTreatmentFromFile(string fileName)
        {
            // The argument checks run before LastError is reset, so a null or empty name leaves
            // the previous message in place.
            if (fileName == null)
                throw new ArgumentNullException(ConfigBase.Translation["ArgumentNullException"]);
            if (fileName == "")
                throw new ArgumentException(ConfigBase.Translation["ArgumentException"]);

            LastError = "";
            Treatment treatment = null;

            var xmlTreatmentFm = ConfigBase.GetXmlSerializer(typeof(Treatment));
            try
            {
                using (FileStream xmlFileFm = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    treatment = (Treatment)xmlTreatmentFm.Deserialize(xmlFileFm);
                }

                treatment.FullFileName = fileName;
            }
            catch (Exception ex)
            {
                // The message is recorded before the exception leaves, so callers can still read
                // it after catching.
                TreatmentServices.LastError = ex.Message;
                throw ex;
            }

            return treatment;
        }
        #endregion
    }
}
