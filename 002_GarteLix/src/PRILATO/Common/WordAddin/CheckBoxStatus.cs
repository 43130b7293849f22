/*
 * Keeps the checked state and group of each checkbox content control in a custom XML part of a
 * Word document. GetFromDoc hands out one cached instance per document through DocumentTags, and
 * fills it with ReadFromDoc on first use or when a reload is asked for. SaveToWord writes the list
 * back: it drops every part in the namespace and adds the XML built by ToString and
 * ConstructRootElement. Each checkbox becomes a child element named "CC" plus its id, and its
 * attributes Attr and IsChecked carry the group and the flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    public class CheckBoxStatus
    {
        public class CheckBoxInfo
        {
            public string CCId { get; set; }
            public bool IsChecked { get; set; }
            public string GroupName { get; set; }
        }

        public List<CheckBoxInfo> CheckBoxs { get; private set; }

        public const string SchemNamespace = "http://wwww.quanevio.com/xbrl/CheckboxStatus";
        public const string PREFIX = "cbs";
        public const string ROOT = "Root";

        /// <summary>
        /// With reload false, the instance already cached for this document is returned as is.
        /// Otherwise the part is read again and the cache is replaced, so a caller that has seen
        /// the part change outside this class should pass true.
        /// </summary>
        public static CheckBoxStatus GetFromDoc(Document wordDoc, bool reload=false)
        {
            if (!reload)
            {
                var xbrlReportElementIds = DocumentTags<CheckBoxStatus>.Get(wordDoc);
                if (xbrlReportElementIds != null)
                {
                    return xbrlReportElementIds;
                }

                xbrlReportElementIds = ReadFromDoc(wordDoc);
                DocumentTags<CheckBoxStatus>.Set(wordDoc, xbrlReportElementIds);

                return xbrlReportElementIds;
            }
            else
            {
                var xbrlReportElementIds = ReadFromDoc(wordDoc);
                DocumentTags<CheckBoxStatus>.Set(wordDoc, xbrlReportElementIds);

                return xbrlReportElementIds;
            }
        }


        private static CheckBoxStatus ReadFromDoc(NetOffice.WordApi.Document wordDoc)
        {
            var parts = wordDoc.CustomXMLParts.SelectByNamespace(SchemNamespace);
            var result = new CheckBoxStatus() { CheckBoxs = new List<CheckBoxInfo>() };
            // A document without the part still yields a usable instance with an empty list, never
            // null.
            if (parts == null || parts.Count == 0)
            {
                return result;
            }
            
            // CustomXMLParts is a one-based COM collection, and only the first part matching the
            // namespace is read.
            var p= parts[1];
            p.NamespaceManager.AddNamespace(PREFIX, SchemNamespace);
            var root = XElement.Parse(p.XML);
            var name = XName.Get("Attr");

            foreach (var element in root.Elements())
            {
                var info = new CheckBoxInfo()
                {
                    CCId = element.Name.LocalName.Replace("CC", ""),
                    GroupName = (string)element.Attribute(name)
                };
                bool isChecked;
                // A value that bool.TryParse rejects leaves IsChecked at its default of false.
                if (bool.TryParse(element.Attribute("IsChecked").Value, out isChecked))
                {
                    info.IsChecked = isChecked;
                }
                result.CheckBoxs.Add(info);
            }


            return result;
        }


        public void SaveToWord(Document wordDoc)
        {
            using (var parts = wordDoc.CustomXMLParts)
            {
                foreach (var part in parts.SelectByNamespace(SchemNamespace))
                {
                    // Deleting before adding keeps a single part per namespace, so ReadFromDoc's
                    // parts[1] is the part written here.
                    part.Delete();
                }
                parts.Add(ToString());
            }
        }

        public override string ToString()
        {
            var rootElement = ConstructRootElement();
            var xml = new XDocument();
            xml.Add(rootElement);

            return xml.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;

            // The root gets the namespace with the cbs prefix, while the children have no
            // namespace, so their names stay plain "CC{id}" as ReadFromDoc expects.
            var root = new XElement(ns + ROOT,
                new XAttribute(XNamespace.Xmlns + PREFIX, ns.NamespaceName));
            foreach (var checkboxInfo in CheckBoxs)
            {
                var el = new XElement(string.Format("CC{0}", checkboxInfo.CCId));
                el.SetAttributeValue("Attr", checkboxInfo.GroupName);
                // A bool is written as "true" or "false", which bool.TryParse in ReadFromDoc reads
                // back.
                el.SetAttributeValue("IsChecked", checkboxInfo.IsChecked);
                root.Add(el);
            }
            return root;
        }



    }
}
