/*
 * Shared test fixtures: a one-time ExtensionManager setup guarded by Lazy, and a throwaway folder
 * with a helper that writes files into it.
 */
using System;
using System.IO;

namespace DentalConfig.Tests
{
    /// <summary>
    /// ExtensionManager.Init may run once per process, as in the application's start-up.
    /// </summary>
    internal static class ExtensionManagerOnce
    {
        /// <summary>
        /// Lazy runs the Init delegate at most once, even when several tests call Ensure.
        /// </summary>
        private static readonly Lazy<bool> _init = new Lazy<bool>(() =>
        {
            ExtensionManager.Init(new ExtensionManagerConfig { CryptoMeshLoadExtension = ".abcstl", CryptoMeshSaveExtension = ".abcsav" });
            return true;
        });

        public static void Ensure()
        {
            // Reading Value triggers the one-time Init. The result itself is not used.
            var unused = _init.Value;
        }
    }

    /// <summary>
    /// A temporary folder, deleted with its content on Dispose.
    /// </summary>
    internal sealed class TempDir : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dctest-" + Guid.NewGuid().ToString("N"));

        public TempDir()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name, string content = "")
        {
            string p = System.IO.Path.Combine(Path, name);
            // Creates any subfolders named in the relative path first. The full path is returned.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(p));
            System.IO.File.WriteAllText(p, content);
            return p;
        }

        public void Dispose()
        {
            // An IOException during the delete, such as from a file still held open, is swallowed
            // so that cleanup never fails a test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
