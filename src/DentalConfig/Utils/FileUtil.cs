/*
 * Static file-system helpers: hashing and timestamp checks, age tests over directory trees,
 * copying, deleting and filtering of trees, wildcard matching, and cleanup of file and directory
 * names. The text readers handle an access-denied error by granting the world group read access
 * and retrying once. Explorer is driven through shell item IDs that SHParseDisplayName allocates
 * and that are freed after SHOpenFolderAndSelectItems. The nested FileIOLongPath turns any path
 * into the \\?\ long-path form through MakeUNC and uses that form for its kernel32 existence
 * checks, directory creation and file opening. Both FileEquals variants share the block-wise
 * StreamsContentsAreEqual comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils
{
    /// <summary>
    /// All members are static; the only shared state is the two cached regexes, each built on first
    /// use.
    /// </summary>
    public class FileUtil
    {
        /// <summary>
        /// Character-class regex over Path.GetInvalidFileNameChars, built on the first
        /// MakeValidFileName call and reused after that.
        /// </summary>
        private static Regex _regexInvalidCahractersFileName;
        /// <summary>
        /// Same as above for Path.GetInvalidPathChars, used by MakeValidDirName.
        /// </summary>
        private static Regex _regexInvalidCahractersDirName;

        /// <summary>
        /// Returns the SHA-256 of the file's bytes as 64 lowercase hex digits. A missing file gives
        /// null without any report. An exception while opening or reading is passed to
        /// ErrorReporting with the file name, and null is returned.
        /// </summary>
        public static string GetSHA256Hash(string fileName)
        {
            try
            {
                using (HashAlgorithm hash = new SHA256Managed())
                {
                    if (File.Exists(fileName))
                    {
                        using (FileStream stream = File.OpenRead(fileName))
                        {
                            // BitConverter yields dash-separated uppercase pairs such as
                            // "AB-CD-..."; stripping the dashes and lowercasing gives "abcd...".
                            return BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                var ex = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(err);
                // The session event carries the file name and the flattened inner-exception text
                // before the wrapped exception is handed on.
                ErrorReporting.AddSessionEvent("ErrorCreatingSHA256HashForFile(" + fileName + ", Error=" + ex + ")");
                ErrorReporting.HandleException(new Exception("ErrorCreatingSHA256HashForFile", err), true);
            }
            return null;
        }

        /// <summary>
        /// Gives the last write time in UTC, or null when the file is missing or FileInfo throws,
        /// so callers must handle null rather than a default date.
        /// </summary>
        public static DateTime? GetLastModificationDate(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    return new FileInfo(fileName).LastWriteTimeUtc;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats two timestamps as equal when they differ by at most 2 ms in either direction.
        /// DateTime comparison ignores Kind, so both values should use the same kind. Example:
        /// 12:00:00.000 against 12:00:00.002 is a 2 ms delta, not above the limit, so true; against
        /// 12:00:00.003 the result is false.
        /// </summary>
        public static bool AreTimeStampsEqualWithWorkaroundForBadFileSystems(DateTime a, DateTime b)
        {
            if (a == b) { return true; }
            var maxDeltaMilliseconds = (double)2;
            // Subtracting the smaller value from the larger keeps the delta non-negative, so one
            // threshold test covers both orders.
            if (a < b)
            {
                var delta = b - a;
                if (delta.TotalMilliseconds > maxDeltaMilliseconds) { return false; }
            }
            else
            {
                var delta = a - b;
                if (delta.TotalMilliseconds > maxDeltaMilliseconds) { return false; }
            }
            return true;
        }

        /// <summary>
        /// True only when no file or subdirectory anywhere below the directory was written after
        /// now minus ageInDays. The directory's own timestamp is not checked, so an empty directory
        /// gives true. A missing directory, or any error while enumerating (for example access
        /// denied in a subtree), gives false; invalid arguments throw. Example: with ageInDays 7,
        /// one file written six days ago makes the result false.
        /// </summary>
        public static bool IsDirectoryOlderThen(string directory, int ageInDays)
        {
            if (string.IsNullOrEmpty(directory)) { throw new ArgumentNullException(); }
            if (!Path.IsPathRooted(directory)) { throw new ArgumentException("Path not rooted"); }
            if (ageInDays <= 0) { throw new ArgumentException("age must be strictly positive"); }
            if (!Directory.Exists(directory)) { return false; }
            DirectoryInfo di = null;
            DateTime nowUtc;
            try
            {
                nowUtc = DateTime.UtcNow;
                var cutoffDate = nowUtc.AddDays(-ageInDays);
                di = new DirectoryInfo(directory);
                var allItems4Directory = new List<FileSystemInfo>();
                allItems4Directory.AddRange(di.GetDirectories("*", SearchOption.AllDirectories));
                allItems4Directory.AddRange(di.GetFiles("*", SearchOption.AllDirectories));
                // Refresh drops cached attributes so each item's time is read fresh. The query is
                // lazy and runs only when Count() enumerates it.
                var modFiles = allItems4Directory.Where(fi => { fi.Refresh(); return (fi.LastWriteTimeUtc > cutoffDate); });
                var noModFilesExist = modFiles.Count() == 0;
                return noModFilesExist;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens Explorer on fileToSelect's folder with that item selected, plus any extra items.
        /// Only the file-name part of each extra path is kept, so all of them are looked up in
        /// fileToSelect's folder. Returns false for empty or unrooted input or when opening throws;
        /// otherwise true, even if some names were not resolved and not selected.
        /// </summary>
        public static bool OpenFileInExplorer(string fileToSelect, params string[] additionalFilesToSelect)
        {
            if (string.IsNullOrEmpty(fileToSelect)) { return false; }
            bool fileToSelect_isFullPath = false;
            try
            {
                // On .NET Framework IsPathRooted throws for illegal path characters; the catch
                // turns that into false.
                fileToSelect_isFullPath = Path.IsPathRooted(fileToSelect);
            }
            catch
            {
                return false;
            }
            if (!fileToSelect_isFullPath) { return false; }

            try
            {
                var directory = Path.GetDirectoryName(fileToSelect);
                var withOnlyFilename = Path.GetFileName(fileToSelect);
                var list = new List<string> { withOnlyFilename };

                if (additionalFilesToSelect != null)
                {
                    // An exception part-way keeps the names added so far, and the folder is still
                    // opened.
                    try
                    {
                        foreach (var item in additionalFilesToSelect)
                        {
                            list.Add(Path.GetFileName(item));
                        }
                    }
                    catch (Exception) { }
                }

                OpenFolderInExplorerAndSelectItems(directory, list);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts explorer.exe with "/select, " followed by the argument as given, so Explorer
        /// opens the containing folder with the item highlighted. If starting the process throws, a
        /// translated message is shown instead of the exception propagating.
        /// </summary>
        public static void OpenInExplorer(string dir_or_file)
        {
            var arguments = "/select, " + dir_or_file;
            try
            {
                System.Diagnostics.Process.Start("explorer.exe", arguments);
            }
            catch (Exception)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ErrorStartingWinExplorer"]);
            }
        }

        /// <summary>
        /// Resolves the folder and each named item to shell item IDs and asks the shell to open the
        /// folder with those items selected. The folder must resolve, or an exception is thrown.
        /// Items that fail to resolve, such as nonexistent files, are skipped, and null names are
        /// ignored. A null or empty list opens the folder with nothing selected.
        /// </summary>
        public static void OpenFolderInExplorerAndSelectItems(string directoryName, List<string> fileNameList)
        {
            if (string.IsNullOrEmpty(directoryName)) { throw new ArgumentNullException("directoryName"); }
            // The out attribute value is required by the signature but not read; the input mask 0
            // requests no attributes.
            uint zero = 0;
            var dirPidl = IntPtr.Zero;
            var filePidl = IntPtr.Zero;
            var pidls = new List<IntPtr>();
            try
            {
                var hr = SafeNativeMethods.SHParseDisplayName(directoryName, IntPtr.Zero, out dirPidl, 0, out zero);
                if (hr != 0)
                {
                    throw new Exception("SHParseDisplayName-directoryName!=0");
                }

                if (fileNameList != null)
                {
                    foreach (var fileName in fileNameList)
                    {
                        if (fileName == null) { continue; }
                        var fullPath = Path.Combine(directoryName, fileName);
                        hr = SafeNativeMethods.SHParseDisplayName(fullPath, IntPtr.Zero, out filePidl, 0, out zero);
                        if (hr == 0)
                        {
                            pidls.Add(filePidl);
                        }
                    }
                }

                var filePidlsArr = pidls.ToArray();
                SafeNativeMethods.SHOpenFolderAndSelectItems(dirPidl, (uint)filePidlsArr.Length, filePidlsArr, 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Every item ID is freed with CoTaskMemFree whether or not the open succeeded,
                // because SHParseDisplayName allocates them with the COM task allocator.
                if (dirPidl != IntPtr.Zero) { Marshal.FreeCoTaskMem(dirPidl); }
                foreach (var p in pidls) { Marshal.FreeCoTaskMem(p); }
                pidls.Clear();
            }
        }

        /// <summary>
        /// Reads the whole file with Encoding.Default unless a byte-order mark selects another
        /// encoding. A null or empty name throws NullReferenceException, and a missing file throws
        /// FileNotFoundException, before any read.
        /// </summary>
        public static string ReadAllText(string file)
        {
            if (string.IsNullOrEmpty(file)) { throw new NullReferenceException("ReadAllText got undefined file name"); }
            if (!File.Exists(file)) { throw new FileNotFoundException(file); }
            try
            {
                return File.ReadAllText(file, Encoding.Default);
            }
            catch (UnauthorizedAccessException ex)
            {
                // On access denied, tries to add an allow-Read rule for the world group and reads
                // once more. If granting fails, the original exception is rethrown. The retry is
                // not caught, so a second denial propagates.
                var worked = SetReadEveryonePermissionsForFile(file);
                if (worked)
                {
                    return File.ReadAllText(file, Encoding.Default);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Line-based counterpart of ReadAllText, with the same checks, encoding and single retry
        /// after granting read access.
        /// </summary>
        public static string[] ReadAllLines(string file)
        {
            if (string.IsNullOrEmpty(file)) { throw new NullReferenceException("ReadAllText got undefined file name"); }
            if (!File.Exists(file)) { throw new FileNotFoundException(file); }
            try
            {
                return File.ReadAllLines(file, Encoding.Default);
            }
            catch (UnauthorizedAccessException ex)
            {
                var worked = SetReadEveryonePermissionsForFile(file);
                if (worked)
                {
                    return File.ReadAllLines(file, Encoding.Default);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Adds an allow-Read rule for the world SID to the file's ACL and writes the ACL back.
        /// Returns false for empty or missing names and for any failure, such as lacking the right
        /// to change the ACL.
        /// </summary>
        public static bool SetReadEveryonePermissionsForFile(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) { return false; }
            try
            {
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Translating the SID gives the account name localized for the running system,
                // which the string-based FileSystemAccessRule constructor resolves back to the
                // SID.
                var everyoneNtAccount = everyone.Translate(typeof(NTAccount)) as NTAccount;
                var everyoneNtAccountAsString = everyoneNtAccount.ToString();

                var rule = new FileSystemAccessRule(everyoneNtAccountAsString, FileSystemRights.Read, AccessControlType.Allow);
                var security = File.GetAccessControl(file);
                security.AddAccessRule(rule);
                File.SetAccessControl(file, security);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares two files byte for byte. Names equal ignoring case count as the same file and
        /// neither is opened. Otherwise both are opened read-only and a missing file throws; two
        /// different spellings of one path are simply compared by content.
        /// </summary>
        public static bool FileEquals(string fileName1, string fileName2)
        {
            if (fileName1 == null) { throw new ArgumentNullException("fileName1 is null"); }
            if (fileName2 == null) { throw new ArgumentNullException("fileName2 is null"); }

            if (fileName1.Equals(fileName2, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            using (var file1 = new FileStream(fileName1, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var file2 = new FileStream(fileName2, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return StreamsContentsAreEqual(file1, file2);
            }
        }

        /// <summary>
        /// Compares streams in 10 MiB blocks from their current positions. The same instance is
        /// equal; a null stream or differing Length gives false, so both streams must support
        /// Length. Each round reads one block from each stream. Different read counts give false,
        /// both counts zero gives true, and otherwise only the first read1 bytes are compared.
        /// Example: two equal 25 MiB streams read 10, 10 and 5 MiB, then a fourth read returns 0
        /// and yields true.
        /// </summary>
        public static bool StreamsContentsAreEqual(Stream stream1, Stream stream2)
        {
            if (object.ReferenceEquals(stream1, stream2))
            {
                return true;
            }

            if ((stream1 == null) || (stream2 == null) || stream1.Length != stream2.Length)
                return false;

            // 10 × 1024 × 1024 = 10,485,760 bytes; two such buffers are allocated on each call.
            int blockSize = 1024 * 1024 * 10;
            var buffer1 = new byte[blockSize];
            var buffer2 = new byte[blockSize];
            int read1;
            do
            {
                read1 = stream1.Read(buffer1, 0, blockSize);
                int read2 = stream2.Read(buffer2, 0, blockSize);

                if (read1 != read2)
                {
                    return false;
                }

                if (read1 == 0)
                {
                    return true;
                }
            }
            while (SequenceEqual(buffer1, buffer2, read1));

            return false;
        }

        //this has to be equal memcmp from msvcrt.dll for performance reasons
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int memcmp(byte[] b1, byte[] b2, UIntPtr count);

        /// <summary>
        /// Compares the first numberOfBytesToCompare bytes with memcmp. Arrays of unequal length
        /// are unequal before memcmp runs. The count must not exceed the array length, since memcmp
        /// does no bounds check.
        /// </summary>
        private static bool SequenceEqual(byte[] b1, byte[] b2, int numberOfBytesToCompare)
        {
            if (b1 == b2) { return true; }
            if (b1 == null || b2 == null) { return false; }
            if (b1.Length != b2.Length) { return false; }
            return 0 == memcmp(b1, b2, new UIntPtr((uint)numberOfBytesToCompare));
        }

        /// <summary>
        /// Two nulls are equal through the reference check; exactly one null is unequal. Otherwise
        /// the arrays must match in length and in every byte.
        /// </summary>
        public static bool ArraysEquals(byte[] b1, byte[] b2)
        {
            if (b1 == null && b2 != null || b2 == null && b1 != null) { return false; }
            return SequenceEqual(b1, b2, b1 == null ? 0 : b1.Length);
        }

        /// <summary>
        /// Replaces each invalid file-name character with '_', so "a:b?.txt" becomes "a_b_.txt".
        /// </summary>
        public static string MakeValidFileName(string anyInputString)
        {
            return MakeValidFileName(anyInputString, '_');
        }
        /// <summary>
        /// A null replacement deletes invalid characters, so "a:b?.txt" becomes "ab.txt"; null
        /// input returns null. Path separators are invalid here as well, so "x\y" becomes "x_y".
        /// </summary>
        public static string MakeValidFileName(string anyInputString, char? replaceInvalidCharacter_Or_null_to_remove)
        {
            if (anyInputString == null) { return null; }
            // Built once: the escaped characters form a single character class, so each invalid
            // character is replaced on its own.
            if (_regexInvalidCahractersFileName == null)
            {
                var arstr= new string(Path.GetInvalidFileNameChars());
                // specifier [] muss hier verwendet werden (und nicht () ) !!!
                var regex=string.Format("[{0}]", Regex.Escape(arstr));
                _regexInvalidCahractersFileName = new Regex(regex); 
            }
            var replaceWithWhat = replaceInvalidCharacter_Or_null_to_remove == null ? "" : string.Concat(replaceInvalidCharacter_Or_null_to_remove.Value);
            anyInputString = _regexInvalidCahractersFileName.Replace(anyInputString, replaceWithWhat);
            return anyInputString;
        }

        public static string MakeValidDirName(string anyInputString)
        {
            return MakeValidDirName(anyInputString, '_');
        }
        /// <summary>
        /// GetInvalidPathChars leaves separators and the drive colon untouched, so "C:\data|x"
        /// becomes "C:\data_x", whereas MakeValidFileName would also replace ':' and '\'.
        /// </summary>
        public static string MakeValidDirName(string anyInputString, char? replaceInvalidCharacter_Or_null_to_remove)
        {
            if (anyInputString == null) { return null; }
            if (_regexInvalidCahractersDirName == null)
            {
                var arstr = new string(Path.GetInvalidPathChars());
                var regex = string.Format("[{0}]", Regex.Escape(arstr));   // specifier [] muss hier verwendet werden (und nicht () ) !!!
                _regexInvalidCahractersDirName = new Regex(regex);  
            }
            var replaceWithWhat = replaceInvalidCharacter_Or_null_to_remove == null ? "" : string.Concat(replaceInvalidCharacter_Or_null_to_remove.Value);
            anyInputString = _regexInvalidCahractersDirName.Replace(anyInputString, replaceWithWhat);
            return anyInputString;
        }

        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            CopyFolder(sourceFolder, destFolder, false);
        }

        public static void CopyFolder(string sourceFolder, string destFolder, bool overwrite)
        {
            CopyFolder(sourceFolder, destFolder, overwrite, null);
        }

        /// <summary>
        /// Copies the folder's files first, then recurses into each subdirectory, creating
        /// destination folders on the way. With overwrite false, an existing target makes File.Copy
        /// throw and stops the copy part-way. An exclusion matches a file's full source path,
        /// ignoring case, through a linear scan rather than the set's own comparer; directories
        /// cannot be excluded.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder, bool overwrite, ISet<string> files2Exclude)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                var name = Path.GetFileName(file);
                var dest = Path.Combine(destFolder, name);
                if (files2Exclude != null && files2Exclude.Contains(file, StringComparer.InvariantCultureIgnoreCase)) { continue; }
                File.Copy(file, dest, overwrite);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                var name = Path.GetFileName(folder);
                var dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest, overwrite, files2Exclude);
            }
        }

        public static string ReplacePlaceholders(string filenameOrPath)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(filenameOrPath)) { return filenameOrPath; }
            // Replaces "?WindowsInstallDrive?", in any letter case, with the root of the system
            // folder. Example: with Windows on C:, "?WindowsInstallDrive?Data\x" becomes
            // "C:\Data\x".
            filenameOrPath = CaseInsenstiveReplace(filenameOrPath,
                "?WindowsInstallDrive?", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System))
            );
            return filenameOrPath;
        }

        /// <summary>
        /// oldValue is escaped so it matches literally, ignoring case. newValue is used as a regex
        /// replacement string, so "$" sequences in it are read as substitutions.
        /// </summary>
        public static string CaseInsenstiveReplace(string originalString, string oldValue, string newValue)
        {
            if (originalString == null) { throw new ArgumentNullException("originalString==null"); }
            if (oldValue == null) { throw new ArgumentNullException("oldValue==null"); }
            if (newValue == null) { throw new ArgumentNullException("newValue==null"); }
            Regex regEx = new Regex(Regex.Escape(oldValue), RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return regEx.Replace(originalString, newValue);
        }

        public static List<string> FindFilesInDirectory(string directory, List<string> searchPatterns)
        {
            return FindFilesInDirectory(directory, searchPatterns, SearchOption.TopDirectoryOnly, null, null);
        }
        public static List<string> FindFilesInDirectory(string directory, List<string> searchPatterns, SearchOption searchOption)
        {
            return FindFilesInDirectory(directory, searchPatterns, searchOption, null, null);
        }

        /// <summary>
        /// For each search pattern ("*.*" when none is given), collects files whose UTC last write
        /// time lies within from..to inclusive; either bound may be omitted. Files matched by
        /// several patterns are kept once, so "*.txt" and "a*" yield "a.txt" a single time. Bounds
        /// go through ToUniversalTime, so Local or Unspecified values are read as local time and
        /// UTC values are kept as they are.
        /// </summary>
        public static List<string> FindFilesInDirectory(string directory, List<string> searchPatterns, SearchOption searchOption, DateTime? from, DateTime? to)
        {
            if (directory == null) { throw new ArgumentNullException("directory=null"); }
            if (searchPatterns == null || searchPatterns.Count == 0) { searchPatterns = new List<string> { "*.*" }; }
            var collectedFiles = new List<string>();
            foreach (var searchPattern in searchPatterns)
            {
                var files = Directory.GetFiles(directory, searchPattern, searchOption);
                collectedFiles.AddRange(files.Where(
                    (file) =>
                    {
                        var fileLastDateAndTimeUtc = File.GetLastWriteTimeUtc(file);
                        if (from != null)
                        {
                            if (fileLastDateAndTimeUtc < from.Value.ToUniversalTime())
                            {
                                return false;
                            }
                        }
                        if (to != null)
                        {
                            if (to.Value.ToUniversalTime() < fileLastDateAndTimeUtc)
                            {
                                return false;
                            }
                        }
                        return true;
                    })
                );
            }
            return collectedFiles.Distinct().ToList();
        }

        /// <summary>
        /// Turns semicolon-separated wildcards into one regex. Each part is escaped and anchored,
        /// '*' becomes ".*" and '?' becomes ".". Several parts are grouped and joined with "|", so
        /// "*.txt;a?.log" gives "(^.*\.txt$)|(^a.\.log$)". Empty parts from doubled semicolons are
        /// dropped.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            var pat = pattern.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var newPat = new List<String>();
            foreach (var p in pat)
            {
                newPat.Add(string.Format("^{0}$", Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".")));
            }
            if (newPat.Count == 1) { return newPat[0]; }
            return string.Join("|", newPat.Select(e => { return string.Format("({0})", e); }));
        }

        /// <summary>
        /// Only the file-name part is matched, ignoring case, so "C:\dir\Report.TXT" matches
        /// "*.txt".
        /// </summary>
        public static bool IsFilenameMatchesWildcard(string fileName, string wildcard)
        {
            if (fileName == null) { throw new ArgumentNullException("filename"); }
            if (wildcard == null) { throw new ArgumentNullException("wildcard"); }
            var wildcardAsRegExpression = WildcardToRegex(wildcard);
            var shortestfilename = System.IO.Path.GetFileName(fileName);
            return (System.Text.RegularExpressions.Regex.IsMatch(shortestfilename, wildcardAsRegExpression, RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// A null or empty set of wildcards becomes "*", which matches every name. Otherwise the
        /// wildcards are joined with ';' for WildcardToRegex, so a wildcard that itself contains
        /// ';' is split as well.
        /// </summary>
        public static bool IsFilenameMatchesWildcard(string fileName, IEnumerable<string> wildcards)
        {
            if (wildcards == null || !wildcards.Any())
            {
                wildcards = new List<string> { "*" };
            }
            return IsFilenameMatchesWildcard(fileName, string.Join(";", wildcards));
        }

        /// <summary>
        /// Deletes files depth-first, subdirectories before the directory's own files, and returns
        /// the full paths of the files actually deleted. Directories are kept. Files that cannot be
        /// deleted (locked, read-only, denied) are skipped silently, and a missing directory
        /// returns an empty list. Errors while listing a directory still throw.
        /// </summary>
        public static List<string> RecursivelyTryToDeleteFiles(string dir)
        {
            var deletedFiles = new List<string>();
            if (!Directory.Exists(dir)) { return deletedFiles; }
            var subDirs = Directory.GetDirectories(dir);
            foreach (var subdir in subDirs)
            {
                var fromSubdir = RecursivelyTryToDeleteFiles(subdir);
                if (fromSubdir != null) { deletedFiles.AddRange(fromSubdir); }
            }
            var allFilesInDir = Directory.GetFiles(dir);
            foreach (var f in allFilesInDir)
            {
                try
                {
                    File.Delete(f);
                    deletedFiles.Add(f);
                }
                catch (Exception)
                {
                }
            }
            return deletedFiles;
        }

        /// <summary>
        /// Long-path helpers that turn paths into the \\?\ form and call the kernel32
        /// wide-character functions directly, which accept that form.
        /// </summary>
        public static class FileIOLongPath
        {
            // http://www.codeguru.com/csharp/csharp/cs_data/article.php/c14891/Working-with-DirectoryFile-PathName-Lengths-of-More-Than-MAXPATH-Characters.htm
            public static string MakeUNC(string path)
            {
                // Normalises a path and returns it with the \\?\ prefix, or as \\server\share when
                // given in network form. The steps are: fix separators, drop an existing prefix,
                // resolve relative paths against the current directory, remove "." segments,
                // resolve "..", then add the prefix. Example: "C:/data//x/./y.txt" becomes
                // "\\?\C:\data\x\y.txt". Empty input throws IOException.
                if (string.IsNullOrEmpty(path)) { throw new IOException("Empty path"); }

                // Runs of "/" become "\", and runs of two or more backslashes not at the start
                // collapse to one. So "\\\\srv//a" (four leading backslashes) becomes "\\srv\a".
                path = System.Text.RegularExpressions.Regex.Replace(path, @"/+", @"\");
                path = System.Text.RegularExpressions.Regex.Replace(path, @"(?<!^)\\{2,}", @"\");
                path = System.Text.RegularExpressions.Regex.Replace(path, @"^\\{3,}", @"\\");

                // if we're dealing with a UNC, then save the marker:
                bool isUNC = IsUNC(path);

                // remove the UNC marker, if it's there:
                if (isUNC)
                {
                    path = RemoveUNCMarker(path);
                }

                // isGivenUNC is true for \\server paths but not for \\?\ paths. isGivenComplete is
                // true for a drive letter or any leading "\\". Because the prefix was already
                // removed, "\\?\C:\x" counts as complete through its drive.
                bool isGivenUNC = System.Text.RegularExpressions.Regex.IsMatch(path, @"^\\{2}(?!\?)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                bool isGivenComplete = System.Text.RegularExpressions.Regex.IsMatch(path, @"^(([a-z]:)|(\\\\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // A single leading "\" means rooted on the current drive. Network paths also start
                // with "\", but they are complete and skip resolution.
                bool isGivenRelative = path.StartsWith(@"\");
                bool isGivenWithTrailingSlash = path.EndsWith(@"\", StringComparison.InvariantCultureIgnoreCase);

                // pre-resolve relative paths
                if (!isGivenComplete && !isUNC)
                {
                    string currentDirectory = null;

                    try
                    {
                        currentDirectory = Directory.GetCurrentDirectory();

                        // if it's rooted at the current drive
                        if (isGivenRelative)
                        {
                            // With current directory "D:\work", "\foo" resolves to "D:\foo" and
                            // "foo" resolves to "D:\work\foo".
                            currentDirectory = Directory.GetDirectoryRoot(currentDirectory).TrimEnd('\\');
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new IOException("Cannot resolve current directory", ex);
                    }

                    // combine the strings
                    if (isGivenRelative)
                    {
                        path = currentDirectory + path;
                    }
                    else
                    {
                        path = currentDirectory + @"\" + path;
                    }
                }

                // Checked before the "." removal, which turns "C:\a\." into "C:\a\"; the trim
                // below then yields "C:\a".
                bool hasTrailingSlashPeriod = path.EndsWith("\\.");

                //remove "\." occurences:
                path = System.Text.RegularExpressions.Regex.Replace(path, @"((?<=^|\\)\.\\)|((?<=\\)\.$)", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (!isGivenRelative)
                {
                    if (hasTrailingSlashPeriod)
                    {
                        path = path.TrimEnd(new char[] { '\\' });
                    }
                }

                if (path.EndsWith("\\..", StringComparison.InvariantCultureIgnoreCase) || path.ToLowerInvariant().Contains("\\..\\"))
                {
                    List<string> parts = path.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    // we want to start at the beginning of the actual path:
                    int index = 0;
                    // The prefix is the number of leading parts a ".." may not remove: the drive
                    // for local paths, server and share for network ones. Example: "C:\a\..\b"
                    // splits into C:, a, .., b; removing ".." at index 2 also removes "a", giving
                    // "C:\b". For "C:\..\b" only the ".." is dropped, also giving "C:\b".
                    int totalLengthOfPrefix = 1;

                    if (!isGivenComplete && isUNC)
                    {
                        totalLengthOfPrefix = 0;
                    }
                    else if (isGivenUNC)
                    {
                        totalLengthOfPrefix = 2;
                    }

                    while (index < parts.Count)
                    {
                        // we don't have to care about the '.' part, since we've already removed it:
                        if (parts[index].Equals("..", StringComparison.InvariantCultureIgnoreCase))
                        {
                            parts.RemoveAt(index);

                            // if we're past the prefix, then 
                            // remove the previous element as well:
                            if (index > totalLengthOfPrefix)
                            {
                                index--;
                                parts.RemoveAt(index);
                            }
                        }
                        else
                        {
                            index++;
                        }
                    }

                    // Joining loses the trailing backslash and the one after a bare drive. It is
                    // restored when the input had one or the result is just "X:".
                    path = string.Join("\\", parts.ToArray());

                    if (isGivenWithTrailingSlash || System.Text.RegularExpressions.Regex.IsMatch(path, "^[a-z]:$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        path = path + "\\";
                    }
                }

                // Network paths get back the two leading backslashes that splitting stripped, so
                // "\\srv\share\x\..\y" becomes "\\srv\share\y". Every other path gets the \\?\
                // prefix.
                if (isGivenUNC)
                {
                    if (!path.StartsWith(@"\\"))
                    {
                        path = @"\\" + path;
                    }
                }
                else
                {
                    path = @"\\?\" + path;
                }

                return path;
            }

            /// <summary>
            /// True only when the path starts with the \\?\ prefix; a plain \\server path gives
            /// false. Null throws.
            /// </summary>
            public static bool IsUNC(string path)
            {
                if (path == null) { throw new ArgumentNullException("path cannot be empty"); }
                return System.Text.RegularExpressions.Regex.IsMatch(path, @"^\\\\\?\\", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            /// <summary>
            /// Strips a leading \\?\ prefix; any other path is returned unchanged.
            /// </summary>
            public static string RemoveUNCMarker(string path)
            {
                if (path == null) { throw new ArgumentNullException("path cannot be empty"); }
                if (!IsUNC(path))
                {
                    return path;
                }
                return System.Text.RegularExpressions.Regex.Replace(path, @"^\\\\\?\\", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            /// <summary>
            /// Declared with CharSet.Unicode, which binds the wide-character entry points that
            /// accept \\?\ paths.
            /// </summary>
            private static class Win32Native
            {
                [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateDirectory", SetLastError = true)]
                public static extern bool CreateDirectory(string lpPathName, SECURITY_ATTRIBUTES lpSecurityAttributes);

                [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateFile", SetLastError = true)]
                public static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string lpFileName, [MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess, [MarshalAs(UnmanagedType.U4)] FileShare dwShareMode, IntPtr lpSecurityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

                [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetFileAttributes", SetLastError = true)]
                public static extern int GetFileAttributes(string lpFileName);

                /// <summary>
                /// GetFileAttributes returns INVALID_FILE_ATTRIBUTES, read here as -1, when the
                /// path is missing or cannot be queried. The other values are the standard
                /// attribute bits.
                /// </summary>
                public static readonly int INVALID_FILE_ATTRIBUTES = -1;
                public static readonly int FILE_ATTRIBUTE_ARCHIVE = 32;
                public static readonly int FILE_ATTRIBUTE_DIRECTORY = 16;
                public static readonly int FILE_ATTRIBUTE_HIDDEN = 2;
                public static readonly int FILE_ATTRIBUTE_NORMAL = 128;
                public static readonly int FILE_ATTRIBUTE_READONLY = 1;
                public static readonly int FILE_ATTRIBUTE_SYSTEM = 4;
                public static readonly int FILE_ATTRIBUTE_TEMPORARY = 256;


                /// <summary>
                /// Sequential layout mirrors the Win32 structure; CreateDirectory is called here
                /// with null, which gives default security.
                /// </summary>
                [StructLayout(LayoutKind.Sequential)]
                public class SECURITY_ATTRIBUTES
                {
                    public int nLength;
                    public IntPtr pSecurityDescriptor;
                    public int bInheritHandle;
                }
            }

            /// <summary>
            /// True when the attributes can be read and the directory bit is clear. An access error
            /// reads the same as a missing file.
            /// </summary>
            public static bool FileExists(string path)
            {
                path = MakeUNC(path);
                var dwAttrib = Win32Native.GetFileAttributes(path);
                return (dwAttrib != Win32Native.INVALID_FILE_ATTRIBUTES && (dwAttrib & Win32Native.FILE_ATTRIBUTE_DIRECTORY) == 0);
            }

            public static bool DirectoryExists(string path)
            {
                // The trailing backslash is trimmed so that "C:\dir\" queries the directory
                // itself.
                path = MakeUNC(path).TrimEnd('\\');
                var dwAttrib = Win32Native.GetFileAttributes(path);
                return (dwAttrib != Win32Native.INVALID_FILE_ATTRIBUTES && (dwAttrib & Win32Native.FILE_ATTRIBUTE_DIRECTORY) != 0);
            }

            public static void CreateDirectory(string path)
            {
                CreateDirectory(path, true);
            }

            /// <summary>
            /// When recursive, walks each backslash after the root, creating every missing
            /// ancestor, then creates the final directory. The Win32 call fails on an existing
            /// directory, so calling this for a path that already exists throws IOException.
            /// </summary>
            public static void CreateDirectory(string path, bool recursively)
            {
                path = MakeUNC(path).TrimEnd('\\');
                if (recursively)
                {
                    // For "\\?\C:\a\b\c" the colon is at index 5, so the scan starts at 7. That
                    // skips the root backslash at 6 and visits "\\?\C:\a" and "\\?\C:\a\b".
                    int start = Math.Max(4, path.IndexOf(":") + 2);
                    // For "\\srv\share\a\b" the separators are at 5 and 11, so the scan starts at
                    // 12 and visits only "\\srv\share\a"; server and share are never created.
                    if (path.StartsWith(@"\\") && !path.StartsWith(@"\\?\"))
                    {
                        // a network path: server and share exist already, start below them
                        int shareSeparator = path.IndexOf('\\', 2);
                        int afterShare = shareSeparator < 0 ? -1 : path.IndexOf('\\', shareSeparator + 1);
                        start = afterShare < 0 ? path.Length : afterShare + 1;
                    }
                    for (int pos = path.IndexOf('\\', start); pos >= 0; pos = path.IndexOf('\\', pos + 1))
                    {
                        var pth = path.Substring(0, pos);
                        if (!DirectoryExists(pth))
                        {
                            CreateDirectory(pth, false);
                            // Re-checking after creation turns a failed ancestor into a
                            // DirectoryNotFoundException that names it.
                            if (!DirectoryExists(pth))
                            {
                                throw new DirectoryNotFoundException(pth);
                            }
                        }
                    }
                }
                if (!Win32Native.CreateDirectory(path, null))
                {
                    throw new IOException("Could not create directory:" + path, new Win32Exception(Marshal.GetLastWin32Error()));
                }
            }

            /// <summary>
            /// Opens the long-path form through CreateFile with normal attributes. An invalid
            /// handle throws IOException carrying the Win32 error. Otherwise the returned
            /// FileStream owns the handle and closes it on dispose.
            /// </summary>
            public static FileStream Open(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
            {
                string full_path = MakeUNC(path);
                Microsoft.Win32.SafeHandles.SafeFileHandle fileHandle = Win32Native.CreateFile(full_path, access, share, IntPtr.Zero, mode, System.IO.FileAttributes.Normal, IntPtr.Zero);
                if (fileHandle.IsInvalid)
                {
                    int err = Marshal.GetLastWin32Error();
                    throw new System.IO.IOException("Error accessing file: " + path, new System.ComponentModel.Win32Exception(err));
                }
                return new FileStream(fileHandle, access);
            }

            /// <summary>
            /// Creates the file, or truncates an existing one, with read-write access, sharing both
            /// read and write.
            /// </summary>
            public static FileStream Create(string path)
            {
                return Open(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
            }

            /// <summary>
            /// Same rules as the outer FileEquals, but opens through the long-path Open and shares
            /// ReadWrite, so files another process has open for writing can still be compared.
            /// </summary>
            public static bool FileEquals(string fileName1, string fileName2)
            {
                if (fileName1 == null) { throw new ArgumentNullException("fileName1 is null"); }
                if (fileName2 == null) { throw new ArgumentNullException("fileName2 is null"); }

                if (fileName1.Equals(fileName2, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                using (var file1 = Open(fileName1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var file2 = Open(fileName2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return FileUtil.StreamsContentsAreEqual(file1, file2);
                }
            }
        }

        /// <summary>
        /// Both shell32 functions return an HRESULT where 0 means success. Item IDs from
        /// SHParseDisplayName belong to the caller and must be freed with CoTaskMemFree.
        /// </summary>
        private static class SafeNativeMethods
        {
            [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            public static extern int SHParseDisplayName([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr bindingContext, [Out] out IntPtr pidl, uint sfgaoIn, [Out] out uint psfgaoOut);

            [DllImport("shell32.dll", ExactSpelling = true)]
            public static extern int SHOpenFolderAndSelectItems(IntPtr pidlList, uint cild, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] children, uint dwFlags);
        }

        static FileUtil() { }
    }
}
