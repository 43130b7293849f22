using PRILATO.Common.XbrlMapping;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Mapping kinds named from the taxonomy's side. A mapped section is the one mapping that stands
    /// for a taxonomy element of its own in the document outline.
    /// </summary>
    internal static class TaxonomyElementType
    {
        public const MappingElementType Element = MappingElementType.Section;
    }
}
