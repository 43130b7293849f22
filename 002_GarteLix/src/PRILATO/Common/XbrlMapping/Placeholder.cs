namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// A row or column heading of a table (a ruler); the items of the table name it through their
    /// PlaceholderX and PlaceholderY.
    /// </summary>
    class Placeholder : MappingElementBase
    {
        public string Title { get; set; }

        /// <summary>The heading's content control is locked against editing.</summary>
        public bool LockContent { get; set; }

        public override MappingElementType ElementType
        {
            get { return MappingElementType.Placeholder; }
        }
    }
}
