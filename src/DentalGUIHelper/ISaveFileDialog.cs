using System.Collections.Generic;

namespace DentalGUIHelper
{
    public interface ISaveFileDialog
    {
        bool RestoreDirectory { get; set; }
        string FileName { get; set; }
        string Filter { get; set; }
        bool OverwritePrompt { get; set; }
        bool AddExtension { get; set; }
        string Title { get; set; }
        bool SupportMultiDottedExtensions { get; set; }
        int FilterIndex { get; set; }
        string InitialDirectory { get; set; }
        string DefaultExt { get; set; }

        /// <summary>
        /// Adds the path of a project to the explorer in the FileDialog. This means that this
        /// directory appears under "custom places" in the explorer. Project files will be shown
        /// by all names that welnodor knows them by. If a directory is passed for "projectDir" that
        /// doesn't exist, nothing will be added.
        /// </summary>
        /// <param name="projectDir"></param>
        void AddCustomPlace(string projectDir);

        /// <summary>
        /// Adds the path of multiple projects to the explorer in the FileDialog. This means that this
        /// directory appears under "custom places" in the explorer. Project files will be shown
        /// by all names that welnodor knows them by.
        /// Item.Item1: valid path is a valid directory and actually contains a valid project.
        /// Item.Item2: path of the project
        /// </summary>
        /// <param name="places"></param>
        void AddCustomPlaces(IEnumerable<string> places);

        /// <summary>
        /// Shows a dialog box.
        /// </summary>
        /// <returns>true if the project was loaded, else false.</returns>
        bool ShowDialog();
    }
}
