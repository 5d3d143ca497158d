using System.Collections.Generic;

namespace DentalGUIHelper
{
    /// <summary>
    /// One entry of a file dialog filter: its description and wildcards.
    /// </summary>
    public class FileFilterInfo
    {
        public string Description { get; set; }
        public List<string> Wildcard { get; set; }

        public FileFilterInfo()
        {
            Wildcard = new List<string>();
        }

        public override string ToString()
        {
            return Description;
        }
    }

    public static class FileDialogFilterParser
    {
        /// <summary>
        /// Parses the WinForms filter syntax "Desc|*.a;*.b|Desc2|*.c" into its entries, in order; a dangling description is ignored.
        /// </summary>
        public static IEnumerable<FileFilterInfo> Parse(string filter)
        {
            List<FileFilterInfo> result = new List<FileFilterInfo>();
            if (string.IsNullOrEmpty(filter))
            {
                return result;
            }
            string[] parts = filter.Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                FileFilterInfo info = new FileFilterInfo { Description = parts[i] };
                foreach (string w in parts[i + 1].Split(';'))
                {
                    info.Wildcard.Add(w.Trim());
                }
                result.Add(info);
            }
            return result;
        }
    }
}
