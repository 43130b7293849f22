/*
 * Keeps the checked state and group of each checkbox content control in a custom XML part of a
 * Word document, found by the part's namespace. GetFromDoc returns a per-document cached instance
 * and reads the part on first use or when reload is set. SaveToWord writes the list back by
 * replacing every part in that namespace with the XML built by ToString, which ReadFromDoc can
 * parse again.
 */
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    public class CheckBoxStatus {
        public const string SchemNamespace = @"http://wwww.quanevio.com/xbrl/CheckboxStatus";
        public const string PREFIX = "cbs";
        public const string ROOT = "Root";
        public List<CheckBoxInfo> CheckBoxs { get; private set; }

        /// <summary>
        /// With reload false, the cached value wins even if the document's XML part has changed
        /// since; with reload true, the part is always read again and the cache is overwritten.
        /// </summary>
        public static CheckBoxStatus GetFromDoc(Document wordDoc, bool reload = false) {
            if (!reload) {
                var result = DocumentTags<CheckBoxStatus>.Get(wordDoc);
                if (result != null) {
                    return result;
                }
                else {
                    result = ReadFromDoc(wordDoc);
                    DocumentTags<CheckBoxStatus>.Set(wordDoc, result);
                    return result;
                }
            }
            else {
                var result = ReadFromDoc(wordDoc);
                DocumentTags<CheckBoxStatus>.Set(wordDoc, result);
                return result;
            }
        }
        private static CheckBoxStatus ReadFromDoc(Document wordDoc) {
            var customXmlParts = wordDoc.CustomXMLParts.SelectByNamespace(SchemNamespace);
            var result = new CheckBoxStatus { CheckBoxs = new List<CheckBoxInfo>() };

            if (customXmlParts == null || customXmlParts.Count == 0) {
                return result;
            }

            // Word collections are 1-based, so this takes the first matching part and ignores any
            // further parts in the namespace.
            var customXmlPart = customXmlParts[1];
            customXmlPart.NamespaceManager.AddNamespace(PREFIX, SchemNamespace);
            var rootElement = XElement.Parse(customXmlPart.XML);
            var elementName = XName.Get("GroupName");
            foreach (var item in rootElement.Elements()) {
                // Element names carry the control id after a CC prefix: <CC12 GroupName="g1"
                // IsChecked="true"/> gives CCId "12", GroupName "g1" and IsChecked true. A missing
                // GroupName reads as null, while a missing or non-boolean IsChecked makes the read
                // throw.
                var ccInfo = new CheckBoxInfo {
                    CCId = item.Name.LocalName.Replace("CC", ""),
                    GroupName = (string)item.Attribute(elementName),
                    IsChecked = bool.Parse(item.Attribute(XName.Get("IsChecked")).Value)
                };
                result.CheckBoxs.Add(ccInfo);
            }
            return result;
        }

        public void SaveToWord(Document wordDoc) {
            
            using (var customXMLParts = wordDoc.CustomXMLParts) {
                // Deleting every existing part first leaves one part in the namespace, which is
                // the one ReadFromDoc picks up.
                foreach (var item in customXMLParts.SelectByNamespace(SchemNamespace)) {
                    item.Delete();
                }
                customXMLParts.Add(this.ToString());
            }

        }



        public class CheckBoxInfo {
            public string CCId { get; set; }
            public bool IsChecked { get; set; }
            public string GroupName { get; set; }
        }

        public override string ToString() {
            var element = ConstructRootElement();
            var result = new XDocument();
            result.Add(element);
            return result.ToString();
        }
        private XElement ConstructRootElement() {
            XNamespace ns = SchemNamespace;
            XElement root = new XElement(ns + ROOT,
                      new XAttribute(XNamespace.Xmlns + PREFIX, ns.NamespaceName));
            foreach (var item in CheckBoxs) {
                // Child elements have no namespace and are read back by local name; a null
                // GroupName leaves the attribute out.
                var element = new XElement(XName.Get(string.Format("CC{0}", item.CCId)));
                element.SetAttributeValue("GroupName", item.GroupName);
                element.SetAttributeValue("IsChecked", item.IsChecked);
                root.Add(element);
            }
            return root;
        }
    }
}
