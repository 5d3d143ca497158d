using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DentalConfig.Utils;

namespace DentalConfig
{
    /// <summary>
    /// Wrapper for an ini file. This is meant to simplify access to the
    /// IniFile Api's supplied by Win32.
    /// </summary>
    public class IniFile
    {
        // buffer size
        private const int MAX_BUFFER = 32768;

        // file content
        private string m_iniFile;
        private string m_fileContent;
        private bool m_isInitialized;
        private List<IniSection> m_sections;

        /// <summary>
        /// Uses the Windows API to look at an INI file and get a list of
        /// section names.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSectionNamesA",
         CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer,
                                                                int nSize, string lpFileName);

        /// <summary>
        /// Uses the Windows API to write a value to a particular entry in
        /// a ini file.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileStringA",
         CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName,
                                                            string lpString, string lpFileName);
        /// <summary>
        /// Uses the Windows API for deleting a section
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileSectionA",
         CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileSection(string lpAppName,
                                                             string lpString, string lpFileName);


        public IniFile(string fileName)
        {
            m_iniFile = fileName;
        }

        public bool Init(out Exception error)
        {           
            error = null;
            try
            {
                // Now we need to parse the ini file - get all the sections, keys, and values
                m_fileContent = FileUtil.ReadAllText(m_iniFile);

                /*
                This code will parse a basic .NET style config (INI) file. The sections
                can either be empty, or contain end of line comment starting with a pound (#) symbol
                Note: Settings inside of a section start at the start of the line, whereas
                section headers can have spaces in front of them. All section headers begin and
                end with brackets [], a setting beginning with a [ is a violation of the rule.
                 
                Example Config:
                 
                [Section1]  # Comment
                Key=value   # Comment
                Path=C:\test.ext
                ;Comments are also allowed begining with semi-colon
                    [BlackListed]
                    k3=v3
                [Note left blank]
                [White Section] #Allowed
                    k7=v7
            */
                m_sections = Regex.Matches(m_fileContent, pattern, RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace).Cast<Match>().Select(
                        // SectionGroup: match: Groups["Section"].Value = section name 
                        // KeyValue pair group: Groups["Key"].Captures[0].Value = Setting and Groups["Value"].Captures[0].Value = Value for that setting
                        m =>
                        {
                            return new IniSection(m.Groups["Section"].Value,
                                                  // Create the setting objects and attach the values for key and value
                                                  m.Groups["Key"].Captures.Cast<Capture>().Select
                                                     ((a, i) => new { Value = a.Value, i })
                                                     .Join(m.Groups["Value"].Captures.Cast<Capture>().Select
                                                     ((b, i) => new { Value = b.Value, i }), cpKey => cpKey.i, cpValue => cpValue.i,
                                                     (cpKey, cpValue) => new IniEntry(cpKey.Value, cpValue.Value)));
                        }).ToList();

                m_isInitialized = true;
            }
            catch (Exception exc)
            {
                error = exc;
                m_isInitialized = false;
            }

            return m_isInitialized;
        }

        // Pattern used to parse the Config File:
        // Works with empty sections, comment lines (; or #), trailing # comments and blanks around keys and values
        private const String KeyValuePattern = @"
                                   [ \t]*(?![\[;\#\s])          # Blanks, then anything but a section, a comment or an empty line
                                   (?<Key>[^=\r\n]*?)            # Any text before the =, matched few as possible
                                   [ \t]*=[ \t]*                 # Get the = now, without the blanks around it
                                   (?<Value>[^\r\n]*?)           # The value, without trailing blanks
                                   [ \t]*(?:[ \t]\#[^\r\n]*)?     # and without a trailing comment
                                   (?:\r?\n|\Z)                   # EOL or EOB
                                   ";
        private static readonly String pattern = @"
                                ^[ \t]*                     # Beginning of the line, blanks allowed before a section
                                (?:
                                 (?:\[)                     # Section Start
                                 (?<Section>[^\]\r\n]*)       # Actual Section text into Section Group
                                 (?:\])[^\r\n]*              # Section End, the rest of the line is a comment
                                 (?:\r?\n|\Z)                # Match but don't capture the CRLF or EOB
                                 (?:                         # Lines of the section until the next section:
                                   [ \t]*(?:[;\#][^\r\n]*)?\r?\n   # an empty or comment line (skipped)
                                  |" + KeyValuePattern + @"   # or a Key Value Pair
                                 )*
                                |(?:" + KeyValuePattern + @")+  # Key Value Pairs before the first section
                                )";
        /// <summary>
        /// Property for all Section in the ini/config file
        /// </summary>
        public string[] SectionNames
        {
            get
            {
                try
                {
                    byte[] buffer = new byte[MAX_BUFFER];

                    // Get the section names into a char buffer
                    GetPrivateProfileSectionNames(buffer, MAX_BUFFER, this.m_iniFile);

                    // Convert to a string
                    string allSections = Encoding.ASCII.GetString(buffer);

                    // Parse all the sections out source is null terminated
                    return allSections.Trim('\0').Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// return all sections
        /// </summary>
        public List<IniSection> Sections
        {
            get { return m_sections; }
        }

        /// <summary>
        /// Get the default section which is any key/value pairs before the first section (typically empty)
        /// </summary>
        public IniSection DefaultSection
        {
            get
            {
                if (m_sections == null)
                {
                    return null;
                }

                return m_sections.FirstOrDefault(a => string.IsNullOrEmpty(a.Name));
            }
        }

        /// <summary>
        /// Return all Sections that match a searchPattern
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public List<IniSection> GetSections(string searchPattern)
        {
            if (m_sections == null)
            {
                return null;
            }

            Regex r = new Regex(searchPattern);
            return GetSections(r);
        }

        /// <summary>
        /// Return all Sections by a Regular Expression
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public List<IniSection> GetSections(Regex searchPattern)
        {
            if (m_sections == null)
            {
                return null;
            }

            return m_sections.Where(a => searchPattern.IsMatch(a.Name)).ToList();
        }

        /// <summary>
        /// Deletes a section.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public bool DeleteSection(string section)
        {
            return WritePrivateProfileSection(section, null, m_iniFile) != 0;
        }
    }

    /// <summary>
    /// A class derived from a generic list that stores objects of type IniEntry, and also implements
    /// class Members: Name, this[string s], this[string s, int from].
    /// name represents the name of a particular section as parsed in the config file, which has the generic
    /// list is a list of IniEntries (Key value pairs) that have been attached to that section. Each has a 
    /// key and a value. the key is the setting within the section, and the value is a string containing the
    /// value of that setting.
    /// </summary>
    public class IniSection : List<IniEntry>
    {
        /// <summary>
        /// Property to get the name of a section
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Constructor to create just a named section
        /// </summary>
        /// <param name="name"></param>
        public IniSection(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Factory that creates a section given a name and list of Settings
        /// </summary>
        /// <param name="name"></param>
        /// <param name="entries"></param>
        public IniSection(string name, IEnumerable<IniEntry> entries)
        {
            Name = name;
            AddRange(entries);
        }

        /// <summary>
        /// Indexing operator returns value given a setting
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string this[string s]
        {
            get
            {
                if (Count == 0)
                {
                    return null;
                }

                IniEntry a = this.FirstOrDefault(z => z.Key.Equals(s));
                if (a == null)
                {
                    return null;
                }

                return a.Value;
            }
        }

        /// <summary>
        /// indexing operator returns the value for the setting, but looks at offsets into the list 
        /// at the same time.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        public string this[string s, int from]
        {
            get
            {
                if (Count == 0 || from >= Count)
                {
                    return null;
                }

                IniEntry a = this.Skip(from).FirstOrDefault(z => z.Key.Equals(s));
                if (a == null)
                {
                    return null;
                }

                return a.Value;
            }
        }

        /// <summary>
        /// Method that returns a list of all values that have a particular setting as a key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<string> GetValues(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("arg cannot be null");
            }

            return this.Where(a => a.Key.Equals(key)).Select(a => a.Value).ToList();
        }

        /// <summary>
        /// Return index given a particular setting or key, -1 for not found.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetIndexOf(string key, string value)
        {
            int result = -1;
            int z = 0;

            foreach (IniEntry a in this)
            {
                if (a.Key == key && a.Value == value)
                {
                    return z;
                }

                z++;
            }

            return result; // not found
        }
    }

    /// <summary>
    /// Class to store a particular instance of a key value pair for use in the generic list
    /// in the IniSection.
    /// </summary>
    public class IniEntry
    {
        /// <summary>
        /// Keyword/setting
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// value associated with the Keyword/Setting
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Store into this object the key and value provided
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public IniEntry(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Standard way to have a string emmitted for this object type
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Key + "=" + Value;
        }
    }
}
