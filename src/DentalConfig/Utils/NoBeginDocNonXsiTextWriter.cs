/*
 * Writes XML like XmlTextWriter but leaves out the XML declaration, and drops xmlns declarations
 * for the listed prefixes and type attributes from the schema-instance namespace or with those
 * prefixes. An attribute is dropped by setting _skip in WriteStartAttribute, ignoring WriteString
 * while it is set and clearing it in the matching WriteEndAttribute, so it depends on those calls
 * arriving in that order.
 */
using System.Xml;

namespace DentalConfig.Utils
{
    /// <summary>
    ///     Summary description for NoBeginDocNonXsiTextWriter.
    /// </summary>
    public class NoBeginDocNonXsiTextWriter : XmlTextWriter
    {
        /// <summary>
        /// True between the start and end of an attribute that is being dropped.
        /// </summary>
        private bool _skip;

        public NoBeginDocNonXsiTextWriter(System.IO.TextWriter w) : base(w)
        {}


        public NoBeginDocNonXsiTextWriter(System.IO.Stream w, System.Text.Encoding encoding)
            : base(w, encoding)
        {}

        public NoBeginDocNonXsiTextWriter(string filename, System.Text.Encoding encoding)
            : base(filename, encoding)
        {}

        public override void WriteStartAttribute(
            string prefix,
            string localName,
            string ns)
        {
            if (prefix == "xmlns" &&
                (localName == "xsd" ||
                 localName == "xsi" ||
                 localName == "d3p1" ||
                 localName == "d2p1"))
            {
                // The namespace declaration is dropped and its URI text is swallowed by
                // WriteString.
                _skip = true;
            }
            else if (
                (prefix == "d3p1" || prefix == "d2p1") &&
                localName == "type")
            {
                _skip = true;
            }
            else if (
                prefix == null && ((localName == "type" && ns == "http://www.w3.org/2001/XMLSchema-instance") || localName == "d3p1" || localName == "d2p1"))
            {
                _skip = true;
            }

            else
            {
                base.WriteStartAttribute(prefix, localName, ns);
            }
        }

        public override void WriteString(string text)
        {
            if (_skip)
            {
                return;
            }
            base.WriteString(text);
        }

        public override void WriteEndAttribute()
        {
            if (_skip)
            {
                // Only the flag is reset; base.WriteEndAttribute is not called, since the base
                // writer never saw the attribute start.
                _skip = false;
            }
            else
            {
                base.WriteEndAttribute();
            }
        }

        /// <summary>
        /// These overrides are empty, so no XML declaration is written and the base end-document
        /// step does not run.
        /// </summary>
        public override void WriteStartDocument()
        {
        }

        public override void WriteStartDocument(bool standalone)
        {
        }

        public override void WriteEndDocument()
        {
        }
    }
}
