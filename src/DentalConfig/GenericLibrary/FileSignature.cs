/*
 * Serializable pair of a bare file name and a base64 SHA-512 hash of that file's content, built
 * from a LibraryFileLoadedFromDisk and checked against files later. Both Matches overloads require
 * both fields to be non-empty but compare only the hash, so a file with a different name and
 * identical bytes matches.
 */
using crypto = global::System.Security.Cryptography;
using io = global::System.IO;
using linq = global::System.Linq;
using text = global::System.Text;
using system = global::System;
using xaml = global::System.Windows.Markup;

using gencon = global::DentalConfig;

namespace DentalConfig.GenericLibrary
{
    [system.Serializable]
	[welnodor.GenerateXmlSerializerInclude]
	[system.Xml.Serialization.XmlType(Namespace = "welnodor://DentalConfig")]    
    public class FileSignature : IEvaluateClassMembersByGenericInfoSignature, DentalConfig.TypeExtensions.ICloneableDeep
    {
		/// <summary>
		/// Included in a generic signature from signature version 3 on, with the default exclusion
		/// conditions.
		/// </summary>
		[IncludeInGenericSignatureAttribute(3, IncludeInGenericSignatureAttribute.ConditionFlags.Default, IncludeInGenericSignatureAttribute.EvaluationMode.Default)] //'filename' must be included to build full file signature
		public string Filename
		{
			get;
			set;
		}

		/// <summary>
		/// Follows the XmlSerializer XxxSpecified pattern, so a null or empty Filename is left out
		/// of the XML; SignatureSpecified does the same for Signature.
		/// </summary>
		public bool FilenameSpecified
		{
			get
			{
				return !string.IsNullOrEmpty(Filename);
			}
		}

		[IncludeInGenericSignatureAttribute(3, IncludeInGenericSignatureAttribute.ConditionFlags.Default, IncludeInGenericSignatureAttribute.EvaluationMode.Default)] //'signature' must be included to build full file signature
		public string Signature
		{
			get;
			set;
		}

		public bool SignatureSpecified
		{
			get
			{
				return !string.IsNullOrEmpty(Signature);
			}
		}

		public FileSignature()
		{

		}

		public FileSignature(string filename, string signature)
		{
			this.Filename = filename;
			this.Signature = signature;
		}

		/// <summary>
		/// Keeps only the name part of the path, so a full path ending in part.stl stores part.stl.
		/// A null or failed file leaves both fields null, and Matches then returns false until they
		/// are set.
		/// </summary>
		public FileSignature(LibraryFileLoadedFromDisk file)
		{
			if (file != null)
			{
				if (!file.FailedToLoad)
				{
					this.Filename = System.IO.Path.GetFileName(file.Filename);
					this.Signature = file.Hash;
				}
			}
		}

		public bool Matches(LibraryFileLoadedFromDisk file)
		{
			if (string.IsNullOrEmpty(this.Signature) || string.IsNullOrEmpty(this.Filename))
			{
				return false;
			}

			if (file == null || file.FailedToLoad)
			{
				return false;
			}

			return file.Hash == this.Signature;
		}

		public bool Matches(string fullfilename)
		{
			if (string.IsNullOrEmpty(this.Signature) || string.IsNullOrEmpty(this.Filename))
			{
				return false;
			}

			if (string.IsNullOrEmpty(fullfilename))
			{
				return false;
			}

			if (!System.IO.File.Exists(fullfilename))
			{
				return false;
			}

			// Hashes the file by streaming it without keeping its bytes, then reuses the overload
			// above.
			return this.Matches(new LibraryFileLoadedFromDisk(fullfilename, false));
		}

        /// <summary>
        /// Strings are immutable, so copying the references gives an independent copy.
        /// </summary>
        public object CloneDeep(TypeExtensions.ReflectionCache rcache = null)
        {
            return new FileSignature(this.Filename, this.Signature);
        }
    }
}
