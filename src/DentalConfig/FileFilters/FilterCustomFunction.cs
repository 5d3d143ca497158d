/*
 * Holds one custom function entry read from XML attributes: its identifier and whether it is
 * required.
 */
namespace DentalConfig.FileFilters
{
    [System.Diagnostics.DebuggerDisplay("FilterCustomFunction Id={Id}")]
    public class FilterCustomFunction
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttribute("Required")]
        public bool IsRequired { get; set; }
    }
}
