/*
 * Stores any text in a Word custom XML part under a given namespace. It encodes the UTF-8 bytes as
 * Base64 inside a single root element, and loading reverses this. Loading works either from an
 * open document through COM or straight from the file with the Open XML SDK, without Word.
 * SaveToDoc first deletes every part in the namespace, so each namespace holds one part.
 */
using PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace PRILATO.Common.WordAddin
{
    class CustomXmlHelper
    {
        /// <summary>
        /// 将xml保存到word文档的CustomXML中
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xmlns"></param>
        /// <param name="xmlContent"></param>
        public static void SaveToDoc(Document wordDoc, string xmlns, string xmlContent)
        {
            using (var parts = wordDoc.CustomXMLParts)
            {
                foreach (var part in parts.SelectByNamespace(xmlns))
                {
                    part.Delete();
                }
                // For example, "<a/>" becomes <XmlContent:Root
                // xmlns:XmlContent="ns">PGEvPg==</XmlContent:Root>.
                parts.Add(EncodeXmlContent(xmlns, xmlContent));
            }
        }

        public static string LoadFromDoc(Document wordDoc, string xmlns)
        {
            using (var parts = wordDoc.CustomXMLParts)
            {
                foreach (var part in parts.SelectByNamespace(xmlns))
                {
                    try
                    {
                        // A part that fails to decode is skipped, and the next matching part is
                        // tried. The first part that decodes is returned, or null if none does.
                        return DecodeXmlContent(part.XML);
                    }
                    catch { }
                }

                return null;
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while Word still has it open. Any error is
        /// logged and leaves xml null, which DecodeXmlContent passes back unchanged.
        /// </summary>
        public static string LoadFromDoc(string wordDocPath, string xmlns, bool encoded=true)
        {
            string xml = null;
            using (var fs = new System.IO.FileStream(wordDocPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                try
                {
                    var xmlParts = WordprocessingDocument.Open(fs, false).MainDocumentPart.CustomXmlParts.ToList();

                    foreach (var item in xmlParts)
                    {
                        foreach (var schemaRef in item.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (schemaRef.HasAttributes)
                            {
                                foreach (var attr in schemaRef.GetAttributes())
                                {
                                    // Parts are matched on a schema reference whose uri equals
                                    // xmlns. The break leaves only the attribute loop, so if
                                    // several parts match, the last one read is returned.
                                    if (attr.LocalName == "uri" && attr.Value == xmlns)
                                    {
                                        // The reader takes the encoding from a byte order mark if
                                        // there is one, and otherwise uses UTF-8.
                                        xml = (new System.IO.StreamReader(item.GetStream(), true)).ReadToEnd();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    LogHelper.LogErrMsg(ee);
                }
                
            }
            if (encoded)
            {
             return DecodeXmlContent(xml);
            }
            return xml;
        }

        private static string EncodeXmlContent(string xmlns, string xmlContent)
        {
            var sContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlContent));
            var doc = new XmlDocument();
            var eleStr = doc.CreateElement("XmlContent", "Root", xmlns);
            eleStr.InnerText = sContent;
            doc.AppendChild(eleStr);

            return doc.InnerXml;
        }

        private static string DecodeXmlContent(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            var xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities in the stored XML are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            // Only the root element's text is decoded, which matches the single text node that
            // EncodeXmlContent writes.
            var buffer = Convert.FromBase64String(xmlDoc.DocumentElement.InnerText);
            return Encoding.UTF8.GetString(buffer);
        }
    }
}
