/*
 * Records the name and UTC timestamps of a file or directory, so a cache can tell whether the item
 * changed since it was read. DidDirectoryOrFileTimesChange compares a stored entry with a fresh
 * one. The file subclass also compares length and can hold the file's bytes, read in the
 * constructor or later through LoadContentNow.
 */
using System;
using System.IO;

namespace DentalConfig.Utils.FileUtils
{
    /// <summary>
    /// A cached file or directory: its full name and its UTC write and creation times.
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCacheEntry
    {
        public string FullName;
        public DateTime LastWriteTime;
        public DateTime CreateTime;

        public FileContentInSubdirectoriesCacheEntry(string fullName)
        {
            FullName = fullName;
        }

        public virtual bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry other)
        {
            // Any mismatch counts as a change, a null other included; names are compared ignoring
            // case.
            return other == null
                || !string.Equals(FullName, other.FullName, StringComparison.OrdinalIgnoreCase)
                || LastWriteTime != other.LastWriteTime
                || CreateTime != other.CreateTime;
        }

        protected internal virtual void LoadContentNow()
        {
        }
    }

    /// <summary>
    /// A cached file with its length and, once loaded, its bytes.
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCacheFileEntry : FileContentInSubdirectoriesCacheEntry
    {
        public long Length;
        public byte[] Content;

        public FileContentInSubdirectoriesCacheFileEntry(string fullName, bool loadContent, FileInfo fi)
            : base(fullName)
        {
            LastWriteTime = fi.LastWriteTimeUtc;
            CreateTime = fi.CreationTimeUtc;
            Length = fi.Length;
            // Reading the content here lets exceptions from File.ReadAllBytes escape the
            // constructor.
            if (loadContent)
            {
                LoadContentNow();
            }
        }

        public override bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry other)
        {
            if (base.DidDirectoryOrFileTimesChange(other))
            {
                return true;
            }
            FileContentInSubdirectoriesCacheFileEntry f = other as FileContentInSubdirectoriesCacheFileEntry;
            // An other that is not a file entry, e.g. a directory with the same name and times,
            // counts as changed.
            return f == null || f.Length != Length;
        }

        protected internal override void LoadContentNow()
        {
            Content = File.ReadAllBytes(FullName);
        }
    }
}
