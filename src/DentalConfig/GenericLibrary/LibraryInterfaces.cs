/*
 * Defines the contracts for part libraries that are loaded from disk, filtered by selection and
 * checked by signature. IGenericLibraryBase loads a folder or a file, IGenericLibrary<T> exposes
 * the loaded entries with change notification, and IFilteredLibrary narrows a library through
 * library, type and subtype selections. Entries implement ILibraryEntryWithSignature to carry up
 * to three info signature strings and per-file signatures. IConfigWithPartInfo supplies the
 * matching IInfoSignature by version or by type, plus an RSA key through IPartInfoKeyValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DentalConfig.GenericLibrary
{
    public interface IConfigWithPartInfo
    {
        IInfoSignature RequiredInfoSignature { get; }
        /// <summary>
        /// Takes the same uint as IInfoSignature.Version, so a stored version number can be used to
        /// look up its signature form.
        /// </summary>
        IInfoSignature InfoSignatureByVersion(uint version);
        IInfoSignature InfoSignatureByType(Type genericInfoSignatureType);
        IPartInfoKeyValue SelectedPartInfoPublicKey { get; }
        bool IsSignedConfig { get; }
        bool IsValid { get; }
    }

    public interface IFilteredLibrary
    {
        IGenericLibraryBase LibraryToFilter { get; }
        IEnumerable<KeywordAndDisplayInformation> LibraryNames { get; }
        IEnumerable<KeywordAndDisplayInformation> CurrentTypes { get; }
        IEnumerable<KeywordAndDisplayInformation> CurrentSubtypes { get; }
        /// <summary>
        /// The nullable struct type lets each selection level hold no value.
        /// </summary>
        KeywordAndDisplayInformation? SelectedLibrary { get; set; }
        bool IsMixedSelection { get; set; }
        bool SelectedNonExistingValues { get; }
        KeywordAndDisplayInformation? SelectedType { get; set; }
        KeywordAndDisplayInformation? SelectedSubType { get; set; }
        object SelectedObject { get; }
        IList<object> SelectedObjects { get; }
        Type LibraryObjectType { get; }
        void SelectNext(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1);
        void SelectPrevious(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1);
        event EventHandler<IFilteredLibraryEventArgs> SelectionChanged;
        event EventHandler<IFilteredLibraryEventArgs> SelectionChangedAndEventsProcessed;
    }

    public interface IGenericLibraryBase
    {
        KeywordAndDisplayInformation LastLoaded { get; }
        void LoadFolder(string path);
        /// <summary>
        /// Task-returning counterpart of LoadFolder for callers that await the load.
        /// </summary>
        Task LoadFolderAsync(string path);
        bool LoadFromFile(string path);
        void ResetLibrary();
    }

    /// <summary>
    /// T is limited to reference types; INotifyPropertyChanged lets WPF bindings observe property
    /// changes.
    /// </summary>
    public interface IGenericLibrary<T> : INotifyPropertyChanged, IGenericLibraryBase where T : class
    {
        IEnumerable<T> Entries { get; }
    }

    public interface IInfoSignature
    {
        uint Version { get; }
        string CreateSignature();
        /// <summary>
        /// CreateHash returns raw bytes, while CreateSignature and Signature use strings.
        /// </summary>
        byte[] CreateHash();
        bool VerifySignature();
        string Signature { get; set; }
        void Sign();
    }

    public interface ILibraryEntryWithPartInfo : ILibraryEntryWithSignature, IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk
    {
        /// <summary>
        /// XmlIgnore keeps this flag out of the XML; the Specified suffix follows the XmlSerializer
        /// pattern in which a bool named XSpecified decides whether X is written.
        /// </summary>
        [XmlIgnore]
        bool PartInfoKeyInfoSpecified { get; }
        IPartInfoKeyValue PartInfoKeyInfo { get; set; }
        object LoadPartInfo(object forThisToothPartType);
    }

    public interface ILibraryEntryWithSignature : IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk
    {
        [XmlIgnore]
        bool IsSigned { get; }

        [XmlIgnore]
        bool IsSignedAndOfIntegrity { get; }

        bool ConfigurationEquals(ILibraryEntryWithSignature configToCompare, bool alsoCheckSignature);

        /// <summary>
        /// The implementation must assign every out parameter before returning, including when
        /// haltOnFirstProblem cuts the check short.
        /// </summary>
        bool IsLibraryAvailableAndOfIntegrity(object tooth, bool haltOnFirstProblem, out bool? out_configNotAvailable, out bool? out_configSignatureChanged, out List<object> out_partsChanged, out List<object> out_partsWithChangedPartInfo, out List<string> out_nonPartFilesChanged);

        bool IsInstalled(bool checkSignature);

        ILibraryEntryWithSignature FindInstalled(bool checkSignature);

        bool SoftwareVersionConstraintMismatch { get; }

        bool HasRecalledSignature { get; }

        [XmlIgnore]
        bool InfoSignatureSpecified { get; }
        /// <summary>
        /// InfoSignature, InfoSignatureV2 and InfoSignatureV3 each have their own Specified flag,
        /// so each can be left out of the XML on its own.
        /// </summary>
        string InfoSignature { get; set; }

        [XmlIgnore]
        bool InfoSignatureV2Specified { get; }
        string InfoSignatureV2 { get; set; }

        [XmlIgnore]
        bool InfoSignatureV3Specified { get; }
        string InfoSignatureV3 { get; set; }

        [XmlIgnore]
        bool FileSignaturesSpecified { get; }

        /// <summary>
        /// XmlArray writes the list inside one wrapping element in a fixed XML namespace.
        /// </summary>
        [XmlArray(Namespace = "welnodor://DentalConfig")]
        List<FileSignature> FileSignatures { get; set; }

        [XmlIgnore]
        List<string> FilenamesToIncludeInFileSignatures { get; }

        [XmlIgnore]
        List<string> FilenamesForViewerObjects { get; }

        [XmlIgnore]
        IConfigWithPartInfo GenericLibraryEntrySource { get; set; }

        [XmlIgnore]
        List<Type> GenericLibraryEntryTypes { get; }

        [XmlIgnore]
        object ImplantLibraryType { get; }

        [XmlIgnore]
        string ImplantLibraryTypeString { get; }
    }

    public interface ILibraryFileLoadedFromDisk
    {
        LibraryFileLoadedFromDisk LoadedFromFileInfo { get; }
    }

    public interface IObjectToStringForSignature : IEvaluateClassMembersByGenericInfoSignature
    {
        string ObjectToStringForSignature();
    }

    public interface IPartInfoKeyValue
    {
        /// <summary>
        /// Exposes the key as the System.Security.Cryptography RSA base class.
        /// </summary>
        RSA RSA { get; }
    }

    public interface IValidatable
    {
        /// <summary>
        /// The set is passed by ref, so the implementation may add to it or replace it and the
        /// caller sees the result; reusing one set across calls carries over what was already
        /// validated.
        /// </summary>
        ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles);
        string[] Keywords { get; }
        string DisplayInformationDescriptorForSelectedWithoutKeywords { get; }
        string DisplayInformationDescriptorForSelected { get; }
        string CAMDescriptorForSelected { get; }
        string DRMName { get; }
    }
}
