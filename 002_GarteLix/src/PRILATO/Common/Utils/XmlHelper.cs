using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Reading typed attribute values, and writing XML as indented text.
    /// </summary>
    static class XmlHelper
    {
        /// <summary>
        /// Prefix written for elements that carry the pseudo-prefix "xmlns" (the mapping
        /// namespace), since XML reserves that prefix.
        /// </summary>
        private const string ReservedPrefixReplacement = "map";

        /// <summary>The attribute's text, or null when it is absent.</summary>
        public static string GetAttributeValue(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>The attribute as an int; null when absent or not a whole number.</summary>
        public static int? GetAttributeInt(XElement element, string name)
        {
            int value;
            string text = GetAttributeValue(element, name);
            if (text != null && int.TryParse(text.Trim(), out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// The attribute as a boolean ("true"/"True"/"1" and "false"/"False"/"0");
        /// defaultValue when absent or unreadable.
        /// </summary>
        public static bool GetAttributeBoolean(XElement element, string name, bool defaultValue)
        {
            string text = GetAttributeValue(element, name);
            if (text == null)
            {
                return defaultValue;
            }
            text = text.Trim();
            bool value;
            if (bool.TryParse(text, out value))
            {
                return value;
            }
            if (text == "1")
            {
                return true;
            }
            if (text == "0")
            {
                return false;
            }
            return defaultValue;
        }

        /// <summary>The attribute as an enum member, case ignored; default(T) when absent or unknown.</summary>
        public static T GetAttributeEnum<T>(XElement element, string name) where T : struct
        {
            T? value = GetAttributeNullableEnum<T>(element, name);
            return value.HasValue ? value.Value : default(T);
        }

        /// <summary>The attribute as an enum member, case ignored; null when absent or unknown.</summary>
        public static T? GetAttributeNullableEnum<T>(XElement element, string name) where T : struct
        {
            string text = GetAttributeValue(element, name);
            T value;
            if (!string.IsNullOrEmpty(text) && Enum.TryParse(text.Trim(), true, out value) && Enum.IsDefined(typeof(T), value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// The attribute "prefix:name" as a qualified name. The prefix is looked up in
        /// namespaceManager, then in the element's own declarations; null when the attribute is
        /// absent.
        /// </summary>
        public static XmlQualifiedName GetAttributeQName(XElement element, string name, XmlNamespaceManager namespaceManager)
        {
            string text = GetAttributeValue(element, name);
            if (text == null)
            {
                return null;
            }
            text = text.Trim();
            int colon = text.IndexOf(':');
            string prefix = colon < 0 ? string.Empty : text.Substring(0, colon);
            string localName = colon < 0 ? text : text.Substring(colon + 1);
            string ns = null;
            if (prefix.Length > 0)
            {
                if (namespaceManager != null)
                {
                    ns = namespaceManager.LookupNamespace(prefix);
                }
                if (ns == null)
                {
                    XNamespace declared = element.GetNamespaceOfPrefix(prefix);
                    ns = declared == null ? null : declared.NamespaceName;
                }
            }
            return new XmlQualifiedName(localName, ns ?? string.Empty);
        }

        /// <summary>
        /// The node as indented UTF-8 XML text (with the declaration when the node is a document
        /// that has one).
        /// </summary>
        public static string ToFormatedString(XmlNode node)
        {
            StringBuilder text = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = !(node is XmlDocument && ((XmlDocument)node).FirstChild is XmlDeclaration),
                ConformanceLevel = node is XmlDocument ? ConformanceLevel.Document : ConformanceLevel.Fragment,
            };
            using (XmlWriter writer = XmlWriter.Create(new Utf8StringWriter(text), settings))
            {
                if (node is XmlDocument)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (!(child is XmlDeclaration))
                        {
                            Write(writer, child);
                        }
                    }
                }
                else
                {
                    Write(writer, node);
                }
            }
            return text.ToString();
        }

        private static void Write(XmlWriter writer, XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                node.WriteTo(writer);
                return;
            }
            string prefix = element.Prefix == "xmlns" ? ReservedPrefixReplacement : element.Prefix;
            writer.WriteStartElement(prefix, element.LocalName, element.NamespaceURI);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                {
                    if (attribute.Prefix == "xmlns" && attribute.LocalName != "xmlns")
                    {
                        if (attribute.LocalName != ReservedPrefixReplacement || attribute.Value == element.NamespaceURI)
                        {
                            writer.WriteAttributeString("xmlns", attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                        }
                    }
                    else if (attribute.Prefix.Length == 0 && !(prefix.Length == 0 && element.NamespaceURI != attribute.Value))
                    {
                        writer.WriteAttributeString("xmlns", attribute.Value);
                    }
                    continue;
                }
                writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
            }
            foreach (XmlNode child in element.ChildNodes)
            {
                Write(writer, child);
            }
            writer.WriteEndElement();
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter(StringBuilder builder)
                : base(builder)
            {
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
