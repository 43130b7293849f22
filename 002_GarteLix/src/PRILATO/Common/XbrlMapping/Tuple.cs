using System.Xml;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// A mapping node bound to an XBRL tuple concept; each copy of its content control in the
    /// document gives one tuple fact.
    /// </summary>
    class Tuple : MappingElementBase
    {
        public XmlQualifiedName Concept { get; set; }

        /// <summary>How the tuple repeats in the document (table rows, sections ...).</summary>
        public TupleType Type { get; set; }

        /// <summary>The user may delete copies of the tuple.</summary>
        public bool Deletable { get; set; }

        /// <summary>Presentation role the tuple belongs to.</summary>
        public string Role { get; set; }

        public string SwitchGroup { get; set; }

        public string SwitchCase { get; set; }

        public override MappingElementType ElementType
        {
            get { return MappingElementType.Tuple; }
        }
    }
}
