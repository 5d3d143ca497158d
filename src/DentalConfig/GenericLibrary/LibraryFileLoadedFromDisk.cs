/*
 * Represents a file as its path, a base64 SHA-512 hash of its bytes and optionally the bytes
 * themselves, taken either from disk or from a caller's array. Both constructors swallow every
 * exception and leave Filename and Hash null, so callers learn of a failure only through
 * FailedToLoad. Matches compares the hashes of two loaded files and never their names.
 */
using crypto = global::System.Security.Cryptography;
using io = global::System.IO;
using linq = global::System.Linq;
using text = global::System.Text;
using system = global::System;
using xaml = global::System.Windows.Markup;

namespace DentalConfig.GenericLibrary
{
    [system.Serializable]
    public class LibraryFileLoadedFromDisk : DentalConfig.TypeExtensions.ICloneableDeep
    {
        public string Filename
        {
            get;
            private set;
        }

        public string Hash
        {
            get;
            private set;
        }

        public byte[] Content
        {
            get;
            private set;
        }

        /// <summary>
        /// True if either value is missing, which covers a read error, a null path and, for the
        /// byte-array constructor, null content.
        /// </summary>
        public bool FailedToLoad
        {
            get
            {
                return string.IsNullOrEmpty(this.Filename) || string.IsNullOrEmpty(this.Hash);
            }
        }

		/// <summary>
		/// With storeContent the file is read once into memory and hashed from there, so Content
		/// and Hash describe the same bytes. Without it the file is streamed, and
		/// FileShare.ReadWrite lets it be read even while another process has it open for writing.
		/// </summary>
		public LibraryFileLoadedFromDisk(string fullFilename, bool storeContent)
		{
			this.Filename = null;
			this.Hash = null;
			this.Content = null;

			try
			{
				system.IO.Stream stream = null;
				byte[] data = null;

				if (storeContent)
				{
					data = system.IO.File.ReadAllBytes(fullFilename);
					stream = new io.MemoryStream(data);
				}
				else
				{
					stream = new io.FileStream(fullFilename, io.FileMode.Open, io.FileAccess.Read, io.FileShare.ReadWrite);
				}
				string hash = null;

				using (stream)
				{
					hash = ComputeBase64EncodedSHA512(stream);
				}

				// Set only after hashing succeeds, so a failure anywhere above leaves the object
				// marked as failed.
				this.Filename = fullFilename;
				this.Hash = hash;

				if (storeContent)
				{
					this.Content = data;
				}
			}
			catch(system.Exception)
			{

			}
		}

        /// <summary>
        /// Hashes the given bytes. With copyAndStoreContent a clone is kept, so later changes to
        /// the caller's array cannot alter Content or make it differ from Hash; without it Content
        /// stays null.
        /// </summary>
        public LibraryFileLoadedFromDisk(string fullFilename, byte[] content, bool copyAndStoreContent)
		{
			this.Filename = null;
			this.Hash = null;
			this.Content = null;

			try
			{
				string hash = null;
				if (content != null)
				{
					using (system.IO.Stream stream = new io.MemoryStream(content))
					{
						hash = ComputeBase64EncodedSHA512(stream);
					}
				}

				this.Filename = fullFilename;
				this.Hash = hash;

				if (copyAndStoreContent && content != null)
				{
                    this.Content = content.Clone() as byte[];
				}
			}
			catch(system.Exception)
			{

			}
        }

		/// <summary>
		/// Hashes from the stream's current position to its end. The 64-byte digest becomes an
		/// 88-character base64 string: 22 groups of up to 3 bytes, 4 characters each, with the last
		/// group padded.
		/// </summary>
		public static string ComputeBase64EncodedSHA512(system.IO.Stream stream)
		{
			using (crypto.HashAlgorithm sha = new crypto.SHA512Managed())
			{
				return system.Convert.ToBase64String(sha.ComputeHash(stream));
			}
		}

		/// <summary>
		/// Used only by CloneDeep, which fills the private setters directly.
		/// </summary>
		private LibraryFileLoadedFromDisk()
        {

        }

        /// <summary>
        /// Clones the byte array so the copy's Content is independent; the strings are shared
        /// because they are immutable.
        /// </summary>
        public object CloneDeep(TypeExtensions.ReflectionCache rcache = null)
        {
            return new LibraryFileLoadedFromDisk()
            {
                Filename = this.Filename,
                Hash = this.Hash,
                Content = this.Content != null ? this.Content.Clone() as byte[] : null
            };
        }

		public bool Matches(LibraryFileLoadedFromDisk other)
		{
			if (this.FailedToLoad)
			{
				return false;
			}
			if (other == null)
			{
				return false;
			}
			if (other.FailedToLoad)
			{
				return false;
			}

			return this.Hash == other.Hash;
		}

		/// <summary>
		/// Hashes the named file by streaming it without keeping its bytes, then compares only the
		/// hashes.
		/// </summary>
		public bool Matches(string fullFileName)
		{
			if (this.FailedToLoad)
			{
				return false;
			}
			if (string.IsNullOrEmpty(this.Hash))
			{
				return false;
			}
			if (string.IsNullOrEmpty(fullFileName))
			{
				return false;
			}
			if (!io.File.Exists(fullFileName))
			{
				return false;
			}

			var other = new LibraryFileLoadedFromDisk(fullFileName, storeContent: false);
			if (other.FailedToLoad)
			{
				return false;
			}

			return other.Hash == this.Hash;
		}
    }
}
