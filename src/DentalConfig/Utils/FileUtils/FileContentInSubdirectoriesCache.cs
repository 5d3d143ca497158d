/*
 * Builds a tree of directory and file entries under a root folder, optionally loading file
 * content, and stores it as a Deflate-compressed BinaryFormatter file so later runs can reuse it.
 * OpenOrCreate is the entry point. It loads the stored tree and drops it if the engine build
 * string differs; otherwise it rescans the folder without content and compares times and entry
 * counts against the stored tree. The directory entry constructor recurses to build the tree, and
 * DidDirectoryOrFileTimesChange and LoadContentNow walk it by index, so two scans must list
 * children in the same order. A binder limits which types the loader will rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;

namespace DentalConfig.Utils.FileUtils
{
    [Serializable]
    public class FileContentInSubdirectoriesCacheDirectoryEntry : FileContentInSubdirectoriesCacheEntry
    {
        /// <summary>
        /// Each list becomes null when the constructor ran with dontLookForChangedFolders or
        /// dontLookForChangedFiles, and DidDirectoryOrFileTimesChange then skips the comparison of
        /// that list.
        /// </summary>
        public List<FileContentInSubdirectoriesCacheDirectoryEntry> Directories = new List<FileContentInSubdirectoriesCacheDirectoryEntry>();
        public List<FileContentInSubdirectoriesCacheFileEntry> Files = new List<FileContentInSubdirectoriesCacheFileEntry>();
        /// <summary>
        /// The depth this entry was built with; it stays null if the constructor threw before
        /// assigning it, and such an entry then always compares as changed.
        /// </summary>
        public int? AllowedDirectoryDepth = null;

        /// <summary>
        /// Not written to the cache file, so entries loaded from disk hold null here; only the
        /// constructor reads it.
        /// </summary>
        [NonSerialized]
        private DirectoryInfo _di;

        public override bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            if (base.DidDirectoryOrFileTimesChange(otherEntry))
                return true;
            FileContentInSubdirectoriesCacheDirectoryEntry d = otherEntry as FileContentInSubdirectoriesCacheDirectoryEntry;
            // Goes on only when both depths are set and equal; a different depth, or a missing one
            // on either side, counts as a change, so a stored tree built with another depth is
            // always rebuilt.
            if ((d.AllowedDirectoryDepth != null && AllowedDirectoryDepth != null && d.AllowedDirectoryDepth != AllowedDirectoryDepth)
                || (d.AllowedDirectoryDepth == null || AllowedDirectoryDepth == null))
                return true;
            // The check is driven by this entry's lists, so a quick scan that left a list null
            // skips it even though the stored tree has one. Counts are compared first, then
            // children by index, which relies on both scans enumerating in the same order.
            if (Directories != null)
            {
                if (d.Directories.Count != Directories.Count)
                    return true;
                for (int i = 0; i < Directories.Count; i++)
                    if (Directories[i].DidDirectoryOrFileTimesChange(d.Directories[i]))
                        return true;
            }

            if (Files != null)
            {
                if (d.Files.Count != Files.Count)
                    return true;
                for (int i = 0; i < Files.Count; i++)
                    if (Files[i].DidDirectoryOrFileTimesChange(d.Files[i]))
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Walks files first, then subdirectories recursively; OpenOrCreate calls it on a quick
        /// scan so content is read only after a change was found.
        /// </summary>
        protected internal override void LoadContentNow()
        {
            foreach (var item in Files)
                item.LoadContentNow();
            foreach (FileContentInSubdirectoriesCacheDirectoryEntry dce in Directories)
                dce.LoadContentNow();
        }

        /// <summary>
        /// Reads the folder's UTC times, then, while DirectoryDepth is above zero, builds an entry
        /// for each selected subdirectory with depth one lower. Depth 2 gives the root, its
        /// children and grandchildren, and the grandchildren list files only. The selector gets the
        /// full path plus true for folders and false for files. Any exception is reported and
        /// leaves the entry partly filled.
        /// </summary>
        public FileContentInSubdirectoriesCacheDirectoryEntry(string FullName, bool loadContent, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null, DirectoryInfo di = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false)
            : base(FullName)
        {
            try
            {
                // A parent that is already enumerating passes the DirectoryInfo it has, so no
                // second object is created for the same folder.
                if (di == null)
                    _di = new DirectoryInfo(FullName);
                else
                    _di = di;

                LastWriteTime = _di.LastWriteTimeUtc;
                CreateTime = _di.CreationTimeUtc;
                AllowedDirectoryDepth = DirectoryDepth;
                
                // Load all CHILDREN/DIRECTORIES
                if (DirectoryDepth > 0)
                {
                    if (dontLookForChangedFolders)
                        Directories = null;
                    else
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        foreach (var subDi in _di.EnumerateDirectories())
                        {
                            string fn = subDi.FullName;
                            if (fileOrDirectorySelector == null || fileOrDirectorySelector(fn, true))
                            {
                                FileContentInSubdirectoriesCacheDirectoryEntry dce = new FileContentInSubdirectoriesCacheDirectoryEntry(fn, loadContent, fileExtensionsForCache, DirectoryDepth - 1, fileOrDirectorySelector, subDi, dontLookForChangedFiles, dontLookForChangedFolders);
                                Directories.Add(dce);
                            }
                        }
                        sw.Stop();
                        Trace.WriteLine("Enumerating " + FullName + " took " + sw.ElapsedMilliseconds + " ms with loadContent=" + loadContent);
                    }
                }

                // Load Files
                if (dontLookForChangedFiles)
                    Files = null;
                else
                {
                    // An extension beginning with a backslash names one exact file in this folder
                    // instead. For the list {"\\setup.xml", ".xml"}, only FullName\setup.xml is
                    // checked and the folder's other files are not enumerated, because forceUse
                    // turns off the loop below.
                    bool forceUse = false;
                    if (fileExtensionsForCache != null && fileExtensionsForCache.Length > 0)
                        foreach (var ext in fileExtensionsForCache)
                            if (ext.StartsWith("\\"))
                            {
                                forceUse = true;
                                string fn = Path.Combine(FullName, ext.Substring(1));
                                FileInfo fi1 = new FileInfo(fn);
                                if (fi1.Exists)
                                    if (fileOrDirectorySelector == null || fileOrDirectorySelector(fn, false))
                                    {
                                        FileContentInSubdirectoriesCacheFileEntry fce = new FileContentInSubdirectoriesCacheFileEntry(fn, loadContent, fi1);
                                        Files.Add(fce);
                                    }
                            }

                    // Otherwise each file passes the selector and then the extension list, which
                    // is matched against the lower-cased extension with its dot, so entries must
                    // look like ".xml". A null list keeps every file; an empty array keeps none.
                    if (!forceUse)
                        foreach (var fi in _di.EnumerateFiles())
                        {
                            string fn = fi.FullName;
                            if (fileOrDirectorySelector == null || fileOrDirectorySelector(fn, false))
                                if (fileExtensionsForCache == null || fileExtensionsForCache.Contains(Path.GetExtension(fn).ToLowerInvariant()))
                                {
                                    FileContentInSubdirectoriesCacheFileEntry fce = new FileContentInSubdirectoriesCacheFileEntry(fn, loadContent, fi);
                                    Files.Add(fce);
                                }
                        }
                }

                if (loadContent)
                    LoadContentNow();
            }
            catch (Exception exc)
            {
                ErrorReporting.HandleException(exc, true);
            }
        }
    }

    [Serializable]
    public class FileContentInSubdirectoriesCache : FileContentInSubdirectoriesCacheDirectoryEntry
    {
        /// <summary>
        /// Build identifier written when the cache is stored; a loaded cache whose value differs
        /// from the running one is discarded.
        /// </summary>
        public string EngineBuildString;

        /// <summary>
        /// Rebuilds only types from this assembly, primitives, enums, string, DateTime, TimeSpan
        /// and decimal, plus arrays, List&lt;&gt; and Nullable&lt;&gt; whose arguments pass the
        /// same test. For example, List&lt;FileContentInSubdirectoriesCacheFileEntry&gt; is
        /// accepted but Dictionary&lt;,&gt; is not. A refused type throws SerializationException,
        /// which OpenOrCreate catches before deleting the cache file.
        /// </summary>
        private sealed class CacheEntryBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsCacheType(type))
                    throw new SerializationException("Unexpected type in cache file: " + typeName);
                return type;
            }

            private static bool IsCacheType(Type type)
            {
                if (type.IsArray)
                    return IsCacheType(type.GetElementType());
                if (type.IsGenericType)
                {
                    Type def = type.GetGenericTypeDefinition();
                    if (def != typeof(List<>) && def != typeof(Nullable<>))
                        return false;
                    return type.GetGenericArguments().All(IsCacheType);
                }
                return type.Assembly == typeof(FileContentInSubdirectoriesCache).Assembly
                    || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(decimal);
            }
        }
        
        /// <summary>
        /// Outside derived types, OpenOrCreate is the only way to get an instance; di is passed as
        /// null, so the root creates its own DirectoryInfo.
        /// </summary>
        protected FileContentInSubdirectoriesCache(string Fullname, bool loadContent, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false)
            : base(Fullname, loadContent, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, null, dontLookForChangedFiles, dontLookForChangedFolders)
        {
        }

        /// <summary>
        /// Returns a tree with loaded content for directoryName. With both dontLookFor flags set, a
        /// loaded cache is returned without any disk check. Otherwise a quick scan without content
        /// is compared to it, and on a change a new tree is built and stored. A null or empty
        /// fullCacheFileName skips reading and writing, so every call scans fully.
        /// </summary>
        public static FileContentInSubdirectoriesCache OpenOrCreate(string directoryName, string fullCacheFileName, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false)
        {
            string thisEngineBuildString = ErrorReporting.GetMetaData("EngineBuildString");
            if (string.IsNullOrEmpty(thisEngineBuildString))
                thisEngineBuildString = "Engine build " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;

            FileContentInSubdirectoriesCache fcshc = null;
            if (!string.IsNullOrEmpty(fullCacheFileName) && File.Exists(fullCacheFileName))
            {
                try
                {
                    BinaryFormatter f = new BinaryFormatter();
                    f.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    f.Binder = new CacheEntryBinder();
                    using (FileStream fs = new FileStream(fullCacheFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (DeflateStream dfs = new DeflateStream(fs, CompressionMode.Decompress))
                    {
                        fcshc = (FileContentInSubdirectoriesCache)f.Deserialize(dfs);
                        // A mismatched build discards the loaded tree but keeps the file; it is
                        // overwritten below, because a new tree is then stored.
                        if (!string.Equals(thisEngineBuildString, fcshc.EngineBuildString))
                            fcshc = null;
                    }
                }
                catch (Exception exc)
                {
                    // Any read failure, including a type refused by the binder, is reported and
                    // the file removed; a failed delete is ignored, and the cache is rebuilt
                    // anyway.
                    ErrorReporting.HandleException(exc, true);
                    try { File.Delete(fullCacheFileName); }
                    catch (Exception) { }
                }
            }

            FileContentInSubdirectoriesCache fcshcToRet = null;
            bool storeNewCache = false;
            if (fcshc == null)
            {
                System.Diagnostics.Trace.WriteLine("Old cache could not be loaded");
                // Full scans always pass false for both flags, so a stored tree always holds
                // complete file and folder lists for later comparisons.
                fcshcToRet = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), true, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, false, false);
                storeNewCache = true;
            }
            else
            {
                if (dontLookForChangedFiles && dontLookForChangedFolders)
                {
                    Trace.WriteLine("Old cache could be loaded. We do NOT check if its still valid (check must be done outside or cache file must be deleted after changes)");
                    fcshcToRet = fcshc;
                }
                else
                {
                    Trace.WriteLine("Old cache could be loaded, check if still valid");
                    // The quick scan honours the flags and may hold null lists; the comparison is
                    // called on it, so those lists are skipped.
                    FileContentInSubdirectoriesCache fcshcNew = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), false, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, dontLookForChangedFiles, dontLookForChangedFolders);
                    if (fcshcNew.DidDirectoryOrFileTimesChange(fcshc))
                    {
                        fcshc = null;
                        // A quick scan built with a flag set lacks files or folders, so it cannot
                        // become the cache and a full rescan is needed; with no flags it is
                        // complete and only needs its content.
                        if (dontLookForChangedFolders || dontLookForChangedFiles)
                        {
                            Trace.WriteLine("Old cache could be loaded, check if still valid failed -- reloading full content!");
                            fcshcToRet = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), true, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, false, false);
                        }
                        else
                        {
                            Trace.WriteLine("Old cache could be loaded, check if still valid failed -- reloading content!");
                            fcshcNew.LoadContentNow();
                            fcshcToRet = fcshcNew;
                        }
                        storeNewCache = true;
                    }
                    else
                    {
                        Trace.WriteLine("Old cache could be loaded, check if still valid succeeded!");
                        fcshcToRet = fcshc;
                    }
                }
            }

            // Store failures are reported but do not stop the return; the tree in memory is still
            // used.
            if (storeNewCache && !string.IsNullOrEmpty(fullCacheFileName))
            {
                Trace.WriteLine("New cache beeing stored");
                try
                {
                    if (File.Exists(fullCacheFileName))
                        File.Delete(fullCacheFileName);
                }
                catch (Exception)
                {
                }
                try
                {
                    fcshcToRet.EngineBuildString = thisEngineBuildString;

                    BinaryFormatter f = new BinaryFormatter();
                    f.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    
                    if (!Directory.Exists(Path.GetDirectoryName(fullCacheFileName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(fullCacheFileName));
                    
                    using (FileStream fs = new FileStream(fullCacheFileName, FileMode.Create))
                    using (DeflateStream dfs = new DeflateStream(fs, CompressionLevel.Optimal))
                    {
                        f.Serialize(dfs, fcshcToRet);
                    }
                }
                catch (Exception exc)
                {
                    ErrorReporting.HandleException(exc, true);
                }
            }
            return fcshcToRet;
        }
    }
}
