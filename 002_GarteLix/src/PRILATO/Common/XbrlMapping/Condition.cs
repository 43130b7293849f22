/*
 * Models one element/value pair and turns it into a Condition XML element with Element and Value
 * attributes; Existence nests this element under its own when a condition is present.
 */
using System.Xml.Linq;
using PRILATO.Common.XbrlCommon;

namespace PRILATO.Common.XbrlMapping
{
    public class Condition
    {
        public static string XElement = "Condition";
        public static string ElementAtt = "Element";
        public static string ValueAtt = "Value";
        public Condition(string element = "", string value = "")
        {
            Element = element;
            Value = value;
        }

        private string _element;
        public string Element
        {
            get { return _element; }
            set { _element = value; }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string ToString()
        {
            return ToXElemnt().ToString();
        }

        /// <summary>
        /// Builds a new element on each call. SetAttributeValue leaves an attribute out when its
        /// value is null, while an empty string (the constructor default) writes it as an empty
        /// attribute.
        /// </summary>
        public XElement ToXElemnt()
        {
            XElement con = new XElement(XElement);
            con.SetAttributeValue(ElementAtt, this.Element);
            con.SetAttributeValue(ValueAtt, this.Value);
            return con;
        }
    }
}
