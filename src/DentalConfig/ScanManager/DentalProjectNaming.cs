using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace DentalConfig.ScanManager
{
    /// <summary>
    /// Methods for mapping between business domain (project/scan node) and files stored on the file system.
    /// </summary>
    /// <remarks>
    /// This class also maps all other types of data that may be sent over ScanManager. This should not scatter between implementation of these methods across project
    /// and welnodor importer. Keep all this business knowledge in one place.
    /// </remarks>
    public static class DentalProjectNaming
    {
        public const string MARKER_UPPERJAW = "upperjaw";
        public const string MARKER_LOWERJAW = "lowerjaw";
        public const string MARKER_SITU = "situ";
        public const string MARKER_SCANABUTMENT = "marker";
        public const string MARKER_SCANABUTMENT_PRECISE = "markerprecise";
        public const string MARKER_GINGIVA = "gingiva";
        public const string MARKER_WAXUP = "waxup";
        public const string MARKER_VESTIBULAR_SCAN = "biteregister";
        public const string MARKER_VESTIBULAR_EXTRASCAN = "extrabiteregister";
        public const string MARKER_ARTI_SCAN = "artiregister";
        public const string MARKER_EXTRAJAWSCAN = "extrajawscan";
        public const string MARKER_IMPLANTREFERENCE = "implantreference";
        public const string MARKER_IMPLANTPOSITION = "implantposition";
        public const string MARKER_EXTRA_MULTIDIESCAN = "extramultidiescan";
        public const string MARKER_WAXUP_BOTHWAY = "extrawaxupscan";
        public const string MARKER_AESTHETIC_PLATE = "aestheticplate";
        public const string MARKER_UNREGISTERED = "-unregistered";
        public const string MARKER_PREREGISTERED = "-preregistered";
        public const string MARKER_REGISTERED = "-registered";

        public static string MESH_EXT
        {
            get
            {
                return ConfigBase.ApplicationSettings.ScanManagerMeshExtension;
            }
        }

        /// <summary>
        /// Returns the file extension to use in exported data meant to be used to produce file to texturize project's meshes for CAD (reproduction models).
        /// </summary>
        /// <remarks>
        /// Texturize models task will fail if extension is STL for being a colorless format.
        /// FileIndex will suffx output color files with a identifier so obj format will not conflict with gum/tooth meshes.
        /// </remarks>
        public static string GetTextureModeExtension()
        {
            var meshext = ConfigBase.ApplicationSettings.ScanManagerMeshExtension;
            if (string.IsNullOrEmpty(meshext) || 
                string.Equals(meshext, ".stl", StringComparison.InvariantCultureIgnoreCase) || 
                string.Equals(meshext, ".off", StringComparison.InvariantCultureIgnoreCase)
                )
            {
                meshext = ".obj";
            }
            return meshext;
        }

        public static string POINT_CLOUD_EXT
        {
            get
            {
                return ConfigBase.ApplicationSettings.ScanManagerPointCloudExtension;
            }
        }

        /// <summary>
        /// Whether current scanning device outputs mesh files with z-axis towards buccal.
        /// </summary>
        public static bool ScannerHasZAxisOrientation
        {
            get;
            set;
        }

        public static AdditionalScanRegistrationType ScannerAdditionalScanRegistrationType
        {
            get;
            set;
        }

        public static bool ScannerSupportsModelAdjustmentOverCamera
        {
            get;
            set;
        }

        public static readonly List<string> SCAN_DATA_EXTENSIONS = new List<string>()
        {
            DentalProjectNaming.MESH_EXT,
            DentalProjectNaming.POINT_CLOUD_EXT
        };

        public static string IMPLANT_REFERENCE_EXT = ".implantreference";
        public static string IMPLANT_POSITION_EXT = ".implantposition";

        /// <summary>
        /// This function in worst case scenario can decide the tooth NU encoded on file names by replacing a fixed token for one of the two known jaw labels.
        /// </summary>
        public static string ReplaceJawMarkerInFileNameByToothId(string fileName, int toothId)
        {
            if (fileName.Contains(MARKER_UPPERJAW))
            {
                fileName = fileName.Replace(MARKER_UPPERJAW, "" + toothId);
            }
            else if (fileName.Contains(MARKER_LOWERJAW))
            {
                fileName = fileName.Replace(MARKER_LOWERJAW, "" + toothId);
            }

            return fileName;
        }

        /// <summary>
        /// Certain files can be displaced from filenames when it is deducted they did not survived translation to other data structures.
        /// Normally requests to update such files do not even get to this point.
        /// </summary>
        /// <returns>true whereas datafile is subject to survive depending on status if model adjustment during capture.</returns>
        public static Func<ScanDefinition, bool> DataMaybyDisplacedWhenModelAdjustmentIsUsedDelegate
        {
            get;
            set;
        }
    }
}
