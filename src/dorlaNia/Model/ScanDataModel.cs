/*
 * Defines the serializable records that describe a measured implant: points and directions, the
 * legacy cylinder and the current scan-abutment measurements, a single point and a 4x4 orientation
 * matrix, all gathered in ImplantReference. The XmlIgnore'd boolean properties report whether
 * optional members hold a value, by null, NaN or HasValue checks. ImplantReference.StoreToFile
 * writes the whole object graph as XML with the serializer that ConfigBase supplies.
 */
using System;
using System.IO;
using DentalConfig;

namespace dorlaNia.Model
{
    /// <summary>
    /// Value type with public fields, so XmlSerializer writes x, y and z directly as elements.
    /// </summary>
    [Serializable]
    public struct MeasuredPoint
    {
        public double x;
        public double y;
        public double z;

        public MeasuredPoint(double X, double Y, double Z)
        {
            this.x = X;
            this.y = Y;
            this.z = Z;
        }
    }

    /// <summary>
    /// Same layout as MeasuredPoint but a separate type for directions; nothing here normalises the
    /// vector.
    /// </summary>
    [Serializable]
    public struct MeasuredDirection
    {
        public double x;
        public double y;
        public double z;

        public MeasuredDirection(double X, double Y, double Z)
        {
            this.x = X;
            this.y = Y;
            this.z = Z;
        }
    }

    [Serializable]
    [Obsolete("please do not write CylinderMeasurement anymore, use ScanAbutmentMeasurement instead. Still here for backward compatibility")]
    public class CylinderMeasurement
    {
        public double CylinderRadius;
        public double CylinderHeight;
        public MeasuredPoint CylinderTopCenter;
        public MeasuredDirection CylinderDirection;
        public MeasuredDirection CylinderSideDirection;
    }

    [Serializable]
    public class ScanAbutmentMeasurement
    {
        public double Radius;
        /// <summary>
        /// NaN marks an unknown height, since a double field cannot be null.
        /// </summary>
        public double Height = double.NaN;
        public MeasuredPoint TopCenter;
        public MeasuredDirection TopDirection;
        public MeasuredDirection SideDirection;

        public string ScanAbutmentDescr;
        public string ScanAbutmentType;
        public string ScanAbutmentSubType;
        [System.Xml.Serialization.XmlIgnore]
        public Boolean HeightSpecified
        {
            // Follows the XmlSerializer {Member}Specified pattern: Height is written only while it
            // is not NaN.
            get { return !(Double.IsNaN(Height)); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ScanAbutmentDescrSpecified
        {
            // Only null counts as absent; an empty string is still reported as specified and
            // written.
            get { return !(ScanAbutmentDescr == null); }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool ScanAbutmentTypeSpecified
        {
            get { return !(ScanAbutmentType == null); }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool ScanAbutmentSubTypeSpecified
        {
            get { return !(ScanAbutmentSubType == null); }
        }

        public string Name
        {
            get
            {
                // Joins description, type and subtype with dots, skipping empty parts: Descr A,
                // Type B and SubType null give A.B. When the description is empty, type and
                // subtype are ignored and the result is Unknown.
                string val = "";
                if (!string.IsNullOrEmpty(ScanAbutmentDescr))
                {
                    val = ScanAbutmentDescr;
                    if (!string.IsNullOrEmpty(ScanAbutmentType))
                    {
                        val += "." + ScanAbutmentType;
                    }
                    if (!string.IsNullOrEmpty(ScanAbutmentSubType))
                    {
                        val += "." + ScanAbutmentSubType;
                    }
                }
                else
                {
                    val = "Unknown";
                }
                return val;
            }
        }

        public string Description
        {
            get
            {
                string name = Name;
                // Looks up the key Name plus .ScanAbutment, e.g. A.B.ScanAbutment; name starts as
                // Name, so if TryTranslate leaves the ref argument unchanged the untranslated name
                // is returned.
                ConfigBase.Translation.TryTranslate(Name + ".ScanAbutment",ref name);
                return name;
            }
        }
    }

    [Serializable]
    public class SinglePointMeasurement
    {
        public MeasuredPoint SinglePoint;
    }

    [Serializable]
    public class OrientationMatrix
    {
        /// <summary>
        /// Sixteen values of a 4x4 matrix; the two digits of each field name are its two indices.
        /// </summary>
        public double _00, _01, _02, _03;
        public double _10, _11, _12, _13;
        public double _20, _21, _22, _23;
        public double _30, _31, _32, _33;
    }

    [Serializable, welnodor.GenerateXmlSerializerInclude]
    public class ImplantReference
    {
        public int ToothNumber;
        public string ScannerTypeDescription;
        public string ScannerSoftwareVersion;
        public string quadaRixSoftwareVersion;
        public string quadaRixPluginType;
        public CylinderMeasurement Cylinder;
        public ScanAbutmentMeasurement ScanAbutment;
        public SinglePointMeasurement SinglePointTopCenter;
        public OrientationMatrix OrientationMatrix;
        public string ImplantName;
        public string Filename;
        [System.Xml.Serialization.XmlIgnore]
        public string ImplantReferenceFileHashSHA256;
        /// <summary>
        /// Nullable so that unknown can be told apart from false; the matching Specified properties
        /// report whether a value is set.
        /// </summary>
        public bool? IsRegisteredToScanData = null;
        public bool? IsImplantPosition = null;

        [System.Xml.Serialization.XmlIgnore]
        public bool CylinderMeasurementSpecified
        {
            get { return !(Cylinder == null); }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool ScanAbutmentMeasurementSpecified
        {
            get { return !(ScanAbutment == null); }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool SinglePointTopCenterSpecified
        {
            get { return !(SinglePointTopCenter == null); }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool IsRegisteredToScanDataSpecified
        {
            get { return IsRegisteredToScanData.HasValue; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool IsImplantPositionSpecified
        {
            get { return IsImplantPosition.HasValue; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool OrientationMatrixSpecified
        {
            get { return !(OrientationMatrix == null); }
        }

        public bool StoreToFile(string fileName)
        {
            // Obtained outside the try, so a failure while creating the serializer reaches the
            // caller instead of returning false.
            var serializer = ConfigBase.GetXmlSerializer(typeof(ImplantReference));

            try
            {
                // FileMode.Create creates or truncates the file; FileShare.ReadWrite lets other
                // readers and writers open it while it is being written.
                using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    serializer.Serialize(fileStream, this);
                }
                return true;
            }
            catch
            {
                // Any I/O or serialization exception is swallowed and reported only as false; the
                // file created or truncated above stays on disk.
                return false;
            }
        }

    }

}
