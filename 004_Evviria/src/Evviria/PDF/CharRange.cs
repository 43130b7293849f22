namespace Evviria.PDF
{
    /// <summary>
    /// Character range.
    /// </summary>
    public sealed class CharRange
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="start">The beginning character index.</param>
        /// <param name="count">The number of characters in the range.</param>
        public CharRange(int start, int count)
        {
            // No range check is done; a negative start or count is stored as given.
            m_start = start;
            m_count = count;
        }

        /// <summary>
        /// Set or get the beginning character index.
        /// </summary>
        public int Start
        {
            set { m_start = value; }
            get { return m_start; }
        }

        /// <summary>
        /// Set or get the number of characters in the range.
        /// </summary>
        public int Count
        {
            set { m_count = value; }
            get { return m_count; }
        }

        /// <summary>
        /// Plain mutable fields; a range can be changed after construction through Start and Count.
        /// </summary>
        private int m_start;
        private int m_count;
    }

}
