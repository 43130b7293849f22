/*
 * Gathers the element names of the mapping file as constants: items, tuples, placeholders, groups
 * and custom contexts, plus the Contexts and Units containers.
 */
namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// Element names of the mapping file.
    /// </summary>
    static class XahHelper
    {
        public const string ItemElement = "Item";
        public const string TupleElement = "Tuple";
        public const string PlaceholderElement = "Placeholder";
        public const string GroupElement = "Group";
        public const string CustomContextElement = "CustomContext";
        public const string ContextsElement = "Contexts";
        public const string UnitsElement = "Units";
    }
}
