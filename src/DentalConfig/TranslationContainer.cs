/*
 * Root object that XmlSerializer maps to the translation XML: three header attributes, the
 * translations, and the names of included files.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DentalConfig
{
    [welnodor.GenerateXmlSerializerInclude]
    public class TranslationContainer
    {
        #region Public fields

        [XmlAttribute]
        public string Version;

        [XmlAttribute]
        public string BuildSystemString;

        [XmlAttribute]
        public string EngineBuild; 

        public List<Translation> Translations = new List<Translation>();

        /// <summary>
        /// Each name is written as its own IncludeFile element.
        /// </summary>
        [XmlArrayItem("IncludeFile")]
        public List<string> IncludeFiles = new List<string>();
        
        #endregion
    }
}
