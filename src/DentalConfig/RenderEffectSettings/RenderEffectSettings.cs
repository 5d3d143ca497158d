using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using welnodor;

namespace DentalConfig.RenderEffectSettings
{
    /// <summary>
    /// Parser for rendereffect directives specified on Scanning Engine configuration.
    /// rendereffect parameters allow customize the apperance of mesh arbirarily determined by the effect.
    /// Since rendereffects may accept any number and type (extracted from currently accepted shader language types) of parameters a generic data structure needed to represent it.
    /// All entries from a rendereffect should be settled in the dedicated array of its domain. At the moment color, double, int, text, vec3, vec4 (RGBA), color list and double list are valid type values. 
    /// </summary>
    [Serializable, GenerateXmlSerializerInclude]
    public class RenderEffectSettings
    {
        /// <summary>
        /// To report its name to gui.
        /// </summary>
        [XmlIgnore]
        public string InternalFileName;

        [XmlAttribute]
        public string RenderEffectName { get; set; }
         //We need explicit list element names for readers reliying on other XML serializers than .net such as gxml2c (scanning engine templarized types).
        
        [XmlElement("ColorParameter")]
        public List<ColorParameter> ColorParameters { get; set; }
        [XmlElement("DoubleParameter")]
        public List<DoubleParameter> DoubleParameters { get; set; }
        [XmlElement("IntParameter")]
        public List<IntParameter> IntParameters { get; set; }
        [XmlElement("TextParameter")]
        public List<TextParameter> TextParameters { get; set; }
        [XmlElement("Vec3Parameter")]
        public List<Vec3Parameter> Vec3Parameters { get; set; }
        [XmlElement("Vec4Parameter")]
        public List<Vec4Parameter> Vec4Parameters { get; set; }
        [XmlElement("ColorListParameter")]
        public List<ColorListParameter> ColorListParameters { get; set; }
        [XmlElement("DoubleListParameter")]
        public List<DoubleListParameter> DoubleListParameters { get; set; }

        /// <summary>
        /// To reference an external rendereffect file that will populate this
        /// rendereffect (if not populated yet) and over-ride with the data in
        /// this file.
        /// </summary>
        [XmlAttribute]
        public string IncludeFile { get; set; }

        public RenderEffectSettings()
        {
            ColorParameters = new List<ColorParameter>();
            DoubleParameters = new List<DoubleParameter>();
            IntParameters = new List<IntParameter>();
            TextParameters = new List<TextParameter>();
            Vec3Parameters = new List<Vec3Parameter>();
            Vec4Parameters = new List<Vec4Parameter>();
            ColorListParameters = new List<ColorListParameter>();
            DoubleListParameters = new List<DoubleListParameter>();
        }

        public RenderEffectSettings(string renderEffectName) :
            this()
        {
            RenderEffectName = renderEffectName;
        }

        public static RenderEffectSettings Load(string fileName)
        {
            RenderEffectSettings settings = null;

            try
            {
                if (fileName == null ||
                    fileName == "" ||
                    !File.Exists(fileName))
                {
                    return null;
                }

                XmlSerializer s = ConfigBase.GetXmlSerializer(typeof(RenderEffectSettings));

                using (var filestream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        settings = s.Deserialize(filestream) as RenderEffectSettings;
                        settings.InternalFileName = fileName;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            if (settings != null &&
                !String.IsNullOrEmpty(settings.IncludeFile))
            {
                // Get the included file as well.

                string fileDirPath = Path.GetDirectoryName(Path.GetFullPath(fileName));
                string includePath = Path.Combine(fileDirPath, settings.IncludeFile);

                // If the file does not exist, throw an exception
                // (default rendereffect files in the installation folder
                // should be consistent otherwise an error has been injected
                // and needs to be removed before Release)
                if (!File.Exists(includePath))
                {
                    throw new Exception("Missing render effect include file: " + includePath);
                }

                RenderEffectSettings includeSettings = Load(includePath);
                if (includeSettings == null)
                {
                    throw new Exception("Failed to load included rendereffect file: " + includePath);
                }

                // Override the included settings with "self"
                includeSettings.OverrideSettingsFrom(settings, null, false);
                settings = includeSettings;
                settings.InternalFileName = fileName;
            }

            return settings;
        }

        /// <summary>
        /// Save internal settings of this RenderEffectSettings object to file.
        /// </summary>
        public static void Save(RenderEffectSettings settings, string fileName)
        {
            XmlSerializer s = ConfigBase.GetXmlSerializer(typeof(RenderEffectSettings));
            using (var filestream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
                s.Serialize(filestream, settings);
            }
        }

        private static void OverrideSettingsFromOnList<T>(List<T> parameterListTarget, List<T> parameterListSource,
                                                          bool onlyExistingSettings,
                                                          HashSet<string> onlyOverwriteTheseSettingsOrNull = null)
            where T : AGenericParameterBase
        {
            if (parameterListSource == null)
                throw new NullReferenceException("parameterListSource");
            if (parameterListTarget == null)
                throw new NullReferenceException("parameterListTarget");

            foreach (var parameterSource in parameterListSource)
            {
                if (onlyOverwriteTheseSettingsOrNull == null || onlyOverwriteTheseSettingsOrNull.Contains(parameterSource.ShortName))
                {
                    bool settingFound = false;

                    // check if target already contains this parameter
                    foreach (var parameterTarget in parameterListTarget)
                    {
                        if (parameterTarget.ShortName == parameterSource.ShortName)
                        {
                            parameterTarget.SetValueFrom(parameterSource);
                            settingFound = true;
                            break;
                        }
                    }

                    // if not, create a new entry
                    if (!settingFound &&
                        !onlyExistingSettings)
                    {
                        parameterListTarget.Add(parameterSource.Clone() as T);
                    }
                }
            }
        }


        /// <summary>
        /// Copies all settings to from source to this.
        /// </summary>
        /// <param name="se">Source rendereffect</param>
        /// <param name="overwriteRenderEffectName">true: copy render effect name properly. false: don't copy render effect name, even if present. null: copy render effect name if source is not empty.</param>
        /// <param name="onlyExistingSettings">if true, only apply settings which are already registered in this fx.</param>
        /// <param name="onlyOverwriteTheseSettingsOrNull">only overwrite settings specified here. if null, overwrite everything. </param>
        public void OverrideSettingsFrom(RenderEffectSettings se,
                                         bool? overwriteRenderEffectName,
                                         bool onlyExistingSettings,
                                         HashSet<string> onlyOverwriteTheseSettingsOrNull = null)
        {
            if (se == null || object.ReferenceEquals(this, se))
                return;

            if (overwriteRenderEffectName ?? !String.IsNullOrEmpty(se.RenderEffectName))
                RenderEffectName = se.RenderEffectName;

            OverrideSettingsFromOnList(ColorParameters, se.ColorParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(DoubleParameters, se.DoubleParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(IntParameters, se.IntParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(TextParameters, se.TextParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(Vec3Parameters, se.Vec3Parameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(Vec4Parameters, se.Vec4Parameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(ColorListParameters, se.ColorListParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList(DoubleListParameters, se.DoubleListParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
        }

        /// <summary>
        /// Takes all specified render effect parameters visible to the user and strips out the ones that are only used by DLs internally.
        /// </summary>
        public void RemoveInternalParameters()
        {
            IntParameters = IntParameters.Where(x => (x.ShortName != "forceRefresh") && 
                (x.ShortName != "highlight")).ToList();
        }
    }
}
