using System;

namespace Nordalio
{
    /// <summary>
    /// One log record as the file logger sees it: the time it was written.
    /// </summary>
    public class NordalioData
    {
        /// <summary>
        /// Difference between the server clock and the local clock.
        /// </summary>
        public static TimeSpan AdjustedTimespan { get; set; } = TimeSpan.Zero;

        public DateTime LogTime { get; set; } = DateTime.Now;
    }
}
