namespace XBRLKernel
{
    /// <summary>
    /// Enumerations of the XBRL engine. A class rather than a namespace, because callers that
    /// import XBRLKernel write <c>Enums.ContextPeriodType</c>.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// The three period forms of an XBRL 2.1 context.
        /// </summary>
        public enum ContextPeriodType
        {
            Instant,
            Duration,
            Forever,
            /// <summary>Older spelling of Instant, kept for callers that use it.</summary>
            Instanct = Instant,
        }
    }
}
