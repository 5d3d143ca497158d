/*
 * Reads a list of color definitions from an XML file into keyed lookup tables, then answers color
 * queries in both System.Drawing and WPF form. Load deserializes the file and rejects repeated
 * type names. For each entry it stores the definition plus its parsed base, selected and freeform
 * colors, clamped opacity and clamped shine, under the type name joined with an optional postfix.
 * The getters read those tables and fall back to a default color when a key is missing, and
 * SetColor writes only the base color table. Several files can be loaded into one provider, with
 * later entries overwriting earlier ones that have the same key.
 */
using welnodor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Loads color config from xml config file.
    /// </summary>
    [Serializable()]
    public class ColorProvider
    {
        /// <summary>
        /// Loads with an empty postfix, so entries are keyed by their type name alone.
        /// </summary>
        public void Load(string xmlFile)
        {
            Load(xmlFile, "");
        }

        public void Load(string xmlFile, string keywordPostfix)
        {
            System.Xml.Serialization.XmlSerializer ser = ConfigBase.GetXmlSerializer(
                typeof(ColorDefinitionList));
            List<ColorDefinition> desList;

            // If the file cannot be opened, Load returns silently and leaves every table as it
            // was.
            FileStream fs;
            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing.
            try
            {
                fs = new FileStream(xmlFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
            }
            catch
            {
                return;
            }
            // read items from .xml 
            using (fs)
            {
                try
                {
                    // The serializer is built for ColorDefinitionList, which derives from
                    // List<ColorDefinition>, so this cast holds; any deserialization failure is
                    // reported as a format error naming the file.
                    desList = (List<ColorDefinition>)ser.Deserialize(fs);
                }
                catch
                {
                    throw new Exception("Config file " + xmlFile + " has invalid format.");
                }

                // Duplicates are checked on the raw type name, before the postfix is added, and
                // only within this file; entries earlier in the list have already been stored when
                // the duplicate exception is thrown.
                HashSet<string> knownNames = new HashSet<string>();

                foreach (ColorDefinition colDef in desList)
                {
                    if (!knownNames.Add(colDef.Type))
                    {
                        throw new Exception("Config file " + xmlFile + " has duplicate entry: " + colDef.Type);
                    }
                    // Example: type "ToothPartType.Gums" loaded with postfix "_B" is stored as
                    // "ToothPartType.Gums_B", so a file loaded with another postfix does not
                    // collide, while a repeat load with the same postfix overwrites.
                    m_ColorDefinitions[colDef.Type + keywordPostfix] = colDef;
                    // Parsed colors and clamped values go into separate tables under the same key
                    // as the stored definition.
                    SetPartTypeColorAndOpacityAndShine(colDef.Type + keywordPostfix, colDef.TypeColor, colDef.TypeSelectedColor, colDef.TypeFreeformColor, colDef.Opacity, colDef.Shine);
                }
            }
        }

        /// <summary>
        /// Set ToothPartType color, opacity and shine.
        /// Shine is clamped into range [0,1]
        /// </summary>
        private void SetPartTypeColorAndOpacityAndShine(string type, Color color, Color selectedColor, Color freeformColor, float opacity, float shine)
        {
            m_TypeColors[type] = color;
            m_SelectedColors[type] = selectedColor;
            m_FreeformColors[type] = freeformColor;
            // Shine defaults to NaN in ColorDefinition, so an entry that gave no shine leaves any
            // earlier shine for this key untouched. Example: 1.4 is stored as 1 and -0.2 as 0.
            if (!float.IsNaN(shine)) 
            {
                if (shine > 1)
                {
                    shine = 1;
                }
                if (shine < 0)
                {
                    shine = 0;
                }
                m_TypeShine[type] = shine;
            }
            // Opacity is written on every call, unlike shine; example: 1.5 becomes 1 and -0.3
            // becomes 0.
            if (opacity > 1) opacity = 1;
            if (opacity < 0) opacity = 0;
            m_TypeOpacities[type] = opacity;
        }

        /// <summary>
        /// Unknown keys yield white.
        /// </summary>
        public Color GetColor(string typeStringInConfigFile)
        {
            return GetColor(typeStringInConfigFile, Color.White);
        }

        public Color GetColor(string typeStringInConfigFile, Color defaultColor)
        {
            if (m_TypeColors.ContainsKey(typeStringInConfigFile))
                return m_TypeColors[typeStringInConfigFile];

            return defaultColor;
        }

        /// <summary>
        /// Unknown keys fall back to the application's configured default freeform color, parsed
        /// from its HTML form on each call.
        /// </summary>
        public Color GetColorFreeform(string typeStringInConfigFile)
        {
            return GetColorFreeform(typeStringInConfigFile, ColorTranslator.FromHtml(ConfigBase.ApplicationSettings.DefaultFreeformColor));
        }

        /// <summary>
        /// Looks only in the freeform table, so base colors set through SetColor are not consulted
        /// here.
        /// </summary>
        public Color GetColorFreeform(string typeStringInConfigFile, Color defaultColor)
        {
            if (m_FreeformColors != null && m_FreeformColors.ContainsKey(typeStringInConfigFile))
                return m_FreeformColors[typeStringInConfigFile];

            return defaultColor;
        }

        /// <summary>
        /// Missing keys become white through GetColor.
        /// </summary>
        public System.Windows.Media.Color GetColorWPF(string typeStringInConfigFile)
        {
            return GetWindowsMediaColor(typeStringInConfigFile);
        }

        public static System.Windows.Media.Color GetColorWPF(System.Drawing.Color col)
        {
            return ColorProvider.GetWindowsMediaColor(col);
        }

        /// <summary>
        /// Copies alpha, red, green and blue one to one, the reverse of
        /// GetWindowsMediaColor(Color).
        /// </summary>
        public static Color GetColorSystemDrawing(System.Windows.Media.Color col)
        {
            return Color.FromArgb(col.A, col.R, col.G, col.B);
        }

        /// <summary>
        /// Missing keys fall back to the default freeform color through GetColorFreeform.
        /// </summary>
        public System.Windows.Media.Color GetColorFreeformWPF(string typeStringInConfigFile)
        {
            return GetWindowsMediaColorFreeform(typeStringInConfigFile);
        }

        /// <param name="typeStringInConfigFile"></param>
        /// <returns>true if color is successfully written to c.</returns>
        public bool TryGetColor(string typeStringInConfigFile, ref System.Windows.Media.Color c)
        {
            // Leaves c unchanged and returns false when the base color table has no entry;
            // freeform colors are not considered.
            if (!ColorAvailable(typeStringInConfigFile))
            {
                return false;
            }
            c = GetColorWPF(typeStringInConfigFile);
            return true;
        }

        /// <param name="typeStringInConfigFile"></param>
        /// <returns>true if color is successfully written to c.</returns>
        public bool TryGetColor(string typeStringInConfigFile, ref System.Drawing.Color c)
        {
            if (!ColorAvailable(typeStringInConfigFile))
            {
                return false;
            }
            c = GetColor(typeStringInConfigFile);
            return true;
        }

        /// <summary>
        /// Returns true if a color for the given key is available.
        /// </summary>
        /// <param name="typeStringInConfigFile"></param>
        public bool ColorAvailable(string typeStringInConfigFile)
        {
            // Only the base color table is checked, so keys added through SetColor count as
            // available even without a loaded definition.
            if (!m_TypeColors.ContainsKey(typeStringInConfigFile))
            {
                return false;
            }
            return true;
        }

        public System.Windows.Media.Color GetWindowsMediaColor(string typeStringInConfigFile)
        {
            Color c = GetColor(typeStringInConfigFile);
            return GetWindowsMediaColor(c);
        }

        public static System.Windows.Media.Color GetWindowsMediaColor(Color c)
        {
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        public System.Windows.Media.Color GetWindowsMediaColorFreeform(string typeStringInConfigFile)
        {
            Color c = GetColorFreeform(typeStringInConfigFile);
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Converts to System.Drawing and stores through SetColor, so only the base color changes;
        /// the selected, freeform, opacity and shine tables and the stored definition keep their
        /// loaded values.
        /// </summary>
        public void SetWindowsMediaColor(string key, System.Windows.Media.Color color)
        {
            SetColor(key, Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        public void SetColor(string key, Color color)
        {
            m_TypeColors[key] = color;
        }

        /// <param name="key"> The value from the first column in the config, e.g. "ToothPartType.Gums" or "StructureType.ActionCuttingDisk"</param>
        /// <returns></returns>
        public ColorDefinition GetColorDefinition(string key)
        {
            // Keys include any postfix given at load; a missing key returns null instead of
            // throwing.
            if (!m_ColorDefinitions.ContainsKey(key))
                return null;
            else
                return m_ColorDefinitions[key];
        }

        /// <param name="prefix">Prefix to search for. Example: "StructureType."</param>
        /// <returns>All color definitions starting with this prefix.</returns>
        public List<ColorDefinition> GetAllColorDefinitionsWithPrefix(string prefix)
        {
            // Matches against the full stored key, postfix included, and returns the matches in
            // the dictionary's enumeration order as a new list.
            return m_ColorDefinitions.Where(x => x.Key.StartsWith(prefix)).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Every table is keyed by type name plus load postfix; m_TypeColors is the only one
        /// written outside Load.
        /// </summary>
        protected Dictionary<string, Color> m_TypeColors = new Dictionary<string, Color>();
        protected Dictionary<string, Color> m_SelectedColors = new Dictionary<string, Color>();
        protected Dictionary<string, Color> m_FreeformColors = new Dictionary<string, Color>();
        protected Dictionary<string, float> m_TypeOpacities = new Dictionary<string, float>();
        protected Dictionary<string, float> m_TypeShine = new Dictionary<string, float>();
        protected Dictionary<string, ColorDefinition> m_ColorDefinitions = new Dictionary<string, ColorDefinition>();
    }

    /// <summary>
    /// One XML entry. The serializer creates it with the parameterless constructor before filling
    /// in the elements present, so fields left out of the XML keep the initializer and constructor
    /// values.
    /// </summary>
    [Serializable()]
    public class ColorDefinition
    {
        public string Type;
        public string Color;
        public string ColorSpecular;
        public string ColorAmbient;
        public string ColorSceneAmbient;
        public string SelectedColor;
        public string FreeformColor;
        /// <summary>
        /// NaN marks shine as not given, which Load checks before storing a shine.
        /// </summary>
        public float Shine = float.NaN;
        public float Opacity;
        public float LightingOverrideDiffuse = 1.0f;
        public float LightingOverrideSpecular = 1.0f;
        public float LightingOverrideAmbient = 1.0f;
        public float LightingOverrideShine = 1.0f;
        public string LightingOverrideColorDiffuse;
        public string LightingOverrideColorSpecular;
        public string LightingOverrideColorAmbient;
        public int LigthingOverrideMode;
        public string TextureLightingOverrideSettingsBaseType; // this type is used to get the parameters that are set up for textures
        public bool? TextureWhiteMode;

        public ColorDefinition()
        {
            Type = "ToothPartType.Undefined";
            Color = "#FFFFFF";
            // The default selected and freeform colors are read from the application settings each
            // time a definition is constructed, so they reflect the settings current at load time.
            SelectedColor = ConfigBase.ApplicationSettings.DefaultSelectedColor;
            FreeformColor = ConfigBase.ApplicationSettings.DefaultFreeformColor;
            Opacity = 1.0f;
        }



        /// <summary>
        /// Each of these properties parses its string on every access rather than caching the
        /// result.
        /// </summary>
        public Color TypeColor { get { return System.Drawing.ColorTranslator.FromHtml(Color); } }

        public Color TypeColorSpecular { get { return System.Drawing.ColorTranslator.FromHtml(ColorSpecular); } }
        public Color TypeColorAmbient { get { return System.Drawing.ColorTranslator.FromHtml(ColorAmbient); } }
        public Color TypeSelectedColor { get { return System.Drawing.ColorTranslator.FromHtml(SelectedColor); } }
        public Color TypeFreeformColor { get { return System.Drawing.ColorTranslator.FromHtml(FreeformColor); } }


    }

    /// <summary>
    /// Concrete list type used as the serializer's root type in Load.
    /// </summary>
    [Serializable()]
    [GenerateXmlSerializerInclude]
    public class ColorDefinitionList : List<ColorDefinition> { }
}
