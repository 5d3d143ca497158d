/*
 * Reads and writes objects as XML with XmlSerializer, turning file I/O and parse failures into
 * OpResult values instead of exceptions, and also produces a compact UTF-8 string with no header.
 * XmlSynonymSerializer extends XmlSerializer by handling its UnknownElement and UnknownAttribute
 * events. For a name the base serializer could not map, the handlers look up a public property or
 * field by exact name, then by SynonymsAttribute names, skipping XmlIgnore members, and assign the
 * value. Attribute text is converted with Convert.ChangeType. Element XML is re-parsed by a cached
 * nested synonym serializer, so synonyms also work inside nested objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace DentalConfig.Utils
{
    public class XmlHelper
    {
        /// <summary>Десериализация из файла xml</summary>
        public static OpResult<T> DeserializeFromXml<T>(string xmlFile)
        {
            // The serializer is built outside the try block, so an exception from constructing it
            // propagates to the caller instead of becoming an error result.
            XmlSerializer serializer = 
                new XmlSerializer(typeof(T));
            T obj = default(T);
            
            try {
                // FileShare.Read lets other readers open the file at the same time; a missing file
                // and malformed XML both land in the catch below.
                using (FileStream fs = new FileStream(
                    xmlFile, FileMode.Open, 
                    FileAccess.Read, FileShare.Read))
                {
                    obj = (T) serializer.Deserialize(fs);
                }
            } catch(Exception e) {
                return OpResult.FromError<T>(e);
            }
            
            return OpResult.FromSuccess(obj);
        }

        // Сериализация объекта в xml-файл
        public static OpResult SerializeToXml(string xmlFile, object o) {
            // A null object throws rather than returning an error result, because o.GetType() is
            // needed to build the serializer.
            if (o == null) {
                throw new ArgumentNullException();
            }

            // The runtime type is used, so members of a derived class are written too.
            XmlSerializer serializer = 
                new XmlSerializer(o.GetType());

            try {
                // FileMode.Create truncates an existing file or creates a new one.
                using (FileStream fs = new FileStream(
                    xmlFile, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(fs, o);
                }

            } catch (Exception e) {
                return OpResult.FromError(e);
            }

            return OpResult.FromSuccess();
        }
                
        /// <summary>
        /// Produces XML with no declaration, no indentation and no xsi/xsd namespace attributes;
        /// for example, a class Foo with property A = 1 gives
        /// "&lt;Foo&gt;&lt;A&gt;1&lt;/A&gt;&lt;/Foo&gt;".
        /// </summary>
        public static string SerializeToPlainXmlStringWithoutAnyHeader(object o) 
        {
            if (o == null) {
                throw new ArgumentNullException();
            }

            try {                
                // UTF8Encoding(false) writes no byte-order mark, so the decoded string does not
                // start with U+FEFF.
                XmlWriterSettings settings = new XmlWriterSettings {
                    Indent = false, OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false),
                };

                var ms = new MemoryStream();
                using (XmlWriter xw = XmlWriter.Create(ms, settings)) {

                    // A namespace set holding only the empty qualified name stops the serializer
                    // from adding its default xsi/xsd declarations to the root.
                    var ns = new XmlSerializerNamespaces(new[] {
                        XmlQualifiedName.Empty
                    });

                    XmlSerializer xs = new XmlSerializer( 
                        o.GetType(), ""
                    );
                    
                    xs.Serialize(xw, o, ns);
                }
                
                // The stream is read after the using block has disposed the writer, so all
                // buffered output has been flushed into it.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch 
            {
                throw;                        
            }
        }
    }


    /// <summary>
    /// XML serializer extension maps synonyms to  public fields and properties via custom attributes.
    /// Custom 'name' attribute maps element named 'name' to this field or property.
    /// </summary>
    public class XmlSynonymSerializer : XmlSerializer
    {
        /// <summary>
        /// Custom attribute to contain synonyms for this field or property.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
        public class SynonymsAttribute : Attribute
        {
            /// <summary>
            /// Duplicate names passed to the constructor collapse into one entry, and lookups use
            /// the default case-sensitive string comparison.
            /// </summary>
            public readonly System.Collections.Generic.ISet<string> Names;

            /// <summary>
            /// Custom attribute holds possible names for this field or property. 
            /// </summary>
            /// <param name="names">Attribute 'name' values.</param>
            public SynonymsAttribute(params string[] names)
            {
                Names = new System.Collections.Generic.HashSet<string>(names);
            }

            /// <summary>
            /// Returns a field or property with the specified usage 'name'.
            /// </summary>
            /// <param name="obj">Object item</param>
            /// <param name="name">Serialized element or attribute 'name'.</param>
            /// <returns>A MemberInfo corresponding to field or propery with name, otherwise null.</returns>
            public static System.Reflection.MemberInfo GetMember(object obj, string name)
            {
                // Lookup order is an exact public instance property, then an exact public instance
                // field, then a synonym scan; the first match wins.
                var objType = obj.GetType();
                var field = objType.GetProperty(
                    name, System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public) as System.Reflection.MemberInfo;

                if (field == null) {
                    field = objType.GetField(name, 
                        System.Reflection.BindingFlags.Instance | 
                        System.Reflection.BindingFlags.Public
                    );
                }

                if (field == null) {
                   // GetProperties and GetFields without flags return public members, properties
                   // first; Union drops duplicates, and the first member whose SynonymsAttribute
                   // contains the name is chosen.
                   foreach(var mi in objType.GetProperties().Cast<System
                       .Reflection.MemberInfo>().Union(
                       objType.GetFields())) 
                   {
                       var attributes = mi.GetCustomAttributes<SynonymsAttribute>(true);

                       if (attributes.Any(attr => attr.Names.Contains(name))) {
                           field = mi;
                           break;
                       }
                   }
                }

                // An XmlIgnore member yields null even when found by exact name, so both handlers
                // leave it untouched.
                return IsAnnotatedWithXmlIgnore(field) ? null : field;
            }
        }

        /// <summary>
        /// Keyed by member type and element name, because each nested serializer's root name must
        /// equal the unknown element's name; the cache is shared by all instances and threads.
        /// </summary>
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Tuple<Type, string>, XmlSynonymSerializer> nestedSerializers =
            new System.Collections.Concurrent.ConcurrentDictionary<Tuple<Type, string>, XmlSynonymSerializer>();

        /// <summary>
        /// Returns false for a null member, so a failed lookup passes through as null.
        /// </summary>
        static bool IsAnnotatedWithXmlIgnore(System.Reflection.MemberInfo mi) =>
            mi != null && mi.GetCustomAttribute<System.Xml.Serialization.XmlIgnoreAttribute>() != null;


        /// <summary>
        /// Both constructors subscribe the same handlers, so the nested serializers built from the
        /// cache resolve synonyms too.
        /// </summary>
        public XmlSynonymSerializer(Type type) : base(type) 
        {
            UnknownElement += SynonymHandlerElement;
            UnknownAttribute += SynonymHandlerAttribute;
        }

        public XmlSynonymSerializer(Type type, XmlRootAttribute root) : base(type, root)
        {            
            UnknownElement += SynonymHandlerElement;
            UnknownAttribute += SynonymHandlerAttribute;
        }

        /// <summary>
        /// Example: for colour="red" and a string property Color marked [Synonyms("colour")], Color
        /// is set to Convert.ChangeType("red", typeof(string)).
        /// </summary>
        void SynonymHandlerAttribute(object sender, XmlAttributeEventArgs e)
        {
            if (e.ObjectBeingDeserialized == null) {
                return;
            }

            var member = SynonymsAttribute.GetMember(e.ObjectBeingDeserialized, e.Attr.Name);

            Type type;
            // A null member, which covers no match and an ignored member, ends the handler with
            // nothing assigned.
            if (member != null && member is System.Reflection.FieldInfo) {
                type = ((System.Reflection.FieldInfo)member).FieldType;
            } else if (member != null && member is System.Reflection.PropertyInfo) {
                type = ((System.Reflection.PropertyInfo) member).PropertyType;
            } else {
                return;
            }

            if (member != null) {
                try {
                    // Any conversion or assignment failure, such as "abc" for an int field, is
                    // swallowed by the empty catch and the member keeps its previous value.
                    object attributeValue = e.Attr.InnerText;

                    if (member is System.Reflection.FieldInfo) {
                        var field = (System.Reflection.FieldInfo) member;
                        field.SetValue(e.ObjectBeingDeserialized,
                            Convert.ChangeType(attributeValue, field.FieldType)
                        );
                    }
                    else if (member is System.Reflection.PropertyInfo) {
                        var prop = (System.Reflection.PropertyInfo) member;
                        prop.SetValue(e.ObjectBeingDeserialized,
                            Convert.ChangeType(attributeValue, prop.PropertyType)
                        );
                    }
                } catch {}
            }
        }

        /// <summary>
        /// Handles an element the base serializer could not map, deserializing it as the matched
        /// member's type and assigning the result.
        /// </summary>
        protected void SynonymHandlerElement(object sender, XmlElementEventArgs e)
        {
            if (e.ObjectBeingDeserialized == null) {
                return;
            }
            
            var member = SynonymsAttribute.GetMember(e.ObjectBeingDeserialized, e.Element.Name);

            Type type;
            if (member != null && member is System.Reflection.FieldInfo) {
                type = ((System.Reflection.FieldInfo)member).FieldType;
            }
            else if (member != null && member is System.Reflection.PropertyInfo) {
                type = ((System.Reflection.PropertyInfo)member).PropertyType;
            }
            else {
                return;
            }

            if (member != null) {
                try {
                // ConcurrentDictionary.GetOrAdd may run the factory more than once under
                // contention, but only one serializer is stored and reused.
                var nestedType = nestedSerializers.GetOrAdd(Tuple.Create(type, e.Element.Name),
                    k => new XmlSynonymSerializer(k.Item1, new XmlRootAttribute(k.Item2)));
                	
                    object memberValue;
                    // OuterXml includes the element's own tag, which matches the nested
                    // serializer's root name. Example: <Addr>…</Addr> for a member of type Address
                    // is read with root "Addr".
                    using (var stringReader = new StringReader(e.Element.OuterXml)) {
                        memberValue = nestedType.Deserialize(stringReader);                        
                    }

                    // The deserialized value replaces whatever the member held; if nested
                    // deserialization throws, the catch leaves the member unchanged.
                    if (member is System.Reflection.FieldInfo) {
                        ((System.Reflection.FieldInfo)member).SetValue(
                            e.ObjectBeingDeserialized, memberValue);
                    } else if (member is System.Reflection.PropertyInfo) {
                        ((System.Reflection.PropertyInfo)member).SetValue(
                            e.ObjectBeingDeserialized, memberValue); 
                    }
                } catch {}
            }
         }
    }
}
