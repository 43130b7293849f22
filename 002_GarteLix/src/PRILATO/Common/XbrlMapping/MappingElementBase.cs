using System.Collections.Generic;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// A node of the mapping tree (section, tuple, item, placeholder or custom context). Its Id is
    /// the tag of the content controls it is bound to.
    /// </summary>
    abstract class MappingElementBase
    {
        protected MappingElementBase()
        {
            Children = new List<MappingElementBase>();
        }

        /// <summary>Tag of the bound content controls.</summary>
        public string Id { get; set; }

        public string Label { get; set; }

        /// <summary>The enclosing node; null at the top of the tree.</summary>
        public MappingElementBase Parent { get; set; }

        /// <summary>Nested nodes, in file order; never null.</summary>
        public List<MappingElementBase> Children { get; set; }

        public abstract MappingElementType ElementType { get; }

        /// <summary>This node if it is a tuple, else the nearest tuple above it, else null.</summary>
        public Tuple TryGetAncestorTuple()
        {
            return MappingUtils.TryGetAncestorTuple(this);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Label) ? Id : Label;
        }
    }
}
