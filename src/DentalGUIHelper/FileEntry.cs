/*
 * Holds a file's full path with its check and required flags; Name is the file-name part of the
 * path.
 */
using System.IO;

namespace DentalGUIHelper
{
    public class FileEntry : IFile
    {
        public FileEntry(string fullFileName, bool isChecked, bool isRequired)
        {
            IsRequired = isRequired;
            IsChecked = isChecked;
            FullFileName = fullFileName;
        }

        public string FullFileName { get; set; }

        public string Name
        {
            get
            {
                // A null path yields a null Name, since Path.GetFileName is skipped.
                if (FullFileName == null)
                {
                    return null;
                }

                return Path.GetFileName(FullFileName);
            }
        }

        public bool IsChecked { get; set; }
        public bool IsRequired { get; set; }
    }
}
