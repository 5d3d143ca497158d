/*
 * Keeps one static registry of supported file extensions, filled once by ExtensionManager.Init
 * from an ExtensionManagerConfig, and builds open-dialog filters, a file-name regular expression
 * and extension lists from it. Each ExtensionDescriptor carries a data type, an I/O mode, a
 * dialog-visibility flag and a filter keyword; the keyword groups extensions into named filters.
 * Init must run first: the dialog, regex and QuadaRix methods throw until it has run, and the other
 * list methods read the registry directly. The config picks either the full list or the short
 * implant-planning list, and it decides which encrypted and point-cloud entries are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{

	/// <summary>
	/// Describes a supported file extension. Contains a normal description using ".stl" and a "ExtensionNoDot" respectively "stl" without the dot.
	/// </summary>
	public class ExtensionDescriptor
	{
		/// <summary>
		/// Create stores this trimmed of whitespace and with its leading dot, e.g. ".stl".
		/// </summary>
		public string Extension { get; set; }
		public string ExtensionNoDot {
			get
			{
				if (Extension == null)
				{
					return null;
				}
				// TrimStart removes every leading dot, so "..stl" also becomes "stl"; this form
				// feeds the file-name regular expression.
				return Extension.TrimStart(new char[] { '.' });
			}
		}
		public ExtType Type { get; private set; }
		public ExtDataType DataType { get; private set; }
		public string FileFilterKeyword { get; private set; }
		/// <summary>
		/// Marks entries left out of the load-dialog filters; they still appear in the regex and in
		/// the extension lists.
		/// </summary>
		public bool SkipInLoadDialog { get; private set; }
		public bool WriteOnly { get; private set; }
		public IOMode IOMode { get; private set; }

		/// <summary>
		/// Shorthand for an entry that is shown in the load dialog and has read-write access.
		/// </summary>
		public static ExtensionDescriptor Create(string ext, ExtType type, ExtDataType datatype, string ffKeyword)
		{
            return ExtensionDescriptor.Create(ext, type, datatype, false, ffKeyword);
        }

        public static ExtensionDescriptor Create(string ext, ExtType type, ExtDataType datatype, bool skipInLoadDialog, string ffKeyword)
        {
			return ExtensionDescriptor.Create(ext, type, datatype, skipInLoadDialog, IOMode.ReadWrite, ffKeyword);
		}
		
		/// <summary>
		/// ext must not be null, because Trim is called on it.
		/// </summary>
		public static ExtensionDescriptor Create(string ext, ExtType type, ExtDataType datatype, bool skipInLoadDialog, IOMode ioMode, string ffKeyword)
        {
			return new ExtensionDescriptor
			{
				Extension = ext.Trim(),
                Type = type,
                DataType = datatype,
                FileFilterKeyword = ffKeyword,
                SkipInLoadDialog = skipInLoadDialog,
				IOMode = ioMode,
				WriteOnly = ioMode == IOMode.Write
            };
		}

	}

	/// <summary>
	/// Init reads these options only once, while it builds the registry, so later changes to this
	/// object do not alter the registry.
	/// </summary>
	public class ExtensionManagerConfig
    {
		public bool AllowPointClouds = true;

        public bool AllowForeignDataType1;

		/// <summary>
		/// Full extension of an encrypted mesh to load; when it is longer than four characters, its
		/// last three characters are also replaced to derive obj and ply variants.
		/// </summary>
		public string CryptoMeshLoadExtension;

		public string CryptoPointCloudWithNormalsExtension;

		public string CryptoMeshSaveExtension;

		/// <summary>
		/// When false, the three entries that share one keyword are hidden from the load dialog.
		/// </summary>
		public bool ShowFileExtensionOnMeshLoadDialog_SNX;
		
		/// <summary>
		/// Selects the short four-entry list instead of the full one.
		/// </summary>
		public bool AllowImplantPlanningDataTypesOnly;
    }

	public static class ExtensionManager
	{
		/// <summary>
		/// Set only after the list is built; it blocks a second Init and gates the public queries.
		/// </summary>
		private static bool _wasInitCalled;

		private static ExtensionManagerConfig _configurationOptions; 

		public static void Init(ExtensionManagerConfig configOptions)
		{
			if (configOptions == null)
            {
				throw new System.ArgumentNullException("ExtensionManager.Init called with null as argument");
            }
			if (_wasInitCalled)
            {
				throw new System.Exception("Init method can only be called once");
            }

			_configurationOptions = configOptions;

            if (_configurationOptions.AllowImplantPlanningDataTypesOnly)
            {
                DoInitForImplantPlanning();
            }

            else
            {
                DoInit();
            }
			
			_wasInitCalled = true;
		}

		private static void DoInit()
        {
            // The order of the Add calls sets the order of the per-keyword dialog filters and of
            // the returned lists.
            _extensionList = new List<ExtensionDescriptor>();

            _extensionList.Add(ExtensionDescriptor.Create(".stl", ExtType.Open, ExtDataType.Triangulated, "STL"));
            _extensionList.Add(ExtensionDescriptor.Create(".off", ExtType.Open, ExtDataType.Triangulated, "OFF"));
            // Shares the OFF keyword but is hidden from the load dialog; it still matches the
            // regex.
            _extensionList.Add(ExtensionDescriptor.Create(".eoff", ExtType.Open, ExtDataType.Triangulated, true, "OFF"));
            _extensionList.Add(ExtensionDescriptor.Create(".obj", ExtType.Open, ExtDataType.Triangulated, "OBJ"));

			var cryptoMeshExt = _configurationOptions.CryptoMeshLoadExtension;

            // For ".abcstl" (7 characters), Substring(0, 4) keeps ".abc" and appends "obj", which
            // gives ".abcobj", whose keyword is the name itself. This is skipped when the
            // configured name already contains ".obj" or has four characters or fewer.
            if (!string.IsNullOrEmpty(cryptoMeshExt) && cryptoMeshExt.Length > 4 && ! cryptoMeshExt.ToLowerInvariant().Contains(".obj"))
            {
				var cryptoMeshOBJ = cryptoMeshExt.Substring(0, cryptoMeshExt.Length - 3) + "obj";
				_extensionList.Add(ExtensionDescriptor.Create(cryptoMeshOBJ, ExtType.Open, ExtDataType.Triangulated, cryptoMeshOBJ));
			}

            _extensionList.Add(ExtensionDescriptor.Create(".ply", ExtType.Open, ExtDataType.AllSupported, "PLY"));
            
            // Same derivation for ply; the result is typed AllSupported like .ply.
            if (!string.IsNullOrEmpty(cryptoMeshExt) && cryptoMeshExt.Length > 4 && ! cryptoMeshExt.ToLowerInvariant().Contains(".ply"))
            {
				var cryptoMeshPLY = cryptoMeshExt.Substring(0, cryptoMeshExt.Length - 3) + "ply";
				_extensionList.Add(ExtensionDescriptor.Create(cryptoMeshPLY, ExtType.Open, ExtDataType.AllSupported, cryptoMeshPLY));
			}

            if (_configurationOptions.AllowForeignDataType1)
            {
                _extensionList.Add(ExtensionDescriptor.Create(".dcm", ExtType.Closed, ExtDataType.AllSupported, "ForeignDataType1"));
            }
			
			// Registers the configured name itself as a read-only encrypted mesh, unless it is
			// ".stl" in any letter case, which is already listed.
			if (!string.IsNullOrEmpty(cryptoMeshExt) && !".stl".Equals(cryptoMeshExt, StringComparison.InvariantCultureIgnoreCase))
			{
				_extensionList.Add(ExtensionDescriptor.Create(cryptoMeshExt, ExtType.Closed, ExtDataType.Triangulated, false, IOMode.Read, "Encrypted"));
			}

			var cryptoModelExt = _configurationOptions.CryptoMeshSaveExtension;
            if (!string.IsNullOrEmpty(cryptoModelExt) && !".stl".Equals(cryptoModelExt, StringComparison.InvariantCultureIgnoreCase))
            {
				// The save extension gets write mode, is hidden from the load dialog and has no
				// keyword, so it gets no filter of its own.
				_extensionList.Add(ExtensionDescriptor.Create(cryptoModelExt, ExtType.Closed, ExtDataType.Triangulated, true, IOMode.Write, null));
			}

            _extensionList.Add(ExtensionDescriptor.Create(".identica", ExtType.Open, ExtDataType.Triangulated, ! _configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX, "Medit"));
            _extensionList.Add(ExtensionDescriptor.Create(".snx", ExtType.Open, ExtDataType.Triangulated, ! _configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX, "Medit"));
            _extensionList.Add(ExtensionDescriptor.Create(".i3d", ExtType.Open, ExtDataType.Triangulated, ! _configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX, "Medit"));

            // Point-cloud entries have null keywords, so they appear only in the combined dialog
            // filters.
            if (_configurationOptions.AllowPointClouds)
            {
                _extensionList.Add(ExtensionDescriptor.Create(".xyz", ExtType.Open, ExtDataType.PointcloudWithoutNormals, null));
                _extensionList.Add(ExtensionDescriptor.Create(".xyzn", ExtType.Open, ExtDataType.PointcloudWithNormals, null));
                _extensionList.Add(ExtensionDescriptor.Create(".xyznb", ExtType.Open, ExtDataType.PointcloudWithNormals, null));
                _extensionList.Add(ExtensionDescriptor.Create(".xyzc", ExtType.Open, ExtDataType.PointcloudWithNormals, null));
                _extensionList.Add(ExtensionDescriptor.Create(".asc", ExtType.Open, ExtDataType.PointcloudWithoutNormals, null));

                var cryptoModelPointcloudWithNormalsExtension = _configurationOptions.CryptoPointCloudWithNormalsExtension;
                // Null, empty and whitespace-only names are skipped; Create trims the remaining
                // ones.
                if (cryptoModelPointcloudWithNormalsExtension != null && cryptoModelPointcloudWithNormalsExtension.Trim() != "")
                {

                    _extensionList.Add(ExtensionDescriptor.Create(cryptoModelPointcloudWithNormalsExtension, ExtType.Closed, ExtDataType.PointcloudWithNormals, "Encrypted"));

                }
            }
        }

        /// <summary>
        /// Registers only the four open mesh formats; no encrypted, point-cloud or other entries
        /// are added, whatever the other options say.
        /// </summary>
        private static void DoInitForImplantPlanning()
        {
            _extensionList = new List<ExtensionDescriptor>();

            _extensionList.Add(ExtensionDescriptor.Create(".stl", ExtType.Open, ExtDataType.Triangulated, "STL"));
            _extensionList.Add(ExtensionDescriptor.Create(".off", ExtType.Open, ExtDataType.Triangulated, "OFF"));
            _extensionList.Add(ExtensionDescriptor.Create(".obj", ExtType.Open, ExtDataType.Triangulated, "OBJ"));
            _extensionList.Add(ExtensionDescriptor.Create(".ply", ExtType.Open, ExtDataType.AllSupported, "PLY"));
        }
		
		/// <summary>
		/// Null until Init runs; the chosen init method replaces it as a whole.
		/// </summary>
		private static List<ExtensionDescriptor> _extensionList { get; set; }

		private static List<string> GetExtensionsByType(ExtDataType type)
		{
			if (_extensionList == null)
			{
				return new List<string>();
			}

			return GetExtensionDescriptorsByType(type).Select(d => d.Extension).ToList();
		}

		private static IEnumerable<ExtensionDescriptor> GetExtensionDescriptorsByType(ExtDataType type)
		{
			if (_extensionList == null)
			{
				return new List<ExtensionDescriptor>();
			}
			// Matches when DataType shares any bit with type, so a combined mask returns the union
			// of both groups.
			return _extensionList.Where(ext => (ext.DataType & type) != 0).ToList();
		}

		private static string GetFilterFromExtensionList(IEnumerable<ExtensionDescriptor> extensions, string keyword)
		{
            // Joins wildcard patterns; for ".stl" and ".off" this gives "*.stl;*.off".
            var filterExtensions = string.Join(";", extensions.Select(d => "*" + d.Extension).ToArray());

			string translationKey = "FileExtensionGroup." + keyword;
            string filterName = keyword;
			// filterName is preset to the keyword and passed by ref to receive the translated
			// name.
			ConfigBase.Translation.TryTranslate(translationKey, ref filterName);

            // Yields one dialog filter pair, e.g. "STL|*.stl".
            return string.Format("{0}|{1}", filterName, filterExtensions);
		}

		public static string GetSupportedMeshFileExtensionsRegExp(bool loadPointClouds)
		{
			if (!_wasInitCalled)
			{
				throw new System.Exception("Call Init first");
			}
			string extensions = "";

			// With point clouds the mask is Pointcloud | Triangulated; otherwise it is
			// Triangulated alone.
			var convenienceIncludePointClouds = loadPointClouds ? ExtDataType.Pointcloud | ExtDataType.Triangulated : ExtDataType.Triangulated;
            var exts = GetExtensionDescriptorsByType(convenienceIncludePointClouds).Where(d => !d.WriteOnly);
			// For .stl, .off and .eoff the result is "\.(stl|off|eoff)$"; entries hidden from the
			// dialog are included.
			extensions = string.Join("|", exts.Select(d => d.ExtensionNoDot).ToArray());
			return string.Format("\\.({0})$", extensions);
		}

		public static List<string> GetAllSupportedExtensionsForQuadaRix()
        {
			if (!_wasInitCalled)
			{
				throw new System.Exception("Call Init first");
			}
			// Returns every registered entry, including hidden and write-mode ones.
			return _extensionList.Select(d => d.Extension).ToList();
		}

		public static string GetLoadMeshDialogFilter(bool loadPointClouds, bool defaultSelectionShowsTriangulatedFiles)
		{
			if (!_wasInitCalled)
			{
				throw new System.Exception("Call Init first");
			}
			var extList = new List<string>();
            var ptc = GetExtensionDescriptorsByType(ExtDataType.Pointcloud);
            var tri = GetExtensionDescriptorsByType(ExtDataType.Triangulated);
			// all is the whole registry when point clouds are allowed; otherwise it holds just the
			// triangulated entries.
			var all = loadPointClouds ? _extensionList : tri;

			// Hidden entries are dropped from all three sequences before any filter is built.
			all = all.Where(d => !d.SkipInLoadDialog && ! d.WriteOnly);
			ptc = ptc.Where(d => !d.SkipInLoadDialog && ! d.WriteOnly);
			tri = tri.Where(d => !d.SkipInLoadDialog && ! d.WriteOnly);
			// The first filter is the dialog's default selection, so each branch decides which
			// group the user sees first.
			if (!loadPointClouds)
            {
                extList.Add(GetFilterFromExtensionList(tri, "AllSupportedTriangulated"));
            }
            else if (defaultSelectionShowsTriangulatedFiles)
            {
                extList.Add(GetFilterFromExtensionList(tri, "AllSupportedTriangulated"));
                extList.Add(GetFilterFromExtensionList(all, "AllSupported"));
                extList.Add(GetFilterFromExtensionList(ptc, "AllSupportedPointClouds"));
            }
            else
            {
                extList.Add(GetFilterFromExtensionList(all, "AllSupported"));
                extList.Add(GetFilterFromExtensionList(tri, "AllSupportedTriangulated"));
                extList.Add(GetFilterFromExtensionList(ptc, "AllSupportedPointClouds"));
            }

            // GroupBy keeps the order in which keys first appear, so per-keyword filters follow
            // registration order, and entries that share a keyword such as OFF merge into one
            // filter.
            var filterBy = all.GroupBy(d => d.FileFilterKeyword);
			
            foreach (var type in filterBy)
			{
				// Entries with a null or empty keyword, such as point clouds, get no filter of
				// their own.
				if (!string.IsNullOrEmpty(type.Key))
                {
					extList.Add(GetFilterFromExtensionList(type, type.Key));
				}
			}

            // All pairs are joined with "|" into one FileDialog filter string, e.g.
            // "…|*.stl;*.off|STL|*.stl".
            return string.Join("|", extList.ToArray());
		}

		/// <summary>
		/// Needs Init first, because the registry is null before it. The result is deferred, so the
		/// list is read only when the result is enumerated.
		/// </summary>
		public static IEnumerable<string> GetExtensionsForAllMeshes()
		{
			return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.Triangulated)).Select(e => e.Extension);
		}
		
		public static IEnumerable<string> GetExtensionsForCADMeshes()
        {
			// Selects entries whose IOMode shares any bit with ReadWrite.
			return _extensionList.Where(e => IsFlagSet(e.IOMode, IOMode.ReadWrite)).Select(e => e.Extension);
        }

		public static IEnumerable<string> GetExtensionsForScanMeshes()
        {
			// Selects entries whose IOMode shares any bit with Read.
			return _extensionList.Where(e => IsFlagSet(e.IOMode, IOMode.Read)).Select(e => e.Extension);
		}

		public static IEnumerable<string> GetExtensionsForAllPointclouds()
        {
			return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.Pointcloud)).Select(e => e.Extension);
		}

		public static IEnumerable<string> GetExtensionsForPointcloudsWithNormals()
        {
            return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.PointcloudWithNormals)).Select(e => e.Extension);
        }

		public static IEnumerable<string> GetExtensionsForPictures()
        {
			// A fixed list that does not depend on Init or the registry; each call returns a new
			// list.
			return new List<string> { ".jpg", ".png", ".jpeg", ".bmp" };
		}

		/// <summary>
		/// True when the masks share any bit, not only when every bit of flag is set.
		/// </summary>
		private static bool IsFlagSet(IOMode mask, IOMode flag)
        {
			return (mask & flag) != 0;
        }

        private static bool IsFlagSet(ExtDataType mask, ExtDataType flag)
        {
            return (mask & flag) != 0;
        }
	}


}
