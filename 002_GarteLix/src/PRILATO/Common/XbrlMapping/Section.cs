namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// A group of mapping nodes bound to one content control (a section of the report), written
    /// as a Group element.
    /// </summary>
    class Section : MappingElementBase
    {
        public string Title { get; set; }

        /// <summary>Template version of the section's content.</summary>
        public string Version { get; set; }

        /// <summary>The user may delete the section.</summary>
        public bool Deletable { get; set; }

        /// <summary>The section's content may be switched or repeated.</summary>
        public bool Flexible { get; set; }

        /// <summary>Sections with the same SwitchGroup replace one another.</summary>
        public string SwitchGroup { get; set; }

        /// <summary>The case of SwitchGroup this section stands for.</summary>
        public string SwitchCase { get; set; }

        public override MappingElementType ElementType
        {
            get { return MappingElementType.Section; }
        }
    }
}
