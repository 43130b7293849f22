/*
 * Reads and writes an XML block that maps bookmarks to document part names. The ExtDocParts
 * constructor collects Bookmark children into XBookmark objects. Each of these collects its Case
 * children, and each Case keeps all its attributes as a condition dictionary and its text as the
 * part name. Writing works from the bookmark level down: XBookmark and Case rebuild their
 * elements, but ExtDocParts itself has no writer for the outer element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using System.Xml.Linq;
using PRILATO.Common.Xbrl;

namespace PRILATO.Common.XbrlMapping
{
    class ExtDocParts
    {
        public static string EleName = "ExtDocParts";

        public class XBookmark
        {
            public static string XNode_Bookmark = "Bookmark";
            public static string XAtt_Name = "Name";
            public static string XNode_Case = "Case";

            private string _name;
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            private List<Case> _caseList;
            public List<Case> CaseList
            {
                get { return _caseList; }
                set { _caseList = value; }
            }

            /// <summary>
            /// Reading Attribute(XAtt_Name).Value throws if the Name attribute is missing. Children
            /// are matched by local name, so a namespace on a Case element is ignored.
            /// </summary>
            public XBookmark(XElement ele)
            {
                CaseList = new List<Case>();
                Name = ele.Attribute(XAtt_Name).Value;
                foreach (var item in ele.Elements())
                {
                    if (item.Name.LocalName == XNode_Case)
                    {
                        Case ca = new Case(item);
                        CaseList.Add(ca);
                    }
                }
            }


            /// <summary>
            /// Writes the cases in list order under a Bookmark element with no namespace, whatever
            /// namespace the parsed input had.
            /// </summary>
            public XElement ToXElement()
            {
                XElement book = new XElement(XNode_Bookmark);
                book.SetAttributeValue(XAtt_Name, this.Name);

                foreach (var item in CaseList)
                {
                    book.Add(item.ToXElement());
                }
                return book;
            }

            public XmlNode ToXmlNode()
            {
                XElement XB = ToXElement();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(XB.ToString());
                return doc.FirstChild;
            }
        }
        public ExtDocParts()
        {
            BookmarkList = new List<XBookmark>();
        }
        /// <summary>
        /// Only children whose local name is Bookmark are kept and the others are skipped. An
        /// element with no Bookmark children gives an empty list.
        /// </summary>
        public ExtDocParts(XElement ele)
        {
            BookmarkList = new List<XBookmark>();
            foreach (var item in ele.Elements())
            {
                if (item.Name.LocalName == XBookmark.XNode_Bookmark)
                {
                    XBookmark xb = new XBookmark(item);
                    BookmarkList.Add(xb);
                }
            }
        }

        private List<XBookmark> _bookmarkList;
        public List<XBookmark> BookmarkList
        {
            get { return _bookmarkList; }
            set { _bookmarkList = value; }
        }

        public class Case
        {
            public static string XNode_Case = "Case";
            private Dictionary<string, string> _conditionList;
            public Dictionary<string, string> ConditionList
            {
                get { return _conditionList; }
                set { _conditionList = value; }
            }
            private string _partName;
            public string PartName
            {
                get { return _partName; }
                set { _partName = value; }
            }

            /// <summary>
            /// Keys come from XName.ToString, so a namespaced attribute is stored as
            /// {namespace}local. XML forbids repeated attribute names, so Add never meets a
            /// duplicate key. PartName takes ele.Value, which joins the text of all descendants.
            /// </summary>
            public Case(XElement ele)
            {
                ConditionList = new Dictionary<string, string>();
                foreach (var item in ele.Attributes())
                {
                    ConditionList.Add(item.Name.ToString(), item.Value.ToString());
                }
                PartName = ele.Value.ToString();
            }

            /// <summary>
            /// Keys in {namespace}local form convert back to namespaced XNames, so attributes
            /// round-trip. SetValue throws if PartName is null.
            /// </summary>
            public XElement ToXElement()
            {
                XElement ca = new XElement(XNode_Case);
                foreach (var item in ConditionList)
                {
                    ca.SetAttributeValue(item.Key, item.Value);
                }
                ca.SetValue(PartName);
                return ca;
            }
        }
    }
}
