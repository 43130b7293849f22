/*
 * Represents one expression rule and serializes it as an Expression XML element. The expression
 * text becomes the element content and the optional precondition becomes an attribute. ToXmlNode
 * reparses that output into a System.Xml node.
 */
using System;
using System.Xml.Linq;
using PRILATO.Common.XbrlCommon;

namespace PRILATO.Common.XbrlMapping
{
    public class Expression
    {
        public static string XElement = "Expression";
        private string _element;
        public string Element
        {
            get { return _element; }
            set { _element = value; }
        }

        private string _precondition;
        public string Precondition
        {
            get { return _precondition; }
            set { _precondition = value; }
        }

        public Expression(string element = "", string precondition = "")
        {
            Element = element;
            Precondition = precondition;
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        /// <summary>
        /// The XElement.Value setter throws on null, so Element must be at least an empty string,
        /// which the constructor default gives. The Precondition attribute appears only when it is
        /// non-empty.
        /// </summary>
        public System.Xml.Linq.XElement ToXElement()
        {
            XElement exp = new XElement(XElement);
            exp.Value = Element;
            if (!String.IsNullOrEmpty(Precondition))
            {
                exp.SetAttributeValue("Precondition", Precondition);
            }
            return exp;
        }

        public System.Xml.XmlNode ToXmlNode()
        {
            XElement exist = ToXElement();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(exist.ToString());
            return doc.FirstChild;
        }

    }
}
