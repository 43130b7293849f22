using System.Xml;

namespace Nordalio.Config
{
    /// <summary>
    /// One element of a settings <see cref="Document"/>.
    /// </summary>
    public class Node
    {
        private readonly Document document;
        private readonly XmlNode node;

        public Node(Document document, XmlNode node)
        {
            this.document = document;
            this.node = node;
        }

        /// <summary>
        /// A new element named <paramref name="name"/>, not yet placed in the document.
        /// </summary>
        public Node(Document document, string name)
            : this(document, ((XmlDocument)document.UnderlyingDocument).CreateElement(name))
        {
        }

        public Document Document
        {
            get { return document; }
        }

        public virtual object UnderlyingNode
        {
            get { return node; }
        }
    }
}
