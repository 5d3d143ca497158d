/*
 * Holds a keyword-to-text translation dictionary, fills it from XML translation files, resources
 * or streams, and answers lookups from code and from WPF bindings. LoadFile deserializes a
 * TranslationContainer, can check its keywords, merges the entries through AddTranslations and
 * then loads each file it includes, so entries loaded later replace earlier ones. Load wraps
 * LoadFile and copies error-report texts into ErrorReporting. Lookups go through the indexer,
 * TryTranslate and StringFormat, while Convert builds a key from a bound value and the binding
 * parameter. Static helpers turn FDI tooth numbers into Universal, Palmer or Palmer-digital
 * display strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Globalization;
using System.Xml.Serialization;
using System.Linq;
using System.Windows.Controls;

namespace DentalConfig
{
    /// <summary>
    /// The I18nProvider is a class which contains a list of pairs: keywords and localized text.
    /// It is an IValueConverter to be used by databinding.
    /// Language files are written in XML and deserialized on demand, together with the files they include.
    /// </summary>
    [Serializable]
    public class I18nProvider : IValueConverter
    {
        /// <summary>
        /// Keyword-to-text map used by every lookup and load. It stays null until the first load,
        /// add or set, and lookups treat null as empty: the indexer returns the key and
        /// TryTranslate returns false.
        /// </summary>
        private Dictionary<string, string> m_dict;

        /// <summary>
        /// Key keyword, Value translation file that provided the keyword.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public Dictionary<string, string> DebugDictionaryToRecieveTranslationFileNameForEachKeyword;

        /// <summary>
        /// Built anew on each read and maps FDI numbers to Universal numbers 1 to 32, e.g. FDI 18 →
        /// 1, 11 → 8, 21 → 9, 28 → 16, 38 → 17, 31 → 24, 41 → 25 and 48 → 32.
        /// </summary>
        private static Dictionary<int, int> FDIToUniversalNumberingSystemTranslationTable
        {
            get
            {
                Dictionary<int, int> dict = new Dictionary<int, int>();

                // 1-4: right upper quadrant
                dict[18] = 1; dict[17] = 2; dict[16] = 3; dict[15] = 4;
                dict[14] = 5; dict[13] = 6; dict[12] = 7; dict[11] = 8;

                //  5-8: right lower quadrant
                dict[28] = 16; dict[27] = 15; dict[26] = 14; dict[25] = 13;
                dict[24] = 12; dict[23] = 11; dict[22] = 10; dict[21] = 9;

                // 9-12: left lower quadrant
                dict[48] = 32; dict[47] = 31; dict[46] = 30; dict[45] = 29;
                dict[44] = 28; dict[43] = 27; dict[42] = 26; dict[41] = 25;

                // 13-16: left upper quadrant
                dict[38] = 17; dict[37] = 18; dict[36] = 19; dict[35] = 20;
                dict[34] = 21; dict[33] = 22; dict[32] = 23; dict[31] = 24;
                return dict;
            }
        }

        /// <summary>
        /// Maps an FDI number to Palmer text. The FDI quadrant digit decides where the stroke sits
        /// around the tooth digit (1x → "n/", 2x → "\n", 4x → "n\", 3x → "/n"), e.g. 26 → "\6".
        /// Each "\\" in the literals is one backslash.
        /// </summary>
        private static Dictionary<int/*FDI*/, string/*Palmer*/> FDIToPalmerNumberingSystemTranslationTable
        {
            get
            {
                // PALMERS
                // right upper quadrant
                return new Dictionary<int, string>() { { 11, "1/" }, { 12, "2/" }, { 13, "3/" }, { 14, "4/" }, { 15, "5/" }, { 16, "6/" }, { 17, "7/" }, { 18, "8/" }, /* left upper quadrant */  { 21, "\\1" }, { 22, "\\2" }, { 23, "\\3" }, { 24, "\\4" }, { 25, "\\5" }, { 26, "\\6" }, { 27, "\\7" }, { 28, "\\8" }, /* right lower quadrant */     { 41, "1\\" }, { 42, "2\\" }, { 43, "3\\" }, { 44, "4\\" }, { 45, "5\\" }, { 46, "6\\" }, { 47, "7\\" }, { 48, "8\\" },/* left lower quadrant */  { 31, "/1" }, { 32, "/2" }, { 33, "/3" }, { 34, "/4" }, { 35, "/5" }, { 36, "/6" }, { 37, "/7" }, { 38, "/8" }     };
            }
        }


        /// <summary>
        /// Maps an FDI number to letter-coded Palmer text: 1x → UR, 2x → UL, 4x → LR and 3x → LL,
        /// followed by the tooth digit, e.g. 36 → "LL6". Built anew on each read.
        /// </summary>
        private static Dictionary<int/*FDI*/, string/*Palmer*/> FDIToPalmerDigitalNumberingSystemTranslationTable
        {
            get
            {
                // PALMERS
                return new Dictionary<int, string>() { { 11, "UR1" }, { 12, "UR2" }, { 13, "UR3" }, { 14, "UR4" }, { 15, "UR5" }, { 16, "UR6" }, { 17, "UR7" }, { 18, "UR8" }, /* left upper quadrant */  { 21, "UL1" }, { 22, "UL2" }, { 23, "UL3" }, { 24, "UL4" }, { 25, "UL5" }, { 26, "UL6" }, { 27, "UL7" }, { 28, "UL8" }, /* right lower quadrant */     { 41, "LR1" }, { 42, "LR2" }, { 43, "LR3" }, { 44, "LR4" }, { 45, "LR5" }, { 46, "LR6" }, { 47, "LR7" }, { 48, "LR8" },/* left lower quadrant */  { 31, "LL1" }, { 32, "LL2" }, { 33, "LL3" }, { 34, "LL4" }, { 35, "LL5" }, { 36, "LL6" }, { 37, "LL7" }, { 38, "LL8" }     };
            }
        }

        /// <summary>
        /// Reverse of the Universal table. It scans every FDI key and returns the first one whose
        /// Universal number matches, e.g. 17 → 38. It returns 0 for any number outside 1 to 32.
        /// </summary>
        public static int GetToothNumberFDI(int toothNumberUniversalNumberingSystem)
        {
            foreach (int currentKeyInFDIToUniversalNumberingSystemTranslationTable in FDIToUniversalNumberingSystemTranslationTable.Keys)
            {
                if (FDIToUniversalNumberingSystemTranslationTable[currentKeyInFDIToUniversalNumberingSystemTranslationTable] == toothNumberUniversalNumberingSystem)
                {
                    return currentKeyInFDIToUniversalNumberingSystemTranslationTable;
                }
            }

            return 0;
        }

        /// <summary>
        /// Translates the FDI tooth number according to the users dental notation setting for display.
        /// </summary>
        /// <param name="toothNumberFDI"></param>
        /// <returns></returns>
        public static string GetToothNumberForDisplay(int toothNumberFDI)
        {
            // Uses the notation from the application settings; the two-argument overload does the
            // mapping.
            return GetToothNumberForDisplay(toothNumberFDI, ConfigBase.ApplicationSettings.DentalNotation);
        }

        /// <summary>
        /// Translates the FDI tooth number according to the given dental notation setting for display.
        /// </summary>
        /// <param name="toothNumberFDI"></param>
        /// <returns></returns>
        public static string GetToothNumberForDisplay(int toothNumberFDI, DentalNotation notation)
        {
            // Each table holds only FDI 11 to 48, so any other number (e.g. 55 or 0) and the FDI
            // notation itself come back as the plain FDI digits.
            switch (notation)
            {
                case DentalNotation.UniversalNumberingSystem:
                    int currentUniversalNumberingSystemTranslationToReturn = toothNumberFDI;
                    // On a miss TryGetValue resets the out variable to its default, so the early
                    // return is what keeps the FDI digits as the result.
                    if (!FDIToUniversalNumberingSystemTranslationTable.TryGetValue(toothNumberFDI, out currentUniversalNumberingSystemTranslationToReturn))
                        return toothNumberFDI.ToString();
                    return currentUniversalNumberingSystemTranslationToReturn.ToString();
                case DentalNotation.Palmer:
                    string currentPalmerTranslationToReturn = toothNumberFDI.ToString();
                    // Same fallback as above: a miss returns the FDI digits, not the null left in
                    // the out variable.
                    if (!FDIToPalmerNumberingSystemTranslationTable.TryGetValue(toothNumberFDI, out currentPalmerTranslationToReturn))
                        return toothNumberFDI.ToString();
                    return currentPalmerTranslationToReturn;
                case DentalNotation.PalmerDigital:
                    string currentPalmerDigitalTranslationToReturn = toothNumberFDI.ToString();
                    if (!FDIToPalmerDigitalNumberingSystemTranslationTable.TryGetValue(toothNumberFDI, out currentPalmerDigitalTranslationToReturn))
                        return toothNumberFDI.ToString();
                    return currentPalmerDigitalTranslationToReturn;
                case DentalNotation.FDITwoDigit:
                default:
                    return toothNumberFDI.ToString();
            }
        }

        public static string GetUsedDentalNotationAsString()
        {
            string strNotation;
            // Picks the translation key for the current notation setting. FDITwoDigit and any
            // other value use the FDI key, and through the indexer a missing key comes back as the
            // key text itself.
            switch (ConfigBase.ApplicationSettings.DentalNotation)
            {
                case DentalNotation.UniversalNumberingSystem:
                    strNotation = ConfigBase.Translation["Tooth.DentalNotation.UniversalNumberingSystem"];
                    break;
                case DentalNotation.Palmer:
                    strNotation = ConfigBase.Translation["Tooth.DentalNotation.Palmer"];
                    break;
                case DentalNotation.PalmerDigital:
                    strNotation = ConfigBase.Translation["Tooth.DentalNotation.PalmerDigital"];
                    break;
                default:
                    strNotation = ConfigBase.Translation["Tooth.DentalNotation.FDI"];
                    break;
            }
            return strNotation;
        }

        /// <summary>
        /// Binding converter. Doubles are rounded and get a translated label in front. Other values
        /// are turned into a string and translated, with the binding parameter used as prefix,
        /// suffix or replacement.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is double?)
            {
                // Unwraps the nullable so that the double branch below handles it.
                double? doubleValue = (double?)value;
                if (!doubleValue.HasValue) { value = null; }
                else { value = doubleValue.Value; }
            }

            //special case: double value with number format in front
            if (value is double)
            {
                double data = (double)value;

                double result = (double)data;

                // For doubles the parameter is a label key, optionally led by one digit that gives
                // the number of decimals.
                string prefix = parameter as string;

                // Without a parameter the number is formatted by its own ToString in the current
                // culture.
                if (prefix == null || prefix == "")
                {
                    return value.ToString(); //return value converted to string directly without translation: backwards compatible and default case
                }
                else
                {
                    // Example: parameter "2Tooth.Width" and value 3.14159 round to 3.14, and the
                    // key becomes "Tooth.Width". Only one leading digit is read, so at most 9
                    // decimals.
                    char ff = prefix[0];
                    if (ff >= '0' && ff <= '9')
                    {
                        int rd = (int)(ff - '0');
                        result = Math.Round(result, rd);
                        prefix = prefix.Substring(1);
                    }
                }

                // A missing key leaves the raw label in place. A parameter that was only a digit
                // leaves an empty key, which TryTranslate maps to "", so the result is just the
                // rounded number.
                TryTranslate(prefix, ref prefix);
                // The translated label is followed directly by the number, e.g. "Width: 3.14" when
                // the key's text is "Width: ".
                return prefix + result;
            }
            else
            {
                if (!(value is string))
                {
                    // A parameter starting with "!" replaces a non-string value: its remainder
                    // becomes the key and no prefix is used, e.g. "!Tooth.Unknown" translates
                    // "Tooth.Unknown" whatever the bound object is.
                    if (parameter != null && parameter.ToString().StartsWith("!"))
                    {
                        value = parameter.ToString().Substring(1);
                        parameter = null;
                    }
                    else
                    {
                        // Other non-string values, such as enums, use their ToString text as the
                        // key. A null ToString becomes an empty string.
                        value = value.ToString();
                        if (value == null)
                        {
                            value = "";
                        }
                    }
                }

                if (value is string)
                {
                    string v = value as string;

                    // A null parameter becomes "", so the default branch tries the value itself
                    // twice.
                    if (parameter == null)
                    {
                        parameter = "";
                    }

                    // A "~" parameter is a suffix: value "Red" with "~.Tooltip" tries
                    // "Red.Tooltip" first, then "Red".
                    if (parameter != null && parameter.ToString().StartsWith("~"))
                    {
                        if (!TryTranslate(v + parameter.ToString().Substring(1), ref v)) //remove ~ and merge with value
                        {
                            TryTranslate(v, ref v); //use value directly if other did not match
                                                    //like in else
                        }
                    }
                    else
                    {
                        // Otherwise the parameter is a prefix: value "Red" with "Color." tries
                        // "Color.Red", then "Red". If neither exists the value is returned
                        // untranslated.
                        if (!TryTranslate(parameter + v, ref v))//default: use prefix+Keyword
                        {
                            TryTranslate(v, ref v); //keeps the value if it does not exist
                        }
                    }
                    return v;
                }
            }

            //no conversion was done return null
            return null;
        }

        /// <summary>
        /// Reverse lookup for two-way bindings. Non-strings give null and "" stays "". Otherwise it
        /// returns the first keyword whose text equals the value, and unknown texts give null. When
        /// several keywords share a text, the key returned depends on dictionary order.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            if (!(value is string))
            {
                return null;
            }
            string v = value as string;
            if (v == "") return "";
            foreach (string k in m_dict.Keys)
            {
                if (m_dict[k] == v) return k;
            }
            return null;
        }

        /// <summary>
        /// List view of the dictionary, used by Load and SerializeToFile. The getter builds new
        /// Translation objects from the current entries and returns null when nothing was loaded.
        /// The setter replaces all entries through AddTranslations.
        /// </summary>
        private List<Translation> Translations
        {
            get
            {
                if (m_dict == null)
                    return null;
                List<Translation> list = new List<Translation>();
                foreach (string key in m_dict.Keys)
                {
                    list.Add(new Translation(key, m_dict[key]));
                }
                return list;
            }
            set
            {
                if (m_dict == null)
                    m_dict = new Dictionary<string, string>();

                m_dict.Clear();
                AddTranslations(value);
            }
        }

        /// <summary>
        /// Merges a deserialized list into the dictionary. Entries are handled in list order, and a
        /// later entry with the same keyword replaces the earlier one.
        /// </summary>
        private void AddTranslations(List<Translation> value)
        {
            if (m_dict == null)
                m_dict = new Dictionary<string, string>();

            if (value == null)
                return;

            // Duplicate reporting runs only for the first batch into an empty dictionary, and only
            // when the command line contains /ShowDuplicateStrings; later batches are not checked
            // here.
            bool showDuplicateKeys = m_dict.Count == 0 && System.Environment.CommandLine.Contains("/ShowDuplicateStrings");
            string duplicateKeys = "";

            string dbgDuplicate;
            foreach (var i in value)
            {
                /// Warning: Please never use here SetTranslationKeyword because this would result in an unperformant TryTranslate which
                //leads to a File loading to a huge loading time

                // Start -->  Translate references
                if (i.SourceKeyword != null)
                {
                    // An entry with a SourceKeyword takes the text already stored for that
                    // keyword, so the referenced keyword must come earlier in this list or from a
                    // file loaded before. Otherwise the text becomes the SourceKeyword itself. The
                    // Translation object passed in is changed in place.
                    if (!TryTranslate(i.SourceKeyword, ref i.Text))
                    {
                        i.Text = i.SourceKeyword;
                    }
                }
                //<-- Translate references

                if (showDuplicateKeys)
                {
                    if (m_dict.ContainsKey(i.Keyword))
                    {
                        dbgDuplicate = "DUPLICATE TRANSLATION: Keyword:" + i.Keyword + "--> Text:[" + m_dict[i.Keyword] + ", " + i.Text + "]";
                        Trace.WriteLine(dbgDuplicate);
                        duplicateKeys += dbgDuplicate + Environment.NewLine;
                    }
                }

                // Indexer assignment, so duplicates overwrite instead of throwing.
                m_dict[i.Keyword] = i.Text;

            }

            if (showDuplicateKeys && duplicateKeys.Length > 0)
            {
                // All duplicates of the batch go into one warning box after the loop, each line
                // showing the old and the new text.
                SolverenMessageBox.Show(duplicateKeys, "Duplicate String-Keys", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Works like AddTranslations, with the same reference resolution, but keeps any existing
        /// text: the first text for a keyword wins and no duplicate report is made.
        /// </summary>
        public void AddTranslationsManually(List<Translation> value)
        {
            if (m_dict == null)
                m_dict = new Dictionary<string, string>();

            if (value == null)
                return;


            foreach (var i in value)
            {
                /// Warning: Please never use here SetTranslationKeyword because this would result in an unperformant TryTranslate which
                //leads to a File loading to a huge loading time

                // Start -->  Translate references
                if (i.SourceKeyword != null)
                {
                    if (!TryTranslate(i.SourceKeyword, ref i.Text))
                    {
                        i.Text = i.SourceKeyword;
                    }
                }
                //<-- Translate references



                if (!m_dict.ContainsKey(i.Keyword))
                {
                    m_dict[i.Keyword] = i.Text;
                }
            }
        }

        /// <summary>
        /// Adds, replaces or removes one entry and returns whether the dictionary changed. A null
        /// or empty keyword throws ArgumentException.
        /// </summary>
        public bool SetTranslationKeyword(string keyword, string content, bool overwriteIfExists)
        {
            if (m_dict == null)
            {
                m_dict = new Dictionary<string, string>();
            }

            if (string.IsNullOrEmpty(keyword))
            {
                throw new ArgumentException("keyword");
            }

            // Null content removes the keyword; the result is false when it was not present.
            if (content == null)
            {
                //delete translation
                return m_dict.Remove(keyword);
            }
            // With overwriteIfExists false an existing text is kept and false is returned.
            if (!overwriteIfExists && m_dict.ContainsKey(keyword))
            {
                return false;
            }

            m_dict[keyword] = content;
            return true;
        }


        /// <summary>
        /// Provides translation of strings
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Returns the dictionary entry associated with the supplied key. If the key is not found returns the Keyword.</returns>
        public string this[string index]
        {
            get
            {
                // Null and empty keys pass through unchanged; with no dictionary loaded, every key
                // returns itself.
                if (index == null)
                    return null;
                if (index == "")
                    return "";
                if (m_dict == null)
                    return index;
                string dummy = null;
                // An exact match is tried first, so a keyword that itself contains ":" is found
                // whole before any splitting.
                if (!m_dict.TryGetValue(index, out dummy))
                {
                    // A missing plain key returns the key itself and is traced as MissingString
                    // when ShowStringsMissing is on.
                    if (!index.Contains(":"))
                    {
                        if (ConfigBase.ApplicationSettings.ShowStringsMissing)
                        {
                            System.Diagnostics.Trace.WriteLine("MissingString:" + index);
                        }

                        return index;
                    }
                    else
                    {
                        //translation of an translation list with sep :
                        //issue fixed: common-number: would return single common string and not an joint string
                        string ret = "";
                        // Keys joined by ":" are translated part by part and joined again, e.g.
                        // "common:number" → "Common:Number" when both parts exist. Each part goes
                        // back through this indexer, so a missing part stays as its key.
                        foreach (string i18nKey in Regex.Split(index, ":"))
                        {
                            if (ret != "")
                            {
                                ret += ":";
                            }

                            ret += this[i18nKey];
                        }

                        return ret;
                    }
                }
                else
                {
                    return dummy;
                }
            }
        }


        /// <summary>
        /// .NET format() behaviour is not very error tolerant or convenient--> use our own method
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string StringFormat(
          string keyword,
          params object[] args)
        {
            // Passes a null format provider, which string.Format treats as the current culture.
            return StringFormat((IFormatProvider)null, keyword, args);
        }

        /// <summary>
        /// .NET format() behaviour is not very error tolerant or convenient--> use our own method
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string StringFormatInvariantCulture(
            string keyword,
            params object[] args)
        {
            // Same as StringFormat, but numbers and dates are formatted with the invariant
            // culture.
            return StringFormat((IFormatProvider)CultureInfo.InvariantCulture, keyword, args);
        }

        private string StringFormat(
          IFormatProvider formatProvider,
          string keyword,
          params object[] args)
        {
            if (keyword == null)
                return null;
            // The format string is the translated text, or the keyword itself when it is missing,
            // so an untranslated keyword without placeholders is returned as it is.
            string sourceText = this[keyword];
            string text = sourceText;
            try
            {
                text = string.Format(formatProvider, sourceText, args);
            }
            catch
            {
                // On a format failure, such as "{2}" with only two arguments or an unbalanced
                // brace, the unformatted text is kept. A dashed line follows, then each argument
                // on its own line ("<null>" for null), and nothing is thrown.
                text += "--------------------------";
                foreach (var obj in args)
                {
                    text = text + Environment.NewLine + (obj == null ? "<null>" : obj);
                }
            }
            return text;
        }

        /// <summary>
        /// Simple Try-method correct in contrast to this[string] -function wich returns the non-translated key.
        /// If there is no translation, translationIfExists is left unchanged.
        /// </summary>
        /// <param name="whatToTranslate"></param>
        /// <param name="translationIfExists"></param>
        /// <returns></returns>
        public bool TryTranslate(string whatToTranslate, ref string translationIfExists)
        {
            // Returns false and leaves translationIfExists unchanged when nothing is loaded or the
            // key is null.
            if (m_dict == null || whatToTranslate == null)
            {
                return false;
            }

            // An empty key always counts as translated to "", which lets callers pass empty
            // prefixes.
            if (whatToTranslate.Length == 0)
            {
                translationIfExists = whatToTranslate;
                return true;
            }
            string dummy = null;
            // Only an exact keyword match writes to translationIfExists.
            if (!m_dict.TryGetValue(whatToTranslate, out dummy))
            {
                return false;
            }
            else
            {

                translationIfExists = dummy;
                return true;
            }
        }

        /// <summary>
        /// Tries each keyword in order and returns the first translation found. If none exists it
        /// returns the last argument untranslated, e.g. ("Tooth.Label.Short", "Tooth.Label") →
        /// "Tooth.Label" when neither is defined. An empty string in the list counts as found and
        /// yields "".
        /// </summary>
        public string GetBestTranslationOrLast(params string[] tryStringsToTranslate)
        {
            if (tryStringsToTranslate == null || tryStringsToTranslate.Length == 0)
            {
                return null;
            }

            foreach (string s in tryStringsToTranslate)
            {
                string returnValue = null;
                if (TryTranslate(s, ref returnValue))
                {
                    return returnValue;
                }
            }

            return tryStringsToTranslate[tryStringsToTranslate.Length - 1];
        }

		public static bool IsTranslationFileKeywordOverwriteForbidden(string filename)
        {
            // True for ordinary translation files, whose keywords must not repeat, and false when
            // the name marks a file that may override, e.g. "german.xml" → true,
            // "Customer-german.xml" → false. "customer-", "customer.xml" and "changes-" are
            // matched ignoring case; the OnlineHelp markers and ".." are case-sensitive.
            bool forbidden = !filename.ToLowerInvariant().Contains("customer-")
                && !filename.ToLowerInvariant().Contains("customer.xml")
                && !filename.Contains("OnlineHelp-")
                && !filename.Contains("OnlineHelp.")
                && !filename.Contains("..") //could be online helps
                && !filename.ToLowerInvariant().Contains("changes-");
            return forbidden;
        }

        public void LoadFromResource(string resourceKey)
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
                // The resource name is the entry assembly name, a dot and the key, e.g. key
                // "english.xml" in assembly "App" → "App.english.xml".
                string name = assembly.GetName().Name + "." + resourceKey;
                Stream stream = assembly.GetManifestResourceStream(name);
                LoadFromStream(stream);
            }
            catch (Exception)
            {
                // Any failure, including a missing resource, becomes a new exception whose message
                // names only the resource key.
                throw new Exception(Environment.NewLine + "Error loading translation file from resource" + resourceKey );
            }
        }

        /// <summary>
        /// Deserializes one TranslationContainer and merges it with no keyword checks, includes or
        /// metadata. The stream is read but not closed here, so the caller keeps ownership.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            try
            {
                XmlSerializer i18nProviderTranslationXmlSerializer = ConfigBase.GetXmlSerializer(typeof(TranslationContainer));
                TranslationContainer deserializedTranslationContainer = (TranslationContainer)i18nProviderTranslationXmlSerializer.Deserialize(stream);
                AddTranslations(deserializedTranslationContainer.Translations);
            }
            catch (Exception)
            {
                throw new Exception(Environment.NewLine + "Error loading translation file from stream");
            }
        }

        /// <summary>
        /// Core loader: deserializes the file, records it in the error-report metadata, optionally
        /// checks keywords, merges the entries and then loads each include file recursively. Any
        /// exception, including one from a nested include, is wrapped with this file's name, so a
        /// failure deep in an include chain shows every file on the way.
        /// </summary>
        private void LoadFile(string filename, bool ignoreIncludes)
        {
            try
            {
                // FileShare.ReadWrite lets the file be opened even while another process has it
                // open for writing.
                using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlSerializer i18nProviderTranslationXmlSerializer = ConfigBase.GetXmlSerializer(typeof(TranslationContainer));
                    TranslationContainer deserializedTranslationContainer = (TranslationContainer)i18nProviderTranslationXmlSerializer.Deserialize(fs);
                    {
                        // Builds a "|"-separated list of every loaded file under the
                        // I18nProviderFiles metadata key, e.g. "german.xml|customer-german.xml",
                        // with paths relative to the language directory.
                        string key = "I18nProviderFiles";
                        string value = ErrorReporting.GetMetaData(key);
                        if (value == null)
                        {
                            value = "";
                        }
                        else
                        {
                            value += "|";
                        }

                        string localPath = filename;
                        ConfigBase.MakePathRelativeTo(ref localPath, ConfigBase.ApplicationSettings.LanguageDir);
                        string finalString = localPath;


                        string engineBuild = deserializedTranslationContainer.EngineBuild;
                        // A file's engine build, build system string or version is appended in
                        // brackets only when it differs from the running build and is not already
                        // in the list, so each mismatch is reported once.
                        if (!string.IsNullOrEmpty(engineBuild) && !engineBuild.StartsWith("" + ConfigBase.ApplicationSettings.EngineBuild) && !value.Contains(engineBuild))
                        {
                            finalString += "[LanguageEngineBuild=" + engineBuild + "]";
                        }

                        string buildSystemString = deserializedTranslationContainer.BuildSystemString;
                        if (!string.IsNullOrEmpty(buildSystemString) && !BuildInfo.BuildSystemString.Contains(buildSystemString) && !value.Contains(buildSystemString))
                        {
                            finalString += "[LanguageBuildSystemString=" + buildSystemString + "]";
                        }

                        string version = deserializedTranslationContainer.Version;
                        if (!string.IsNullOrEmpty(version) && !BuildInfo.BuildSystemString.Contains(version) && !value.Contains(version))
                        {
                            finalString += "[LanguageVersion =" + version + "]";
                        }


                        value += finalString;

                        ErrorReporting.AddMetaData(key, value);
                    }

                    // These checks run only with LanguageDuplicateKeywordCheck set and before
                    // merging, so the "(other file)" test sees only keywords from files loaded
                    // earlier.
                    if (ConfigBase.ApplicationSettings.LanguageDuplicateKeywordCheck)
                    {
                        System.Collections.Generic.HashSet<string> hs = new HashSet<string>();
                        string duplicateKeywordOutput = "";
                        int i = 0;
                        string last = null;
                        foreach (Translation translation in deserializedTranslationContainer.Translations)
                        {
                            // An empty or multi-line keyword stops the load. The message gives the
                            // entry index and the keyword before it so the entry can be found.
                            if (string.IsNullOrEmpty(translation.Keyword))
                            {
                                throw new Exception("Empty keyword (num=" + i + " keyword before=" + last + ") in translation file: " + filename);
                            }
                            if (translation.Keyword.Contains("\n"))
                            {
                                throw new Exception("Error Keyword " + translation.Keyword + "  contains return/newline feed in translation file: " + filename);
                            }

                            // Duplicates are collected only for ordinary files; customer, change
                            // and online-help files may repeat or override keywords.
                            bool checkAllowed = IsTranslationFileKeywordOverwriteForbidden(filename);
                            // Each keyword repeated inside this file is listed once.
                            if (!hs.Add(translation.Keyword)
                                && !duplicateKeywordOutput.Contains(translation.Keyword))
                            {
                                if (checkAllowed)
                                {
                                    duplicateKeywordOutput += translation.Keyword + Environment.NewLine;
                                }
                            }
                            i++;
                            last = translation.Keyword;

                            // Keywords already defined by an earlier file are listed with "(other
                            // file)".
                            if (m_dict != null && m_dict.ContainsKey(translation.Keyword))
                            {
                                if (checkAllowed)
                                {
                                    duplicateKeywordOutput += translation.Keyword + " (other file) " + Environment.NewLine;
                                }
                            }



                            //DebugDictionaryToRecieveTranslationFileNameForEachKeyword
                            if (DebugDictionaryToRecieveTranslationFileNameForEachKeyword != null)
                            {
                                string alreadyExistkeyword = null;
                                // When a caller has set the debug dictionary, this records which
                                // file supplied each keyword. The first file is kept, except that
                                // an ordinary file replaces an entry recorded from a file allowed
                                // to override.
                                if (!DebugDictionaryToRecieveTranslationFileNameForEachKeyword.TryGetValue(translation.Keyword, out alreadyExistkeyword) || (checkAllowed && !IsTranslationFileKeywordOverwriteForbidden(alreadyExistkeyword)))
                                {
                                    DebugDictionaryToRecieveTranslationFileNameForEachKeyword[translation.Keyword] = filename;
                                }
                            }
                        }

                        // All collected duplicates fail the load together; nothing from this file
                        // has been merged at this point.
                        if (!string.IsNullOrEmpty(duplicateKeywordOutput))
                        {
                            throw new Exception("The following keywords are duplicate in the translation file " + filename + " : " + Environment.NewLine + duplicateKeywordOutput);
                        }
                    }

                    // This file's entries go in before its includes, so an included file's text
                    // replaces the including file's text for the same keyword.
                    AddTranslations(deserializedTranslationContainer.Translations);

                    // missing lang files: for online help tests (allow issues) 
                    if (!ignoreIncludes)
                    {
                        bool passedDontMergeKeywordCheckFiles = false;

                        bool hadNotMergeSwitchFile = false;
                        foreach (string file in deserializedTranslationContainer.IncludeFiles)
                        {
                            // Include paths are relative to the directory of the including file
                            // and joined with a backslash, so entries like
                            // "../OnlineHelp-english.xml" climb up from there.
                            string path = (System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filename)) + "\\" + file);                                

                            // With LanguageDenyMissingFiles set, including any file whose name
                            // ends in "-missing.xml" fails the load.
                            if (ConfigBase.ApplicationSettings.LanguageDenyMissingFiles && System.IO.Path.GetFileName(path).ToLowerInvariant().EndsWith("-missing.xml"))
                            {
                                throw new Exception("Missing files are not in allowed (LanguageDenyMissingFiles enabled to check repository language version). But the file following file was included:" + path);
                            }

                            // A missing include is an error; it is not skipped.
                            if (!System.IO.File.Exists(path))
                            {
                                throw new Exception("Missing include file:" + path);
                            }
                            // Recursive load that also follows the include's own includes.
                            LoadFile(path);


                            //path separator is '/' because from XML-file ':' is forbidden
                            if (ConfigBase.ApplicationSettings.LanguageDuplicateKeywordCheck)
                            {
                                // Ordering rule under the keyword check:
                                // "../OnlineHelp-english.xml" may appear once and must come before
                                // any include starting with "OnlineHelp-". A second occurrence or
                                // a later position throws.
                                if (file.Contains("../OnlineHelp-english.xml"))
                                {
                                    if (passedDontMergeKeywordCheckFiles || hadNotMergeSwitchFile)
                                    {
                                        throw new Exception("Include file order for online help is wrong in filename:" + filename);
                                    }

                                    {
                                        //principal problem: Language translation is merged with english, means english will overwrite multilingual translation!
                                        //Therefore in daily translation workflow, we remove the english then duplicate additions of e.g. two new languages does not cause a conflict
                                        //use the dev version to have english language
                                        string additionalDevEnglishPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filename)) + "\\../OnlineHelp-english-dev.xml";
                                        // After the English online help, an optional
                                        // "../OnlineHelp-english-dev.xml" beside it is loaded as
                                        // well, if present.
                                        if (System.IO.File.Exists(additionalDevEnglishPath))
                                        {
                                            LoadFile(additionalDevEnglishPath);

                                        }
                                    }

                                    passedDontMergeKeywordCheckFiles = true;
                                }
                                else if (file.StartsWith("OnlineHelp-"))
                                {
                                    // Marks that a language-specific online-help file was
                                    // included, so a later English one is rejected.
                                    hadNotMergeSwitchFile = true;

                                }
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps the error with the file name, blank lines and the full text of the inner
                // exception.
                throw new Exception(System.Environment.NewLine + "Error loading translation file: " + System.IO.Path.GetFileName(filename) + System.Environment.NewLine + System.Environment.NewLine + ex + System.Environment.NewLine);
            }
        }

        private void LoadFile(string filename)
        {
            LoadFile(filename, false);
        }

        /// <summary>
        /// Public entry point. It loads a file (with includes unless ignoreIncludes is set),
        /// records the first and last loaded file names as metadata, and replaces the error-report
        /// texts in ErrorReporting with their translations.
        /// </summary>
        public void Load(string filename, bool ignoreIncludes)
        {
            // Taken before loading, so "first" means the dictionary was empty before this call.
            bool first = m_dict == null || m_dict.Count == 0;
            LoadFile(filename, ignoreIncludes);
            if (Translations != null)
            {
                if (first)
                {
                    ErrorReporting.AddMetaData("I18nProviderLoadedFirstFile", filename);
                }

                ErrorReporting.AddMetaData("I18nProviderLoadedLastFile", filename);

                // Each TryTranslate writes into an ErrorReporting field only when the key exists,
                // so default texts remain for missing keys.
                TryTranslate("ErrorReportHeader", ref ErrorReporting.ErrorReportHeader);

                TryTranslate("ErrorOccured", ref ErrorReporting.ErrorOccured);

                TryTranslate("ErrorReportSendQuestion", ref ErrorReporting.ErrorReportSendQuestion);

                TryTranslate("ErrorReportCopyToClipboard", ref ErrorReporting.ErrorReportCopyToClipboard);

                TryTranslate("ErrorReportEmailButton", ref ErrorReporting.ErrorReportEmailButton);

                TryTranslate("ErrorReportClose", ref ErrorReporting.ErrorReportClose);

                TryTranslate("ErrorReportOpenInExplorer", ref ErrorReporting.ErrorReportOpenInExplorer);

                TryTranslate("ErrorReportAdditionalInfo", ref ErrorReporting.ErrorAdditionalInfo);

                TryTranslate("ErrorReportCorruptedDataHint", ref ErrorReporting.ErrorCorruptedDataHint);
            }
        }

        /// <summary>
        /// Loads with includes.
        /// </summary>
        public void Load(string filename)
        {
            Load(filename, false);
        }


        public void SerializeToFile(string filename)
        {
            // File.Create replaces an existing file. Every current keyword is written with its
            // resolved text, in dictionary order, using the same serializer as loading.
            FileStream fs = File.Create(filename);
            TranslationContainer ct = new TranslationContainer();
            ct.Translations = Translations;
            var i18nProviderTranslationXmlSerializer = ConfigBase.GetXmlSerializer(typeof(TranslationContainer));
            i18nProviderTranslationXmlSerializer.Serialize(fs, ct);
            fs.Close();
        }

        /// <summary>
        /// Returns a new I18nProvider that contains all translations
        /// that were added to the current translation list.
        /// </summary>
        /// <param name="newProvider"></param>
        /// <returns></returns>
        public I18nProvider GetAddedTranslations(I18nProvider newProvider, bool ignoreEmptyTranslations = false)
        {
            // Returns a provider holding the keywords of newProvider that this provider lacks;
            // texts of keywords present in both are not compared. With ignoreEmptyTranslations,
            // null or empty texts are skipped. Returns null when nothing remains, e.g. this {A, B}
            // and new {A, B, C=""} with the flag set → null.
            I18nProvider i18n = new I18nProvider();
            i18n.m_dict = new Dictionary<string, string>();
            foreach (string key in newProvider.m_dict.Keys)
            {
                if (!m_dict.ContainsKey(key))
                {
                    string currentValue = newProvider.m_dict[key];
                    if (!ignoreEmptyTranslations || !string.IsNullOrEmpty(currentValue))
                    {
                        i18n.m_dict.Add(key, currentValue);
                    }
                }
            }
            if (i18n.m_dict.Count == 0) return null;
            return i18n;
        }

        public List<string> AllKeywordListInAnyOrder
        {
            get
            {
                if (m_dict != null)
                {
                    // Returns a copy of the keys, so later loads don't change it; null before
                    // anything was loaded.
                    return m_dict.Keys.ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// Maps language setting names to .NET culture names, e.g. "german" → "de". Lookups are
        /// case-sensitive, and names not listed are absent.
        /// </summary>
        public static Dictionary<string, string> CultureNameForLanguageSetting = new Dictionary<string, string>()
        {
            { "chinese-simplified", "zh-Hans" },
            { "chinese-traditional", "zh-Hant" },
            { "czech", "cs" },
            { "english", "en" },
            { "french", "fr" },
            { "german", "de" },
            { "greek", "el" },
            { "italian", "it" },
            { "japanese", "ja" },
            { "korean", "ko" },
            { "portuguese", "pt" },
            { "russian", "ru" },
            { "spanish", "es" },
            { "turkish", "tr" }
        };
    }
}
