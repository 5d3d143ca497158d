/*
 * Three sealed versions of the license signature accessor, each tying a version number to its own
 * signature field on the library entry and to its own pair of embedded key resource names. Each
 * class only overrides members of GenericInfoSignatureBase<T>, so callers pick a version by
 * picking the class, and the base class decides how these values are used. Signature reads and
 * writes go through the entry's TargetDataStructure, and only when that object implements
 * ILibraryEntryWithSignature. Otherwise reads give null and writes are dropped without error.
 */
using DentalConfig.GenericLibrary;
using System;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Reference implementation for InfoSignature
    /// </summary>
    /// <typeparam name="T">Type
    /// <para>Library of given type is required for a work</para></typeparam>
    public sealed class GenericInfoSignatureV1<T> : GenericInfoSignatureBase<T> where T : class
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="library">Library of given type (entry)</param>
        public GenericInfoSignatureV1(GenericLibraryEntry<T> library) : base(library) { }
        /// <summary>
        /// Current version of an algorythm to work with license
        /// </summary>
        public override uint Version
        {
            get
            {
                // Fixed at 1. V2 and V3 return 2 and 3, so the number identifies which of the
                // three signature fields and resource pairs the instance works with.
                return 1;
            }
        }
        /// <summary>
        /// Gets/puts access license key string based on current `TargetDataStructure`
        /// </summary>
        public override string Signature
        {
            get
            {
                // TargetDataStructure is read again on every access, so replacing it on the entry
                // changes which object is read. A target without the signature interface makes the
                // as-cast give null, so the getter returns null instead of throwing.
                ILibraryEntryWithSignature sig = _library.TargetDataStructure as ILibraryEntryWithSignature;
                return sig == null ? null : sig.InfoSignature;
            }
            set
            {
                var sig = _library.TargetDataStructure as ILibraryEntryWithSignature;
                // The write is skipped without any error when the target lacks the signature
                // interface, so a caller cannot tell from the setter alone whether the value was
                // stored.
                if (sig == null) return;
                sig.InfoSignature = value;
            }
        }
        /// <summary>
        /// Public PUBLIC key (public key within resorces tagged as `Embedded` Resources)
        /// </summary>
        protected override string PublicResourceName
        {
            get
            {
                // Resource name of the public key XML for version 1. Each version names its own
                // file, so one version's key is never looked up under another version's name.
                return "GenericInfoSignatureV1Public.xml";
            }
        }
        /// <summary>
        /// Public + Private PUBLIC key (public key within resorces tagged as `Embedded` Resources)
        /// </summary>
        protected override string PrivateResourceName
        {
            get
            {
                // Name of the resource holding both key parts for version 1, kept apart from the
                // public-only resource above.
                return "GenericInfoSignatureV1PublicPrivate.xml";
            }
        }
    }

    /// <summary>
    /// Second reference implementation for InfoSignature
    /// </summary>
    /// <typeparam name="T">Type
    /// <para>Library of given type is required for a work</para></typeparam>
    public sealed class GenericInfoSignatureV2<T> : GenericInfoSignatureBase<T> where T : class
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="library">Library of given type (entry)</param>
        public GenericInfoSignatureV2(GenericLibraryEntry<T> library) : base(library) { }
        /// <summary>
        /// Current version of an algorythm to work with license
        /// </summary>
        public override uint Version
        {
            get
            {
                // Version 2 differs from version 1 only in this number, the InfoSignatureV2 field
                // and its resource names.
                return 2;
            }
        }
        /// <summary>
        /// Gets/puts access license key string based on current `TargetDataStructure`
        /// </summary>
        public override string Signature
        {
            get
            {
                ILibraryEntryWithSignature sig = _library.TargetDataStructure as ILibraryEntryWithSignature;
                // Reads InfoSignatureV2 and leaves the version 1 InfoSignature field on the same
                // object untouched, so values for different versions can sit side by side on one
                // entry.
                return sig == null ? null : sig.InfoSignatureV2;
            }
            set
            {
                var sig = _library.TargetDataStructure as ILibraryEntryWithSignature;
                if (sig == null) return;
                sig.InfoSignatureV2 = value;
            }
        }
        /// <summary>
        /// Public PUBLIC key (public key within resorces tagged as `Embedded` Resources)
        /// </summary>
        protected override string PublicResourceName
        {
            get
            {
                return "GenericInfoSignatureV2Public.xml";
            }
        }
        /// <summary>
        /// Public + Private PUBLIC key (public key within resorces tagged as `Embedded` Resources)
        /// </summary>
        protected override string PrivateResourceName
        {
            get
            {
                return "GenericInfoSignatureV2PublicPrivate.xml";
            }
        }
    }

    /// <summary>
    /// Third reference implementation for InfoSignature
    /// </summary>
    /// <typeparam name="T">Type
    /// <para>Library of given type is required for a work</para></typeparam>
    public sealed class GenericInfoSignatureV3<T> : GenericInfoSignatureBase<T> where T : class
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="library">Library of given type (entry)</param>
        public GenericInfoSignatureV3(GenericLibraryEntry<T> library) : base(library) { }
        /// <summary>
        /// Current version of an algorythm to work with license
        /// </summary>
        public override uint Version
        {
            get
            {
                // Version 3 stores its value in InfoSignatureV3 and names V3 key resources.
                // Otherwise it behaves exactly like the two classes above.
                return 3;
            }
        }
        /// <summary>
        /// Gets/puts access license key string based on current `TargetDataStructure`
        /// </summary>
        public override string Signature
        {
            get
            {
                ILibraryEntryWithSignature sig = _library.TargetDataStructure as ILibraryEntryWithSignature;
                return sig == null ? null : sig.InfoSignatureV3;
            }
            set
            {
                var sig = _library.TargetDataStructure as ILibraryEntryWithSignature;
                if (sig == null) return;
                sig.InfoSignatureV3 = value;
            }
        }
        /// <summary>
        /// Public PUBLIC key (public key within resorces tagged as `Embedded` Resources)
        /// </summary>
        protected override string PublicResourceName
        {
            get
            {
                return "GenericInfoSignatureV3Public.xml";
            }
        }
        /// <summary>
        /// Public + Private PUBLIC key (public key within resorces tagged as `Embedded` Resources)
        /// </summary>
        protected override string PrivateResourceName
        {
            get
            {
                return "GenericInfoSignatureV3PublicPrivate.xml";
            }
        }
    }
}
