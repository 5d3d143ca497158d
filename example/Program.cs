/*
 * Checks the library pipeline from the command line. It loads one folder into a FolderLibrary and
 * lets FilteredLibrary present it. It then prints each filtered entry with its inherited values,
 * signing state and viewer files, followed by the duplicates.
 */
using System;
using System.Linq;
using DentalConfig.GenericLibrary;

namespace Example
{
    /// <summary>
    /// Loads the library files of a folder as the main application does and prints what the library makes of them.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <folder with library XML files>");
                // Exit code 2 marks wrong usage; every run that gets past this check returns 0,
                // even when duplicates were found.
                return 2;
            }
            var library = new FolderLibrary();
            // Created before LoadFolder, so it already exists when the Entries change is raised at
            // the end of loading.
            var filtered = new FilteredLibrary<LibraryEntry>(library);
            library.LoadFolder(args[0]);

            Console.WriteLine("Libraries: " + string.Join(", ", filtered.LibraryNames.Select(n => n.DisplayInformation)));
            foreach (var e in filtered.FilteredEntries)
            {
                Console.WriteLine(e.DisplayInformationDescriptorForSelected);
                Console.WriteLine("  Material=" + e.Material + " MeshFile=" + e.MeshFile + " Note=" + e.Note + " CementGap=" + e.CementGap?.Thickness);
                // The cast requires the source to be a GenericLibraryEntry<LibraryEntry>; any
                // other type throws InvalidCastException.
                Console.WriteLine("  IsSignedConfig=" + ((GenericLibraryEntry<LibraryEntry>)e.GenericLibraryEntrySource).IsSignedConfig
                    + " Viewer files: " + string.Join(", ", e.FilenamesForViewerObjects));
            }
            foreach (var d in library.Duplicates)
                Console.WriteLine("Duplicate: " + d.DisplayInformationDescriptorForSelected);
            return 0;
        }
    }
}
