/*
 * Holds margin line image data that is read from and written to XML: each margin line entry names
 * a spline and a jaw and carries image records, and each record has an image file path and named
 * matrices. Load and Save go through the serializer supplied by ConfigBase. The default file sits
 * at projectDir/MarginImages/marginLineImageData.xml, which IsDefaultMarginFileExist checks and
 * LoadDefault reads. StripToFileName reduces stored paths to bare file names, and
 * GetDistinctMarginLineImageFileNames collects the paths across all entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{
    [System.Xml.Serialization.XmlRoot("MarginLineImages")]
    public class MarginLineData
    {

        public const string MarginLineDataFileName = "marginLineImageData.xml";
        public const string MarginLineDataDir = "MarginImages";

        #region PublicProperties

        public int Binning { get; set; }

        [System.Xml.Serialization.XmlElement("MarginLineImage")]
        public List<MarginLineInfo> MarginLineInfos { get; set; }
        #endregion

        /// <summary>
        /// Collects image paths from every entry into a set, so a path shared by several entries
        /// appears once. The comparison is case-sensitive, and the order of the returned list is
        /// not tied to the entry order.
        /// </summary>
        public System.Collections.Generic.List<string> GetDistinctMarginLineImageFileNames()
        {
            if (MarginLineInfos == null) return new List<string>(); 
            
            HashSet<string> result = new System.Collections.Generic.HashSet<string>();
            foreach (var item in MarginLineInfos)
            {
                if (item.ImageDataList != null)
                {
                    foreach (var d in item.ImageDataList)
                    {
                        result.Add(d.ImageFilePath);
                    }
                }
            }

            return result.ToList();
        }

        /// <summary>
        /// Rewrites paths in place, so "C:\scans\img1.png" becomes "img1.png"; null paths and
        /// entries without images are skipped.
        /// </summary>
        public void StripToFileName()
        {
            if (MarginLineInfos == null) return;
            foreach (var item in MarginLineInfos)
            {
                if (item.ImageDataList != null)
                {
                    foreach (var d in item.ImageDataList)
                    {
                        var s = d.ImageFilePath;
                        if (s != null)
                        {
                            d.ImageFilePath = System.IO.Path.GetFileName(s);
                        }
                    }
                }
            }
        }



        public static MarginLineData Load(string fileName)
        {
            // FileShare.ReadWrite lets the file be read while another handle has it open for
            // writing.
            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return Load(fs);
            }
        }

        /// <summary>
        /// The stream is left open because the caller owns it, and deserialization errors propagate
        /// as exceptions.
        /// </summary>
        public static MarginLineData Load(System.IO.Stream stream)
        {
            var serializer = ConfigBase.GetXmlSerializer(typeof(MarginLineData));

            MarginLineData result = (MarginLineData)serializer.Deserialize(stream);
            return result;
        }

        public void Save(string fileName)
        {
            var serializer = ConfigBase.GetXmlSerializer(typeof(MarginLineData));
          
            // FileMode.Create truncates an existing file before writing.
            using (System.IO.FileStream writer = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                serializer.Serialize(writer, this);
            }
        }

        public static bool IsDefaultMarginFileExist(string projectDir)
        {
            if (projectDir == null) return false;
            var dir2 = System.IO.Path.Combine(projectDir, MarginLineDataDir);
            var fileName = System.IO.Path.Combine(dir2, MarginLineDataFileName);
            return System.IO.File.Exists(fileName);
        }

        /// <summary>
        /// Returns null for a null directory or when the file does not exist, but a file that fails
        /// to deserialize still throws from Load.
        /// </summary>
        public static MarginLineData LoadDefault(string projectDir)
        {
            if (projectDir == null) return null;
            var dir2 = System.IO.Path.Combine(projectDir, MarginLineDataDir);
            var fileName = System.IO.Path.Combine(dir2, MarginLineDataFileName);
            
            if (!System.IO.File.Exists(fileName))
            {
                return null;
            }

            return Load(fileName);
        }
    }

    public class MarginLineInfo
    {
        [System.Xml.Serialization.XmlAttribute]
        public string SplineName { get; set; }

        /// <summary>
        /// Retrieves the tooth number based on the spline name. Information is stored in the 
        /// spline name after the first underscore '_' as Toothnumber/ScoreOrder. E.g. MarginTool_26_412 would
        /// be a spline that was determined as SplineOrder = 412 for tooth 26 in the margin tool. The returned
        /// tooth number is in FDI denomination.
        /// </summary>
        public int ToothNumber
        {
            get
            {
                if (this.SplineName == null) return -1;
                // For "MarginTool_26_412" the first underscore is at index 10, which gives
                // "26_412". Cutting at the next underscore gives "26", which parses to 26 and is
                // then converted. No underscore, an underscore as the last character, or a
                // non-numeric part gives -1.
                int underScoreIndex = this.SplineName.IndexOf("_");
                if (underScoreIndex == -1 || underScoreIndex + 1 == this.SplineName.Length)
                    return -1;
                string toothAndScore = this.SplineName.Substring(underScoreIndex + 1);
                int underScoreIndex2 = toothAndScore.IndexOf("_");
                if (underScoreIndex2 != -1)
                    toothAndScore = toothAndScore.Substring(0, underScoreIndex2);
                int val = -1;
                if (!int.TryParse(toothAndScore, out val))
                {
                    return -1;
                }

                int val2 = I18nProvider.GetToothNumberFDI(val);
                // A zero from the FDI conversion is reported as -1, the same as an unparsable
                // name.
                if (val2 == 0) return -1;
                return val2;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string JawType { get; set; }

        [System.Xml.Serialization.XmlElement("ImageData")]
        public System.Collections.Generic.List<ImageData> ImageDataList { get; set; }
    }

    public class ImageData
    {
        public string ImageFilePath { get; set; }
        [System.Xml.Serialization.XmlElement("MatrixAffine4x4")]
        public System.Collections.Generic.List<MatrixAffine4x4> TransformationMatrices { get; set; }

        public MatrixAffine4x4 GetByName(string name)
        {
            if (name == null) return null;

            if (this.TransformationMatrices == null) return null;

            // Matching ignores case and takes the first matrix whose Name is equal; a null name or
            // a null list gives null.
            return this.TransformationMatrices.FirstOrDefault(m => name.Equals(m.Name, StringComparison.InvariantCultureIgnoreCase));
        }
    }

    public class MatrixAffine4x4
    {
        /// <summary>
        /// Holds twelve values, rows 0 to 2 with four columns each, and each value is serialized as
        /// an attribute named after its row and column.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("m00")]
        public double m00;
        [System.Xml.Serialization.XmlAttribute("m01")]
        public double m01;
        [System.Xml.Serialization.XmlAttribute("m02")]
        public double m02;
        [System.Xml.Serialization.XmlAttribute("m03")]
        public double m03;

        [System.Xml.Serialization.XmlAttribute("m10")]
        public double m10;
        [System.Xml.Serialization.XmlAttribute("m11")]
        public double m11;
        [System.Xml.Serialization.XmlAttribute("m12")]
        public double m12;
        [System.Xml.Serialization.XmlAttribute("m13")]
        public double m13;

        [System.Xml.Serialization.XmlAttribute("m20")]
        public double m20;
        [System.Xml.Serialization.XmlAttribute("m21")]
        public double m21;
        [System.Xml.Serialization.XmlAttribute("m22")]
        public double m22;
        [System.Xml.Serialization.XmlAttribute("m23")]
        public double m23;

        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }
    }
}
