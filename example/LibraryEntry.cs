/*
 * Models one flattened library entry that XmlSerializer reads and writes. Three keyword levels and
 * their display names identify the entry, and each XSpecified property tells the serializer
 * whether X is present. ConfigurationEquals compares the three keywords, and the display
 * descriptors are built from them. Integrity answers come from whether the generic source is a
 * signed config and whether the file the entry was loaded from still exists and matches. The
 * implant, CAM and DRM members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DentalConfig.GenericLibrary;

namespace Example
{
    /// <summary>
    /// One entry of a three-level library (library, type, subtype) as the main application defines it.
    /// Every property with a "...Specified" flag is inherited from the levels above.
    /// </summary>
    public class LibraryEntry : ILibraryEntryWithSignature, IValidatable
    {
        public LibraryEntry()
        {
        }

        /// <summary>
        /// Ties the entry to its file on disk and to its generic source. An entry made with the
        /// parameterless constructor has no LoadedFromFileInfo, so it counts as neither installed
        /// nor available.
        /// </summary>
        public LibraryEntry(LibraryFileLoadedFromDisk file, GenericLibraryEntry<LibraryEntry> entry)
        {
            LoadedFromFileInfo = file;
            GenericLibraryEntrySource = entry;
        }

        [Keyword(0)]
        public string Keyword { get; set; }
        /// <summary>
        /// XmlSerializer sets a settable XSpecified to true when it reads element X, and it writes
        /// X only while the flag is true.
        /// </summary>
        [XmlIgnore] public bool KeywordSpecified { get; set; }

        [DisplayInformation(0)]
        public string LibraryName { get; set; }
        [XmlIgnore] public bool LibraryNameSpecified { get; set; }

        [Keyword(1)]
        public string TypeKeyword { get; set; }
        [XmlIgnore] public bool TypeKeywordSpecified { get; set; }

        [DisplayInformation(1)]
        public string TypeName { get; set; }
        [XmlIgnore] public bool TypeNameSpecified { get; set; }

        [Keyword(2)]
        public string SubtypeKeyword { get; set; }
        [XmlIgnore] public bool SubtypeKeywordSpecified { get; set; }

        [DisplayInformation(2)]
        public string SubtypeName { get; set; }
        [XmlIgnore] public bool SubtypeNameSpecified { get; set; }

        [IncludeInGenericSignature(1)]
        public string Material { get; set; }
        [XmlIgnore] public bool MaterialSpecified { get; set; }

        /// <summary>Space left for the cement, inherited as one object.</summary>
        public CementGap CementGap { get; set; }
        [XmlIgnore] public bool CementGapSpecified { get; set; }

        /// <summary>Not inherited: it has no Specified flag.</summary>
        public string Note { get; set; }

        /// <summary>
        /// Besides adding to the signature, this attribute puts the mesh file name into
        /// FilenamesToIncludeInFileSignatures.
        /// </summary>
        [IncludeInGenericFileSignatures]
        [IncludeInGenericSignature(3)]
        public string MeshFile { get; set; }
        [XmlIgnore] public bool MeshFileSpecified { get; set; }

        /// <summary>The viewer shows the mesh file.</summary>
        [ViewerObject("MeshFile")]
        [XmlIgnore]
        public string ViewerMesh => null;

        public string InfoSignature { get; set; }
        /// <summary>
        /// These flags are read-only, so each signature is written only when it is not null, and on
        /// reading there is no flag to set.
        /// </summary>
        [XmlIgnore] public bool InfoSignatureSpecified => InfoSignature != null;
        public string InfoSignatureV2 { get; set; }
        [XmlIgnore] public bool InfoSignatureV2Specified => InfoSignatureV2 != null;
        public string InfoSignatureV3 { get; set; }
        [XmlIgnore] public bool InfoSignatureV3Specified => InfoSignatureV3 != null;

        [XmlArray(Namespace = "welnodor://DentalConfig")]
        public List<FileSignature> FileSignatures { get; set; }
        /// <summary>
        /// An empty list is not written, the same as null.
        /// </summary>
        [XmlIgnore] public bool FileSignaturesSpecified => FileSignatures != null && FileSignatures.Count > 0;

        [XmlIgnore] public LibraryFileLoadedFromDisk LoadedFromFileInfo { get; }
        [XmlIgnore] public IConfigWithPartInfo GenericLibraryEntrySource { get; set; }
        /// <summary>
        /// Each access returns a new list.
        /// </summary>
        [XmlIgnore] public List<Type> GenericLibraryEntryTypes => new List<Type> { typeof(LibraryEntry) };
        [XmlIgnore] public object ImplantLibraryType => null;
        [XmlIgnore] public string ImplantLibraryTypeString => null;
        [XmlIgnore] public bool SoftwareVersionConstraintMismatch => false;
        [XmlIgnore] public bool HasRecalledSignature => false;

        /// <summary>
        /// IsSigned is false when the source is null or is any IConfigWithPartInfo other than
        /// GenericLibraryEntry&lt;LibraryEntry&gt;.
        /// </summary>
        [XmlIgnore] public bool IsSigned => (GenericLibraryEntrySource as GenericLibraryEntry<LibraryEntry>)?.IsSignedConfig == true;
        [XmlIgnore] public bool IsSignedAndOfIntegrity => IsSigned && FileIsUnchanged;
        [XmlIgnore] public List<string> FilenamesToIncludeInFileSignatures => IncludeInGenericFileSignaturesAttribute.FilenamesToIncludeInGenericFileSignaturesRecursive(this);
        [XmlIgnore] public List<string> FilenamesForViewerObjects => ViewerObjectAttribute.FilenamesForViewerObjectsRecursive(this);

        /// <summary>
        /// The file must still match what was recorded at load time, checked against its own
        /// current name.
        /// </summary>
        private bool FileIsUnchanged => LoadedFromFileInfo != null && LoadedFromFileInfo.Matches(LoadedFromFileInfo.Filename);

        public bool ConfigurationEquals(ILibraryEntryWithSignature configToCompare, bool alsoCheckSignature)
        {
            var other = configToCompare as LibraryEntry;
            // Equal only to another LibraryEntry with the same three keywords in order, nulls
            // included: {"A","B",null} equals {"A","B",null} but not {"A",null,"B"}. With
            // alsoCheckSignature the V3 signature strings must match as well, and two nulls count
            // as equal.
            return other != null && Keywords.SequenceEqual(other.Keywords)
                && (!alsoCheckSignature || other.InfoSignatureV3 == InfoSignatureV3);
        }

        public bool IsLibraryAvailableAndOfIntegrity(object tooth, bool haltOnFirstProblem, out bool? out_configNotAvailable, out bool? out_configSignatureChanged, out List<object> out_partsChanged, out List<object> out_partsWithChangedPartInfo, out List<string> out_nonPartFilesChanged)
        {
            // A missing file sets configNotAvailable and gives false with no changed files listed.
            // An unsigned source sets configSignatureChanged. A file that is present but no longer
            // matches lands in out_nonPartFilesChanged. The result is true only when all three are
            // clear, and both part lists are always empty.
            out_configNotAvailable = LoadedFromFileInfo == null || !File.Exists(LoadedFromFileInfo.Filename);
            out_configSignatureChanged = !IsSigned;
            out_partsChanged = new List<object>();
            out_partsWithChangedPartInfo = new List<object>();
            out_nonPartFilesChanged = new List<string>();
            if (out_configNotAvailable == false && !FileIsUnchanged)
                out_nonPartFilesChanged.Add(LoadedFromFileInfo.Filename);
            return out_configNotAvailable == false && out_configSignatureChanged == false && out_nonPartFilesChanged.Count == 0;
        }

        /// <summary>
        /// The file must be present on disk, and with checkSignature the source must also be
        /// signed. Unlike IsSignedAndOfIntegrity, this does not compare the file contents.
        /// </summary>
        public bool IsInstalled(bool checkSignature) => LoadedFromFileInfo != null && File.Exists(LoadedFromFileInfo.Filename) && (!checkSignature || IsSigned);

        public ILibraryEntryWithSignature FindInstalled(bool checkSignature) => IsInstalled(checkSignature) ? this : null;

        /// <summary>
        /// Always three items, with null for any level left unset.
        /// </summary>
        [XmlIgnore] public string[] Keywords => new[] { Keyword, TypeKeyword, SubtypeKeyword };
        [XmlIgnore] public string DisplayInformationDescriptorForSelectedWithoutKeywords => string.Join(" / ", new[] { LibraryName, TypeName, SubtypeName }.Where(s => s != null));
        /// <summary>
        /// Keywords A, B, null and names Lib, T, null give "A/B Lib / T", since null parts are
        /// dropped from both halves.
        /// </summary>
        [XmlIgnore] public string DisplayInformationDescriptorForSelected => string.Join("/", Keywords.Where(s => s != null)) + " " + DisplayInformationDescriptorForSelectedWithoutKeywords;
        [XmlIgnore] public string CAMDescriptorForSelected => null;
        [XmlIgnore] public string DRMName => null;

        /// <summary>The example's entries carry nothing to validate.</summary>
        public ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles)
        {
            return new ValidateResult();
        }
    }

    /// <summary>
    /// Thickness is a public field, so XmlSerializer reads and writes it as a child element.
    /// </summary>
    public class CementGap
    {
        public double Thickness;
    }
}
