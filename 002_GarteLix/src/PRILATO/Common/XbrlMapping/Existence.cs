/*
 * Holds the rules of one check: existence rules, each naming a concept with an optional context,
 * regex and nested condition, and expression rules. Existence serializes itself to LINQ to XML
 * and, through a string round trip, to a System.Xml node, adding the Condition child only when
 * HasCondition accepts it.
 */
using PRILATO.Common.XbrlMapping;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PRILATO.Common.XbrlCommon;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// The constructor starts both lists empty rather than null, so callers can add rules at once.
    /// </summary>
    class XbrlCheck
    {
        private List<Existence> _existences;
        public List<Existence> Existences
        {
            get { return _existences; }
            set { _existences = value; }
        }

        private List<Expression> _expressions;
        public List<Expression> Expressions
        {
            get { return _expressions; }
            set { _expressions = value; }
        }

        public XbrlCheck()
        {
            Existences = new List<Existence>();
            Expressions = new List<Expression>();
        }
    }

    public class Existence
    {
        public static string XElement = "Existence";
        public static string ElementAtt = "Element";
        public static string ContextAtt = "Context";
        public static string RegexAtt = "Regex";

        private string _concept;
        public string Concept
        {
            get { return _concept; }
            set { _concept = value; }
        }

        private string _context;
        public string Context
        {
            get { return _context; }
            set { _context = value; }
        }

        private string _regex;
        public string Regex
        {
            get { return _regex; }
            set { _regex = value; }
        }

        private Condition _condition;
        public Condition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public override string ToString()
        {
            return ToXElement().ToString();
        }

        /// <summary>
        /// Concept is written to the Element attribute. Context and Regex are written only when
        /// non-empty, and a Condition with an empty Element is dropped.
        /// </summary>
        public XElement ToXElement()
        {
            XElement exist = new XElement(XElement);
            exist.SetAttributeValue(ElementAtt, this.Concept);
            if (!String.IsNullOrEmpty(Context))
            {
                exist.SetAttributeValue(ContextAtt, this.Context);
            }
            if (!String.IsNullOrEmpty(Regex))
            {
                exist.SetAttributeValue(RegexAtt, this.Regex);
            }
            if (HasCondition())
            {
                XElement con = this.Condition.ToXElemnt();
                exist.Add(con);
            }
            return exist;
        }

        /// <summary>
        /// XElement.ToString emits no XML declaration, so FirstChild is the root element. It is
        /// owned by a fresh XmlDocument, so inserting it into another document needs ImportNode.
        /// </summary>
        public System.Xml.XmlNode ToXmlNode()
        {
            XElement exist = ToXElement();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(exist.ToString());
            return doc.FirstChild;
        }
        /// <summary>
        /// A Condition with a null or empty Element counts as absent, even if its Value is set.
        /// </summary>
        public bool HasCondition()
        {
            if (this.Condition == null || String.IsNullOrEmpty(this.Condition.Element))
            {
                return false;
            }
            return true;
        }
    }
}
