namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// Element names and XPaths of the mapping file. "xmlns" is the prefix the namespace manager
    /// gives the mapping namespace (the root element's); {0} is the file's prefix for the
    /// linkbase or instance namespace.
    /// </summary>
    partial class Mapping
    {
        /// <summary>The mapping nodes directly under a node.</summary>
        private const string ChildElementsOf = "xmlns:*";

        /// <summary>The TaxonomyMapping element holding the mapping tree, under the root or under ExtDocPartMappings.</summary>
        private const string TaxonomyMappingPath = "xmlns:TaxonomyMapping";

        private const string SchemaRefElementPathFormat = "{0}:schemaRef";

        private const string ContextsPathFormat = "xmlns:" + XahHelper.ContextsElement + "/{0}:context";

        private const string UnitsPathFormat = "xmlns:" + XahHelper.UnitsElement + "/{0}:unit";

        private const string ConstElementsName = "Consts";

        /// <summary>The Consts element and the constant items in it.</summary>
        private const string ConstElementsOf = "xmlns:" + ConstElementsName + " | xmlns:" + ConstElementsName + "/*";

        private const string XbrlCheckName = "XbrlCheck";

        /// <summary>The Existence and Expression rules, whatever their namespace.</summary>
        private const string XbrlCheckElementsOf = "xmlns:" + XbrlCheckName + "/*";

        private const string ExtDocPartsElement = "xmlns:ExtDocParts";

        private const string ExtPartMappingsElement = "xmlns:ExtDocPartMappings";
    }
}
